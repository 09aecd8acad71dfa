/*
 * Draws the card decoration for a Forms view on Android as a background layer. It draws the
 * wrapped drawable first, then the card title vertically centered on the left, an outline for
 * parent cards and a bottom separator line. Card settings come from CardBehavior attached
 * properties of the element, which is reached through a weak reference to its renderer. Once the
 * renderer or element is gone, the title is empty and both widths are zero, so only the base layer
 * is drawn. The separator is skipped for the last visible child of a StackLayout or Grid unless
 * the card is a parent.
 */
using System;
using System.Linq;
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Essentials;

namespace SharedUI.Droid.Renderers
{
    public class CardDrawable<TView> : LayerDrawable
        where TView : Xamarin.Forms.View
    {
        /// <summary>
        /// One Paint is reused across all draw steps, so each step sets its own color, style and
        /// width first.
        /// </summary>
        Paint _paint = new Paint();

        /// <summary>
        /// Held weakly so that this background does not keep its renderer alive; the getter returns
        /// null after the renderer has been collected.
        /// </summary>
        public VisualElementRenderer<TView> ElementRenderer
        {
            get
            {
                return _ElementRenderer == null ? null : _ElementRenderer.Target as VisualElementRenderer<TView>;
            }
            private set
            {
                _ElementRenderer = new WeakReference(value);
            }
        }
        private WeakReference _ElementRenderer;

        public string Title
        {
            get
            {
                return ElementRenderer == null || ElementRenderer.Element == null ? string.Empty : CardBehavior.GetTitle(ElementRenderer.Element);
            }
        }

        /// <summary>
        /// Separator stroke width: 3 for a parent card, 1 for other cards, and 0 when there is no
        /// element, which turns off the separator.
        /// </summary>
        public int LineWidth
        {
            get
            {
                if (ElementRenderer == null || ElementRenderer.Element == null) return 0;
                return IsParent ? 3 : 1;
            }
        }

        public bool IsParent
        {
            get
            {
                // This has no null check of its own, so it must be read only after an element has
                // been confirmed, as Draw does through LineWidth.
                return CardBehavior.GetIsParent(ElementRenderer.Element);
            }
        }

        public bool RowUnderLineVisible
        {
            get
            {
                return CardBehavior.GetIsRowUnderLineVisible(ElementRenderer.Element);
            }
        }

        public int BoderWidth
        {
            get
            {
                if (ElementRenderer == null || ElementRenderer.Element == null) return 0;
                // Outline stroke width: 1 for a parent card and 0 otherwise, which skips the
                // outline.
                return CardBehavior.GetIsParent(ElementRenderer.Element) ? 1 : 0;
            }
        }

        public bool IsLastElement
        {
            get
            {
                bool result = false;
                if (ElementRenderer == null || ElementRenderer.Element == null) return false;
                StackLayout parentStackLayout = ElementRenderer.Element.Parent as StackLayout;
                Grid parentGrid = ElementRenderer.Element.Parent as Grid;
                if (parentStackLayout != null)
                {
                    // Takes the highest layout index among visible children. With children A
                    // visible, B visible and C hidden, the index is 1, so only B counts as last.
                    // If no child is visible, Max throws InvalidOperationException.
                    var index = parentStackLayout.Children.Where(c => c.IsVisible).Select(c => parentStackLayout.Children.IndexOf(c)).Max();

                    if (parentStackLayout.Children[index] == ElementRenderer.Element)
                        result = true;
                }
                else if (parentGrid != null)
                {
                    // Any visible element in the bottom used row counts as last. For example, two
                    // cells in row 2 both match when row 2 is the highest visible row. A parent
                    // that is neither a StackLayout nor a Grid leaves the result false.
                    var maxRow = parentGrid.Children.Where(c => c.IsVisible).Select(c => Grid.GetRow(c)).Max();
                    if (maxRow == Grid.GetRow(ElementRenderer.Element))
                        result = true;
                }

                return result;
            }
        }

        public CardDrawable(Drawable layer, VisualElementRenderer<TView> elementRenderer)
            : base(new Drawable[] { layer })
        {
            ElementRenderer = elementRenderer;
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            // The order matters: the base layer first, then the title, the outline and the
            // separator, each painted over the one before.
            base.Draw(canvas);

            _paint.Color = Units.CardTitleColor.ToAndroid();
            _paint.AntiAlias = true;

            if (!string.IsNullOrEmpty(Title))
            {
                var metrics = Xamarin.Essentials.Platform.CurrentActivity.Resources.DisplayMetrics;

                _paint.TextSize = Tools.ToPixelByDensity(Fonts.Large);
                _paint.SetStyle(Paint.Style.Fill);

                // ベースラインのオフセットを求める
                Paint.FontMetrics fontMetrics = _paint.GetFontMetrics();
                float fontHeight = fontMetrics.Descent - fontMetrics.Ascent;

                // The baseline is placed so that the ascent-to-descent box is centered. For
                // example, with a height of 100, an Ascent of -30 and a Descent of 8, fontHeight
                // is 38 and y = 50 + 19 - 8 = 61. The text then spans 31 to 69, centered on 50.
                canvas.DrawText(Title, DrawingExtentions.ToPlatform(6f), canvas.Height / 2 + (fontHeight / 2 - fontMetrics.Descent), _paint);
            }

            if (BoderWidth > 0)
            {
                _paint.Color = Units.CardLineColor.ToAndroid();
                _paint.SetStyle(Paint.Style.Stroke);
                _paint.StrokeWidth = BoderWidth;

                // The stroke is centered on the clip rectangle's edges, so part of the 1-pixel
                // border may fall outside the clip.
                canvas.DrawRect(canvas.ClipBounds, _paint);
            }

            // LineWidth is checked first so that IsParent is read only when an element exists.
            // Parents always get the separator; other cards get it unless they are the last
            // visible sibling.
            if ((LineWidth > 0 && !IsLastElement) || (LineWidth > 0 && IsParent))
            {
                if (RowUnderLineVisible)
                {
                    // The stroke is centered on this y. With a height of 100, y is 99.5, so a
                    // width-1 line covers 99 to 100, the bottom pixel row. A width-3 parent line
                    // covers 98 to 101 and is partly clipped.
                    double top = canvas.Height - 0.5;
                    _paint.Color = Units.CardLineColor.ToAndroid();
                    _paint.SetStyle(Paint.Style.Stroke);
                    _paint.StrokeWidth = LineWidth;

                    canvas.DrawLine(0, (float)top, canvas.Width, (float)top, _paint);
                }
            }
        }
    }
}
