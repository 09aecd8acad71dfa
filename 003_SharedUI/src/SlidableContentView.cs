/*
 * Shows one child at a time: SetContent swaps the child and, if there is one and the view already
 * has a size, slides it in from just outside the view's bounds over 250 ms.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 中身を滑らせて入れ替えるビュー。ActivationPage などの画面の土台です。
    /// </summary>
    public class SlidableContentView : ContentView
    {
        /// <summary>
        /// 表示している中身を取得します。
        /// </summary>
        public View MainContent
        {
            get { return this.Content; }
        }

        /// <summary>
        /// 中身を入れ替えます。新しい中身は direction の向きに滑って入ってきます。
        /// </summary>
        /// <param name="content">新しい中身。</param>
        /// <param name="direction">滑る向き。</param>
        public async Task SetContent(View content, SlideDirection direction = SlideDirection.RightToLeft)
        {
            if (content is ISlidableContentView slidable)
            {
                slidable.HostView = this;
            }
            this.Content = content;

            var bounds = new Rectangle(0, 0, this.Width, this.Height);
            // There is no slide when there is no content, the direction is None, or the view has
            // no size yet, as before its first layout; the content just appears.
            if (content == null || direction == SlideDirection.None || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            switch (direction)
            {
                // For a 400-wide view, RightToLeft lays the child out at x 400, and LayoutTo then
                // moves it to x 0.
                case SlideDirection.RightToLeft: content.Layout(bounds.Offset(bounds.Width, 0)); break;
                case SlideDirection.LeftToRight: content.Layout(bounds.Offset(-bounds.Width, 0)); break;
                case SlideDirection.Up: content.Layout(bounds.Offset(0, bounds.Height)); break;
                case SlideDirection.Down: content.Layout(bounds.Offset(0, -bounds.Height)); break;
            }
            await content.LayoutTo(bounds, 250);
        }

        /// <summary>
        /// 中身を外します。
        /// </summary>
        public void RemoveAllContents()
        {
            this.Content = null;
        }
    }
}
