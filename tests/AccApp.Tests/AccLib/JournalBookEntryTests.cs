/*
 * Checks device cash-book rows: CheckSafe validation against the LocalDb masters, Insert with
 * automatic numbering, and the running balance BCJournal sets from the previous row. CashSale
 * builds a registered cash sale of 1,100 on the debit side of cash, and tests adjust its
 * direction, state, amount, date or account as needed. Balances are set before Insert, so a stored
 * row's ZanMoney is whatever was computed beforehand.
 */
using System.Collections.Generic;
using System.Linq;
using AccLib;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.AccLibTests
{
	/// <summary>
	/// 端末の出納帳 (DAJournalBookEntry): 入力の検査、行の保存と残高。自分科目は現金 (1)。
	/// </summary>
	public class JournalBookEntryTests
	{
		/// <summary>現金売上 (自分: 現金 借方 対象外、相手: 売上高 課税売上10% 内税)。</summary>
		static JournalBookEntry CashSale(int date = 20240510, decimal money = 1100, int mainKmkId = 1) => new JournalBookEntry
		{
			Date = (IntDate)date, State = JournalState.Registered, MainDataDrCrMode = DrCrMode.Dr, MainKmkId = mainKmkId, MainTaxClassId = 1,
			MatchKmkId = 2, MatchTaxClassId = 2, MatchTaxCalcMode = TaxCalcMode.Internal, MatchTaxMoney = 100, Money = money,
		};

		[Fact]
		public void 検査した行を前行の残高に続けて保存し並び順で読む()
		{
			using (var db = new LocalDb())
			{
				var da = new DAJournalBookEntry();
				// The cash account's debit-normal direction decides whether a row adds to or
				// subtracts from the balance.
				var cash = new DAKmk().Select(db.Scope, LocalDb.UserId, "AND Id = 1").Single();
				// 前残 (LocalId -1) とクラウドから取得済みの行 (LocalId 10)
				var zenzan = new JournalBookEntry { LocalId = -1, ExistCloud = true, Date = (IntDate)20240401, MainKmkId = 1, ZanMoney = 10000 };
				var cloud = CashSale(20240505);
				cloud.LocalId = cloud.OrderNumber = 10;
				cloud.ExistCloud = true;
				da.Insert(db.Scope, new[] { zenzan });
				// The cloud row's balance starts from the opening balance: 10000 + 1100 = 11100.
				BCJournal.SetNewJournalBookEntryZan(cash, cloud, da.SelectZenzan(db.Scope));
				da.Insert(db.Scope, new[] { cloud });

				// 新しい支払の行: 検査して、直前の行の残高から計算し、ローカル ID と並び順を採番して保存する
				var payment = CashSale(20240510, 500);
				// A credit reduces cash: 11100 - 500 = 10600.
				payment.MainDataDrCrMode = DrCrMode.Cr;
				da.CheckSafe(db.Scope, payment, LocalDb.UserId);
				BCJournal.SetNewJournalBookEntryZan(cash, payment, cloud.ZanMoney);
				// Automatic numbering gives 11, following the existing 10, as both id and order
				// number.
				var ids = da.Insert(db.Scope, new[] { payment }, autoNumbering: true);

				Assert.Equal((11, 11), (ids.Single().MainJournalDataId, ids.Single().OrderNumber));
				var rows = da.Select(db.Scope, "ORDER BY OrderNumber");
				Assert.Equal(new[] { "-1:True:10000", "10:True:11100", "11:False:10600" }, rows.Select(r => $"{r.LocalId}:{r.ExistCloud}:{r.ZanMoney}"));
				Assert.Equal(10000m, da.SelectZenzan(db.Scope));
				// The opening-balance row (LocalId -1) is not among the ids.
				Assert.Equal(new[] { 10, 11 }, da.SelectIdList(db.Scope, "ORDER BY OrderNumber").Select(i => i.MainJournalDataId));
			}
		}

		[Theory]
		[InlineData(DrCrMode.Dr, TaxCalcMode.External, JournalState.Registered, 6000)]
		[InlineData(DrCrMode.Dr, TaxCalcMode.Internal, JournalState.Registered, 6100)]
		[InlineData(DrCrMode.Cr, TaxCalcMode.External, JournalState.Registered, 4000)]
		[InlineData(DrCrMode.Cr, TaxCalcMode.Internal, JournalState.Registered, 3900)]
		[InlineData(DrCrMode.Dr, TaxCalcMode.External, JournalState.Temporary, 5000)]
		public void 残高は貸借と税込と状態で増減する(DrCrMode drCrMode, TaxCalcMode taxCalcMode, JournalState state, int expected)
		{
			// From 5000 with amount 1000 and tax 100, a debit on the debit-normal cash account
			// adds and a credit subtracts; the 100 tax moves the balance only with Internal, and a
			// temporary row leaves 5000 unchanged.
			var entry = new JournalBookEntry { MainDataDrCrMode = drCrMode, MainTaxCalcMode = taxCalcMode, State = state, Money = 1000, MainTaxMoney = 100 };
			BCJournal.SetNewJournalBookEntryZan(LocalDb.Kmk(1, "現金", 11110100, DrCrMode.Dr, 1), entry, 5000);
			Assert.Equal(expected, entry.ZanMoney);
		}

		[Fact]
		public void 下の行から戻す残高は仮登録の行の金額を引かない()
		{
			var above = CashSale();
			var temporary = CashSale();
			temporary.State = JournalState.Temporary;
			temporary.ZanMoney = 5000;
			// Rows above take their balance from the temporary row's own balance; 5000 means the
			// temporary row's amount was not taken off.
			BCJournal.SetJournalBookEntryZan(LocalDb.Kmk(1, "現金", 11110100, DrCrMode.Dr, 1), new List<JournalBookEntry> { above }, temporary);
			Assert.Equal(5000m, above.ZanMoney);
		}

		[Fact]
		public void 列を足す前に保存した会社情報と行も読める()
		{
			using (var db = new LocalDb())
			{
				var da = new DAJournalBookEntry();
				da.Insert(db.Scope, new[] { CashSale() });
				// 古い版の端末の行は、後から ALTER TABLE で足した列が NULL のまま
				db.Scope.ExecuteNonQuery("UPDATE Comp SET JournalLockJournalClass = NULL; UPDATE JournalBookEntry SET Acquired = NULL");
				// A NULL lock class reads back as Close3, and a NULL Acquired reads as false.
				Assert.Equal(JournalClass.Close3, new DAComp().Select(db.Scope).Single().JournalLockJournalClass);
				Assert.False(da.Select(db.Scope).Single().Acquired);
			}
		}

		[Theory]
		[InlineData(20240510, 0L, 1, "金額が設定されていません。")]
		[InlineData(20240510, 1000000000000L, 1, "指定した仕訳に誤りがあります。")]
		[InlineData(20240510, 1100L, 99, "指定された自分科目は存在しません。")]
		[InlineData(20250401, 1100L, 1, "取引日付に会計期間外の日付が指定されています。")]
		[InlineData(20240430, 1100L, 1, "取引日付に仕訳締切日付 '2024/04/30 決算整理３次' 以前が指定されています。")]
		public void 検査は誤りを伝える(int date, long money, int mainKmkId, string message)
		{
			using (var db = new LocalDb())
			{
				// Cases: zero amount, an amount too large, account 99 absent from LocalDb, a date
				// after the period end, and the lock date itself, which counts as on or before it.
				var e = Assert.Throws<PcaBusinessException>(() => new DAJournalBookEntry().CheckSafe(db.Scope, CashSale(date, money, mainKmkId), LocalDb.UserId));
				Assert.Equal(message, e.Message);
			}
		}
	}
}
