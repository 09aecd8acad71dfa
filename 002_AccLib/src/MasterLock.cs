using System;

namespace AccLib
{
	/// <summary>
	/// マスターロックを表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class MasterLock
	{
		/// <summary>[エリアユーザーID]の値</summary>
		public int AreaUserId { get; set; }

		/// <summary>[ロック対象科目ID]の値（0:科目のロックではない）</summary>
		public int LockKmkId { get; set; }

		/// <summary>[ロック対象部門ID]の値（0:部門のロックではない）</summary>
		public int LockBuId { get; set; }

		/// <summary>[ロック種別]の値</summary>
		public MasterLockType LockType { get; set; }

		/// <summary>[更新時間]の値</summary>
		public DateTime UpdateTime { get; set; }
	}
}
