using System;
using PCA.CloudLib;
#if !Silverlight
#if !WindowsStore
#endif
#endif

namespace AccLib
{
	#region 自動仕訳明細 マスタクラス
	/// <summary>
	/// 自動仕訳明細内容を保持するクラス
	/// </summary>
#if !Silverlight
#if !WindowsStore
	[SerializableAttribute()]
#endif
#endif
	public class AutoEntry : ICloneable
	{
		#region 項目

		private int m_AutoId;

		/// <summary>
		/// 自動識別コード
		/// </summary>
		public int AutoId
		{
			get { return this.m_AutoId; }
			set { this.m_AutoId = value; }
		}

		private int m_LineNumber;

		/// <summary>
		/// 行番号
		/// </summary>
		public int LineNumber
		{
			get { return this.m_LineNumber; }
			set { this.m_LineNumber = value; }
		}

		private int m_DrBuId;

		/// <summary>
		/// 借方事業コード
		/// </summary>
		public int DrBuId
		{
			get { return this.m_DrBuId; }
			set { this.m_DrBuId = value; }
		}

		private int m_DrKmkId;

		/// <summary>
		/// 借方科目コード
		/// </summary>
		public int DrKmkId
		{
			get { return this.m_DrKmkId; }
			set { this.m_DrKmkId = value; }
		}

		private int m_DrHojoId;

		/// <summary>
		/// 借方補助コード
		/// </summary>
		public int DrHojoId
		{
			get { return this.m_DrHojoId; }
			set { this.m_DrHojoId = value; }
		}
	
		private int m_DrTaxClassId;

		/// <summary>
		/// 借方消費税区分
		/// </summary>
		public int DrTaxClassId
		{
			get { return this.m_DrTaxClassId; }
			set { this.m_DrTaxClassId = value; }
		}

		private decimal m_DrMoney;

		/// <summary>
		/// 借方金額
		/// </summary>
		public decimal DrMoney
		{
			get { return this.m_DrMoney; }
			set { this.m_DrMoney = value; }
		}

		private int m_CrBuId;

		/// <summary>
		/// 貸方事業コード
		/// </summary>
		public int CrBuId
		{
			get { return this.m_CrBuId; }
			set { this.m_CrBuId = value; }
		}

		private int m_CrKmkId;

		/// <summary>
		/// 貸方科目コード
		/// </summary>
		public int CrKmkId
		{
			get { return this.m_CrKmkId; }
			set { this.m_CrKmkId = value; }
		}

		private int m_CrHojoId;

		/// <summary>
		/// 貸方補助コード
		/// </summary>
		public int CrHojoId
		{
			get { return this.m_CrHojoId; }
			set { this.m_CrHojoId = value; }
		}

		private int m_CrTaxClassId;

		/// <summary>
		/// 貸方消費税区分
		/// </summary>
		public int CrTaxClassId
		{
			get { return this.m_CrTaxClassId; }
			set { this.m_CrTaxClassId = value; }
		}

		private decimal m_CrMoney;

		/// <summary>
		/// 貸方金額
		/// </summary>
		public decimal CrMoney
		{
			get { return this.m_CrMoney; }
			set { this.m_CrMoney = value; }
		}

		private string m_Summary = string.Empty;

		/// <summary>
		/// 摘要
		/// </summary>
		public string Summary
		{
			get { return this.m_Summary; }
			set { this.m_Summary = value; }
		}
		
		// 初期値は 9(不明)
		private TaxCalcMode m_DrTaxCalcMode = TaxCalcMode.Unknown;
		
		/// <summary>
		/// 借方消費税計算方法
		/// </summary>
		public TaxCalcMode DrTaxCalcMode
		{
			get { return this.m_DrTaxCalcMode; }
			set { this.m_DrTaxCalcMode = value; }
		}
		
		// 初期値は 9(不明)
		private TaxCalcMode m_CrTaxCalcMode = TaxCalcMode.Unknown;
		
		/// <summary>
		/// 貸方消費税計算方法
		/// </summary>
		public TaxCalcMode CrTaxCalcMode
		{
			get { return this.m_CrTaxCalcMode; }
			set { this.m_CrTaxCalcMode = value; }
		}
		#endregion

		#region ICloneable メンバ

		/// <summary>
        /// AutoEntry インスタンスの複製を作成します。
		/// </summary>
		/// <returns>オブジェクトの複製を含む、そのオブジェクトの複製</returns>
		public object Clone()
		{
			return this.CloneBySerializer();
		}

		#endregion
		}
	#endregion
	}
