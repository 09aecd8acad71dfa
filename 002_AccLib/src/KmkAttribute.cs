using System;

namespace AccLib
{
	/// <summary>
	/// 科目属性を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class KmkAttribute
	{
		/// <summary>[科目属性ID]の値</summary>
		public int Id { get; set; }

		/// <summary>[科目属性リンク番号]の値</summary>
		public int LinkNumber { get; set; }

		/// <summary>[属性値]の値</summary>
		public long GroupType { get; set; }

		/// <summary>[データパターン]の値</summary>
		public int Pattern { get; set; }

		/// <summary>[更新時間]の値</summary>
		public DateTime UpdateTime { get; set; }
	}
}
