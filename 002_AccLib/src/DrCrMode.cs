namespace AccLib
{
	/// <summary>
	/// 貸借区分enum
	/// </summary>
	public enum DrCrMode : short
	{
		/// <summary>-1.貸借なし（指定なし・不正）</summary>
		None = -1,
		/// <summary>-1.貸借なし（別名）</summary>
		Invalid = None,
		/// <summary>0.借方</summary>
		Dr = 0,
		/// <summary>0.借方（別名）</summary>
		DrMode = Dr,
		/// <summary>0.借方（別名）</summary>
		Debit = Dr,
		/// <summary>1.貸方</summary>
		Cr = 1,
		/// <summary>1.貸方（別名）</summary>
		CrMode = Cr,
		/// <summary>1.貸方（別名）</summary>
		Credit = Cr,
		/// <summary>2.現金主義</summary>
		Cash = 2,
	}
}
