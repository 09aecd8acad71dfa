/*
 * Static colours and sizes for the business-trip expense screens. Each getter builds a new value
 * on every read, and TabHeight measures text each time it is read.
 */
using SharedUI;
using SharedUI.Drawing;
using Xamarin.Forms;

namespace AccApp
{
    /*
     * FIle : A020Units.cs
     * Summary : 出張旅費精算用のユニットクラス
     */
     
     public class A020Units
    {
        /// <summary>
        /// 仮払金色
        /// </summary>
        public static Color KaribaraikinColor
        {
            get
            {
                // Colours are parsed from hex text on each access.
                return Color.FromHex("#3489CA");
            }
        }

        /// <summary>
        /// 出張・旅費色
        /// </summary>
        public static Color ShutchoRyohiColor 
        {
            get
            {
                return Color.FromHex("#C434C9");
            }
        }
        
        /// <summary>
        /// 金額色
        /// </summary>
        public static Color MoneyFieldColor
        {
            get
            {
                return Color.FromHex("#fffde7");
            }
        }

        /// <summary>
        /// 金額の文字色
        /// </summary>
        public static Color MoneyFieldTextColor
        {
            get
            {
                return Color.FromHex("#2c3e50");
            }
        }

        public static GridLength TabHeight
        {
            get
            {
                // Height of a large system-font "Ｗ" in control units plus 32; a measured height of
                // 24 gives an absolute row height of 56.
                return new GridLength(
                    FontStyle.SystemFontOfSize(TormetoNamedSize.Large).MeasureString("Ｗ", SharedUI.Drawing.GraphicsUnit.Control).Height + 32);
            }
        }

        /// <summary>
        /// サムネイルレイアウトのパディング
        /// </summary>
        public static Thickness ThumbnailLayoutPadding
        {
            get
            {
                // 16 on the left and right, 20 on the top and bottom.
                return new Thickness(16, 20, 16, 20);
            }
        }

        /// <summary>
        /// サムネイルレイアウトのスペーシング
        /// </summary>
        public static double ThumbnailLayoutSpacing
        {
            get
            {
                // Plain constant, unlike the measured and combined values in this class.
                return 10;
            }
        }

        /// <summary>
        /// 詳細画面共通パディング。
        /// </summary>
        public static Thickness DetailPagePadding
        {
            get
            {
                // Takes the left, top and right sides of the regular page padding and the bottom
                // of the card root layout padding.
                return new Thickness(
                    Units.RegularPagePadding.Left,
                    Units.RegularPagePadding.Top,
                    Units.RegularPagePadding.Right,
                    Units.CardRootLayoutPadding.Bottom);
            }
        }

    }

}
