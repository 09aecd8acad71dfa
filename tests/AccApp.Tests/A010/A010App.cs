/*
 * Helpers for the cash-book entry tests. Open loads the main list, and Cloud writes a journal
 * straight into the server data area. Enter and TypeMoney walk through the input, calculator and
 * account-picker screens, and Unsent reads back the journals kept on the device. Each screen step
 * waits with Until for the expected ViewModel to be on top before going on.
 */
using System.Linq;
using AccLib;
using PCA.CloudLib;
using SharedUI;

namespace AccApp.Tests.A010Tests
{
	/// <summary>
	/// 出納帳入力のテストの操作。アラートは最初のボタン (削除の確認なら「削除」) で答える。
	/// </summary>
	public abstract class A010App : LoggedInApp
	{
		/// <summary>メニューと同じく出納帳の画面を開いて一覧を読み込む。</summary>
		protected static A010MainViewModel Open()
		{
			var main = Push<A010MainViewModel>(new A010MainPage());
			main.Init();
			return main;
		}

		/// <summary>クラウドにある現金の仕訳 (相手は売上高)。</summary>
		protected static void Cloud(int date, DrCrMode mode, decimal money, string summary)
		{
			// Goes around the screens, so the journal is already on the cloud when a test starts.
			// The date is an int such as 20240410 cast to IntDate, and counter account 80 is the
			// sales account, as the picker test shows.
			using (var scope = SqliteScope.NewForWrite())
			{
				new BCJournal().CreateFromTyobo(scope, PcaAppContext.Instance.Account, DataArea, new JournalBookEntry
				{
					Date = (IntDate)date, InputUserId = 1, MainDataDrCrMode = mode, Money = money, Summary = summary,
					MainBuId = 1, MainKmkId = 34, MainTaxClassId = 1, MatchBuId = 1, MatchKmkId = 80, MatchTaxClassId = 1,
				});
			}
		}

		/// <summary>新規入力で、金額を電卓で打ち、相手科目を参照で選んで保存する (0 なら金額、null なら科目を入れない)。</summary>
		internal static A010InputViewModel Enter(A010MainViewModel main, string money, string matchKmkName, string summary)
		{
			main.NewEntryCommand.Execute(null);
			var input = Shown<A010InputViewModel>();
			// The string "0" skips the calculator, which leaves the amount unset so the
			// missing-amount check can be reached.
			if (money != "0")
			{
				TypeMoney(input, money);
			}
			if (matchKmkName != null)
			{
				input.ShowMatchKmkRefCommand.Execute(null);
				var picker = Shown<A010RefKmkViewModel>();
				picker.SearchScope = 1; // すべて
				// The "all" scope lists five accounts. Single throws unless exactly one of them
				// has the given name.
				Until(() => picker.Items.Count == 5);
				picker.SelectedItem = picker.Items.Single(i => i.Entity.Name == matchKmkName);
			}
			// Picking an account closes the picker, so the summary and the save have to wait until
			// the input screen is back on top.
			Until(() => Shown<object>() == input);
			input.Summary = summary;
			input.SaveCommand.Execute(null);
			return input;
		}

		/// <summary>金額の欄を押し、電卓で打って確定する。</summary>
		protected static void TypeMoney(A010InputViewModel input, string money)
		{
			input.ShowInputMoneyCommand.Execute(null);
			Calculate(money);
			Until(() => Shown<object>() == input);
		}

		/// <summary>端末に保存された未転送の仕訳。</summary>
		protected static JournalBookEntry[] Unsent()
		{
			using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
			{
				var da = new DAJournalBookEntry();
				da.CreateTableIfNeed(scope);
				// Keeps only rows with ExistCloud = 0, which are the journals that have not yet
				// been transported.
				return da.Select(scope, "AND ExistCloud = 0").ToArray();
			}
		}
	}
}
