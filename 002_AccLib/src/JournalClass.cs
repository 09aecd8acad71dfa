namespace AccLib
{
	/// <summary>
	/// 仕訳区分enum
	/// </summary>
	public enum JournalClass : short
	{
		/// <summary>0.期首残高</summary>
		Zan,
		/// <summary>1.月初</summary>
		Begin,
		/// <summary>2.月次</summary>
		Normal,
		/// <summary>3.決算整理１次</summary>
		Close1,
		/// <summary>4.決算整理２次</summary>
		Close2,
		/// <summary>5.決算整理３次</summary>
		Close3,
	}
}
