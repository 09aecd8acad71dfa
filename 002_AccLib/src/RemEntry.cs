using System;

namespace AccLib
{
	/// <summary>
	/// 摘要の登録科目を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class RemEntry
	{
		/// <summary>[摘要ID]の値</summary>
		public int RemId { get; set; }

		/// <summary>[借方登録科目ID]の値</summary>
		public int EntryDrKmkId { get; set; }

		/// <summary>[貸方登録科目ID]の値</summary>
		public int EntryCrKmkId { get; set; }
	}
}
