/*
 * Declares two text layout enums: LineBreakMode, whose four AdjustFontSize members pair with the
 * four plain clip and truncation modes, and TextWrapping, which has NoWrap and Wrap.
 */
using Android.OS;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SharedUI.Drawing
{
    public enum LineBreakMode
    {
        Clip,
        HeadTruncation,
        TailTrancation,
        MiddleTruncation,
        AdjustFontSizeClip,
        AdjustFontSizeHeadTruncation,
        AdjustFontSizeTailTrancation,
        AdjustFontSizeMiddleTruncation,
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap,
    }
}
