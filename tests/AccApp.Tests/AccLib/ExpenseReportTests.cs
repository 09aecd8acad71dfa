/*
 * Exercises device-side expense reports through DAExpenseReport: building headers with bodies and
 * details, computing body amounts and totals, saving and reading them back, and the business
 * errors raised. The helpers compose. Body builds one body with numbered details, Allowance
 * supplies the details for per-unit costs, and Apply saves a header through a temporary insert
 * followed by an update. Advance and Trip build the two report kinds on top of Apply. Each test
 * opens its own LocalDb, so Ids start fresh.
 */
using System;
using System.Linq;
using AccLib;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.AccLibTests
{
	/// <summary>
	/// 端末の経費申請 (DAExpenseReport): 仮払金申請と、それを参照する出張旅費精算。
	/// </summary>
	public class ExpenseReportTests
	{
		/// <summary>経費申請内容。value が null なら内容詳細から金額を計算する。</summary>
		static ExpenseReportBody Body(string bodyType, int order, object value, params (string Type, object Value)[] details)
		{
			// Header id 0 here because Apply assigns the real header Id later.
			var body = ExpenseReportTools.CreateDefaultBody(bodyType, 0, order);
			body.DetailList.AddRange(details.Select((d, i) =>
			{
				// Detail order numbers run from 1 in the order the details are given.
				var detail = ExpenseReportTools.CreateDefauultDetail(d.Type, 0, 0, i + 1);
				detail.Value = d.Value;
				return detail;
			}));
			// With a null value the amount is calculated from the details, and the calc error case
			// throws from here.
			body.Value = value ?? DAExpenseReport.CalcBodyMoney(bodyType, body.DetailList);
			return body;
		}

		/// <summary>
		/// countType names the quantity detail, DayCount or NightCount, so one helper serves both
		/// daily allowance and lodging.
		/// </summary>
		static (string, object)[] Allowance(string countType, decimal unitPrice, decimal count) =>
			new (string, object)[] { ("Date", (IntDate)20240510), ("UnitPrice", unitPrice), (countType, count), ("Remarks", "") };

		/// <summary>仮登録し、内容を付けて申請中として保存する。</summary>
		static ExpenseReportHeader Apply(LocalDb db, string type, Func<ExpenseReportHeader, decimal> total, params ExpenseReportBody[] bodies)
		{
			var da = new DAExpenseReport();
			da.CreateTableIfNeedWrapper(db.Scope);
			// The temporary insert gives the header its Id before bodies are attached.
			var header = da.InsertTemporary(db.Scope, type);
			header.State = ExpenseReportState.Unapproved;
			header.Date = header.FromDate = header.EndDate = (IntDate)20240510;
			header.Business = "大阪出張";
			header.BodyList.AddRange(bodies);
			// Bodies were built with id 0 and get the header's Id here.
			header.BodyList.ForEach(b => b.ExpenseReportId = header.Id);
			// Computed only after the bodies are attached, since the callback reads BodyList.
			header.TotalMoney = total(header);
			return da.UpdateWrapper(db.Scope, header, db.Comp, db.User, false);
		}

		/// <summary>
		/// Each amount becomes a separate SuspensePayments body, which is how the duplicate case
		/// gets two of them in one header.
		/// </summary>
		static ExpenseReportHeader Advance(LocalDb db, params decimal[] money) =>
			Apply(db, "SuspensePayments", h => 0, money.Select((m, i) => Body("SuspensePayments", i + 1, m)).ToArray());

		/// <summary>
		/// The total is computed against the advance: 14000 transport plus 3000 × 1.5 = 4500 daily
		/// allowance are taken off it.
		/// </summary>
		static ExpenseReportHeader Trip(LocalDb db, ExpenseReportHeader advance) =>
			Apply(db, "TravelingExpenses", h => DAExpenseReport.CalcTotalMoney(h.ExpenseReportType, h.BodyList, advance),
				Body("SuspensePaymentsId", 1, advance.Id),
				Body("TransportationCost", 2, null, ("Date", (IntDate)20240510), ("PlaceFrom", "東京"), ("PlaceThrough", ""), ("PlaceTo", "大阪"), ("Money", 14000m), ("Remarks", "")),
				Body("DailyAllowance", 3, null, Allowance("DayCount", 3000m, 1.5m)));

		[Fact]
		public void 内容と詳細の付いた申請を保存して合計金額とともに読む()
		{
			using (var db = new LocalDb())
			{
				// The advance's own total is computed with no referenced advance.
				var advance = Apply(db, "SuspensePayments", h => DAExpenseReport.CalcTotalMoney(h.ExpenseReportType, h.BodyList, null), Body("SuspensePayments", 1, 50000m));
				Trip(db, advance);

				var reports = new DAExpenseReport().SelectWrapper(db.Scope, false, "ORDER BY Id");
				// 仮払金 50000 - (交通費 14000 + 日当 3000×1.5 日) = 31500。仮払金申請は精算 (Id 2) から参照される
				Assert.Equal(new[] { "1:SuspensePayments:Unapproved:50000:2", "2:TravelingExpenses:Unapproved:31500:0" },
					reports.Select(h => $"{h.Id}:{h.ExpenseReportType}:{h.State}:{h.TotalMoney}:{h.RefExpenseReportHeaderId}"));
				Assert.Equal(new[] { "SuspensePaymentsId=1", "TransportationCost=14000", "DailyAllowance=4500" }, reports[1].BodyList.Select(b => $"{b.BodyType}={b.Value}"));
				Assert.Equal(new[] { "Date=2024/05/10", "UnitPrice=3000", "DayCount=1.5", "Remarks=" }, reports[1].BodyList[2].DetailList.Select(d => $"{d.ExpenseDetailType}={d.Value}"));
			}
		}

		[Theory]
		[InlineData("DailyAllowance", "DayCount", 3333, 1.5, 4999)]
		[InlineData("LodgingCost", "NightCount", 8000, 2, 16000)]
		public void 日当と宿泊費は単価と日数の積を切り捨てる(string bodyType, string countType, int unitPrice, double count, int expected)
		{
			// Truncation: 3333 × 1.5 = 4999.5 becomes 4999, while 8000 × 2 = 16000 is already
			// whole.
			Assert.Equal(expected, (decimal)Body(bodyType, 1, null, Allowance(countType, unitPrice, (decimal)count)).Value);
		}

		[Theory]
		[InlineData("missing", "指定された経費申請データが存在しません。")]
		[InlineData("duplicate", "重複不可となっている経費申請内容が重複しています。")]
		[InlineData("range", "指定された経費申請データの [仮払金額] の値に誤りがあります。")]
		[InlineData("reused", "参照先の仮払金申請データは、既に他の出張旅費精算データから使用されています。")]
		[InlineData("referenced", "出張旅費精算の申請内容から参照されているため、削除できません。")]
		[InlineData("calc", "計算に必要な内容詳細が含まれていません。")]
		public void 誤りと存在しない行と重複を伝える(string kind, string message)
		{
			using (var db = new LocalDb())
			{
				var da = new DAExpenseReport();
				var advance = Advance(db, 50000m);
				// missing deletes nonexistent Id 99; duplicate puts two advance bodies in one
				// header; range asks for one hundred million; reused builds a second trip on the
				// same advance; referenced deletes an advance a trip uses; the last gives daily
				// allowance a NightCount detail, so DayCount is absent.
				Action act = kind switch
				{
					"missing" => () => da.DeleteWrapper(db.Scope, 99),
					"duplicate" => () => Advance(db, 1000m, 2000m),
					"range" => () => Advance(db, 100000000m),
					"reused" => () => { Trip(db, advance); Trip(db, advance); },
					"referenced" => () => { Trip(db, advance); da.DeleteWrapper(db.Scope, advance.Id); },
					_ => () => Body("DailyAllowance", 1, null, Allowance("NightCount", 3000m, 1m)),
				};
				// StartsWith, because the thrown message may go on past the part checked.
				Assert.StartsWith(message, Assert.Throws<PcaBusinessException>(act).Message);
			}
		}
	}
}
