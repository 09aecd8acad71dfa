/*
 * Builds the standard two-line reference cell from two labels bound to Text and Detail, wrapped in
 * a RefCellContentView. It also exposes a row height that is computed once from measured text
 * heights. RefCellContentDesignView tracks its BindingContext's PropertyChanged the same way
 * CommonCellView does and raises Invalidated so its renderer can redraw.
 */
using System.ComponentModel;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 参照画面の標準のセル。RefCellViewModel の Text と Detail を 2 行で表示します。
    /// </summary>
    public class CommonRefCell : ViewCell
    {
        /// <summary>
        /// Cache for RowHeight; zero means it has not been computed yet.
        /// </summary>
        private static double s_RowHeight;

        public CommonRefCell()
        {
            var text = new Label();
            // nameof yields only the property name, so any context with Text and Detail properties
            // binds; the generic argument plays no part.
            text.SetBinding(Label.TextProperty, new Binding(nameof(RefCellViewModel<object>.Text)));
            var detail = new Label();
            detail.SetBinding(Label.TextProperty, new Binding(nameof(RefCellViewModel<object>.Detail)));
            // Padding 8 on every side gives the 16 added in RowHeight, and Spacing 0 stacks the
            // two lines with no gap.
            this.View = new RefCellContentView { Content = new StackLayout { Padding = new Thickness(8), Spacing = 0, Children = { text, detail } } };
        }

        /// <summary>
        /// 行の高さを取得します。
        /// </summary>
        public static double RowHeight
        {
            get
            {
                // Computed on first access and then kept for the life of the process, so later
                // font changes do not update it.
                if (s_RowHeight == 0)
                {
                    // Example of the sum: 8 above and 8 below, plus the height of "W" in the
                    // Medium system font and in the Small system font.
                    s_RowHeight = 16
                        + FontStyle.SystemFontOfSize(TormetoNamedSize.Medium).MeasureString("W").Height
                        + FontStyle.SystemFontOfSize(TormetoNamedSize.Small).MeasureString("W").Height;
                }
                return s_RowHeight;
            }
        }
    }

    /// <summary>
    /// 参照セルの中身のビュー。表示の直前に行のエンティティを取り出させます。
    /// </summary>
    public class RefCellContentView : ContentView
    {
    }

    /// <summary>
    /// DesignPaint で描く参照セルの中身のビュー。BindingContext のプロパティが変わると Invalidated を起こします。
    /// </summary>
    public class RefCellContentDesignView : ContentView
    {
        private INotifyPropertyChanged m_Source;

        /// <summary>
        /// 描き直しが必要になったときに発生します。
        /// </summary>
        public event System.EventHandler<InvalidatedEventArgs> Invalidated;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Uses the same unsubscribe-then-subscribe order as CommonCellView, so only the
            // current context can raise Invalidated.
            if (this.m_Source != null)
            {
                this.m_Source.PropertyChanged -= this.Source_PropertyChanged;
            }
            this.m_Source = this.BindingContext as INotifyPropertyChanged;
            if (this.m_Source != null)
            {
                this.m_Source.PropertyChanged += this.Source_PropertyChanged;
            }
            this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Invalidated?.Invoke(this, new InvalidatedEventArgs());
        }
    }
}
