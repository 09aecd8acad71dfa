using System;

namespace AccLib
{
	/// <summary>
	/// 月度範囲を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class MonthRange
	{
		/// <summary>[月度範囲ID]の値</summary>
		public int Id { get; set; }

		/// <summary>[月度]の値</summary>
		public int Month { get; set; }

		/// <summary>[開始日付]の値</summary>
		public IntDate FromDate { get; set; }

		/// <summary>[終了日付]の値</summary>
		public IntDate ToDate { get; set; }

		/// <summary>[状態]の値</summary>
		public bool State { get; set; }

		/// <summary>[並び順]の値</summary>
		public int OrderNumber { get; set; }
	}
}
