/*
 * JournalCellLabel keeps one static DesignPaint shared by all cells, created lazily from the
 * chosen definition file and rebuilt when PaintSource changes. JournalCell wraps one such label,
 * flags its A010MainCellViewModel as shown or hidden as the row appears and disappears, and asks
 * any ICachedCellViewModel to load its entity each time the binding context changes.
 */
using Xamarin.Forms;

using SharedUI;
using SharedUI.Drawing;

namespace AccApp
{
    /// <summary>
    /// 一般マスタセル表示用Viewクラス
    /// </summary>
    public class JournalCellLabel : CommonCellView
    {
        public const string PaintSourceKmk = "A010MainListCellDesignWithShowKmk.xml";
        public const string PaintSourceDefault = "A010MainListCellDesign.xml";
        /// <summary>
        /// Starts on the default design until PaintSource is assigned.
        /// </summary>
        private static string s_PaintSource = PaintSourceDefault;
        /// <summary>
        /// 使用する定義ファイルを設定・取得する
        /// </summary>
        public static string PaintSource
        {
            get { return s_PaintSource; }
            set
            {
                // Setting the same file name again returns early, so the paint is not rebuilt.
                if (s_PaintSource == value)
                {
                    return;
                }

                // Stored before the paint is rebuilt, so a DesignPaint created here or lazily in
                // the getter reads the new file.
                s_PaintSource = value;
                if (DesignPaint != null)
                {
                    DesignPaint = new DesignPaint(s_PaintSource);
                }
            }
        }

        /// <summary>
        /// 既定の描画要素を取得または設定します。
        /// </summary>
        public static DesignPaint DesignPaint
        {
            get
            {
                // Created on first read from whatever PaintSource holds at that moment.
                if (s_DesignPaint == null)
                {
                    s_DesignPaint = new DesignPaint(PaintSource);
                }
                return s_DesignPaint;
            }
            // Only PaintSource writes through this setter.
            private set
            {
                if (s_DesignPaint == value)
                {
                    return;
                }
                s_DesignPaint = value;
            }
        }
        /// <summary>
        /// Static, so every JournalCellLabel draws with the same instance.
        /// </summary>
        private static DesignPaint s_DesignPaint;
    }

    /// <summary>
    /// 入力一覧のデータ部
    /// </summary>
    public class JournalCell : ViewCell
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JournalCell()
        {
            // Each cell gets its own label view, but all labels share the static DesignPaint.
            View = new JournalCellLabel();
        }

        /// <summary>
        /// 表示要素が表示されたとき
        /// </summary>
        protected override void OnAppearing()
        {
            var viewModel = BindingContext as A010MainCellViewModel;
            if (viewModel != null)
            {
                // IsAppeared is set before the base handler runs.
                viewModel.IsAppeared = true;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// 表示要素が非表示になったとき
        /// </summary>
        protected override void OnDisappearing()
        {
            var viewModel = BindingContext as A010MainCellViewModel;
            if (viewModel != null)
            {
                // Cells whose context is not an A010MainCellViewModel skip the flag but still call
                // the base handler.
                viewModel.IsAppeared = false;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// EntityまたはViewModelが変更された時に処理
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as ICachedCellViewModel;
            if (viewModel != null)
            {
                // Runs after the base handler, so BindingContext already holds the new view model
                // when the entity is requested.
                viewModel.DemandSetEntity();
            }
        }
    }
}
