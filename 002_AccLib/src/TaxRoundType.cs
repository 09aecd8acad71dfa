namespace AccLib
{
	/// <summary>
	/// 消費税端数処理enum
	/// </summary>
	public enum TaxRoundType : short
	{
		/// <summary>0.切り捨て</summary>
		Raundown = 0,
		/// <summary>1.四捨五入</summary>
		Round = 1,
		/// <summary>2.切り上げ</summary>
		Raundup = 2,
		/// <summary>3.指定なし（上位の設定に従う）</summary>
		None = 3,
		/// <summary>3.指定なし（別名）</summary>
		NoneSpecified = None,
	}
}
