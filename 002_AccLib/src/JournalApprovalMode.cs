namespace AccLib
{
	/// <summary>
	/// 仕訳承認モードenum
	/// </summary>
	public enum JournalApprovalMode : short
	{
		/// <summary>0.承認を使用しない</summary>
		NotUse,
		/// <summary>0.承認を使用しない（別名）</summary>
		NotApproval = NotUse,
		/// <summary>1.承認を使用する</summary>
		Approval = 1,
	}
}
