namespace AccLib
{
	/// <summary>
	/// 部門管理モードenum
	/// </summary>
	public enum BuManageMode : short
	{
		/// <summary>0.部門管理しない</summary>
		None,
		/// <summary>0.部門管理しない（別名）</summary>
		NoBuManage = None,
		/// <summary>0.部門管理しない（別名）</summary>
		NotManage = None,
		/// <summary>0.部門管理しない（別名）</summary>
		NotUse = None,
		/// <summary>0.部門管理しない（別名）</summary>
		OFF = None,
		/// <summary>0.部門管理しない（別名）</summary>
		UseNoneManage = None,
		/// <summary>1.全科目で部門管理</summary>
		AllKmk = 1,
		/// <summary>1.全科目で部門管理（別名）</summary>
		AllKmkManage = AllKmk,
		/// <summary>1.全科目で部門管理（別名）</summary>
		UserNamed = AllKmk,
		/// <summary>2.損益科目のみ部門管理</summary>
		PLKmk = 2,
	}
}
