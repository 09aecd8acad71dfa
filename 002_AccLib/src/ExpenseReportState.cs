namespace AccLib
{
	/// <summary>
	/// 経費申請の申請状態enum
	/// </summary>
	public enum ExpenseReportState : short
	{
		/// <summary>0.未申請</summary>
		Unknown,
		/// <summary>0.未申請（別名）</summary>
		None = Unknown,
		/// <summary>0.未申請（別名）</summary>
		NotApply = Unknown,
		/// <summary>0.未申請（別名）</summary>
		NotApplied = Unknown,
		/// <summary>1.申請中（未承認）</summary>
		Unapproved = 1,
		/// <summary>1.申請中（別名）</summary>
		Applying = Unapproved,
		/// <summary>2.承認済み</summary>
		Approval = 2,
		/// <summary>2.承認済み（別名）</summary>
		Approved = Approval,
		/// <summary>3.仮登録</summary>
		Temporary = 3,
		/// <summary>3.仮登録（別名）</summary>
		Provisional = Temporary,
	}
}
