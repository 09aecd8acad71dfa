/*
 * Login view for the data area. It loads its XAML content, then binds a new DataAreaLoginViewModel
 * that holds a reference back to this view.
 */
namespace SharedUI
{
    /// <summary>
    /// データ領域ログイン画面。
    /// </summary>
    public partial class DataAreaLoginView : ActivationContentView
    {
        /// <summary>
        /// DataAreaLoginView のインスタンスを初期化します。
        /// </summary>
        public DataAreaLoginView()
        {
            this.InitializeComponent();

            this.BindingContext = new DataAreaLoginViewModel { View = this };
        }

        /// <summary>
        /// コンテンツビューのタイトルを取得する。
        /// </summary>
        public override string Title => "データ領域ログイン";
    }
}
