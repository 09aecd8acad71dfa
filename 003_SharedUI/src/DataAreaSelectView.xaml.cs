/*
 * Dialog that lists data areas, bound to a DataAreaSelectViewModel that starts with the given
 * selected item. The caller then awaits Initialize with the system user ID, password and one-time
 * password, so the view model can load its data and return a bool. Choosing an item or tapping
 * outside pops the dialog. The weak ActivationPage reference works as it does in
 * ActivationContentView.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI
{
    public partial class DataAreaSelectView : DialogContentView
    {
        /// <summary>
        /// ActivationPage への弱参照を定義する内部プロパティ。
        /// </summary>
        private WeakReference _ActivationPage;

        /// <summary>
        /// ActivationPage への弱参照を取得および設定する。
        /// </summary>
        public ActivationPage ActivationPage
        {
            get
            {
                if (this._ActivationPage == null)
                {
                    return null;
                }

                return this._ActivationPage.Target as ActivationPage;
            }

            set
            {
                this._ActivationPage = value != null ? new WeakReference(value) : null;
            }
        }

        /// <summary>
        /// DataAreaSelectView のインスタンスを初期化します。
        /// </summary>
        public DataAreaSelectView(DataAreaViewModel selectedItem)
        {
            try
            {
                this.InitializeComponent();

                this.BindingContext = new DataAreaSelectViewModel
                {
                    View = this,
                    SelectedItem = selectedItem
                };

                this.DataAreaList.ItemSelected += DataAreaList_ItemSelected;

                // A tap outside pops whichever dialog view the command is given.
                this.TapOutsideCommand = new Command<DialogContentView>(async view => await view.PopAsync());
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> Initialize(string systemUserId, string passowrd, string oneTimePassword)
        {
            // Relies on the constructor having set the BindingContext to a
            // DataAreaSelectViewModel.
            return await (this.BindingContext as DataAreaSelectViewModel).Initialize(systemUserId, passowrd, oneTimePassword);
        }

        private async void DataAreaList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The handler removes itself first, so a second selection event while the pop is
            // awaited does not pop again.
            this.DataAreaList.ItemSelected -= DataAreaList_ItemSelected;

            await this.PopAsync();
        }
    }
}
