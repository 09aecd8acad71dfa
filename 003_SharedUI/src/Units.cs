/*
 * Shared sizes, paddings and colors for cards, buttons and pages, exposed as static members so
 * views read them from one place. Several values depend on Device.RuntimePlatform: on iOS entry
 * rows are 44 high instead of 56, card parent padding is 6 horizontal and 12 vertical instead of
 * 12 on every side, and card content padding loses its top and bottom 4. ExclusiveRefButtonPadding
 * uses RefButtonHeight as its right inset, so changing that height also widens the inset.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// Used only through its static members; it holds no instance state.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// This is the only const member, so it can appear in attributes and other constant
        /// expressions, and callers copy its value when they are compiled.
        /// </summary>
        public const float CardTitleLeftMargin = 6.0f;
        /// <summary>
        /// Expression-bodied members are evaluated on every read, so the platform checks and color
        /// constructions below run each time they are used.
        /// </summary>
        public static double RegularCardRowHeight => 44.0;
        /// <summary>
        /// Compares the platform name with "iOS" on each read; every other platform gets the taller
        /// 56 row.
        /// </summary>
        public static double EntryCardRowHeight => (Device.RuntimePlatform == "iOS") ? 44.0 : 56.0;
        public static double ColorBarHeight => 5.0;
        /// <summary>
        /// Any change here also changes the right inset of ExclusiveRefButtonPadding, which reads
        /// this value.
        /// </summary>
        public static double RefButtonHeight => 40.0;
        public static double RefButtonImageWidth => 25.0;
        public static int ButtonCornerRadius => 4;
        public static double UnderButtonLineHeight => 4.0;
        public static double UnderButtonDropShadowHeight => 10.0;

        /// <summary>カードのセクションタイトルに利用する色</summary>
        public static Color DetailTitleColor => Color.FromHex("#526691");
        /// <summary>背景色</summary>
        public static Color BackgroundColor => Color.FromRgb(238, 238, 238);
        /// <summary>カードの区切り線の色</summary>
        public static Color CardLineColor => Color.FromRgb(219, 219, 219);
        /// <summary>カードのセクションタイトルテキスト</summary>
        public static Color CardSectionLabelColor => Color.FromRgb(153, 153, 153);
        /// <summary>カードのタイトルに利用する色</summary>
        public static Color CardTitleColor => Color.Black;
        /// <summary>カードのボタンに利用する色</summary>
        public static Color CardButtonTextColor => Color.FromRgb(78, 145, 249);
        /// <summary>ボタン下線の色</summary>
        public static Color UnderButtonLineColor => Color.Gray;
        /// <summary>Dlg図形ボタンの色</summary>
        public static Color NegativeButtonLineColor => Color.Gray;
        /// <summary>Dlg図形ボタンの色</summary>
        public static Color PositiveButtonLineColor => Color.FromRgb(46, 204, 113);
        /// <summary>ブルー色</summary>
        public static Color PcaCloudBlueColor => Color.FromRgb(36, 83, 156);
        /// <summary>LightGray</summary>
        public static Color LightGray => Color.FromRgb(211, 211, 211);

        /// <summary>通常ページのパディング</summary>
        public static Thickness RegularPagePadding { get { return new Thickness(12.0, 20.0, 12.0, 0.0); } }
        /// <summary>通常セルのパディング</summary>
        public static Thickness RegularCellPadding { get { return new Thickness(8.0, 4.0, 8.0, 4.0); } }
        /// <summary>カードの親パディング</summary>
        public static Thickness CardParentPadding { get { return (Device.RuntimePlatform == "iOS") ? new Thickness(6, 12) : new Thickness(12); } }
        /// <summary>カードのコンテンツのパディング</summary>
        public static Thickness CardContentPadding { get { return (Device.RuntimePlatform == "iOS") ? new Thickness(6, 0, 6, 0) : new Thickness(6, 4, 6, 4); } }
        /// <summary>カードのサブコンテンツのパディング</summary>
        public static Thickness CardSubContentPadding { get { return new Thickness(6, 0, 6, 0); } }
        /// <summary>カードのルートレイアウトパディング</summary>
        public static Thickness CardRootLayoutPadding { get { return new Thickness(0.0, 0.0, 0.0, 32.0); } }
        /// <summary>カードのセクションの下マージン</summary>
        public static double CardSectionBottomMargin { get { return 20.0; } }

        /// <summary>ボタンが無いカードのタイトルのパディング</summary>
        public static Thickness ExclusiveRefButtonPadding { get { return new Thickness(0.0, 0.0, RefButtonHeight, 0.0); } }

        /// <summary>ゴミ箱ボタンのパディング</summary>
        public static Thickness RefButtonPadding { get { return new Thickness(0.0, 1.0, 0.0, 1.0); } }
    }
}
