/*
 * Renders a Layout<View> of card rows. Its one extra method invalidates each native child so the
 * row backgrounds are redrawn.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SharedUI.Droid.Renderers
{
    /// <summary>
    /// カードの行を並べるレイアウト (StackLayout / Grid) のレンダラー
    /// </summary>
    public class CardLayoutRenderer : VisualElementRenderer<Layout<View>>
    {
        public CardLayoutRenderer(Context context) : base(context) { }

        /// <summary>
        /// 行の表示が変わると最後の行が変わるので、行の罫線 (CardDrawable) を描き直す
        /// </summary>
        public void UpdateCardChildrenLayout()
        {
            for (int i = 0; i < ChildCount; i++)
            {
                // Invalidate only asks for a redraw; layout is not run again.
                GetChildAt(i).Invalidate();
            }
        }
    }
}
