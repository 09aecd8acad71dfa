namespace AccLib
{
	/// <summary>
	/// 仕訳受入区分enum
	/// </summary>
	public enum JournalInputMode : short
	{
		/// <summary>0.その他</summary>
		Other,
	}
}
