/*
 * Renders a Xamarin.Forms PullDownRefreshLayout on Android as a SwipeRefreshLayout subclass that
 * also draws a status line and a last-update time above its content. OnElementChanged builds the
 * native layout, moves the rendered Forms content into it and registers the renderer as its
 * refresh listener. A pull calls OnRefresh, which sets the element's IsRefreshing and runs its
 * command. That property change then comes back through OnElementPropertyChanged, which stamps the
 * time and syncs the native Refreshing state.
 */
using Android.Content;
using Android.Graphics;
using SharedUI.Droid;
using SharedUI.Droid.Renderers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SharedUI.PullDownRefreshLayout), typeof(PullDownRefreshRenderer))]

namespace SharedUI.Droid
{
    public class PullDownRefreshLayout_Android : SwipeRefreshLayout
    {
        public DateTime UpdateTime { get; set; }

        private Paint _Paint;

        public PullDownRefreshLayout_Android(Context context) : base(context)
        {
            _Paint = new Paint();
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The spinner cycles through these four colour resources; they are applied on attach
            // to a window rather than in the constructor.
            this.SetColorSchemeResources(
                Resource.Color.pull_down_refresh_color_blue,
                Resource.Color.pull_down_refresh_color_green,
                Resource.Color.pull_down_refresh_color_orange,
                Resource.Color.pull_down_refresh_color_purple);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Text placement follows the current Y of the first child, so the text moves as the
            // content is pulled down.
            var views_top = this.GetChildAt(0).GetY();
            var boundForTopText = _Paint.GetFontMetrics();
            var size1 = 35;
            var size2 = 30;

            // With size2 = 30 and size1 = 35, the cap is 95. A top of 200 gives min(170, 95) = 95
            // and position2 = 60. A top of 80 gives 50 and 15.
            var position1 = Math.Min(views_top - size2, size2 * 2 + size1);
            var position2 = position1 - size1;
            // The status message depends on Refreshing, so it switches once the control enters the
            // refreshing state.
            var str1 = Refreshing ? "読み込み中..." : "画面を引き下げて更新...";
            _Paint.TextSize = size1;
            canvas.DrawText(str1, this.Width / 2 - _Paint.MeasureText(str1) / 2, position2, _Paint);

            var time = UpdateTime.ToShortDateString() + " " + UpdateTime.ToShortTimeString();
            var str2 = string.Format("最後の更新 : {0}", time);
            _Paint.TextSize = size2;
            canvas.DrawText(str2, this.Width / 2 - _Paint.MeasureText(str2) / 2, position1, _Paint);
        }

        public void UpdateTimeText(DateTime time)
        {
            UpdateTime = time;
        }
    }

    public class PullDownRefreshRenderer : ViewRenderer<PullDownRefreshLayout, PullDownRefreshLayout_Android>, AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout.IOnRefreshListener
    {
        public PullDownRefreshRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<PullDownRefreshLayout> e)
        {
            base.OnElementChanged(e);

            var element = e.NewElement;
            if (element == null) return;

            var nativeView = new PullDownRefreshLayout_Android(Context);

            nativeView.SetOnRefreshListener(this);

            var content = element.Content;

            var child = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(content, Context).View;
            // Detaching first lets the child be added here, because Android rejects adding a view
            // that already has a parent.
            child.RemoveFromParent();
            nativeView.AddView(child);

            element.Content = null;

            SetNativeControl(nativeView);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == PullDownRefreshLayout.IsRefreshingProperty.PropertyName)
            {
                var control = Control;
                var element = Element;
                // The time is stamped only when a refresh starts, so the drawn time is the start
                // of the latest refresh.
                if (element.IsRefreshing) control.UpdateTimeText(System.DateTime.Now);
                control.Refreshing = element.IsRefreshing;
            }
        }

        public void OnRefresh()
        {
            var element = Element;
            // This guard keeps a repeated pull from running the command again while a refresh is
            // still in progress.
            if (element.IsRefreshing) return;
            element.IsRefreshing = true;
            element.OnRefreshCommand();
        }
    }
}
