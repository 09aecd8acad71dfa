namespace SharedUI
{
    /// <summary>
    /// 見出しと値の組 (データ領域の情報の表示用)。
    /// </summary>
    public class CaptionValue
    {
        /// <summary>
        /// CaptionValue のインスタンスを初期化します。
        /// </summary>
        /// <param name="caption">見出し。</param>
        /// <param name="value">値。</param>
        /// <param name="isMultiline">値を折り返して表示する場合は true。</param>
        public CaptionValue(string caption, string value, bool isMultiline)
        {
            this.Caption = caption;
            this.Value = value;
            this.IsMultiline = isMultiline;
        }

        public string Caption { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// 値を折り返して表示するかを取得します。
        /// </summary>
        public bool IsMultiline { get; private set; }
    }
}
