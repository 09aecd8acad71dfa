using System;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 入力できる長さ (MaxLength、Shift_JIS のバイト数) を持つ Entry。長さの制限は Droid の PcaEntryRenderer が行います。
    /// </summary>
    public class PcaEntry : Entry
    {
        /// <summary>
        /// 入力できる Shift_JIS のバイト数 (負の値は制限なし) を取得または設定します。
        /// </summary>
        public int MaxLength { get; set; } = -1;

        /// <summary>
        /// ネイティブのビューがフォーカスを受けられるかを取得または設定します。
        /// </summary>
        public bool Focusable { get; set; }

        /// <summary>
        /// フォーカスを受けられるようになったらフォーカスを当てるかを取得または設定します。
        /// </summary>
        public bool IsFocusRequested { get; set; }

        /// <summary>
        /// フォーカスを求められていて、受けられるなら、フォーカスを当てます。
        /// </summary>
        public void SetFocusIfNeeded()
        {
            if (this.IsFocusRequested && this.Focusable)
            {
                this.IsFocusRequested = false;
                this.Focus();
            }
        }
    }

    /// <summary>
    /// 入力できる長さとフォントを持つ Editor。長さの制限は Droid の PcaEditorRenderer が行います。
    /// </summary>
    public class PcaEditor : Editor
    {
        /// <summary>
        /// 入力できる長さ (負の値は制限なし) を取得または設定します。
        /// </summary>
        public int MaxLength { get; set; } = -1;

        /// <summary>
        /// MaxLength の単位 (バイト数か文字数か) を取得または設定します。
        /// </summary>
        public MaxLengthType MaxLengthType { get; set; }

        /// <summary>
        /// フォント (既定は Xamarin.Forms の Medium の大きさ) を取得または設定します。
        /// </summary>
        public Font Font { get; set; } = Font.SystemFontOfSize(17);
    }

    /// <summary>
    /// 文字の寄せと下線・開示アイコンの有無を持つ Picker。
    /// </summary>
    public class PcaPicker : Picker
    {
        public TextAlignment TextAlignment { get; set; } = TextAlignment.End;

        /// <summary>
        /// 下線 (入力欄の枠) を出すかを取得または設定します。
        /// </summary>
        public bool IsUnderLineVisible { get; set; }

        /// <summary>
        /// 右端に開示アイコン (＞) を出すかを取得または設定します。
        /// </summary>
        public bool IsDisclosureIndicatorVisible { get; set; }
    }

    /// <summary>
    /// 下線の有無を持つ DatePicker。
    /// </summary>
    public class PcaDatePicker : DatePicker
    {
        /// <summary>
        /// 下線 (入力欄の枠) を出すかを取得または設定します。
        /// </summary>
        public bool IsUnderLineVisible { get; set; }
    }

    /// <summary>
    /// 画像付きのボタン (Droid の PcaImageButtonRenderer が文字の大きさを合わせます)。
    /// </summary>
    public class PcaImageButton : Button
    {
    }

    /// <summary>
    /// 文字列の URL や電話番号などをリンクにするラベル。文字列が変わると LinkifyText を起こします。
    /// </summary>
    public class LinkifyLabel : Label
    {
        /// <summary>
        /// リンクを付け直す必要があるときに発生します。
        /// </summary>
        public event EventHandler LinkifyText;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TextProperty.PropertyName)
            {
                this.LinkifyText?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
