namespace AccLib
{
	/// <summary>
	/// 入力補助区分enum（サーバーの値をそのまま保持します）
	/// </summary>
	public enum AuxiliaryInputMode : short
	{
	}
}
