namespace AccLib
{
	/// <summary>
	/// 銀行振込転送区分enum
	/// </summary>
	public enum BankTransferState : short
	{
		/// <summary>0.計算対象</summary>
		Calc,
	}
}
