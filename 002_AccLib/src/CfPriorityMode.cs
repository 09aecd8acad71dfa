namespace AccLib
{
	/// <summary>
	/// CF優先モードenum
	/// </summary>
	public enum CfPriorityMode : short
	{
		/// <summary>0.科目優先</summary>
		Kmk,
		/// <summary>1.補助優先</summary>
		Hojo,
	}
}
