/*
 * Base activity for Forms screens with two kinds of back navigation. The hardware back key and the
 * action bar Home item both ask subscribers through MessagingCenter whether to cancel before
 * navigating. The activity also stores the options menu and broadcasts "MenuUpdated" each time the
 * menu is prepared. It registers itself as an idle handler, so a Home press blocks repeats until
 * the message queue goes idle.
 */
using System;

using Xamarin.Forms.Platform.Android;
using Android.App;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using PCA.CloudLib;

namespace SharedUI.Droid
{
    [Activity(Label = "セールスアプリ")]
    public abstract class MenuBaseActivity : FormsApplicationActivity, MessageQueue.IIdleHandler, IAndroidMenuProxy
    {
        private long _LastBackKeyUp;
        private bool _HomeButtonPressing;

        public MenuBaseActivity()
        {
            SqliteScope.Initialize();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Looper.MyQueue().AddIdleHandler(this);
        }

        public IMenu Menu { get; private set; }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            Menu = menu;
            var r = base.OnPrepareOptionsMenu(menu);
            MessagingCenter.Send((object)this, "MenuUpdated");
            return r;
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                // Debounces back key releases. With releases at 1000, 1250 and 1500 ms, the 1250
                // release is dropped because the last time is not updated. The 1500 release is
                // handled, since 500 > 300.
                if (e.EventTime - _LastBackKeyUp <= 300)
                {
                    return false;
                }
                _LastBackKeyUp = e.EventTime;
                if (QueryBackCancel())
                {
                    // Returning false without calling base stops the default back action.
                    return false;
                }
            }
            return base.DispatchKeyEvent(e);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (_HomeButtonPressing)
                {
                    return false;
                }
                if (QueryBackCancel())
                {
                    return false;
                }
                // Further Home presses are ignored until QueueIdle clears this flag.
                _HomeButtonPressing = true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private bool QueryBackCancel()
        {
            var msg = new BackPreviewNotify();
            // Subscribers can set IsCanceled while Send runs. That value then decides whether
            // navigation goes ahead.
            MessagingCenter.Send(msg, "BackPreview");
            return msg.IsCanceled;
        }

        public bool QueueIdle()
        {
            if (_HomeButtonPressing)
            {
                _HomeButtonPressing = false;
            }
            // Returning true keeps this handler registered for later idle periods. OnDestroy
            // removes it.
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Looper.MyQueue().RemoveIdleHandler(this);
        }
    }
}
