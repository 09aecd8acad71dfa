namespace AccLib
{
	/// <summary>
	/// 資金繰項目の固有項目種別enum（サーバーの値をそのまま保持します）
	/// </summary>
	public enum FnUniqueItemType : short
	{
		/// <summary>0.なし</summary>
		None = 0,
	}
}
