/*
 * A scroll view that, on each scroll, tells a named thumbnail layout inside it which band is
 * visible, so that layout can load or clear its images; it also raises a scroll-to-end request
 * event.
 */
using SharedUI;
using SharedUI.Drawing;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AccApp
{
    public class A020ScrollView : ScrollView
    {
        public A020ScrollView()
        {
            Scrolled += A020ScrollView_Scrolled;
        }
        void A020ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            var scrollView = sender as ScrollView;
            if (scrollView == null) return;

            var scrollY = e.ScrollY;

            var thumb = scrollView.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (thumb == null) return;

            thumb.RefreshImageCash(Bounds, scrollY, ThumbnailLayoutPositionY);
        }

        public double ThumbnailLayoutPositionY => GetThumbnailLayoutPositionY();
        double GetThumbnailLayoutPositionY()
        {
            var scrollView = this;
            var scrollContent = scrollView.FindByName<StackLayout>("ScrollContent");
            var paddingLayout = scrollView.FindByName<StackLayout>("ThumbnailPaddingLayout");
            var thumb = scrollView.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (thumb == null || scrollContent == null || paddingLayout == null) return 0;

            // Sums the Y of three nested layouts to get the thumbnail layout's top in
            // scroll-content coordinates, for example 0 + 40 + 120 = 160; returns 0 if any named
            // element is missing.
            return scrollContent.Y + paddingLayout.Y + thumb.Y;
        }

        public event EventHandler DemandScrollToEnd;
        public void FireDemandScrollToEnd()
        {
            if (DemandScrollToEnd != null) DemandScrollToEnd(this, EventArgs.Empty);
        }
    }
}
