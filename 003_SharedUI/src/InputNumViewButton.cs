/*
 * A calculator key button that paints its text through a DesignPaint loaded on first use from a
 * named design source. Setting OwnerDrawText copies the text into that design's text element and
 * resets the text color from InputType: black for number keys, white for all others. InputType is
 * also read by the dialog to leave Cancel out of font measurement on phones.
 */
using Xamarin.Forms;
using SharedUI.Drawing;

namespace SharedUI
{
    public class InputNumViewButton 
        : Button
    {
        private const string PaintSource = "InputNumViewButtonDesign.xml";
        private DesignPaint _DesignPaint;

        public DesignPaint DesignPaint
        {
            get
            {
                // The design is created on first access, so a text change before then loads it at
                // that point.
                if (this._DesignPaint == null) this._DesignPaint = new DesignPaint(InputNumViewButton.PaintSource);
                return this._DesignPaint;
            }
            private set
            {
                if (this._DesignPaint == value) return;
                this._DesignPaint = value;
            }
        }

        public static readonly BindableProperty OwnerDrawTextProperty =
            BindableProperty.Create(
                nameof(OwnerDrawText),
                typeof(string),
                typeof(InputNumViewButton),
                string.Empty,
                BindingMode.TwoWay,
                propertyChanged: OwnerDrawTextPropertyChanged
                );

        public string OwnerDrawText
        {
            get { return (string)GetValue(OwnerDrawTextProperty); }
            set { SetValue(OwnerDrawTextProperty, value); }
        }

        /// <summary>
        /// Looks up the design element by name and writes the new text into it; the color is set
        /// again on every change.
        /// </summary>
        public static void OwnerDrawTextPropertyChanged(BindableObject obj, object oldValue, object newValue)
        {
            var btn = (InputNumViewButton)obj;

            var element = btn.DesignPaint.FindElement("ButtonTextElement") as SharedUI.Drawing.TextElement;
            element.Text = newValue as string;
            //元の色に戻す
            element.TextColor = (btn.InputType == InputTypes.Number) ? Color.Black : Color.White;
        }

        //ボタンタイプ
        public enum InputTypes
        {
            Number,	        //数値
			Operator,	    //演算子
			Enter,		    //確定
			Cancel,		    //取消
		}
        public InputTypes InputType { get; set; }
    }
}
