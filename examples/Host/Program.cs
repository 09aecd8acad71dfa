// 起動: Android がするように起動用の MainActivity を作って OnCreate と OnStart を呼び、いま表示しているページ (型とタイトル、一覧ならその行) を書き出す。
// アプリのデータは ACCAPP_DATA_DIR (既定は ~/.accapp)、サーバーは PCA_SERVER_DB の PostgreSQL。
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xamarin.Forms;

namespace Host
{
	static class Program
	{
		static void Main()
		{
			var activity = new AccApp.Droid.MainActivity();
			var android = new Instrumentation();
			android.CallActivityOnCreate(activity, null);
			android.CallActivityOnStart(activity);

			var app = Xamarin.Forms.Application.Current;
			// Takes the top page of the modal stack when any page is modal, otherwise the main
			// page. A NavigationPage is then replaced by the page it is showing.
			var page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
			if (page is NavigationPage navigation) page = navigation.CurrentPage;
			// ログインとロックの関門は、いま出している画面のタイトルを書く
			var gateView = (page as SharedUI.ActivationPage)?.FindByName<SharedUI.SlidableContentView>("BaseView").MainContent as SharedUI.ActivationContentView;
			Console.WriteLine($"{page.GetType().FullName}: {gateView?.Title ?? page.Title}");
			var list = Views((page as ContentPage)?.Content).OfType<ListView>().FirstOrDefault();
			foreach (var item in list?.ItemsSource ?? new object[0])
			{
				// A fresh cell is built for each item and given the item as its binding context.
				// Its Label texts are printed in tree order, separated by spaces.
				var cell = (ViewCell)list.ItemTemplate.CreateContent();
				cell.BindingContext = item;
				Console.WriteLine("  " + string.Join(" ", Views(cell.View).OfType<Label>().Select(label => label.Text)));
			}
		}

		/// <summary>ビューと、その中のビューすべて。</summary>
		static IEnumerable<View> Views(View view)
		{
			if (view == null) return Enumerable.Empty<View>();
			// Only a Layout<View>'s children and a ContentView's Content are descended into. Any
			// other view gives a one-item array holding null, which the next call turns into an
			// empty sequence.
			var children = (view as Layout<View>)?.Children ?? new[] { (view as ContentView)?.Content };
			return children.SelectMany(Views).Prepend(view);
		}
	}
}
