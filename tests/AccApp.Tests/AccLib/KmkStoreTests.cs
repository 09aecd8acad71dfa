/*
 * Checks the device account master: MergeDiff applies a server change set and records its sync
 * counter, Select hides the name of a name-locked account, and Insert rejects an Id that already
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccLib;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.AccLibTests
{
	/// <summary>
	/// 端末の勘定科目マスター (DAKmk): 同期差分の取り込み、検索、削除。
	/// </summary>
	public class KmkStoreTests
	{
		[Fact]
		public void 差分の追加更新削除を取り込み検索し削除する()
		{
			using (var db = new LocalDb())
			{
				var da = new DAKmk();
				var diff = new DiffResult<Kmk>
				{
					// サーバーの更新ログ: 1 は削除、2 は更新 (消して入れ直す)、3 は追加
					EraseCriteriaList = new List<SyncLocalLog> { new SyncLocalLog { TableName = "Kmk", Criteria = "Id = 1" }, new SyncLocalLog { TableName = "Kmk", Criteria = "Id = 2" } },
					EntityList = new List<Kmk> { LocalDb.Kmk(2, "売上", 41110100, DrCrMode.Cr, 2), LocalDb.Kmk(3, "小口現金", 11110100, DrCrMode.Dr, 1) },
					SyncChangesList = new List<SyncChanges> { new SyncChanges { TableName = "Kmk", LastUpdateCount = 7, LastUpdateTime = new DateTime(2024, 5, 1) } },
				};
				// Account 2 is both erased and in EntityList, so it ends up as the new row, while
				// account 1 is only erased.
				da.MergeDiff(db.Scope, diff);

				var list = da.Select(db.Scope, LocalDb.UserId, "ORDER BY Id");
				Assert.Equal(new[] { "2:売上:Cr", "3:小口現金:Dr" }, list.Select(k => $"{k.Id}:{k.Name}:{k.DrCrMode}"));
				// The change record from the diff is stored, so its update count of 7 can be read
				// back.
				Assert.Equal(7, new DASyncChanges().Select(db.Scope, "WHERE TableName = 'Kmk'").Single().LastUpdateCount);

				da.Delete(db.Scope, 3);
				Assert.Equal(new[] { 2 }, da.Select(db.Scope, LocalDb.UserId).Select(k => k.Id));
			}
		}

		[Fact]
		public void 名前までロックされた科目は不明な勘定科目として返す()
		{
			using (var db = new LocalDb())
			{
				// A name lock on account 2 for area user 1, the LocalDb user.
				new DAMasterLock().Insert(db.Scope, new[] { new MasterLock { AreaUserId = 1, LockKmkId = 2, LockType = MasterLockType.Name } });

				var kmk = new DAKmk().Select(db.Scope, LocalDb.UserId, "AND Id = 2").Single();
				// Select swaps in a placeholder name for an account locked down to its name.
				Assert.Equal(("不明な勘定科目", MasterLockType.Name), (kmk.Name, kmk.MasterLockType));
			}
		}

		[Fact]
		public void 同じIdの科目は登録できない()
		{
			using (var db = new LocalDb())
			{
				// Id 1 already exists from LocalDb, so the insert throws.
				Assert.Throws<TORMETO.CloudLib.TormetoDAException>(() => new DAKmk().Insert(db.Scope, new[] { LocalDb.Kmk(1, "現金2", 11110100, DrCrMode.Dr, 1) }));
			}
		}
	}
}
