/*
 * Tests of cash-book entry that act only through ViewModel commands and properties, as the screens
 * would. Each test seeds journals with Cloud or Enter and then waits with Until, because the list
 * updates after a command returns. Results are checked in the list rows, in the device's unsent
 * journals and, after transport, in the server tables through Sql.
 */
using System.Linq;
using AccLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.A010Tests
{
	/// <summary>
	/// 出納帳入力 (A010) を、画面と同じく ViewModel のコマンドとプロパティで操作する。
	/// </summary>
	public class A010Tests : A010App
	{
		[Fact]
		public void 選んだ月度の仕訳が前月からの残高を続けて並ぶ()
		{
			// The two April journals give running balances of 1000 and 1000 − 400 = 600. The May
			// journal is left out of the list that is first shown.
			Cloud(20240410, DrCrMode.Dr, 1000, "現金売上");
			Cloud(20240420, DrCrMode.Cr, 400, "返金");
			Cloud(20240515, DrCrMode.Dr, 3000, "五月売上");
			var main = Open();
			var list = main.ListViewModel;
			Assert.Equal(new[] { "現金売上:入金:1000", "返金:出金:600" }, list.Items.Select(i => $"{i.Summary}:{i.ModeText}:{i.Entity.ZanMoney}"));

			main.ShowMonthRangeCommand.Execute(null);
			var months = Shown<A010MonthRangeViewModel>();
			// Index 1 is the following month. Its single row starts from April's 600, so its
			// balance is 600 + 3000 = 3600.
			months.SelectedItem = months.MonthRanges[1];
			Until(() => list.Items.Count == 1 && list.Items[0].Summary == "五月売上");
			Assert.Equal(3600m, list.Items[0].Entity.ZanMoney);
			Assert.Equal("前残 600 円  借方 3,000 円  貸方 0 円", list.TotalText);
		}

		[Fact]
		public void 新規入力した仕訳が未転送として残高付きで一覧に出る()
		{
			Cloud(20240410, DrCrMode.Dr, 1000, "現金売上");
			var main = Open();
			Enter(main, "1500", "売上高", "小口売上");
			var items = main.ListViewModel.Items;
			Until(() => items.Count == 2);
			// The new journal is dated April 1 (the transport test finds that date on the server),
			// so it comes first, is marked unsent and carries 1500. The April 10 cloud journal
			// follows with number 6 and 1500 + 1000 = 2500.
			Assert.Equal(new[] { "小口売上:未転送:売上高:1500", "現金売上:6:売上高:2500" }, items.Select(i => $"{i.Summary}:{i.Number}:{i.MatchKmkName}:{i.Entity.ZanMoney}"));
			Until(() => main.ListViewModel.TotalText == "前残 0 円  借方 2,500 円  貸方 0 円");
			Assert.Empty(this.Alerts);
		}

		[Theory]
		[InlineData("0", "売上高", "金額が設定されていません。")]
		[InlineData("1500", null, "相手科目が設定されていません。")]
		public void 金額か相手科目のない仕訳は保存されない(string money, string matchKmkName, string message)
		{
			var main = Open();
			// Enter skips the calculator for "0" and skips the picker for null. The refused save
			// leaves the input screen on top and writes nothing to the device.
			var input = Enter(main, money, matchKmkName, "未完成");
			Until(() => this.Alerts.Contains(message));
			Assert.Same(input, Shown<object>());
			Assert.Empty(Unsent());
		}

		[Fact]
		public void 明細から編集した金額で一覧の残高が変わる()
		{
			var main = OpenDetail(out var detail);
			detail.ModifyCommand.Execute(null);
			var input = Shown<A010InputViewModel>();
			// Saves right after the calculator closes. The list balance, the detail text and the
			// stored row then all show 2000.
			TypeMoney(input, "2000");
			input.SaveCommand.Execute(null);
			Until(() => main.ListViewModel.Items.Single().Entity.ZanMoney == 2000);
			Assert.Equal("2,000円", detail.Money);
			Assert.Equal(2000m, Unsent().Single().Money);
		}

		[Fact]
		public void 明細から削除すると一覧と端末から消える()
		{
			var main = OpenDetail(out var detail);
			detail.DeleteCommand.Execute(null);
			Until(() => main.ListViewModel.Items.Count == 0);
			// The confirmation is answered with its first button, Delete, so exactly one alert
			// appears and the row is removed.
			Assert.Equal(new[] { "削除しますか？" }, this.Alerts);
			Assert.Empty(Unsent());
		}

		[Fact]
		public void 転送した仕訳がサーバーの伝票になり一覧で番号が付く()
		{
			var main = Open();
			Enter(main, "1500", "売上高", "小口売上");
			Until(() => main.ListViewModel.Items.Count == 1);
			main.TransportCommand.Execute(null);
			Until(() => main.ListViewModel.Items.Count == 1 && main.ListViewModel.Items[0].Entity.ExistCloud);
			// Number 6 is the same number the cloud-seeded journal shows in the new-entry test.
			Assert.Equal("6", main.ListViewModel.Items[0].Number);
			Assert.Empty(Unsent());
			var headerId = this.Sql($"SELECT Id FROM {DataArea}.JournalHeader WHERE Number = 6 AND Date = 20240401");
			// string_agg ordered by DrCrMode gives one line per account: 34 with mode 0 and 80
			// with mode 1, each for 1500.
			Assert.Equal("34:0:1500 80:1:1500", this.Sql($"SELECT string_agg(KmkId || ':' || DrCrMode || ':' || Money, ' ' ORDER BY DrCrMode) FROM {DataArea}.JournalData WHERE JournalHeaderId = {headerId}"));
		}

		[Fact]
		public void 出納帳入力を表示だけできる利用者の転送は拒否され仕訳に理由が残る()
		{
			const string message = "出納帳入力(スマートデバイスオプション) の実行権限がありません。転送できません。";
			var main = Open();
			Enter(main, "1500", "売上高", "小口売上");
			Until(() => main.ListViewModel.Items.Count == 1);
			// Setting every permission row to view makes the server refuse the transport. No
			// header is written, and the unsent journal keeps the refusal message.
			this.Sql($"UPDATE {DataArea}.Common_App_ProgramLevelPerm SET Level = 'view'");
			main.TransportCommand.Execute(null);
			Until(() => this.Alerts.Contains(message));
			// COUNT(*) comes back as a bigint, hence 0L.
			Assert.Equal(0L, this.Sql($"SELECT COUNT(*) FROM {DataArea}.JournalHeader"));
			Assert.Equal(message, Unsent().Single().ErrorMessage);
		}

		[Fact]
		public void 一覧の行は仕訳のセルで科目表示を切り替えると行の高さとともに作り直される()
		{
			var main = Open();
			var list = ((StackLayout)((DialogHostPage)main.View).MainContent).Children.OfType<A010ListView>().Single();
			var template = list.ItemTemplate;
			var height = list.RowHeight;
			Assert.IsType<JournalCell>(template.CreateContent());

			main.ShowSettingCommand.Execute(null);
			var setting = Shown<A010SettingViewModel>();
			setting.IsShowKmk = true;
			// This is checked without Until. Turning on account display must already have raised
			// the row height and put in a new template that still builds JournalCell.
			Assert.True(list.RowHeight > height);
			Assert.NotSame(template, list.ItemTemplate);
			Assert.IsType<JournalCell>(list.ItemTemplate.CreateContent());
			setting.IsShowKmk = false;
			Assert.Equal(height, list.RowHeight);
		}

		[Fact]
		public void 科目の参照はコード順に科目を並べ行の科目を引く()
		{
			// The ViewModel is built without navigation. The RefPage only receives it as binding
			// context before Initialize, and scope 1 lists all five accounts in code order.
			var picker = new A010RefKmkViewModel(DrCrMode.Dr, false);
			new RefPage { BindingContext = picker };
			picker.Initialize();
			picker.SearchScope = 1; // すべて
			Until(() => picker.Items.Count == 5);
			Assert.Equal(new[] { "現金", "仮払消費税等", "仮受消費税等", "売上高", "諸口" }, picker.Items.Select(i => i.Entity.Name));
			// Row 3 is the sales account (売上高), with Id 80, which Cloud uses as the counter
			// account.
			Assert.Equal(80, ((Kmk)picker.GetEntity(3)).Id);
		}

		/// <summary>1,500 円の仕訳を入力し、一覧で選んで明細を開く。</summary>
		private A010MainViewModel OpenDetail(out A010DetailViewModel detail)
		{
			var main = Open();
			Enter(main, "1500", "売上高", "小口売上");
			Until(() => main.ListViewModel.Items.Count == 1);
			main.SelectedItem = main.ListViewModel.Items[0];
			A010DetailViewModel shown = null;
			// Selecting a row opens the detail page. The ViewModel goes through a local because a
			// lambda cannot capture an out parameter.
			Until(() => (shown = ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage.BindingContext as A010DetailViewModel) != null);
			detail = shown;
			return main;
		}
	}
}
