using System.Collections.Generic;

namespace AccLib
{
	/// <summary>
	/// テーブルごとの同期状況の確認結果です。
	/// </summary>
	public class SyncLocalResult
	{
		/// <summary>ローカルの同期情報</summary>
		public SyncLocal SyncLocal { get; set; }

		/// <summary>同期後に記録する同期情報</summary>
		public SyncChanges SyncChanges { get; set; }

		/// <summary>同期範囲</summary>
		public SyncRangeType SyncRangeType { get; set; }

		/// <summary>前回の同期以降の更新ログ</summary>
		public List<SyncLocalLog> SyncLocalLogList { get; } = new List<SyncLocalLog>();
	}
}
