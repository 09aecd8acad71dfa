namespace SharedUI
{
    /// <summary>
    /// サービスログイン画面。
    /// </summary>
    public partial class ServiceLoginView : ActivationContentView
    {
        /// <summary>
        /// ServiceLoginView のインスタンスを初期化します。
        /// </summary>
        public ServiceLoginView()
        {
            this.InitializeComponent();

            this.BindingContext = new ServiceLoginViewModel { View = this };
        }

        /// <summary>
        /// コンテンツビューのタイトルを取得する。
        /// </summary>
        public override string Title => "サービスログイン";
    }
}
