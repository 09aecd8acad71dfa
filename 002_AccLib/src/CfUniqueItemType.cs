namespace AccLib
{
	/// <summary>
	/// キャッシュフロー項目の固有項目種別enum（サーバーの値をそのまま保持します）
	/// </summary>
	public enum CfUniqueItemType : short
	{
		/// <summary>0.なし</summary>
		None = 0,
	}
}
