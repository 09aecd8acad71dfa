/*
 * An image control holding a checked file name, untyped Tag and OldTag values and a tap action,
 * which the thumbnail layout uses to choose the file to show.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

namespace AccApp
{
    public class ThumbnailImage : Image
    {
        public static readonly BindableProperty FileNameProperty =
            BindableProperty.Create("FileName", typeof(string), typeof(ThumbnailImage), string.Empty, BindingMode.TwoWay);

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set
            {
                // Assigning the current value does nothing; a non-empty path must exist on disk or
                // ArgumentException is thrown, while null or empty clears without a check.
                if (FileName == value) return;

                if (!string.IsNullOrEmpty(value) && !File.Exists(value))
                    throw new ArgumentException("FileName");

                SetValue(FileNameProperty, value);
            }
        }
        public object Tag { get; set; }
        public object OldTag { get; set; }

        public Action Tapped { get; set; }

        public ThumbnailImage()
        {
            OldTag = null;
        }
    }
}
