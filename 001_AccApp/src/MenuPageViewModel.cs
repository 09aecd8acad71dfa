/*
 * Menu view model with two entries, each of which initializes the masters if needed, pushes its
 * main page and then calls that page's view model Init. IsNavigating rejects a second tap while a
 * navigation is running; both flags are reset in finally, and any exception is shown as an alert
 * only after that reset.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// メニュー画面ViewModelクラス
    /// </summary>
    public class MenuPageViewModel : MenuPageViewModelBase
    {

        public MenuPageViewModel()
            : base()
        {
            // Each entry carries display text, the action to run and an icon file name.
            Items.AddRange(new MenuPageItem[]
            {
                new MenuPageItem("出納帳入力", () =>A010_Clicked(),"A010.png"),
                new MenuPageItem("出張旅費精算", () =>A020_Clicked(),"A020.png"),
            });
        }

        #region ビジネスロジック実装

        /// <summary>
        /// メニュー押下時
        /// </summary>
        private async void A010_Clicked()
        {
            // A tap during a running navigation is ignored, not queued.
            if (IsNavigating)
            {
                return;
            }
            IsNavigating = true;

            Exception ex = null;

            try
            {
                IsBusy = true;  // クリック時にビジー状態にしても取得が早いとビジー状態が一瞬になってしまうので、先に初期化を行ってから
                await PcaAppContext.Instance.InitializeMastersIfNeedAsync(false);
                IsBusy = false;

                var mainView = new A010MainPage();  // を先に開く
                // Init runs only after the push has completed, and the ?. skips it when the
                // binding context is not the expected view model.
                await Navigation.PushAsync(mainView);
                (mainView.BindingContext as A010MainViewModel)?.Init();

            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // Reset even when initialization or navigation throws, so the menu accepts taps
                // again.
                IsBusy = false;
                IsNavigating = false;
            }
            // The alert is awaited outside the try, after the flags are cleared, and shows only
            // the exception message with an empty title.
            if (ex != null)
            {
                // If View is not a Page, the error is dropped without any alert.
                if (View is Page)
                {
                    await ((Page)View).DisplayAlertExt(string.Empty, ex.Message, "OK");
                }
            }
        }

        /// <summary>
        /// メニュー押下時
        /// </summary>
        private async void A020_Clicked()
        {
            // Same sequence as A010_Clicked, but opening A020MainListPage and initializing
            // A020MainListViewModel.
            if (IsNavigating)
            {
                return;
            }
            IsNavigating = true;

            Exception ex = null;

            try
            {
                IsBusy = true;  // クリック時にビジー状態にしても取得が早いとビジー状態が一瞬になってしまうので、先に初期化を行ってから
                await PcaAppContext.Instance.InitializeMastersIfNeedAsync(false);
                IsBusy = false;

                // 一覧画面を先に開く
                var mainView = new A020MainListPage();
                await Navigation.PushAsync(mainView);
                (mainView.BindingContext as A020MainListViewModel)?.Init();
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // Same reset as in A010_Clicked, so a failure here also leaves the menu usable.
                IsBusy = false;
                IsNavigating = false;
            }
            if (ex != null)
            {
                if (View is Page)
                {
                    await ((Page)View).DisplayAlertExt(string.Empty, ex.Message, "OK");
                }
            }
        }

        #endregion
    }
}
