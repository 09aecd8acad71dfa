using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using AccApp.Tests.Server;
using AccApp.Tests.SharedUITests;
using Android.App;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.A020Tests
{
	/// <summary>
	/// user1 (出張旅費精算 A210 を実行できる) がデータ領域にログインし、マスターを端末へ同期した状態。
	/// 仮払金 (リンク番号 11150090) と現金が申請に使える科目。アラートとアクションシートは Choose が選ぶ (既定は最初の選択肢)。
	/// </summary>
	[Collection("Server")]
	public abstract class A020App : ServerDatabase
	{
		/// <summary>データ領域 (端末の永続 DB の名前に使える形)。</summary>
		protected const string DataArea = "p01v01c001acc0001";

		protected readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

		protected Func<string[], string> Choose = choices => choices[0];

		protected A020App()
		{
			this.Sql("INSERT INTO KmkAttribute VALUES (6, 11150090, 0, 1, '2024-04-01 09:00:00');"
				+ "INSERT INTO Kmk VALUES (70, 11150090, '160', '仮払金', 'ｶﾘﾊﾞﾗｲｷﾝ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00');"
				+ "INSERT INTO Common_App_ProgramLevelPerm VALUES ('user1', 'A210');"
				+ $"UPDATE KmkAttribute SET GroupType = 4504699407499280 WHERE LinkNumber = 11110100; ALTER SCHEMA area1 RENAME TO {DataArea};");
			SharedUIState.Reset(this.Alerts);
			AlertDialog.AlertAnswer = (title, message, choices) =>
			{
				this.Alerts.Enqueue(message);
				return this.Choose(choices);
			};
			var context = PcaAppContext.Instance;
			context.ContextByApp = ContextByApp.Instance;
			context.Account = new Account { CurrentAppId = "Acc10", SystemUserId = "user1", SystemUserPassword = StringTool.EncodeByTripleDES("pass1") };
			context.DataAreaInfo = new DataAreaInfo { Name = DataArea, IntegrationId = "i1", DataVersion = "3.8" };
			ContextByApp.Instance.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, DataArea, false);
			Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ContentPage());
		}

		/// <summary>サーバーのデータ領域で SQL を実行し、最初の列の値を返す。</summary>
		protected object Server(string sql) => this.Sql($"SET search_path TO {DataArea}; {sql}");

		/// <summary>メニューと同じく出張旅費精算の一覧を開いて読み込む。</summary>
		protected static A020MainListViewModel Open()
		{
			var page = new A020MainListPage();
			Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page).Wait();
			var main = (A020MainListViewModel)page.BindingContext;
			main.Init();
			Until(() => !main.IsBusy);
			return main;
		}

		/// <summary>仮払金のタブで新規作成し、用件と金額 (電卓) を入れる。</summary>
		protected static A020KaribaraikinInputViewModel NewAdvance(A020MainListViewModel main, string business, string money)
		{
			main.NewCommand.Execute(null);
			var input = Shown<A020KaribaraikinInputViewModel>();
			input.Business = business;
			input.ShowInputMoneyCommand.Execute(null);
			Calculate(money);
			Until(() => Shown<object>() == input);
			return input;
		}

		/// <summary>いま出ている電卓で打って確定する。</summary>
		protected static void Calculate(string money)
		{
			var calculator = Shown<InputNumViewViewModel>();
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
				var page = ((root.Navigation.ModalStack.LastOrDefault() as NavigationPage) ?? root).CurrentPage;
				return (viewModel = (page.BindingContext ?? (page as ContentPage)?.Content?.BindingContext) as T) != null;
			});
			return viewModel;
		}

		/// <summary>ACCAPP_PHOTO_FILE に小さな PNG を置く (カメラの代役が返す写真)。</summary>
		protected static void Photo()
		{
			var path = Path.Combine(Environment.GetEnvironmentVariable("ACCAPP_DATA_DIR"), "receipt.png");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
			using (var file = File.Create(path))
			{
				bitmap.Erase(SkiaSharp.SKColors.OrangeRed);
				bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
			}
			Environment.SetEnvironmentVariable("ACCAPP_PHOTO_FILE", path);
		}

		/// <summary>コンソールへ出たトースト。</summary>
		protected static string Toasts(Action action)
		{
			var original = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(original);
			}
			return writer.ToString();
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
