namespace AccLib
{
	/// <summary>
	/// 承認状態enum（0は未承認。サーバーの値をそのまま保持します）
	/// </summary>
	public enum ApprovalRank : short
	{
	}
}
