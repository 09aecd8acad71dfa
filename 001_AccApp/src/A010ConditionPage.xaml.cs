using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 表示条件画面Viewクラス
    /// </summary>
    public partial class A010ConditionPage : DialogHostPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010ConditionPage()
        {
            InitializeComponent();
        }
    }
}
