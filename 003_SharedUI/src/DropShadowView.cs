/*
 * Transparent BoxView that only stores a DropShadowDirection, set to Up unless changed.
 */
using Xamarin.Forms;

namespace SharedUI
{
    public class DropShadowView : BoxView
    {
        public DropShadowView()
        {
            this.Color = Color.Transparent;
            this.Direction = DropShadowDirection.Up;
        }
        public DropShadowDirection Direction { get; set; }
    }
}
