namespace AccLib
{
	/// <summary>
	/// 伝票入力制限の設定状態enum
	/// </summary>
	public enum JournalRestrictionState : short
	{
		/// <summary>0.制限なし</summary>
		None,
		/// <summary>1.期間内のみ入力を許可</summary>
		Allow,
		/// <summary>2.終了日付以前の入力を禁止</summary>
		Forbid,
	}
}
