namespace AccLib
{
	/// <summary>
	/// 税計算モードenum（サーバーとローカルDBには整数で保存されます）
	/// </summary>
	public enum TaxCalcMode : short
	{
		/// <summary>0.外税</summary>
		External = 0,
		/// <summary>0.外税（別名）</summary>
		OutTax = External,
		/// <summary>0.外税（別名）</summary>
		Off = External,
		/// <summary>0.外税（別名）</summary>
		Separate = External,
		/// <summary>0.税抜（外税の別名）</summary>
		TaxNuki = External,
		/// <summary>0.別記（外税の別名。自社情報の既定値）</summary>
		Bill = External,
		/// <summary>1.内税</summary>
		Internal = 1,
		/// <summary>1.内税（別名）</summary>
		In = Internal,
		/// <summary>1.内税（別名）</summary>
		InTax = Internal,
		/// <summary>1.内税（別名）</summary>
		Include = Internal,
		/// <summary>1.税込（内税の別名）</summary>
		TaxInclusion = Internal,
		/// <summary>2.税計算しない</summary>
		None = 2,
		/// <summary>2.税計算しない（別名）</summary>
		NotCalc = None,
		/// <summary>2.税計算しない（別名）</summary>
		No = None,
		/// <summary>2.税なし（税計算しないの別名）</summary>
		NonTax = None,
		/// <summary>3.指定なし（上位の設定に従う）</summary>
		NoneSpecified = 3,
		/// <summary>3.会社標準（指定なしの別名）</summary>
		CompDefault = NoneSpecified,
		/// <summary>3.指定なし（別名）</summary>
		NA = NoneSpecified,
		/// <summary>3.指定なし（別名）</summary>
		Unknown = NoneSpecified,
	}
}
