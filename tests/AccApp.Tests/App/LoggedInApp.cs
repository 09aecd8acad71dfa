/*
 * Base for UI tests. ServerDatabase has already rebuilt and seeded the server; this constructor
 * then adds test-specific seed SQL, renames the area schema, hooks alerts, sets the app context
 * for user1 and syncs masters. It leaves a NavigationPage as the main page. Push, Shown, Calculate
 * and Until let tests open pages and wait for background work by polling. The Server collection
 * keeps these tests from running in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AccApp.Tests.Server;
using AccApp.Tests.SharedUITests;
using Android.App;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests
{
	/// <summary>
	/// user1 がデータ領域にログインし、マスターを端末へ同期した状態 (メニューで機能を選ぶ前)。
	/// 現金は出納帳と申請に使える科目。アラートとアクションシートは Choose が選ぶ (既定は最初の選択肢)。
	/// </summary>
	[Collection("Server")]
	public abstract class LoggedInApp : ServerDatabase
	{
		/// <summary>データ領域 (端末の永続 DB の名前に使える形)。</summary>
		protected const string DataArea = "p01v01c001acc0001";

		/// <summary>
		/// Every alert message, in order of appearance; tests check both its contents and its
		/// sequence.
		/// </summary>
		protected readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

		/// <summary>
		/// Answers with the first choice unless a test replaces it to pick a specific option.
		/// </summary>
		protected Func<string[], string> Choose = choices => choices[0];

		/// <param name="seedSql">同期の前にサーバーへ加える行</param>
		protected LoggedInApp(string seedSql = "")
		{
			// seedSql goes first so it runs while the schema is still area1; the rename then gives
			// the schema the DataArea name the app context uses.
			this.Sql($"{seedSql}UPDATE KmkAttribute SET GroupType = 4504699407499280 WHERE LinkNumber = 11110100; ALTER SCHEMA area1 RENAME TO {DataArea};");
			// Reset with this test's queue, so alerts from earlier tests don't leak in.
			SharedUIState.Reset(this.Alerts);
			// Records each alert's message and answers with Choose.
			AlertDialog.AlertAnswer = (title, message, choices) =>
			{
				this.Alerts.Enqueue(message);
				return this.Choose(choices);
			};
			var context = PcaAppContext.Instance;
			context.ContextByApp = ContextByApp.Instance;
			context.Account = new Account { CurrentAppId = "Acc10", SystemUserId = "user1", SystemUserPassword = StringTool.EncodeByTripleDES("pass1") };
			context.DataAreaInfo = new DataAreaInfo { Name = DataArea, IntegrationId = "i1", DataVersion = "3.8" };
			// Runs after the context is set, since the sync reads the account and data area from
			// it.
			ContextByApp.Instance.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, DataArea, false);
			// A blank page under a NavigationPage, because Push and Shown both cast MainPage to
			// NavigationPage.
			Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ContentPage());
		}

		/// <summary>メニューと同じく機能の画面を開く。</summary>
		protected static TViewModel Push<TViewModel>(Page page)
		{
			// Wait blocks until the push completes, so the page is on top when its view model is
			// returned.
			Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page).Wait();
			return (TViewModel)page.BindingContext;
		}

		/// <summary>いま出ている電卓で打って確定する。</summary>
		protected static void Calculate(string money)
		{
			var calculator = Shown<InputNumViewViewModel>();
			// Each character is one key press, e.g. "14000" gives five presses before Enter.
			foreach (var key in money)
			{
				calculator.InputCommand.Execute(key.ToString());
			}
			calculator.EnterCommand.Execute(null);
		}

		/// <summary>いま最前面の画面 (モーダルかナビゲーションの先頭) の ViewModel。</summary>
		protected static T Shown<T>() where T : class
		{
			T viewModel = null;
			Until(() =>
			{
				var root = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
				// Uses the top modal page if it is a NavigationPage, otherwise the main
				// navigation, and takes its CurrentPage.
				var page = ((root.Navigation.ModalStack.LastOrDefault() as NavigationPage) ?? root).CurrentPage;
				// Falls back to the content's BindingContext when the page has none; with T as
				// object any view model matches.
				return (viewModel = (page.BindingContext ?? (page as ContentPage)?.Content?.BindingContext) as T) != null;
			});
			return viewModel;
		}

		protected static void Until(Func<bool> condition)
		{
			// Checks every 20 ms and fails once 10000 ms of sleeping has passed, about 500 checks;
			// time spent inside the condition is not counted.
			for (var wait = 0; !condition(); wait += 20)
			{
				Assert.True(wait < 10000, "待ちきれませんでした。");
				Thread.Sleep(20);
			}
		}
	}
}
