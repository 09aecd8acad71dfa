using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 設定ダイアログのView
    /// </summary>
    public partial class A010SettingView : DialogContentView
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010SettingView()
        {
            InitializeComponent();
        }
    }
}
