/*
 * Draws SegmentButton elements on Android with a custom Button subclass whose background, text and
 * arrow glyphs are all painted by a layered drawable. The renderer swaps in a radio-style or plain
 * native button when an element is set, pushes later Color and SelectedTextColor changes into it,
 * and receives its clicks back to run the element's command. Each native button colours a
 * three-child state background and a text ColorStateList from its Color. SegmentButtonDrawable
 * then draws either centred text or an arrow path sized to the button.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SharedUI;
using SharedUI.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SegmentButton), typeof(SegmentButtonRenderer))]
namespace SharedUI.Droid
{
    public class SegmentButtonRenderer : ButtonRenderer
    {
        public SegmentButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // A null NewElement means the renderer is being detached, so no native button is
            // created.
            if (e.NewElement != null)
            {
                var element = (SegmentButton)e.NewElement;
                // IsRadioButton chooses the subclass. Both receive the element's text, segment
                // type and colours, plus this renderer so clicks can be forwarded back.
                if (element.IsRadioButton)
                    SetNativeControl(new SegmentRadioButton_Android(Context,
                                                                element.Text,
                                                                element.SegmentType,
                                                                element.Color.ToAndroid(),
                                                                element.SelectedTextColor.ToAndroid(),
                                                                this));
                else
                    SetNativeControl(new SegmentButton_Android(Context,
                                                                element.Text,
                                                                element.SegmentType,
                                                                element.Color.ToAndroid(),
                                                                element.SelectedTextColor.ToAndroid(),
                                                                this));
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Property changes can arrive before the native control exists or after the element is
            // cleared; both cases are ignored.
            if (Element == null || Control == null)
                return;

            if (e.PropertyName == SegmentButton.ColorProperty.PropertyName)
            {
                // The control is the SegmentButtonBase_Android set in OnElementChanged.
                // UpdateLayout rebuilds its background and text colours so the new colour appears.
                var renderer = (SegmentButtonBase_Android)Control;
                var element = (SegmentButton)Element;
                renderer.Color = element.Color.ToAndroid();
                renderer.UpdateLayout();
            }

            if (e.PropertyName == SegmentButton.SelectedTextColorProperty.PropertyName)
            {
                var renderer = (SegmentButtonBase_Android)Control;
                var element = (SegmentButton)Element;
                renderer.SelectedTextColor = element.SelectedTextColor.ToAndroid();
                renderer.UpdateLayout();
            }
        }

        /// <summary>
        /// Called from the native button's click handler; it runs the element's command through
        /// SegmentButton.OnCommand.
        /// </summary>
        public void OnClickCommand()
        {
            ((SegmentButton)Element).OnCommand();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (Control != null)
            {
                // The background's callback is detached before the background itself is removed,
                // which unlinks the drawable from the view when it leaves the window.
                if (Control.Background != null)
                    Control.Background.SetCallback(null);
                Control.SetBackground(null);
            }
        }
    }

    /// <summary>
    /// Radio-style segment whose first background child is filled with Color rather than white, and
    /// whose disabled text uses SelectedTextColor.
    /// </summary>
    public class SegmentRadioButton_Android : SegmentButtonBase_Android
    {
        public SegmentRadioButton_Android(Context context, string text, SegmentButton.SegmentTypes type, Android.Graphics.Color color, Android.Graphics.Color textColor, SegmentButtonRenderer renderer) : base(context, text, type, color, textColor, renderer)
        {
            SetTextColor(GetColorStateList());
        }

        protected override StateListDrawable SetColor(Drawable drawable)
        {
            // Mutate gives this button its own drawable state, so recolouring it does not change
            // other drawables loaded from the same resource. The cast expects a StateListDrawable
            // with at least three children.
            var stateDrawable = drawable.Mutate() as StateListDrawable;

            // The stroke width is 2 scaled pixels truncated to an int: at a ScaledDensity of 2.75
            // it is 5 px.
            var strokeWidth = (int)(2.0f * Xamarin.Essentials.Platform.CurrentActivity.Resources.DisplayMetrics.ScaledDensity);
            // An alpha of 50 out of 255 gives the second child a faint tint of Color, about 20
            // percent opaque.
            var alpha = 50;

            // SelectDrawable makes child n the Current drawable so it can be edited; children 0, 1
            // and 2 are set in that order.
            stateDrawable.SelectDrawable(0);
            var enabledDrawable = stateDrawable.Current as GradientDrawable;
            // enabled
            enabledDrawable.SetColor((int)Color);
            enabledDrawable.SetStroke(strokeWidth, Color);

            stateDrawable.SelectDrawable(1);
            var pressedDrawable = stateDrawable.Current as GradientDrawable;
            // selected
            pressedDrawable.SetColor(Android.Graphics.Color.Argb(alpha, Color.R, Color.G, Color.B));
            pressedDrawable.SetStroke(strokeWidth, Color);

            stateDrawable.SelectDrawable(2);
            var backgroundDrawable = stateDrawable.Current as GradientDrawable;
            // defalut
            backgroundDrawable.SetColor(Android.Graphics.Color.White);
            backgroundDrawable.SetStroke(strokeWidth, Color);

            return stateDrawable;
        }

        protected override Android.Content.Res.ColorStateList GetColorStateList()
        {
            // ColorStateList uses the first state set that matches, so the disabled entry takes
            // priority over pressed and default.
            var enabledStates = new int[][]
            {
                new int[]{-Android.Resource.Attribute.StateEnabled}, // disabled
                new int[]{Android.Resource.Attribute.StatePressed}, // pressed
                new int[]{-Android.Resource.Attribute.StatePressed}, // default
            };
            var colors = new int[]{
                SelectedTextColor,  // disabled
                Color,              // pressed
                Color,              // enabled
            };
            return new Android.Content.Res.ColorStateList(enabledStates, colors);
        }
    }

    /// <summary>
    /// Plain segment whose background children are white except the second, which takes the faint
    /// Color tint; disabled text uses the gray colour resource.
    /// </summary>
    public class SegmentButton_Android : SegmentButtonBase_Android
    {
        public SegmentButton_Android(Context context, string text, SegmentButton.SegmentTypes type, Android.Graphics.Color color, Android.Graphics.Color textColor, SegmentButtonRenderer renderer) : base(context, text, type, color, textColor, renderer)
        {
            SetTextColor(GetColorStateList());
        }

        protected override StateListDrawable SetColor(Drawable drawable)
        {
            var strokeWidth = (int)(2.0f * Xamarin.Essentials.Platform.CurrentActivity.Resources.DisplayMetrics.ScaledDensity);
            var alpha = 50;
            var stateDrawable = drawable.Mutate() as StateListDrawable;

            stateDrawable.SelectDrawable(0);
            var enabledDrawable = stateDrawable.Current as GradientDrawable;
            // enabled
            enabledDrawable.SetColor(Android.Graphics.Color.White);
            enabledDrawable.SetStroke(strokeWidth, Color);

            stateDrawable.SelectDrawable(1);
            var pressedDrawable = stateDrawable.Current as GradientDrawable;
            // selected
            pressedDrawable.SetColor(Android.Graphics.Color.Argb(alpha, Color.R, Color.G, Color.B));
            pressedDrawable.SetStroke(strokeWidth, Color);

            stateDrawable.SelectDrawable(2);
            var defaultDrawable = stateDrawable.Current as GradientDrawable;
            // default
            defaultDrawable.SetColor(Android.Graphics.Color.White);
            defaultDrawable.SetStroke(strokeWidth, Color);

            return stateDrawable;
        }

        protected override Android.Content.Res.ColorStateList GetColorStateList()
        {
            var enabledStates = new int[][]
            {
                new int[]{-Android.Resource.Attribute.StateEnabled}, // disabled
                new int[]{Android.Resource.Attribute.StatePressed}, // pressed
                new int[]{-Android.Resource.Attribute.StatePressed}, // default
            };
            // API level 23 and later use the theme-aware GetColor overload; earlier versions use
            // the older single-argument call.
            var colors = (int)Android.OS.Build.VERSION.SdkInt >= 23 ? new int[]{
                Resources.GetColor(Resource.Color.button_text_color_gray, null),                // disabled
                Color,                                                                          // pressed
                Color,                                                                          // enabled
            } : new int[]{
                Resources.GetColor(Resource.Color.button_text_color_gray),                    // disabled
                Color,                                                                        // pressed
                Color,                                                                        // enabled
            };
            return new Android.Content.Res.ColorStateList(enabledStates, colors);
        }
    }

    /// <summary>
    /// Native button shared by both segment styles. It holds the colours and segment type that the
    /// subclasses and the drawable read, while the subclasses supply the background colouring and
    /// the text ColorStateList.
    /// </summary>
    public abstract class SegmentButtonBase_Android : Android.Widget.Button
    {
        public Android.Graphics.Color SelectedTextColor { get; set; }
        public Android.Graphics.Color Color { get; set; }

        /// <summary>
        /// The renderer is held through a WeakReference, so Renderer returns null once the renderer
        /// has been collected or if it was never set.
        /// </summary>
        private WeakReference _Renderer;
        private SegmentButtonRenderer Renderer
        {
            get
            {
                if (_Renderer == null)
                    return null;
                return _Renderer.Target as SegmentButtonRenderer;
            }
            set
            {
                _Renderer = value != null ? new WeakReference(value) : null;
            }
        }

        protected SegmentButton.SegmentTypes SegmentType { get; private set; }

        private bool IsArrowButton
        {
            get
            {
                return SegmentType == SegmentButton.SegmentTypes.ArrowLeft || SegmentType == SegmentButton.SegmentTypes.ArrowRight;
            }
        }

        public SegmentButtonBase_Android(Context context, string text, SegmentButton.SegmentTypes type, Android.Graphics.Color color, Android.Graphics.Color textColor, SegmentButtonRenderer renderer) : base(context)
        {
            Text = text;
            // The paint flags are replaced with anti-aliasing only. SegmentButtonDrawable also
            // uses this Paint to draw the text and arrows.
            Paint.Flags = PaintFlags.AntiAlias;
            Renderer = renderer;
            Color = color;
            SelectedTextColor = textColor;
            SegmentType = type;
            // Color must already be assigned here, because GetBackgroundDrawable calls the
            // subclass's SetColor inside the base constructor, before the subclass constructor
            // body runs.
            Background = new SegmentButtonDrawable(GetBackgroundDrawable(type), this);
            SetPadding(0, 0, 0, 0);
            Click += Segment_Click;
        }

        private void Segment_Click(object sender, EventArgs e)
        {
            Renderer.OnClickCommand();
        }

        protected abstract StateListDrawable SetColor(Drawable drawable);
        protected abstract Android.Content.Res.ColorStateList GetColorStateList();

        /// <summary>
        /// Left and ArrowLeft share the left-edge drawable, and Right and ArrowRight share the
        /// right-edge one; any other type throws.
        /// </summary>
        private Drawable GetBackgroundDrawable(SegmentButton.SegmentTypes type)
        {
            switch (type)
            {
                case SegmentButton.SegmentTypes.Left: return SetColor(Resources.GetDrawable(Resource.Drawable.segment_button_left, null));
                case SegmentButton.SegmentTypes.ArrowLeft: return SetColor(Resources.GetDrawable(Resource.Drawable.segment_button_left, null));
                case SegmentButton.SegmentTypes.Center: return SetColor(Resources.GetDrawable(Resource.Drawable.segment_button_center, null));
                case SegmentButton.SegmentTypes.Right: return SetColor(Resources.GetDrawable(Resource.Drawable.segment_button_right, null));
                case SegmentButton.SegmentTypes.ArrowRight: return SetColor(Resources.GetDrawable(Resource.Drawable.segment_button_right, null));
                default: throw new NotImplementedException();
            }
        }

        public void UpdateLayout()
        {
            // A new SegmentButtonDrawable also drops the cached arrow path. PostInvalidate
            // requests a redraw and may be called from a thread other than the UI thread.
            Background = new SegmentButtonDrawable(GetBackgroundDrawable(SegmentType), this);
            SetTextColor(GetColorStateList());
            PostInvalidate();
        }

        /// <summary>
        /// Leaving this empty suppresses Button's own text rendering, so only the background
        /// drawable paints the text or arrow.
        /// </summary>
        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            // draw in SegmentButtonDrawable.Draw
        }

        /// <summary>
        /// Background layer that draws the segment shape, then paints the label text or an arrow on
        /// top using the button's Paint and current text colour.
        /// </summary>
        private class SegmentButtonDrawable : LayerDrawable
        {
            /// <summary>
            /// The button is held weakly, so Button returns null once the button has been
            /// collected.
            /// </summary>
            private WeakReference _Button;
            private Android.Graphics.Path _ArrowPath;

            public SegmentButtonBase_Android Button
            {
                get
                {
                    if (_Button == null)
                        return null;
                    return _Button.Target as SegmentButtonBase_Android;
                }
                private set
                {
                    _Button = new WeakReference(value);
                }
            }

            private Android.Graphics.Path ArrowPath
            {
                get
                {
                    // The arrow path is built lazily from the button's current Width and Height
                    // and cached until the bounds change.
                    if (!Button.IsArrowButton)
                        return null;
                    if (_ArrowPath == null)
                        _ArrowPath = Button.SegmentType == SegmentButton.SegmentTypes.ArrowLeft ?
                            GetLeftArrowPath(Button.Width, Button.Height) :
                            GetRightArrowPath(Button.Width, Button.Height);
                    return _ArrowPath;
                }
            }

            public SegmentButtonDrawable(Drawable drawable, SegmentButtonBase_Android button) : base(new Drawable[] { drawable })
            {
                Button = button;
            }

            protected override void OnBoundsChange(Rect bounds)
            {
                // Clearing the cache makes the next Draw rebuild the arrow for the new size.
                _ArrowPath = null;
                base.OnBoundsChange(bounds);
            }

            /// <summary>
            /// Seven-point right-pointing arrow built with integer division. Example for 70 × 50:
            /// tip at (50, 25), back edge of the head at x 35 from y 10 to 40, and a shaft from x
            /// 20 to 35 between y 20 and 30.
            /// </summary>
            private Android.Graphics.Path GetRightArrowPath(int width, int height)
            {
                var path = new Android.Graphics.Path();
                path.MoveTo(width - width / 7 * 2, height / 2);
                path.LineTo(width / 2, height / 5);
                path.LineTo(width / 2, height / 5 * 2);
                path.LineTo(width - width / 7 * 5, height / 5 * 2);
                path.LineTo(width - width / 7 * 5, height / 5 * 3);
                path.LineTo(width / 2, height / 5 * 3);
                path.LineTo(width / 2, height / 5 * 4);
                path.Close();
                return path;
            }

            /// <summary>
            /// Mirror image of the right arrow: for 70 × 50 the tip is at (20, 25) and the shaft
            /// runs from x 35 to 50.
            /// </summary>
            private Android.Graphics.Path GetLeftArrowPath(int width, int height)
            {
                var path = new Android.Graphics.Path();
                path.MoveTo(width / 7 * 2, height / 2);
                path.LineTo(width / 2, height / 5);
                path.LineTo(width / 2, height / 5 * 2);
                path.LineTo(width / 7 * 5, height / 5 * 2);
                path.LineTo(width / 7 * 5, height / 5 * 3);
                path.LineTo(width / 2, height / 5 * 3);
                path.LineTo(width / 2, height / 5 * 4);
                path.Close();
                return path;
            }

            public override void Draw(Android.Graphics.Canvas canvas)
            {
                // The segment shape is drawn first so the text or arrow lands on top of it.
                base.Draw(canvas);

                // CurrentTextColor is the ColorStateList colour for the button's present state, so
                // the pressed and disabled looks follow the state list.
                Button.Paint.Color = new Android.Graphics.Color(Button.CurrentTextColor);
                // The text size is fixed at the Large named size converted to pixels; it is not
                // taken from the element.
                Button.Paint.TextSize = Tools.ToPixelByDensity(Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Large));
                if (Button.IsArrowButton)
                {
                    canvas.DrawPath(ArrowPath, Button.Paint);
                }
                else
                {
                    var fontMetrics = Button.Paint.GetFontMetrics();
                    // Text is centred horizontally by its measured width, and vertically by
                    // shifting the baseline by half of ascent plus descent. Example: Height 50,
                    // ascent −30 and descent 8 give y = 25 + 11 = 36.
                    canvas.DrawText(Button.Text,
                        Button.Width / 2 - Button.Paint.MeasureText(Button.Text) / 2.0f,
                        Button.Height / 2 - (fontMetrics.Ascent + fontMetrics.Descent) / 2.0f,
                        Button.Paint);
                }
            }
        }
    }
}
