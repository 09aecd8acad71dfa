namespace AccApp
{
	/// <summary>
	/// 出納帳の種類 (自分科目が現金か預金か)
	/// </summary>
	public enum A010Mode
	{
		/// <summary>
		/// 現金出納帳 (入金／出金)
		/// </summary>
		Genkin,

		/// <summary>
		/// 預金出納帳 (引出／預入)
		/// </summary>
		Yokin,
	}
}
