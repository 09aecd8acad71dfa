/*
 * Makes web addresses, e-mail addresses and other patterns that Linkify recognises clickable in a
 * LinkifyLabel's native text view. Links are added once when the label is attached and again
 * whenever the label raises LinkifyText.
 */
using System;

using Android.Content;
using Android.Text.Util;
using Android.Widget;
using SharedUI;
using SharedUI.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(LinkifyLabel), typeof(LinkifyLabelRenderer))]
namespace SharedUI.Droid.Renderers
{
    public class LinkifyLabelRenderer : CardLabelRenderer
    {
        public LinkifyLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            // Unsubscribing from the old label stops its later LinkifyText events from relinking
            // this renderer's control.
            if (e.OldElement is LinkifyLabel oldElement)
            {
                oldElement.LinkifyText -= newElement_LinkifyText;
            }

            if (e.NewElement is LinkifyLabel newElement)
            {
                newElement.LinkifyText += newElement_LinkifyText;
                AddTextLinks();
            }
        }

        void newElement_LinkifyText(object sender, EventArgs e)
        {
            AddTextLinks();
        }

        void AddTextLinks()
        {
            // Control can still be null before the native view exists; then nothing is linked.
            var text = Control;
            if (text != null)
            {
                // MatchOptions.All asks Linkify to detect every pattern kind it supports.
                Linkify.AddLinks(text, MatchOptions.All);
            }
        }
    }
}
