namespace AccLib
{
	/// <summary>
	/// 書込権限enum
	/// </summary>
	public enum AlterRight : short
	{
		/// <summary>0.変更・削除できる</summary>
		All,
		/// <summary>1.変更・削除できない</summary>
		Unpermit,
	}
}
