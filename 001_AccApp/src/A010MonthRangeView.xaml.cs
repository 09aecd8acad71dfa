using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 月度の選択ダイアログのView
    /// </summary>
    public partial class A010MonthRangeView : DialogContentView
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public A010MonthRangeView()
        {
            InitializeComponent();
        }
    }
}
