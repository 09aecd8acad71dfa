/*
 * Lays out square photo thumbnails and keeps loaded only those in the visible scroll band.
 * AddPhotoImages adds one image per photo with its Tag set to the thumbnail path and regenerates
 * missing thumbnails on a background task. RefreshImageCash, called while scrolling, then sets or
 * clears each image's FileName from OldTag or Tag. A static lock serializes thumbnail creation
 * across all instances, and UI updates are posted back to the main thread.
 */
using SharedUI;
using SharedUI.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AccApp
{
    public class A020ThumbnailLayout : CenterWrapLayout
    {
        static readonly Object s_LockObject = new object();

        public A020ThumbnailLayout()
        {
        }

        public void RefreshImageCash(Rectangle scrollViewBounds, double scrollY, double thumbnailLayoutPositionY)
        {
            // Shifts the scroll view's bounds down by the scroll offset: bounds Y 0, height 600
            // and scrollY 400 give a visible band from 400 to 1000.
            var overBounds = scrollViewBounds.Y + scrollY;

            var scrollViewRegion = new Rectangle(scrollViewBounds.X, overBounds, scrollViewBounds.Width, scrollViewBounds.Height);

            foreach (var child in Children)
            {
                var image = child as ThumbnailImage;

                var imageMinY = thumbnailLayoutPositionY + image.Y;
                var imageMaxY = imageMinY + image.Height;
                // An image counts as visible if its top or bottom edge, at its X, lies in the
                // band; with the layout at 300, an image at Y 200 and height 150 spans 500 to 650
                // and is loaded.
                if (scrollViewRegion.Contains(child.X, imageMinY) || scrollViewRegion.Contains(child.X, imageMaxY))
                {
                    // Existence is checked first because ThumbnailImage.FileName throws for a
                    // non-empty path that does not exist; OldTag wins over Tag when both files
                    // exist.
                    if(image.OldTag != null && File.Exists((string)image.OldTag))
                    {
                        image.FileName = (string)image.OldTag;
                    }
                    else if(File.Exists((string)image.Tag))
                    {
                        image.FileName = (string)image.Tag;
                    }
                }
                else
                {
                    // An empty name skips the setter's file check and unloads the image.
                    image.FileName = string.Empty;
                }
            }
        }

        public Task AddPhotoImages(IEnumerable<A020ThumbnailInfo> infos, CancellationToken cancellationToken)
        {
            // Returns null, not a task, when there are no infos, so callers must handle a null
            // result.
            if (!infos.Any()) return null;

            var padding = Padding;

            var minScreenWidthSize = DeviceDisplay.MainDisplayInfo;
            // Cell width is the shorter screen side after ToXamarinForms, minus horizontal
            // padding, capped at 200; 360 with padding 20 gives min(340, 200) = 200.
            var cellWidth = Math.Min(Math.Min(minScreenWidthSize.Width, minScreenWidthSize.Height).ToXamarinForms() - padding.HorizontalThickness, 200);
            var cellHeight = cellWidth;

            // One recognizer serves all images; the handler finds the tapped image from the
            // sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += PhotoImage_Clicked;

            var thumbnailReCreateNameList = new List<string>();
            foreach (var info in infos)
            {
                var thumbnailName = A020PhotoTools.GetThumbnailName(info.ImageName);

                var photoImage = new ThumbnailImage()
                {
                    BackgroundColor = Color.White,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = cellWidth,
                    HeightRequest = cellHeight,
                    Tapped = info.Tapped,
                };
                var path = A020PhotoTools.GetThumbnailFullPath(thumbnailName, false);
                photoImage.Tag = path;
                // Images start with no FileName and show nothing until RefreshImageCash runs;
                // photos whose thumbnail file is missing are queued for regeneration.
                if (!File.Exists(path))
                {
                    thumbnailReCreateNameList.Add(info.ImageName);
                }

                photoImage.GestureRecognizers.Add(tapGestureRecognizer);
                Children.Add(photoImage);
            }

            return Task.Run(() =>
            {
                try
                {
                    foreach (var imageName in thumbnailReCreateNameList)
                    {
                        var thumbnailName = A020PhotoTools.GetThumbnailName(imageName);

                        // Checked before each thumbnail, so cancelling stops the loop between
                        // files; that exception and any other failure are swallowed below.
                        cancellationToken.ThrowIfCancellationRequested();
                        lock (s_LockObject)
                        {
                            var imagePath = A020PhotoTools.GetImageFullPath(imageName, false);
                            // Photos whose source image is gone are skipped and get no thumbnail.
                            if (File.Exists(imagePath))
                            {
                                var thumbnailPath = A020PhotoTools.GetThumbnailFullPath(thumbnailName, true);
                                A020PhotoTools.CreateAndSaveThumbnail(imagePath, thumbnailPath);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var fileName = A020PhotoTools.GetThumbnailFullPath(thumbnailName, false);
                                    var photoImage = Children.Select((x) =>
                                    {
                                        return new { x, image = x as ThumbnailImage };
                                    })
                                    .Where(b => b.image?.Tag != null && (string)b.image.Tag == fileName)
                                    .Select(b => b.image)
                                    .FirstOrDefault();

                                    if (photoImage != null)
                                    {
                                        photoImage.OldTag = null;
                                        // FileName is set only when the image is currently loaded,
                                        // that is on screen; off-screen images pick up the new
                                        // file at the next RefreshImageCash.
                                        if (!string.IsNullOrEmpty(photoImage.FileName))
                                        {
                                            photoImage.FileName = fileName;
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception) { }
            }, cancellationToken);
        }
        void PhotoImage_Clicked(object sender, EventArgs e)
        {
            var photoImage = sender as ThumbnailImage;
            if (photoImage?.Tapped != null)
            {
                photoImage.Tapped.Invoke();
            }
        }

        /// <summary>
        /// Removes only the first image whose Tag equals the thumbnail path for imageName, and does
        /// nothing if none matches.
        /// </summary>
        public void DeletePhotoImage(string imageName)
        {
            View deleteTarget = null;
            foreach (var child in Children)
            {
                var photoImage = child as ThumbnailImage;
                if (photoImage != null)
                {
                    var thumbnailName = A020PhotoTools.GetThumbnailName(imageName);
                    if (photoImage.Tag != null && (string)photoImage.Tag == A020PhotoTools.GetThumbnailFullPath(thumbnailName, false))
                    {
                        deleteTarget = photoImage;
                        break;
                    }
                }
            }

            if (deleteTarget != null)
            {
                Children.Remove(deleteTarget);
            }
        }
    }
}
