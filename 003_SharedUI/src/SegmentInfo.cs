using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 参照画面の検索範囲ボタン (セグメント) 1 つ分の情報。
    /// </summary>
    public class SegmentInfo : BindableObject
    {
        /// <summary>
        /// ボタンの文字を取得または設定します。
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// ボタンの幅を取得または設定します。
        /// </summary>
        public GridLength Width { get; set; }
    }
}
