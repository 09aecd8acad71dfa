/*
 * Hides the Android soft keyboard before a page is pushed onto a NavigationPage, so a keyboard
 * opened on the current page does not stay up over the new one. Whether the keyboard is showing is
 * inferred from how far the window's visible frame falls short of the full display height.
 */
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using SharedUI.Droid.Renderers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(NavigationRendererBase))]
namespace SharedUI.Droid.Renderers
{
    public class NavigationRendererBase : Xamarin.Forms.Platform.Android.NavigationRenderer
    {
        public NavigationRendererBase(Android.Content.Context context) : base(context) { }

        protected override Task<bool> OnPushAsync(Page view, bool animated)
        {
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            if (((Context)activity).GetSystemService(Android.Content.Context.InputMethodService) is InputMethodManager imm && 
                activity != null && IsKeyboardShowing(activity))
            {
                var iBinder = activity.CurrentFocus?.WindowToken;
                // The keyboard is hidden using the focused view's window token. Clearing the decor
                // view's focus then takes focus away from the input field.
                imm.HideSoftInputFromWindow(iBinder, HideSoftInputFlags.None);
                activity.Window.DecorView.ClearFocus();
            }
            return base.OnPushAsync(view, animated);
        }

        /// <summary>
        /// The threshold is in dp and is scaled by the display density before it is compared with
        /// pixel heights.
        /// </summary>
        static float KEYBOARD_DETECT_BOTTOM_THRESHOLD_DP = 128;

        private static bool IsKeyboardShowing(Android.App.Activity activity)
        {
            if (activity == null || activity.Window == null || activity.Window.DecorView == null) return false;

            var rect = new Rect();
            activity.Window.DecorView.GetWindowVisibleDisplayFrame(rect);

            float contentViewHeight = ((Context)activity).Resources.DisplayMetrics.HeightPixels;

            // Example: a 2000 px display whose visible frame ends at 1200 px gives 800 px. At
            // density 3 the threshold is 128 × 3 = 384 px, so the keyboard counts as showing.
            float heightDiff = System.Math.Abs(rect.Bottom - contentViewHeight);
            float density = ((Context)activity).Resources.DisplayMetrics.Density;
            return heightDiff > KEYBOARD_DETECT_BOTTOM_THRESHOLD_DP * density;
        }
    }
}
