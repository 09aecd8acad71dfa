/*
 * Shows short toast messages through one reused Toast. The first call creates it on the current
 * activity; later calls replace its text and show it again.
 */
using Android.Widget;

using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(SharedUI.Droid.ToastService))]

namespace SharedUI.Droid
{
    public class ToastService : IToastManager
    {
        private Toast _Toast;

        public void Show(string message)
        {
            if (_Toast == null)
                _Toast = Toast.MakeText(Platform.CurrentActivity, message, ToastLength.Short);
            else
                _Toast.SetText(message);

            _Toast.Show();
        }
    }
}
