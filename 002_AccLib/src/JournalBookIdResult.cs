using System.Collections.Generic;

namespace AccLib
{
	/// <summary>
	/// 出納帳の行ID検索の結果（行IDの一覧と前残・発生額）です。
	/// </summary>
	public class JournalBookIdResult
	{
		/// <summary>行IDの一覧</summary>
		public List<JournalBookId> JorunalBookIdList { get; } = new List<JournalBookId>();

		/// <summary>前残高</summary>
		public decimal ZenZanMoney { get; set; }

		/// <summary>借方発生額</summary>
		public decimal DrOccurMoney { get; set; }

		/// <summary>貸方発生額</summary>
		public decimal CrOccurMoney { get; set; }
	}
}
