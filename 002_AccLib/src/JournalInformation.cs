using System;

namespace AccLib
{
	/// <summary>
	/// 経費申請から作成した伝票の、クラウド上の最新情報です。
	/// </summary>
	public class JournalInformation
	{
		/// <summary>最初に作成した伝票のID</summary>
		public int FirstJournalId { get; set; }

		/// <summary>最新の伝票のID</summary>
		public int LatestJournalId { get; set; }

		/// <summary>最新の伝票番号</summary>
		public int LatestJournalNumber { get; set; }

		/// <summary>承認済みかどうか</summary>
		public bool Approval { get; set; }

		/// <summary>伝票の更新時間</summary>
		public DateTime UpdateTime { get; set; }
	}
}
