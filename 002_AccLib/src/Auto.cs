using System;
using System.Collections.Generic;
using PCA.CloudLib;
#if !Silverlight
#if !WindowsStore
#endif
#endif

namespace AccLib
{
	#region 自動 マスタクラス
	/// <summary>
	/// 自動内容を保持するクラス
	/// </summary>
#if !Silverlight
#if !WindowsStore
	[SerializableAttribute()]
#endif
#endif
	public class Auto : ICloneable
	{
		#region 項目

		private List<AutoEntry> m_EntryList = new List<AutoEntry>();

		/// <summary>
		/// 自動仕訳明細一覧
		/// </summary>
		public List<AutoEntry> EntryList
		{
			get { return this.m_EntryList; }
		}

		/// <summary>
		/// マスタ取込ロック状態
		/// </summary>
		public MasterLockType MasterLockType
		{
			get;
			set;
		}

		private int m_Id;

		/// <summary>
		/// 識別コード
		/// </summary>
		public int Id
		{
			get { return this.m_Id; }
			set { this.m_Id = value; }
		}

		

		private string m_Code = string.Empty;

		/// <summary>
		/// コード
		/// </summary>
		public string Code
		{
			get { return this.m_Code; }
			set { this.m_Code = value; }
		}

		private string m_Name = string.Empty;

		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get { return this.m_Name; }
			set { this.m_Name = value; }
		}
		
		private string m_Kana = string.Empty;

		/// <summary>
		/// カナ
		/// </summary>
		public string Kana
		{
			get { return this.m_Kana; }
			set { this.m_Kana = value; }
		}

		private DateTime m_UpdateTime;

		/// <summary>
		/// 最終更新日時
		/// </summary>
		public DateTime UpdateTime
		{
			get { return this.m_UpdateTime; }
			set { this.m_UpdateTime = value; }
		}
		#endregion

		#region ICloneable メンバ

		/// <summary>
        /// Auto インスタンスの複製を作成します。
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
