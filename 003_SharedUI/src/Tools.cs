using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Android.Content;
using Xamarin.Essentials;
using SharedUI.Drawing;
using Xamarin.Forms.Platform.Android;

namespace SharedUI
{
	/// <summary>
	/// ユーティリティクラス
	/// </summary>
	public static class Tools
	{
		/// <summary>
		/// 改行文字を正規化する Regex です。
		/// 復帰文字 (CR = '\r', U+000D) がない LF (LF = '\n', U+000A) の箇所にマッチします。
		/// </summary>
		public static readonly Regex RxCrNoLf = new Regex(@"(?<!\r)\n", RegexOptions.Compiled);

		public static bool IsPhoneCallEnabled
		{
			get
			{
				// The current activity is needed to reach the PackageManager. This is true only
				// when the device reports telephony.
				var context = (Context)Xamarin.Essentials.Platform.CurrentActivity;
				return context.PackageManager.HasSystemFeature("android.hardware.telephony");
			}
		}

		/// <summary>
		/// アンドロイド標準機能でマップを表示します。
		/// </summary>
		/// <param name="address"></param>
		public static void OpenMaps(string address)
		{
			try
			{
				// The address is put into the geo query as it is. The task is not awaited, so only
				// exceptions thrown before it is returned reach these handlers.
				// NotImplementedException passes through, and everything else is ignored.
				Launcher.OpenAsync(new Uri($"geo:0,0?q={address}"));
			}
			catch (NotImplementedException)
			{
				throw;
			}
			catch
			{
			}

		}

		/// <summary>
		/// 確認メッセージを出力し、ダイヤルを表示します。
		/// </summary>
		/// <param name="number">電話番号</param>
		public static async void DialNumber(Page page, string number)
		{
			// A null or empty number shows no dialog.
			if (string.IsNullOrEmpty(number))
			{
				return;
			}

			// 確認ダイアログの表示
			var isOk = await page.DisplayAlertExt(number, "電話をかけますか？",
				"かける", "キャンセル");

			if(isOk)
			{
				try
				{
					// Dialer failures are ignored, so the user gets no message.
					PhoneDialer.Open(number);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// 標準メールアプリを立ち上げ、メール送信画面を表示
		/// </summary>
		public static void OpenMail(string toAddress)
		{
			try
			{
				Launcher.OpenAsync(new Uri($"mailto:{toAddress}"));
			}
			catch
			{
			}
		}

		/// <summary>
		/// トースト通知
		/// </summary>
		/// <param name="message"></param>
		public static void ShowToast(string message)
		{
			// An IToastManager implementation must be registered with DependencyService.
			DependencyService.Get<IToastManager>().Show(message);
		}

		#region --- イベントとAsyncメソッド ---

		/// <summary>
		/// INotifyPropertyChanged.PropertyChanged に対して Observable.FromEvent を実行します。
		/// </summary>
		/// <param name="source">変更通知の発信者</param>
		/// <returns>変更通知</returns>
		public static IObservable<System.ComponentModel.PropertyChangedEventArgs> PropertyChangedAsObservable(
			this System.ComponentModel.INotifyPropertyChanged source)
		{
			var observable = System.Reactive.Linq.Observable.FromEvent<
				System.ComponentModel.PropertyChangedEventHandler,
				System.ComponentModel.PropertyChangedEventArgs>(
				h => (sender, e) => h(e),
				h => source.PropertyChanged += h,
				h => source.PropertyChanged -= h);
			return observable;
		}

		/// <summary>
		/// 指定された時間後に UI スレッドで指定したアクションを実行します。
		/// </summary>
		/// <param name="millisecondsDelay">遅延時間</param>
		/// <param name="action">実行するアクション</param>
		/// <returns>非同期処理のタスク</returns>
		[Obsolete]
		public static Task DalayBeginInvokeOnMainThread(int millisecondsDelay, Action action)
		{
			// The delay runs on the thread pool. The task completes once the action is queued to
			// the UI thread, not after it has run.
			return Task.Run(async () =>
			{
				await Task.Delay(millisecondsDelay);
				Device.BeginInvokeOnMainThread(() =>
				{
					action();
				});
			});
		}

		/// <summary>
		/// DisplayAlert を UI スレッドで表示します。
		/// </summary>
		/// <param name="page">表示するページ</param>
		/// <param name="title">タイトル</param>
		/// <param name="message">メッセージ</param>
		/// <param name="cancel">キャンセルボタンのテキスト</param>
		[Obsolete("SharedUI の非同期版 DisplayAlertExt を使用してください。")]
		public static void DisplayAlertExt(Xamarin.Forms.Page page, string title, string message, string cancel)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				// The null check runs inside the UI callback, so a null page does nothing.
				if (page == null)
				{
					return;
				}
				page.DisplayAlertExt(title, message, cancel);
			});
		}

		#endregion イベントとAsyncメソッド

		/// <summary>
		/// 現在表示しているページを取得します。
		/// </summary>
		public static Page GetTopmostPage()
		{
			var mainPage = Xamarin.Forms.Application.Current.MainPage;
			if (mainPage == null)
			{
				return null;
			}

			if (mainPage.Navigation != null &&
				mainPage.Navigation.ModalStack != null &&
				mainPage.Navigation.ModalStack.Any())
			{
				// The last modal page is the topmost, and it takes precedence over the main page.
				mainPage = mainPage.Navigation.ModalStack.Last();
			}

			// Nested NavigationPages are unwrapped down to the visible page. Other container pages
			// are returned as they are.
			while (mainPage is NavigationPage navigationPage)
			{
				mainPage = navigationPage.CurrentPage;
			}

			return mainPage;
		}

		/// <summary>
		/// Font を PX に変換します。端末の density を加味します。
		/// </summary>
		/// <param name="font"></param>
		/// <returns></returns>
		public static float ToPixelByDensity(this Xamarin.Forms.Font font)
		{
			// The scaled pixel size is multiplied by the device density.
			return font.ToScaledPixel() * DrawingExtentions.Density;
		}
	}
}
