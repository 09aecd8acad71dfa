/*
 * Modal page that hosts one PasscodeLockView in the mode passed in. closeAfterAction is handed on
 * to that view. The iOS cancel button is always visible here, unlike in ActivationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI
{
    public partial class ChangePasscodeLockPage : DialogHostPage, IPopModalBarButtonSupport_iOS
    {
        #region プロパティ (ChangePasscodeLockPage)

        public ViewModelBase MainContentViewModel
        {
            get
            {
                // Returns null when the hosted view's BindingContext is not a ViewModelBase.
                return this.BaseView.MainContent.BindingContext as ViewModelBase;
            }
        }

        #endregion プロパティ (ChangePasscodeLockPage)

        #region コンストラクタ (ChangePasscodeLockPage)

        /// <summary>
        /// ChangePasscodeLockPage のインスタンスを初期化します。
        /// </summary>
        public ChangePasscodeLockPage(PasscodeLockViewMode viewMode, System.Action closeAfterAction = null)
        {
            this.InitializeComponent();

            // The false and null arguments are passed on as given; only the mode and
            // closeAfterAction come from the caller.
            var view = new PasscodeLockView(viewMode, false, closeAfterAction, null);

            this.BaseView.SetContent(view);
        }

        #endregion コンストラクタ (ChangePasscodeLockPage)

        public bool PopModalBarButtonVisible
        {
            get
            {
                return true;
            }
        }

        public string PopModalBarButtonText
        {
            get
            {
                return "キャンセル";
            }
        }
    }
}
