using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccLib;
using Npgsql;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.Server
{
	/// <summary>
	/// AccLib のコードをサーバーの代役 (PostgreSQL) に向けて動かす。
	/// </summary>
	[Collection("Server")]
	public class ServerTests : ServerDatabase
	{
		[Fact]
		public void 勘定科目がサーバーから端末のSQLiteへ同期される()
		{
			// Seeds the server's sync counter at 7 so the first SyncKmk has a baseline to load
			// from.
			this.Sql("INSERT INTO Common_Unit_SyncLocal VALUES ('Kmk', 7, 1, '2024-05-01 10:00:00')");
			SyncKmk();
			// サーバーで科目を 1 つ変えると、更新ログの条件の行だけが取り込まれる
			this.Sql("UPDATE Kmk SET Name = '小口現金', UpdateTime = '2024-06-01 10:00:00' WHERE Id = 34;"
				+ "UPDATE Common_Unit_SyncLocal SET UpdateCount = 8, UpdateTime = '2024-06-01 10:00:00';"
				+ "INSERT INTO Common_Unit_SyncLocalLog VALUES ('Kmk', 2, 'Id = 34', '2024-06-01 10:00:00')");
			// Only Id 34 comes back because the second sync applies just the rows named by the log
			// condition.
			Assert.Equal(new[] { 34 }, SyncKmk());
			using (var scope = SqliteScope.NewForRead())
			{
				Assert.Equal("小口現金", scope.ExecuteScalar("SELECT Name FROM Kmk WHERE Id = 34"));
				Assert.Equal(1L, scope.ExecuteScalar("SELECT DrCrMode FROM Kmk WHERE Id = 80"));
				// The table still has five rows, so the second sync merged one row instead of
				// replacing the table.
				Assert.Equal(5L, scope.ExecuteScalar("SELECT COUNT(*) FROM Kmk"));
				// The local sync record now holds the server's new count of 8, so a later sync
				// starts after this change.
				Assert.Equal(8L, scope.ExecuteScalar("SELECT LastUpdateCount FROM SyncChanges WHERE TableName = 'Kmk'"));
			}
		}

		[Fact]
		public void キャッシュフロー項目がまだないデータ領域もマスターを同期できる()
		{
			// With the server table empty, SyncMasters must still succeed and leave an empty local
			// table behind.
			this.Sql("DELETE FROM CashFlowItem");
			using (var scope = SqliteScope.NewForWrite())
			{
				SyncMasters(scope);
				Assert.Equal(0L, scope.ExecuteScalar("SELECT COUNT(*) FROM CashFlowItem"));
			}
		}

		[Fact]
		public void 伝票登録中の同期ロックの一意制約違反は登録中のメッセージになる()
		{
			using (var scope = SqliteScope.NewForWrite())
			{
				SyncMasters(scope);
				scope.CommitIfNeed();
			}
			// ほかの利用者が伝票を登録中 (同期ロックの行をまだコミットしていない)
			using (var other = new NpgsqlConnection(ConnectionString + ";Search Path=" + Area))
			{
				other.Open();
				var tx = other.BeginTransaction();
				// Left uncommitted, this row holds a row lock that the transfer's own insert of
				// the same key has to wait on.
				new NpgsqlCommand("INSERT INTO Common_Unit_SyncLock VALUES ('Acc10Unit', 'Journal', now())", other, tx).ExecuteNonQuery();
				var transfer = Task.Run(() =>
				{
					using (var scope = SqliteScope.NewForWrite())
					{
						new BCJournal().CreateFromTyobo(scope, Account("user1", "pass1"), Area, CashSale());
					}
				});
				// 転送が同じ行の INSERT で待つのを見てからコミットする
				while (!transfer.IsCompleted && (long)this.Sql("SELECT COUNT(*) FROM pg_stat_activity WHERE wait_event_type = 'Lock' AND query LIKE '%Common_Unit_SyncLock%'") == 0)
				{
					// The loop ends once pg_stat_activity shows a session waiting on a lock with a
					// query that mentions the sync-lock table. It also ends if the transfer
					// finished early, so the test cannot spin forever.
					Thread.Sleep(50);
				}
				// Committing while the transfer waits makes its insert fail on the unique key
				// instead of succeeding.
				tx.Commit();
				var ex = Assert.ThrowsAny<PcaException>(() => transfer.GetAwaiter().GetResult());
				Assert.Equal("他のユーザーが伝票を登録中です。\nしばらく待ってから、実行してください。", ex.Message);
			}
			// The failed transfer left no journal header on the server.
			Assert.Equal(0L, this.Sql("SELECT COUNT(*) FROM JournalHeader"));
		}

		/// <summary>勘定科目を同期し、取り込んだ科目の Id を返す。</summary>
		private static int[] SyncKmk()
		{
			using (var scope = SqliteScope.NewForWrite())
			{
				// Single() expects exactly one sync entry, because only "Kmk" is requested.
				var result = new BCSyncLocal().Find(scope, ExecuteTargetSpecify.DataArea, Area, new List<string> { "Kmk" }).Single();
				var diff = new BCKmk().FindDiff(ExecuteTargetSpecify.DataArea, Area, result);
				// The local table is created before merging, so the first call works on an empty
				// device store.
				new DAKmk().CreateTableIfNeed(scope);
				new DAKmk().MergeDiff(scope, diff);
				scope.CommitIfNeed();
				// The returned Ids are the rows the server sent in the diff, not every row in the
				// local table.
				return diff.EntityList.Select(k => k.Id).ToArray();
			}
		}

		private static Account Account(string systemUserId, string password)
		{
			// The password is stored in encoded form, not as the plain text passed in.
			return new Account { CurrentAppId = "Acc10", SystemUserId = systemUserId, SystemUserPassword = StringTool.EncodeByTripleDES(password) };
		}

		/// <summary>4 月 15 日、現金売上 1,000 円 (現金 / 売上高)。</summary>
		private static JournalBookEntry CashSale()
		{
			// The cash account (34) is debited and sales (80) is credited for 1,000 on 2024-04-15,
			// with department 1 and tax class 1 on both sides.
			return new JournalBookEntry
			{
				Date = (IntDate)20240415,
				InputUserId = 1,
				MainDataDrCrMode = DrCrMode.Dr,
				MainBuId = 1,
				MainKmkId = 34,
				MainTaxClassId = 1,
				MatchBuId = 1,
				MatchKmkId = 80,
				MatchTaxClassId = 1,
				Money = 1000m,
				Summary = "現金売上",
			};
		}
	}
}
