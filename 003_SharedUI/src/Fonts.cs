using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// よく使うフォント。
    /// </summary>
    public static class Fonts
    {
        /// <summary>大きい文字 (カードの題名と値)</summary>
        public static Font Large => Font.SystemFontOfSize(NamedSize.Large);
    }
}
