/*
 * Passcode settings page whose enable button is shown only while the bound view model reports the
 * passcode as disabled. The callback passed in runs each time the page disappears.
 */
using System;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// パスコード設定画面。
    /// </summary>
    public partial class PasscodeSettingsPage : ContentPage
    {
        /// <summary>
        /// 画面を閉じたときのアクション。
        /// </summary>
        private readonly Action _OnClosed;

        /// <summary>
        /// PasscodeSettingsPage のインスタンスを初期化します。
        /// </summary>
        /// <param name="onClosed">画面を閉じたときのアクション。</param>
        public PasscodeSettingsPage(Action onClosed)
        {
            this.InitializeComponent();

            this._OnClosed = onClosed;

            var viewModel = new PasscodeSettingsViewModel { View = this };
            viewModel.PropertyChanged += (sender, e) => this.UpdateEnableButton(viewModel);
            this.BindingContext = viewModel;
            // The PropertyChanged handler only reacts to later changes, so visibility is also set
            // once here from the initial state.
            this.UpdateEnableButton(viewModel);
        }

        /// <summary>
        /// パスコードが無効なときだけ「オンにする」ボタンを表示する。
        /// </summary>
        private void UpdateEnableButton(PasscodeSettingsViewModel viewModel)
        {
            this.EnableButton.IsVisible = !viewModel.IsPasscodeEnabled;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A null onClosed is allowed and is simply skipped.
            this._OnClosed?.Invoke();
        }
    }
}
