using System;

namespace SharedUI
{
    /// <summary>
    /// パスコード (またはワンタイムパスワード) の入力画面。
    /// </summary>
    public partial class PasscodeLockView : ActivationContentView
    {
        /// <summary>
        /// ビューモデルを呼び出し側が設定する PasscodeLockView のインスタンスを初期化します。
        /// </summary>
        /// <param name="title">タイトル。</param>
        public PasscodeLockView(string title)
        {
            this.InitializeComponent();

            this.Title = title;
        }

        /// <summary>
        /// ロック解除用の PasscodeLockView のインスタンスを初期化します。
        /// </summary>
        /// <param name="isOneTimePassword">ワンタイムパスワードを入力する場合は true。</param>
        /// <param name="closeAfterAction">閉じた後のアクション。</param>
        public PasscodeLockView(bool isOneTimePassword, Action closeAfterAction)
            : this(PasscodeLockViewMode.UnLock, isOneTimePassword, closeAfterAction, null)
        {
        }

        /// <summary>
        /// PasscodeLockView のインスタンスを初期化します。
        /// </summary>
        /// <param name="mode">画面のモード。</param>
        /// <param name="isOneTimePassword">ワンタイムパスワードを入力する場合は true。</param>
        /// <param name="closeAfterAction">閉じた後のアクション。</param>
        /// <param name="labelCaption">入力欄の見出し (null の場合はモードの既定)。</param>
        public PasscodeLockView(PasscodeLockViewMode mode, bool isOneTimePassword, Action closeAfterAction, string labelCaption)
            : this(isOneTimePassword ? "ワンタイムパスワード" : "パスコード")
        {
            this.BindingContext = new PasscodeLockViewModel(mode, isOneTimePassword, closeAfterAction, labelCaption) { View = this };
        }

        /// <summary>
        /// コンテンツビューのタイトルを取得する。
        /// </summary>
        public override string Title { get; }
    }
}
