using System;
using PCA.CloudLib;
#if !Silverlight
#if !WindowsStore
#endif
#endif

namespace AccLib
{
	#region エリアユーザー マスタクラス
	/// <summary>
	/// エリアユーザーマスタ内容を保持するクラス
	/// </summary>
#if !Silverlight
#if !WindowsStore
    [SerializableAttribute()]
#endif
#endif
	public class AreaUser : ICloneable
	{
		#region 項目

		private int m_Id;

		/// <summary>
		/// 識別コード
		/// </summary>
		public int Id
		{
			get { return this.m_Id; }
			set { this.m_Id = value; }
		}

		private string m_UserId = string.Empty;

		/// <summary>
		/// ユーザーID
		/// </summary>
		public string UserId
		{
			get { return this.m_UserId; }
			set { this.m_UserId = value; }
		}

		private string m_NameCache = string.Empty;

		/// <summary>
		/// 氏名(漢字)
		/// </summary>
		public string NameCache
		{
			get { return this.m_NameCache; }
			set { this.m_NameCache = value; }
		}

		private int m_BuId;

		/// <summary>
		/// 事業ID
		/// </summary>
		public int BuId
		{
			get { return this.m_BuId; }
			set { this.m_BuId = value; }
		}
		
		private AlterRight m_AlterRight = AlterRight.All;

		/// <summary>
		/// 書込権限
		/// </summary>
		public AlterRight AlterRight
		{
			get { return this.m_AlterRight; }
			set { this.m_AlterRight = value; }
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
		
		private IntDate m_JournalRestrictionStartDate = IntDate.Empty;

		/// <summary>
		/// 伝票入力制限開始日付
		/// </summary>
		public IntDate JournalRestrictionStartDate
		{
			get { return this.m_JournalRestrictionStartDate; }
			set { this.m_JournalRestrictionStartDate = value; }
		}

		private IntDate m_JournalRestrictionEndDate = IntDate.Empty;

		/// <summary>
		/// 伝票入力制限終了日付
		/// </summary>
		public IntDate JournalRestrictionEndDate
		{
			get { return this.m_JournalRestrictionEndDate;}
			set { this.m_JournalRestrictionEndDate = value; }
		}
		#endregion

		#region コンストラクタ

		/// <summary>
        /// AreaUserのコンストラクタ
		/// </summary>
		public AreaUser()
		{

		}

		#endregion

		#region 伝票入力制限設定状態の取得

		/// <summary>
		/// 伝票入力制限設定状態の取得
		/// </summary>
		/// <returns>入力制限の設定状態</returns>
		public JournalRestrictionState GetJournalRestrictionState()
		{
			if (this.JournalRestrictionStartDate == IntDate.Empty
				&& this.JournalRestrictionEndDate == IntDate.Empty)
			{
				//両日付が空であれば無効。
				return JournalRestrictionState.None;
			}
			
			if (this.JournalRestrictionStartDate == IntDate.Empty
				&& this.JournalRestrictionEndDate != IntDate.Empty)
			{
				//開始日付のみ空、終了日付が設定されていれば禁止状態。
				return JournalRestrictionState.Forbid;
			}
			
			if (this.JournalRestrictionStartDate != IntDate.Empty
				&& this.JournalRestrictionEndDate != IntDate.Empty)
			{
				//両日付が設定されていれば許可状態。
				return JournalRestrictionState.Allow;
			}

			throw new PcaException("想定外の伝票入力制限期間が入力されています。");
		}
		#endregion

		#region ICloneable メンバ

		/// <summary>
        /// AreaUser インスタンスの複製を作成します。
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
