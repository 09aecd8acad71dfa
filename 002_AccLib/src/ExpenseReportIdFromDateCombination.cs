using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 経費申請IdFromDateの結合を表現する エンティティのインスタンスです。
	/// </summary>
	public class ExpenseReportIdFromDateCombination
	{
		#region プロパティ

		/// <summary>
		/// 経費申請Id
		/// </summary>
		public int Id
		{
			get { return m_Id; }
			set { m_Id = value;}
		}

		/// <summary>
		/// 実施日(開始)
		/// </summary>
		public IntDate FromDate
		{
			// FromDate holds default(IntDate) until set. This class carries no validation and is
			// not marked [Serializable].
			get { return m_FromDate; }
			set { m_FromDate = value; }
		}

		#endregion プロパティ

		#region プライベートメンバの変数

		/// <summary>
		/// [経費申請Id]のプライベートな変数です。
		/// </summary>
		private int m_Id;

		/// <summary>
		/// [実施日(開始)]のプライベートな変数です。
		/// </summary>
		private IntDate m_FromDate;

		#endregion
	}
}
