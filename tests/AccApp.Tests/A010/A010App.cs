using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AccApp.Tests.Server;
using AccApp.Tests.SharedUITests;
using AccLib;
using Android.App;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.A010Tests
{
	/// <summary>
	/// user1 がデータ領域にログインし、マスターを端末へ同期した状態 (メニューの「出納帳入力」を押す前)。
	/// 現金は出納帳に使える科目。アラートは最初のボタン (削除の確認なら「削除」) で答える。
	/// </summary>
	[Collection("Server")]
	public abstract class A010App : ServerDatabase
	{
		/// <summary>データ領域 (端末の永続 DB の名前に使える形)。</summary>
		protected const string DataArea = "p01v01c001acc0001";

		protected readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

		protected A010App()
		{
			this.Sql($"UPDATE KmkAttribute SET GroupType = 4504699407499280 WHERE LinkNumber = 11110100; ALTER SCHEMA area1 RENAME TO {DataArea};");
			SharedUIState.Reset(this.Alerts);
			AlertDialog.AlertAnswer = (title, message, buttons) =>
			{
				this.Alerts.Enqueue(message);
				return buttons[0];
			};
			var context = PcaAppContext.Instance;
			context.ContextByApp = ContextByApp.Instance;
			context.Account = new Account { CurrentAppId = "Acc10", SystemUserId = "user1", SystemUserPassword = StringTool.EncodeByTripleDES("pass1") };
			context.DataAreaInfo = new DataAreaInfo { Name = DataArea, IntegrationId = "i1", DataVersion = "3.8" };
			ContextByApp.Instance.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, DataArea, false);
			Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ContentPage());
		}

		/// <summary>メニューと同じく出納帳の画面を開いて一覧を読み込む。</summary>
		protected static A010MainViewModel Open()
		{
			var page = new A010MainPage();
			Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page).Wait();
			var main = (A010MainViewModel)page.BindingContext;
			main.Init();
			return main;
		}

		/// <summary>クラウドにある現金の仕訳 (相手は売上高)。</summary>
		protected static void Cloud(int date, DrCrMode mode, decimal money, string summary)
		{
			using (var scope = SqliteScope.NewForWrite())
			{
				new BCJournal().CreateFromTyobo(scope, PcaAppContext.Instance.Account, DataArea, new JournalBookEntry
				{
					Date = (IntDate)date, InputUserId = 1, MainDataDrCrMode = mode, Money = money, Summary = summary,
					MainBuId = 1, MainKmkId = 34, MainTaxClassId = 1, MatchBuId = 1, MatchKmkId = 80, MatchTaxClassId = 1,
				});
			}
		}

		/// <summary>いま最前面のモーダル (入力画面かダイアログ) の ViewModel。</summary>
		protected static T Shown<T>() where T : class
		{
			T viewModel = null;
			Until(() =>
			{
				var modal = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() as NavigationPage;
				var page = modal?.CurrentPage as ContentPage;
				return (viewModel = (page?.BindingContext ?? page?.Content?.BindingContext) as T) != null;
			});
			return viewModel;
		}

		/// <summary>新規入力で、金額を電卓で打ち、相手科目を参照で選んで保存する (0 なら金額、null なら科目を入れない)。</summary>
		protected static A010InputViewModel Enter(A010MainViewModel main, string money, string matchKmkName, string summary)
		{
			main.NewEntryCommand.Execute(null);
			var input = Shown<A010InputViewModel>();
			if (money != "0")
			{
				TypeMoney(input, money);
			}
			if (matchKmkName != null)
			{
				input.ShowMatchKmkRefCommand.Execute(null);
				var picker = Shown<A010RefKmkViewModel>();
				picker.SearchScope = 1; // すべて
				Until(() => picker.Items.Count == 5);
				picker.SelectedItem = picker.Items.Single(i => i.Entity.Name == matchKmkName);
			}
			Until(() => Shown<object>() == input);
			input.Summary = summary;
			input.SaveCommand.Execute(null);
			return input;
		}

		/// <summary>金額の欄を押し、電卓で打って確定する。</summary>
		protected static void TypeMoney(A010InputViewModel input, string money)
		{
			input.ShowInputMoneyCommand.Execute(null);
			var calculator = Shown<InputNumViewViewModel>();
			foreach (var key in money)
			{
				calculator.InputCommand.Execute(key.ToString());
			}
			calculator.EnterCommand.Execute(null);
			Until(() => Shown<object>() == input);
		}

		/// <summary>端末に保存された未転送の仕訳。</summary>
		protected static JournalBookEntry[] Unsent()
		{
			using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
			{
				var da = new DAJournalBookEntry();
				da.CreateTableIfNeed(scope);
				return da.Select(scope, "AND ExistCloud = 0").ToArray();
			}
		}

		protected static void Until(Func<bool> condition)
		{
			for (var wait = 0; !condition(); wait += 20)
			{
				Assert.True(wait < 10000, "待ちきれませんでした。");
				Thread.Sleep(20);
			}
		}
	}
}
