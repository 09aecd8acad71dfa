namespace AccLib
{
	/// <summary>
	/// 使用可能な科目を絞り込む条件（科目グループと貸借区分の組）です。
	/// </summary>
	public class KmkFilter
	{
		/// <summary>貸借区分（None は貸借を問いません）</summary>
		public DrCrMode DrCrMode { get; set; } = DrCrMode.None;

		/// <summary>科目グループ</summary>
		public KmkAttributeGroupType GroupType { get; set; }
	}
}
