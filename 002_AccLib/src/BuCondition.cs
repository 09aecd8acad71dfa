using System.Collections.Generic;

namespace AccLib
{
	/// <summary>
	/// AccLib.Bu取得に関する条件を表現する、項目の集まりです。
	/// </summary>
	public class BuCondition
	{
		/// <summary>
		///	部門のIDを表現するオブジェクトです。
		///	</summary>
		public List<int> IdList { get; set; }
		/// <summary>
		///	共通部門情報も取得を行うかを表現するオブジェクトです。
		///	</summary>
		public bool IsGetWithCommonBu { get; set; }
	}
}
