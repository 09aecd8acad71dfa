namespace AccLib
{
	/// <summary>
	/// 経費申請IDの結合を表現する エンティティのインスタンスです。
	/// </summary>
	public class ExpenseReportIdCombination
	{
		#region プロパティ

		/// <summary>
		/// 経費申請Id
		/// </summary>
		public int Id
		{
			// This class has no validation, no [Serializable] mark and no Clone, unlike
			// ExpenseReportHeader.
			get { return m_Id; }
			set { m_Id = value;}
		}

		/// <summary>
		/// 最初の伝票Id
		/// </summary>
		public int FirstJournalId
		{
			get { return m_FirstJournalId; }
			set { m_FirstJournalId = value;}
		}

		/// <summary>
		/// 伝票情報
		/// </summary>
		public JournalInformation JournalInformation
		{
			// m_JournalInformation has no initializer and is null until assigned.
			get { return m_JournalInformation; }
			set { m_JournalInformation = value; }
		}

		#endregion プロパティ

		#region プライベートメンバの変数

		/// <summary>
		/// [経費申請Id]のプライベートな変数です。
		/// </summary>
		private int m_Id;

		/// <summary>
		/// [最初の伝票Id]のプライベートな変数です。
		/// </summary>
		private int m_FirstJournalId;

		/// <summary>
		/// [伝票情報]のプライベートな変数です。
		/// </summary>
		private JournalInformation m_JournalInformation;

		#endregion
	}
}
