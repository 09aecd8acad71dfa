namespace AccLib
{
	/// <summary>
	/// 伝票番号モードenum
	/// </summary>
	public enum JournalNumberMode : short
	{
		/// <summary>0.伝票番号を使用しない</summary>
		NotUse,
		/// <summary>0.伝票番号を使用しない（別名）</summary>
		Hidden = NotUse,
		/// <summary>0.伝票番号を使用しない（別名）</summary>
		Nothing = NotUse,
		/// <summary>0.伝票番号を使用しない（別名）</summary>
		Sequential = NotUse,
		/// <summary>1.手動付番</summary>
		Manually = 1,
		/// <summary>2.年度通しの自動付番</summary>
		Yearly = 2,
		/// <summary>3.部門別の自動付番</summary>
		Sectorally = 3,
		/// <summary>4.部門別・年度通しの自動付番</summary>
		SectoralYearly = 4,
	}
}
