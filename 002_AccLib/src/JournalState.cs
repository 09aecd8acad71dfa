namespace AccLib
{
	/// <summary>
	/// 伝票の状態区分enum
	/// </summary>
	public enum JournalState : short
	{
		/// <summary>0.登録</summary>
		Registered,
		/// <summary>1.仮登録</summary>
		Temporary,
		/// <summary>2.削除</summary>
		Deleted,
		/// <summary>3.仮登録の削除</summary>
		TemporaryDeleted,
	}
}
