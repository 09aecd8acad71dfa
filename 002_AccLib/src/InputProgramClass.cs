namespace AccLib
{
	/// <summary>
	/// 入力プログラム区分enum
	/// </summary>
	public enum InputProgramClass : short
	{
		/// <summary>0.その他</summary>
		Other,
		/// <summary>1.振替伝票（取引入力）</summary>
		Torihiki,
	}
}
