/*
 * Device helpers: reads orientation from the main display size and posts work to the main thread.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 端末に関する道具。
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// 画面が縦向きかを取得します。
        /// </summary>
        public static bool IsPortrait
        {
            get
            {
                var info = DeviceDisplay.MainDisplayInfo;
                // A square display counts as portrait.
                return info.Height >= info.Width;
            }
        }

        /// <summary>
        /// UI スレッドでアクションを実行します。
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action a)
        {
            // The action is handed to Device.BeginInvokeOnMainThread.
            Device.BeginInvokeOnMainThread(a);
        }
    }
}
