/*
 * Android entry activity that sets up Xamarin.Essentials and then Xamarin.Forms before loading the
 * shared App, so the Forms runtime is ready when App is built. Back presses and activity results
 * go straight to MenuBaseActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using Xamarin.Essentials;
using SharedUI;
using SharedUI.Droid;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Android;
using XamarinAndroidPhotoViewer;

namespace AccApp.Droid {
	/// <summary>
	/// ConfigurationChanges keeps the activity alive through rotation and resize, and the soft
	/// keyboard pans the window and starts hidden.
	/// </summary>
	[Activity(Label = "会計クラウド", Theme = "@android:style/Theme.Holo.Light", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateHidden)]
	public class MainActivity : MenuBaseActivity {
		/// <summary>
		/// OnActivityResult here does not branch on these codes.
		/// </summary>
		public enum RequestCode {
			A020EmailPdf = 1,
			A020ShareImage = 2,
		}


		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			Xamarin.Essentials.Platform.Init(this, bundle);
			global::Xamarin.Forms.Forms.Init(this, bundle);
			LoadApplication(new App());
		}


		/// <summary>
		/// 戻るボタンが押された
		/// </summary>
		public override void OnBackPressed() {
			base.OnBackPressed();
		}


		// 結果受信
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
			base.OnActivityResult(requestCode, resultCode, data);
		}
	}
}
