namespace AccLib
{
	/// <summary>
	/// 出納帳に表示する行のIDと並び順です。
	/// </summary>
	public class JournalBookId
	{
		/// <summary>自分明細のID（ローカルのみの行はローカルID）</summary>
		public int MainJournalDataId { get; set; }

		/// <summary>並び順</summary>
		public int OrderNumber { get; set; }

		/// <summary>クラウドに存在する行かどうか</summary>
		public bool ExistCloud { get; set; }
	}
}
