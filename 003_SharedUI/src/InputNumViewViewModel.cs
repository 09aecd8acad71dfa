/*
 * Runs a calculator. Digit keys build m_Input as text, and operator keys combine it with m_Left
 * using the pending m_Operator. The display shows whichever of the two is current, with digit
 * grouping and unit text added. Each result is rounded to the condition's DecimalDigit, and a
 * divide by zero clears everything and shows "E". Enter finishes the pending operation and checks
 * the result against the condition's limits and minus rules. It then gives the value and its
 * formatted text to the view and closes it; Cancel closes it without a result.
 */
using System;
using System.Globalization;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 電卓 (InputNumView) の ViewModel。数字と四則演算を入力し、確定で結果を InputNumView に渡して閉じます。
    /// </summary>
    public class InputNumViewViewModel : ViewModelBase
    {
        private readonly InputNumViewCondition m_Condition;

        /// <summary>
        /// 演算の左辺 (入力中の数字がないときに表示する値)。
        /// </summary>
        private decimal m_Left;

        /// <summary>
        /// 保留中の演算子 (null はなし)。
        /// </summary>
        private string m_Operator;

        /// <summary>
        /// 入力中の数字 (符号なし、null は入力なし)。
        /// </summary>
        private string m_Input;

        private string m_DisplayText;

        private bool m_IsPortrait;

        private FontStyle m_LabelFont;

        private FontStyle m_ButtonFont;

        /// <summary>
        /// InputNumViewViewModel のインスタンスを初期化します。
        /// </summary>
        /// <param name="condition">入力設定。</param>
        /// <param name="view">電卓のビュー。</param>
        public InputNumViewViewModel(InputNumViewCondition condition, InputNumView view)
        {
            this.m_Condition = condition;
            this.View = view;
            // If InitNumString is missing or can't be parsed, TryParse sets m_Left to 0. m_Input
            // stays null, so the first value is shown, but the first digit typed replaces it.
            decimal.TryParse(condition.InitNumString, NumberStyles.Number, CultureInfo.InvariantCulture, out this.m_Left);

            this.InputCommand = new Command<string>(this.ExecuteInput);
            this.BackSpaceCommand = new Command(this.ExecuteBackSpace);
            this.EnterCommand = new Command(this.ExecuteEnter);
            this.CancelCommand = new Command(async () => await view.PopAsync());
            // Fills the display with the first value at once.
            this.UpdateDisplayText();
        }

        #region プロパティ

        /// <summary>
        /// 表示欄の文字列を取得します。
        /// </summary>
        public string DisplayText
        {
            get { return this.m_DisplayText; }
            private set
            {
                // Skipping equal values avoids a change event when a key leaves the text as it
                // was, for example a digit dropped for going over the digit limit.
                if (this.m_DisplayText == value)
                {
                    return;
                }
                this.m_DisplayText = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsPortrait
        {
            get { return this.m_IsPortrait; }
            set
            {
                if (this.m_IsPortrait == value)
                {
                    return;
                }
                this.m_IsPortrait = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// 表示欄のフォントを取得または設定します。
        /// </summary>
        public FontStyle LabelFont
        {
            get { return this.m_LabelFont; }
            set
            {
                this.m_LabelFont = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ボタンのフォントを取得または設定します。
        /// </summary>
        public FontStyle ButtonFont
        {
            get { return this.m_ButtonFont; }
            set
            {
                this.m_ButtonFont = value;
                this.OnPropertyChanged();
            }
        }

        #endregion プロパティ

        #region コマンド

        /// <summary>
        /// キーの入力 ("0"～"9"、"00"、"."、"+"、"-"、"×"、"÷"、"="、"C") のコマンドを取得します。
        /// </summary>
        public Command InputCommand { get; private set; }

        public Command BackSpaceCommand { get; private set; }

        /// <summary>
        /// 確定のコマンドを取得します。
        /// </summary>
        public Command EnterCommand { get; private set; }

        public Command CancelCommand { get; private set; }

        private void ExecuteInput(string key)
        {
            switch (key)
            {
                case "C":
                    // Clears all three parts of the state. Calculate also comes through here to
                    // recover from an arithmetic error.
                    this.m_Left = 0;
                    this.m_Operator = null;
                    this.m_Input = null;
                    break;
                case "+":
                case "-":
                case "×":
                case "÷":
                case "=":
                    // Each operator first applies the pending one, so 2 + 3 × 4 is worked left to
                    // right as (2+3)×4 = 20. If Calculate fails, the key is dropped and
                    // UpdateDisplayText is skipped, so the "E" stays on screen.
                    if (!this.Calculate())
                    {
                        return;
                    }
                    // = leaves no pending operator, so the next digit starts a new entry from 0.
                    this.m_Operator = key == "=" ? null : key;
                    break;
                default:
                    this.InputNumber(key);
                    break;
            }
            this.UpdateDisplayText();
        }

        private void ExecuteBackSpace()
        {
            if (string.IsNullOrEmpty(this.m_Input))
            {
                return;
            }
            // Removing the last character leaves "0" rather than null, so the entry stays active
            // instead of showing m_Left again: "12" becomes "1", and "5" becomes "0". Nothing
            // happens when there is no entry.
            this.m_Input = this.m_Input.Length == 1 ? "0" : this.m_Input.Substring(0, this.m_Input.Length - 1);
            this.UpdateDisplayText();
        }

        private async void ExecuteEnter()
        {
            if (!this.Calculate())
            {
                return;
            }
            this.m_Operator = null;
            this.UpdateDisplayText();

            var condition = this.m_Condition;
            var result = this.m_Left;
            // A value below MinLimit is raised to it only when AllowForceFormatMinLimit is set;
            // otherwise it goes on to the range check.
            if (result < condition.MinLimit && condition.AllowForceFormatMinLimit)
            {
                result = condition.MinLimit;
            }
            var view = (InputNumView)this.View;
            // A negative result also needs AllowMinus and an integer part of at most MinusDigit
            // digits: -123.4 has 3 integer digits and fails when MinusDigit is 2.
            if (result > condition.MaxLimit || result < condition.MinLimit
                || (result < 0 && (!condition.AllowMinus || decimal.Truncate(-result).ToString(CultureInfo.InvariantCulture).Length > condition.MinusDigit)))
            {
                await view.HostPage.DisplayAlertExt(string.Empty, "入力できる範囲を超えています。", "OK");
                return;
            }
            view.OnCalcCompleted(result, this.Format(result.ToString(CultureInfo.InvariantCulture)));
            await view.PopAsync();
        }

        #endregion コマンド

        #region メソッド

        /// <summary>
        /// 数字 ("0"～"9"、"00"、".") を入力中の数字に足します。桁数を超える入力は無視します。
        /// </summary>
        private void InputNumber(string key)
        {
            // With no operator and no entry, the shown value is an earlier result or the first
            // value, so typing a digit drops it and starts from 0.
            if (this.m_Operator == null && this.m_Input == null)
            {
                this.m_Left = 0;
            }
            // The new text is built by adding the key to the entry, or to "0" when there is none,
            // and then the integer part loses its leading zeros.
            var text = (this.m_Input ?? "0") + key;
            var parts = text.Split('.');
            var integer = parts[0].TrimStart('0');
            // The key is ignored if it makes a second dot, more integer digits than IntegerDigit,
            // any dot when DecimalDigit is 0, or more decimals than DecimalDigit. With
            // DecimalDigit 2, "3.14" plus "5" gives "3.145" and is rejected.
            if (parts.Length > 2 || integer.Length > this.m_Condition.IntegerDigit || (parts.Length == 2 && (this.m_Condition.DecimalDigit == 0 || parts[1].Length > this.m_Condition.DecimalDigit)))
            {
                return;
            }
            // An empty integer part becomes "0", so "00" on an empty entry gives "0", and "."
            // gives "0.".
            this.m_Input = (integer.Length == 0 ? "0" : integer) + (parts.Length == 2 ? "." + parts[1] : string.Empty);
        }

        /// <summary>
        /// 保留中の演算を入力中の数字で実行し、結果を左辺にします。0 で割ったときは表示をエラーにして false を返します。
        /// </summary>
        private bool Calculate()
        {
            // With no entry there is nothing to apply, so pressing two operators in a row just
            // replaces the pending one.
            if (this.m_Input == null)
            {
                return true;
            }
            var right = decimal.Parse(this.m_Input, CultureInfo.InvariantCulture);
            decimal value;
            try
            {
                switch (this.m_Operator)
                {
                    case "+": value = this.m_Left + right; break;
                    case "-": value = this.m_Left - right; break;
                    case "×": value = this.m_Left * right; break;
                    case "÷": value = this.m_Left / right; break;
                    // With no pending operator, the entry simply becomes the left side.
                    default: value = right; break;
                }
            }
            catch (ArithmeticException)
            {
                // Dividing by zero and overflow both throw ArithmeticException subclasses for
                // decimal. C shows "0", and the next line overwrites it with "E" until another key
                // is pressed.
                this.ExecuteInput("C");
                this.DisplayText = "E";
                return false;
            }
            // With IsFormatRoundOff, halves round away from zero; otherwise extra decimals are cut
            // toward zero. With DecimalDigit 1, 2.25 becomes 2.3 or 2.2.
            var rounding = this.m_Condition.IsFormatRoundOff ? MidpointRounding.AwayFromZero : MidpointRounding.ToZero;
            this.m_Left = Math.Round(value, this.m_Condition.DecimalDigit, rounding);
            this.m_Input = null;
            return true;
        }

        private void UpdateDisplayText()
        {
            // Shows the entry while there is one, otherwise the current left side.
            this.DisplayText = this.Format(this.m_Input ?? this.m_Left.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 数字の文字列を表示用にします (整数部を 3 桁ずつ区切り、単位を付けます)。
        /// </summary>
        private string Format(string number)
        {
            var dot = number.IndexOf('.');
            var integer = dot < 0 ? number : number.Substring(0, dot);
            if (this.m_Condition.FormatComma)
            {
                // Only the integer part is grouped, and its sign is kept apart, so "-1234567.8"
                // becomes "-1,234,567.8". The part from the dot onward is copied as typed,
                // including a dot with no digits after it.
                integer = (integer.StartsWith("-") ? "-" : string.Empty) + decimal.Parse(integer.TrimStart('-'), CultureInfo.InvariantCulture).ToString("#,0", CultureInfo.InvariantCulture);
            }
            // UnitText is added to every value shown and every value returned.
            return integer + (dot < 0 ? string.Empty : number.Substring(dot)) + this.m_Condition.UnitText;
        }

        #endregion メソッド
    }
}
