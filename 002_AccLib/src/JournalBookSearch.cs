namespace AccLib
{
	/// <summary>
	/// 出納帳の行を文字列で検索するための、エンティティのインスタンスです。
	/// </summary>
	public class JournalBookSearch
	{
		/// <summary>[ローカルID]の値</summary>
		public int LocalId { get; set; }

		/// <summary>[並び順]の値</summary>
		public int OrderNumber { get; set; }

		/// <summary>[クラウドに存在する]の値</summary>
		public bool ExistCloud { get; set; }

		/// <summary>[検索文字列1]の値</summary>
		public string Text1 { get; set; } = string.Empty;

		/// <summary>[検索文字列2]の値</summary>
		public string Text2 { get; set; } = string.Empty;
	}
}
