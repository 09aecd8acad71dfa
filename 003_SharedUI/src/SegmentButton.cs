/*
 * Extends a regular Button with its position in a segment row, a radio flag and two bindable
 * colors. OnCommand runs the bound Command with its parameter only when the command can execute.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// セグメント (横に並んだ切り替えボタン) の 1 つ。形と色は Droid の SegmentButtonRenderer が描きます。
    /// </summary>
    public class SegmentButton : Button
    {
        /// <summary>
        /// セグメントの中での位置 (端の丸めと矢印の形)。
        /// </summary>
        public enum SegmentTypes
        {
            /// <summary>
            /// RefPage gives Left to the first button and Right to the last; with one button, only
            /// Left is used.
            /// </summary>
            Left,
            Center,
            Right,
            ArrowLeft,
            ArrowRight,
        }

        /// <summary>
        /// Default border and selected background color used when no Color is set.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SegmentButton), Color.FromRgb(0, 122, 255));

        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentButton), Color.White);

        /// <summary>
        /// This is a plain CLR property, not a bindable one, so it is set in code, as RefPage does
        /// when building buttons.
        /// </summary>
        public SegmentTypes SegmentType { get; set; }

        /// <summary>
        /// 押すと選ばれた状態になる (ラジオボタンの) セグメントかを取得または設定します。
        /// </summary>
        public bool IsRadioButton { get; set; }

        /// <summary>
        /// 枠と選ばれたときの背景の色を取得または設定します。
        /// </summary>
        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// 選ばれたときの文字の色を取得または設定します。
        /// </summary>
        public Color SelectedTextColor
        {
            get { return (Color)this.GetValue(SelectedTextColorProperty); }
            set { this.SetValue(SelectedTextColorProperty, value); }
        }

        /// <summary>
        /// 押されたときに Command を実行します。
        /// </summary>
        public void OnCommand()
        {
            // A null Command, or a false CanExecute, makes the press do nothing.
            if (this.Command?.CanExecute(this.CommandParameter) == true)
            {
                this.Command.Execute(this.CommandParameter);
            }
        }
    }
}
