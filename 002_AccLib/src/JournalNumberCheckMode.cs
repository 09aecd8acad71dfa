namespace AccLib
{
	/// <summary>
	/// 伝票番号重複チェックモードenum
	/// </summary>
	public enum JournalNumberCheckMode : short
	{
		/// <summary>0.重複を許可する</summary>
		Allow,
	}
}
