/*
 * Renders a DesignView on Android by drawing its Design object onto the native canvas.
 * OnElementChanged subscribes to the element's Invalidated event and turns bursts of events into
 * one redraw request. OnDraw then pushes the element's binding context into the design and paints
 * the background and the design over the element's full width and height. Dispose ends the event
 * subscription.
 */
using Android.Content;
using Android.Graphics;
using SharedUI;
using SharedUI.Drawing;
using SharedUI.Droid;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DesignView), typeof(DesignViewRenderer))]

namespace SharedUI.Droid
{
    public class DesignViewRenderer : BoxRenderer
    {
        /// <summary>
        /// Rx subscription to the current element's Invalidated event. Disposing it detaches the
        /// handler.
        /// </summary>
        private IDisposable _Observer;
        /// <summary>
        /// Holds the last drawn binding context weakly, so this renderer does not keep that object
        /// alive.
        /// </summary>
        private WeakReference m_BindingContext;

        public DesignViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement is DesignView element)
            {
                if (_Observer != null)
                {
                    _Observer.Dispose();
                }
                // Throttle passes an event on only after 200 ms with no newer one, so only the
                // last event's bounds in a burst reach the view. Throttle delivers off the UI
                // thread, which is why PostInvalidate is used here.
                _Observer = Observable.FromEvent<EventHandler<InvalidatedEventArgs>, InvalidatedEventArgs>(
                    h => (object sender, InvalidatedEventArgs e2) => h.Invoke(e2),
                    h => element.Invalidated += h,
                    h => element.Invalidated -= h
                ).Throttle(TimeSpan.FromMilliseconds(200))
                .Subscribe(e2 =>
                {
                    var rect = e2.Bounds;
                    // A zero rectangle means redraw the whole view. Any other bounds are cut to
                    // ints, so a Left of 10.7 becomes 10.
                    if (rect == Rectangle.Zero)
                    {
                        PostInvalidate();
                    }
                    else
                    {
                        PostInvalidate((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
                    }
                });
            }

            Invalidate();
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            _Observer?.Dispose();
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region 描画

        private object BindingContext
        {
            get { return m_BindingContext == null ? null : m_BindingContext.Target; }
            set { m_BindingContext = value == null ? null : new WeakReference(value); }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            var element = (DesignView)Element;
            var design = element.Design;
            var context = element.BindingContext;
            if (design == null) return;
            BindingContext = element.BindingContext;
            // The binding context is assigned between SuspendInvalidated and ResumeInvalidated, so
            // pushing it in during a draw is not handled as an ordinary invalidation.
            design.SuspendInvalidated();
            design.BindingContext = element.BindingContext;
            design.ResumeInvalidated();
            Background.Draw(canvas);
            design.Draw(canvas, new Rectangle(0, 0, element.Width, element.Height));
        }

        #endregion 描画
    }
}
