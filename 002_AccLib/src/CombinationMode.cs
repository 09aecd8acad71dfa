namespace AccLib
{
	/// <summary>
	/// 合算領域フラグenum（サーバーの値をそのまま保持します）
	/// </summary>
	public enum CombinationMode : short
	{
		/// <summary>0.なし</summary>
		None = 0,
	}
}
