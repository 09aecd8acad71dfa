/*
 * A calculator-style number entry dialog. The constructor builds a view model from the required
 * condition and sets tapping outside to close the dialog; on tablets it also sizes the main grid
 * to fit the screen. Whenever the button grid is resized, font sizes are recomputed: each font
 * starts at a fixed maximum size and shrinks step by step until its text fits, and the smallest
 * button font is shared by all buttons. InputNumViewCondition limits the digit counts it accepts,
 * and a finished entry is reported through CalcCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using Xamarin.Essentials;

namespace SharedUI
{
    /// <summary>
    /// 電卓
    /// </summary>
    public partial class InputNumView : SharedUI.DialogContentView
    {
        /// <summary>
        /// A single fixed starting size means a font that already fits at full size needs no
        /// scaling loop.
        /// </summary>
        const double _MaxFontSize = 100.0;      //フォントサイズの上限. 上限にサイズが達している場合はレイアウト計算無しで表示できるため.｡一定になるよう大きい値を規定している
        public static Thickness ButtonGridPadding
        {
            get { return new Thickness(4, 4, 4, 0); }
        }

        public static double CancelButtonHeight
        {
            get { return 48; }
        }

        /// <summary>
        /// A null condition is rejected before any component is built.
        /// </summary>
        public InputNumView(InputNumViewCondition condition)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));

            InitializeComponent();

            this.HasNavigationBarTablet = false;

            var viewModel = new InputNumViewViewModel(condition, this);
            this.BindingContext = viewModel;

            // The command takes the dialog view as its parameter and closes it.
            Command _TapOutsideCommand = new Command<DialogContentView>(async (view) =>
            {
                await view.PopAsync();
            });

            this.TapOutsideCommand = _TapOutsideCommand;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                this.UpdateInputNumViewSize();
            }

            this.ButtonGrid.SizeChanged += ButtonGrid_SizeChanged;
        }

        private InputNumViewViewModel ViewModel
        {
            get { return this.BindingContext as InputNumViewViewModel; }
        }

        /// <summary>
        /// タブレット版の処理
        /// 1辺が短い画面サイズに対してキーパット全体が収まるサイズにする
        /// </summary>
        private void UpdateInputNumViewSize()
        {
            // The display's shorter side in physical pixels, converted to logical units by
            // dividing by Density and then reduced to 80%. For example, 1600 px at density 2 gives
            // 800, scaled to 640.
            var mindisplay = Math.Min(DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height);
            var displaySize = mindisplay / DeviceDisplay.MainDisplayInfo.Density * 0.8;   //論理値になおす。fullscreen指定のtableでは、画面いっぱいのサイズが定義されているため、調整入れる
            var dispalySizeHeight = displaySize;

            // The label grid's rows plus all but one button-grid row count as key heights; the
            // button-grid row left out matches the fixed CancelButtonHeight subtracted below.
            var buttonSpanCount = this.LabelGrid.RowDefinitions.Count + this.ButtonGrid.RowDefinitions.Count - 1;
            var buttonSpanHeight = (buttonSpanCount - 1) * ButtonGrid.RowSpacing;

            var viewPaddingHeight = (this.LabelGrid.Padding.Top + this.MainGrid.Padding.Bottom);

            // Example: 640 high, padding 8, cancel 48, four row gaps of 4 = 16, and 5 key rows
            // give (640 - 8 - 48 - 16) / 5 = 113.6 per key.
            var keytHeight = (dispalySizeHeight - viewPaddingHeight - CancelButtonHeight - buttonSpanHeight) / buttonSpanCount;

            var buttonWidthSpanHeight = (this.ButtonGrid.Padding.Left + ButtonGrid.Padding.Right);
            var buttonColumnSpanHeight = (this.ButtonGrid.ColumnDefinitions.Count - 1) * ButtonGrid.ColumnSpacing;

            // Keys are treated as square, so with 4 columns, padding 8 and three gaps of 4, the
            // width is 113.6 * 4 + 8 + 12 = 474.4.
            var keyWidth = keytHeight * this.ButtonGrid.ColumnDefinitions.Count + buttonWidthSpanHeight + buttonColumnSpanHeight;

            this.MainGrid.HeightRequest = displaySize;
            this.MainGrid.WidthRequest = keyWidth;
        }

        /// <summary>
        /// Before the view model exists only the base layout runs. After that, each allocation
        /// records orientation (400 by 700 counts as portrait) and moves focus back to the keyboard
        /// editor.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            if (this.ViewModel is null)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            this.ViewModel.IsPortrait = width < height;

            base.OnSizeAllocated(width, height);

            this.SetFocusToKeyboardEditor();
        }

        private void ButtonGrid_SizeChanged(object sender, EventArgs e)
        {
            // Resize events can report tiny negative sizes, and fonts are measured only once both
            // sizes are non-negative and the view model exists.
            if (this.ViewModel == null || this.ButtonGrid.Width < 0 || this.ButtonGrid.Height < 0)
            {
                Debug.WriteLine("ButtonGrid is invalid element width:{0}, height:{1}", this.ButtonGrid.Width, this.ButtonGrid.Height);
                return;    //不正な値が流されることがあるので排除        //  - {"Size.Width":"-1.2434497875801753E-14","Size.Height":"-1.2434497875801753E-14"}
            }

            this.SetFont(this.ViewModel.IsPortrait);

            // The backspace icon is kept at two thirds of its button's width and height.
            this.Image.WidthRequest = this.BackSpaceButton.Width * 2 / 3;
            this.Image.HeightRequest = this.BackSpaceButton.Height * 2 / 3;
        }

        private void SetFont(bool isPortrait)
        {
            //ボタンを対象に、縦横比率から一番小さい内容でどこまで文字を大きくできるか計測して設定する。
            var buttons = this.ButtonGrid.Children.Where(child =>
            {
                if (!(child is InputNumViewButton)) return false;
                // Cancel buttons are left out of measurement on phones only.
                if (((InputNumViewButton)child).InputType == InputNumViewButton.InputTypes.Cancel && Device.Idiom == TargetIdiom.Phone) return false;    //電話の場合はCancelがないため除外
                return true;
            }).Select(child => (InputNumViewButton)child);

            //Labelの倍率
            this.ViewModel.LabelFont = this.GetLabelFontStyle();

            //Buttonの倍率
            this.ViewModel.ButtonFont = this.GetButtonFontStyle(buttons);
        }

        /// <summary>
        /// Measures the widest text the display is expected to show. If it does not fit at full
        /// size, scales down in 0.01 steps from 0.90 to just above 0.10 and takes the first size
        /// that fits; if none fits, the full-size font is returned.
        /// </summary>
        private SharedUI.Drawing.FontStyle GetLabelFontStyle()
        {
            var text = $"+-999,999,999,999.99999";  //最大文字数想定を計算に使用

            var fontStyle = SharedUI.Drawing.FontStyle.SystemFontOfSize(_MaxFontSize);
            var size = fontStyle.MeasureString(text, SharedUI.Drawing.GraphicsUnit.Forms);

            var maxWidth = this.DesignLabel.Width;
            var maxHeidht = this.DesignLabel.Height;

            //一発で終わることがあるので先に計算
            if (size.Width < maxWidth && size.Height < maxHeidht) return fontStyle;


            //小さくしながら何回も計算するっていうのは (ノ｀Д)ノ　無駄だべさ！(他の計算は、まだ計算量少ないので。。)
            for (double scale = 0.90; 0.10 < scale; scale -= 0.01)
            {
                var scaleFontStyle = fontStyle.ScaledTo(scale);
                size = scaleFontStyle.MeasureString(text, SharedUI.Drawing.GraphicsUnit.Forms);
                if (size.Width < maxWidth && size.Height < maxHeidht)
                {
                    fontStyle = scaleFontStyle;
                    break;
                }
            }

            return fontStyle;
        }

        /// <summary>
        /// Finds a fitting size for each button and keeps the smallest, so every button ends up
        /// with the same font and the longest label still fits.
        /// </summary>
        private SharedUI.Drawing.FontStyle GetButtonFontStyle(IEnumerable<InputNumViewButton> buttons)
        {
            //Button毎に最大化したFontSizeと最小化したFontStyleにして統一させる
            var font = SharedUI.Drawing.FontStyle.SystemFontOfSize(_MaxFontSize);

            foreach (var item in buttons)
            {
                var tmpFont = font;

                //サイズ測定
                var text = item.OwnerDrawText;
                var size = tmpFont.MeasureString(text, SharedUI.Drawing.GraphicsUnit.Forms);

                // Buttons that have not been given a positive size yet are skipped and do not
                // affect the shared size.
                if (item.Width <= 0 || item.Height <= 0) continue;      //エラーじゃん 
                if (item.Width < size.Width || item.Height < size.Height)
                {
                    //何かはみ出る場合は倍率計算

                    for (double scale = 0.90; 0.1 < scale; scale -= 0.1)
                    {
                        var scaleFontStyle = tmpFont.ScaledTo(scale);
                        size = scaleFontStyle.MeasureString(text, SharedUI.Drawing.GraphicsUnit.Forms);
                        if (size.Width < item.Width && size.Height < item.Height)
                        {
                            tmpFont = scaleFontStyle;
                            break;
                        }
                    }
                }

                if (font.FontSize > tmpFont.FontSize) font = tmpFont;
            }

            return font;
        }

        internal void SetFocusToKeyboardEditor()
        {
            //Pcでのエンター等を可能とするのはフォーカスをEditorにセットしておく必要がある。

            this.KeyboardEditor.Focus();
        }

        public event EventHandler<InputNumViewResultEventArgs> CalcCompleted;
        /// <summary>
        /// Raises the event with the result and its display text; when nothing is subscribed, the
        /// call does nothing.
        /// </summary>
        internal void OnCalcCompleted(decimal result, string displayText)
        {
            if (this.CalcCompleted == null) return;

            this.CalcCompleted(this, new InputNumViewResultEventArgs(result, displayText));
        }
    }

    /// <summary>入力設定</summary>
    public class InputNumViewCondition
    {
        /// <summary>支持整数体</summary>
        internal const int SupportIntegerDigit = 12;

        /// <summary>支持小数体</summary>
        internal const int SupportDecimalDigit = 5;

        /// <summary>初期値</summary>
        public string InitNumString { get; set; }

        /// <summary>整数部の体数.</summary>
        private int _IntegerDigit;
        /// <summary>
        /// Values outside 1 to 12 become 12 rather than the nearest bound, so 0 and 15 both give
        /// 12, while 8 stays 8.
        /// </summary>
        public int IntegerDigit
        {
            get
            {
                return this._IntegerDigit;
            }
            set
            {
                this._IntegerDigit = value < 1 || SupportIntegerDigit < value ? SupportIntegerDigit : value;
            }
        }

        private int _DecimalDigit;

        /// <summary>小数部の体数.</summary>
        public int DecimalDigit
        {
            get
            {
                return this._DecimalDigit;
            }
            // Clamped to 0 through 5: -2 becomes 0, 7 becomes 5, and 3 stays 3.
            set
            {
                var num = 0;
                if (value < 0) num = 0;
                else
                if (SupportDecimalDigit < value) num = SupportDecimalDigit;
                else
                    num = value;

                this._DecimalDigit = num;
            }
        }

        /// <summary>負号の体数. マイナスを使用不能にする場合は0</summary>
        public int MinusDigit { get; set; }

        /// <summary>マイナス値の入力を許すならTrue.</summary>
        public bool AllowMinus { get; set; }

        /// <summary>表示の際3桁ずつのカンマ区切り表示とするならTrue.</summary>
        public bool FormatComma { get; set; }

        /// <summary>入力できる最大値.</summary>
        public decimal MaxLimit { get; set; }

        /// <summary>入力できる最小値</summary>
        public decimal MinLimit { get; set; }

        /// <summary>単位ラベルに表示する文字列</summary>
        public string UnitText { get; set; }

        /// <summary>入力金額が未満でも最小値に強制的にセットを許す</summary>
        public bool AllowForceFormatMinLimit { get; set; }

        /// <summary>表示用文字列. 対象領域に収まるよう生成（四捨五入・表示桁数）</summary>
        public bool IsFormatRoundOff { get; set; }

        /// <summary>
        /// Defaults: 12 integer digits, no decimals, minus allowed, comma grouping on, and rounding
        /// for display on.
        /// </summary>
        public InputNumViewCondition()
        {
            this.IntegerDigit = InputNumViewCondition.SupportIntegerDigit;
            this.MinusDigit = 10;
            this.DecimalDigit = 0;

            this.MaxLimit = 99999999999;
            this.MinLimit = -9999999999;

            this.AllowMinus = true;
            this.FormatComma = true;

            this.UnitText = string.Empty;

            this.AllowForceFormatMinLimit = false;
            this.IsFormatRoundOff = true;

            this.InitNumString = string.Empty;
        }
    }

    public class InputNumViewResultEventArgs
        : EventArgs
    {
        public InputNumViewResultEventArgs(decimal result, string displayText)
        {
            this.Result = result;
            this.DisplayText = displayText;
        }

        /// <summary>入力結果.</summary>
        public decimal Result { get; private set; }

        /// <summary>結果の表示文字列.</summary>
        public string DisplayText { get; private set; }
    }
}
