/*
 * Picks or shoots a photo for an expense report header, rescales it, and stores it under a
 * per-database, per-user folder in the app's private files area. It can later find or delete those
 * files. SelectFromPicture and TakePicture first check the header's stored image count. They then
 * hand the picked file and the screen size to SavePhotoImage. Every path comes from GetDirectory,
 * which parses the current data area's name, so path building, saving and deleting all need
 * PcaAppContext to hold a valid account and data area. SaveScaledImage decodes its stream twice,
 * once for bounds and once for pixels, so the stream must be seekable.
 */
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PCA.CloudLib;
using SharedUI;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Environment = Android.OS.Environment;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace AccApp
{
    public partial class A020PhotoTools
    {
        /// <summary>
        /// Stores the caller's id and the expense report header id; HeaderId is what
        /// ValidateImageCount checks before each pick or shot.
        /// </summary>
        public A020PhotoTools(string uniqueId, int headerId)
        {
            UniqueId = uniqueId;
            HeaderId = headerId;
        }

        public string UniqueId { get; private set; }
        public int HeaderId { get; private set; }

        private PcaMediaPicker _mediaPicker;

        /// <summary>
        /// The picker is created on first access and the same instance is reused for every later
        /// pick or shot through this object.
        /// </summary>
        public PcaMediaPicker MediaPicker 
        {
            get
            {
                if (_mediaPicker == null)
                {
                    _mediaPicker = new PcaMediaPicker();
                }

                return _mediaPicker;
            }
        }

        /// <summary>
        /// 画像を選択する。
        /// </summary>
        /// <returns></returns>
        public async Task<AccLib.ExpenseReportImage> SelectFromPicture()
        {
            // Returns null without opening the picker when the header already holds 100 or more
            // images; ValidateImageCount shows the toast itself.
            if (!ValidateImageCount(HeaderId)) { return null; }

            AccLib.ExpenseReportImage image = null;
            string imageName = string.Empty;

            try
            {
                // Screen size is read before the picker opens and passed to SavePhotoImage along
                // with the picked file.
                Xamarin.Essentials.DisplayInfo displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                var displaySize = new Xamarin.Forms.Size(displayInfo.Width, displayInfo.Height);

                // The continuation runs once the picker task ends. Only a task that neither
                // faulted nor was cancelled yields an image, so a cancelled pick or a picker
                // failure leaves image null and null is returned.
                await MediaPicker.SelectPhotoAsync(
                    new CameraMediaStorageOptions
                    {
                        PercentQuality = 100,
                        DefaultCamera = CameraDevice.Rear,
                    }).ContinueWith(t =>
                    {
                        if(t.IsFaulted)
                        {
                            var aex = t.Exception;
                            if(null != aex)
                            {
                                var ex = aex.InnerException;
                            }
                        }
                        else if(!t.IsCanceled)
                        {
                            var file = t.Result;
                            image = SavePhotoImage(file, displaySize);
                        }
                    });

            }
            catch (PcaException)
            {
                // A PcaException, such as the one GetDirectory throws for an unrecognised data
                // area name, reaches the caller; any other exception becomes a toast and the
                // method returns null.
                throw;
            }
            catch (Exception ex)
            {
                Tools.ShowToast(ex.Message);
            }

            return image;
        }


        /// <summary>
        /// 写真を撮る。
        /// </summary>
        public async Task<AccLib.ExpenseReportImage> TakePicture()
        {
            if (!ValidateImageCount(HeaderId)) { return null; }

            AccLib.ExpenseReportImage image = null;
            string imageName = string.Empty;

            try
            {
                Xamarin.Essentials.DisplayInfo displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                var displaySize = new Xamarin.Forms.Size(displayInfo.Width, displayInfo.Height);

                // Same flow as SelectFromPicture, but through the camera, with the rear camera as
                // default and quality at 100 percent.
                await MediaPicker.TakePhotoAsync(
                    new CameraMediaStorageOptions
                    {
                        PercentQuality = 100,
                        DefaultCamera = CameraDevice.Rear,
                    }).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            var aex = t.Exception;
                            if (null != aex)
                            {
                                var ex = aex.InnerException;
                            }
                        }
                        else if (!t.IsCanceled)
                        {
                            var file = t.Result;
                            image = SavePhotoImage(file, displaySize);
                        }
                    });
            }
            catch (PcaException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Tools.ShowToast(ex.Message);
            }

            return image;
        }

        public bool IsCameraSupport()
        {
            // True only when the picker reports both photo support and an available camera.
            if (MediaPicker.IsPhotosSupported && MediaPicker.IsCameraAvailable)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing, and IsMediaPickerActive below always reports false.
        /// </summary>
        public void DismissMediaPicker()
        {
        }

        public bool IsMediaPickerActive { get { return false; } }

        /// <summary>
        /// サムネイル画像を作成する。
        /// </summary>
        /// <param name="imageFilePath"></param>
        /// <param name="saveThumbnailPath"></param>
        public static void CreateAndSaveThumbnail(string imageFilePath, string saveThumbnailPath)
        {
            using (FileStream inputStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
            {
                // Thumbnails are fixed at 200 by 200 and take the ThumbnailUtils branch of
                // SaveScaledImage, which fills exactly that size.
                SaveScaledImage(inputStream, 200, 200, saveThumbnailPath, true);
            }
        }

        /// <summary>
        /// サムネイルの画像名を取得する。
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static string GetThumbnailName(string imageName)
        {
            // Appends a fixed suffix, e.g. "abc" becomes "abc-thumbnail"; GetThumbnailFullPath
            // later adds the .jpg extension.
            var thumbnailName = new StringBuilder(imageName);
            thumbnailName.Append("-thumbnail");
            return thumbnailName.ToString();
        }

        /// <summary>
        /// 画像の保存ディレクトリを取得する。
        /// </summary>
        /// <param name="isThumbnail"></param>
        /// <param name="createDirectoryIfNeed"></param>
        /// <returns></returns>
        public static string GetDirectory(bool isThumbnail, bool createDirectoryIfNeed = false)
        {
            // ディレクトリ「[DB名]/[システムユーザーId]/[画像の種類]/[データ領域のIntegrationId]」の
            //  ファイル一式を、アプリの固有領域***以下に保存。

            var context = PcaAppContext.Instance;

            // Each system user gets a separate subfolder below the database folder.
            string userDir = context.Account.SystemUserId;

            // 会社のデータは1000個ある。支店は2000個ある。会社と支店で名称が重複していることが許されているため、システムIDの代わりにデータ領域Idを使う。
            string dataAreaDir = context.DataAreaInfo.IntegrationId;

            // 「P01V61C009KTS0004」 というようなデータ領域名の形式で入っているので正規表現で数値を回収する。
            var m = Regex.Match(context.DataAreaInfo.Name, @"P\d{2}V\d{2}(?<dbname>C\d{3}[A-Z]+\d{4})", RegexOptions.IgnoreCase);
            // For the name P01V61C009KTS0004, the pattern skips P01V61 and the dbname group
            // captures C009KTS0004. Matching ignores case and is not anchored. A name with no such
            // part stops path building with a PcaException.
            if (!m.Success) { throw new PcaException("データ領域名が不明です。"); }
            var db = m.Groups["dbname"].Value;

            // "[DB名]_[データ領域のIntegrationId]"
            var sdb = string.Format("{0}_{1}", db, dataAreaDir);

            string directory = string.Empty;
            // Full images and thumbnails sit in sibling folders:
            // FilesDir/{db}_{IntegrationId}/{SystemUserId}/images or /thumbnails.
            if (isThumbnail)
            {
                directory = System.IO.Path.Combine(Xamarin.Essentials.Platform.CurrentActivity.FilesDir.Path, sdb, userDir, "thumbnails");
            }
            else
            {
                directory = Path.Combine(Xamarin.Essentials.Platform.CurrentActivity.FilesDir.Path, sdb, userDir, "images");
            }

            // The folder is created only on request; DeletePhotoImage passes false and relies on
            // File.Exists checks instead.
            if (!Directory.Exists(directory) && createDirectoryIfNeed)
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// 画像のフルパスを生成する。
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static string GetImageFullPath(string imageName, bool createDirectoryIfNeed = false)
        {
            // Full images use the plain image name plus .jpg; for thumbnails the caller passes the
            // result of GetThumbnailName.
            return Path.Combine(@GetDirectory(false, createDirectoryIfNeed), imageName + ".jpg");
        }

        /// <summary>
        /// サムネイル画像のフルパスを生成する。
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static string GetThumbnailFullPath(string imageName, bool createDirectoryIfNeed = false)
        {
            return Path.Combine(GetDirectory(true, createDirectoryIfNeed), imageName + ".jpg");
        }

        /// <summary>
        /// 画像を削除する。
        /// </summary>
        /// <param name="imageName"></param>
        public static void DeletePhotoImage(string imageName)
        {
            // Deletes the full image first, then its thumbnail, skipping each file that is
            // missing. An IOException from either deletion is swallowed and ends the method, so
            // the thumbnail stays if the first deletion throws. A PcaException from path building
            // still propagates.
            try
            {
                var fullPath = GetImageFullPath(imageName);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }

                fullPath = GetThumbnailFullPath(GetThumbnailName(imageName));
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
            catch (IOException)
            { }
        }

        /// <summary>
        /// Reads the header's ImageCount from the permanent database; a header that is not found
        /// counts as zero images.
        /// </summary>
        private bool ValidateImageCount(int id)
        {
            int imageCount = 0;
            using (var sqlite = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                // The integer id is formatted into a condition fragment that is handed to
                // SelectHeader.
                var effectiveText = string.Format("AND Id = {0}", id);
                var entity = new AccLib.DAExpenseReport().SelectHeader(sqlite, effectiveText).SingleOrDefault();
                if (null != entity)
                {
                    imageCount = entity.ImageCount;
                }
            }

            // The limit is inclusive: 99 images still allow one more, while 100 shows a toast and
            // returns false.
            if (100 <= imageCount)
            {
                Tools.ShowToast("画像は100枚まで添付できます。");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 画像に大きさを変更して保存する。
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="newWidth"></param>
        /// <param name="newHeight"></param>
        /// <param name="saveFilePath"></param>
        /// <param name="isCreateThumbnail"></param>
        public static void SaveScaledImage(Stream sourceStream, double newWidth, double newHeight, string saveFilePath, bool isCreateThumbnail = false)
        {
            Bitmap bmp = null;
            try
            {
                var options = new BitmapFactory.Options();
                // The first pass decodes only the dimensions, so no pixel memory is allocated for
                // it.
                options.InJustDecodeBounds = true;

                BitmapFactory.DecodeStream(sourceStream, null, options);

                int bw1 = options.OutWidth;
                int bh1 = options.OutHeight;

                // 画像の縮小率を求める
                double rw1 = bw1 / newWidth;
                // Ratios of the source size to the target size, e.g. 4000x3000 against 200x200
                // gives 20 and 15.
                double rh1 = bh1 / newHeight;

                // この縮小率で読みこみ 
                options.InSampleSize = 1;
                options.InJustDecodeBounds = false;

                // Subsampling applies only when both ratios exceed 2, using the larger one rounded
                // down; 20 and 15 give InSampleSize 20. A 300x300 source with ratios 1.5 decodes
                // at full size.
                if (rw1 > 2 && rh1 > 2)
                {
                    options.InSampleSize = (int)Math.Floor(Math.Max(rw1, rh1));
                }

                // Rewinds for the second, real decode, because the bounds pass has already read
                // the stream.
                sourceStream.Position = 0;
                var bitmap = BitmapFactory.DecodeStream(sourceStream, null, options);

                if (isCreateThumbnail)
                {
                    // Thumbnail branch: the result is exactly newWidth by newHeight, and
                    // RecycleInput lets ThumbnailUtils recycle the decoded bitmap.
                    bmp = ThumbnailUtils.ExtractThumbnail(bitmap, (int)newWidth, (int)newHeight, ThumnailExtractOptions.RecycleInput);
                }
                else
                {
                    // 縮小サイズを求める
                    double ws = newWidth / bitmap.Width;
                    double hs = newHeight / bitmap.Height;
                    // Uniform scale by the smaller factor, so the image fits inside the bounds.
                    // E.g. a 1000x2000 bitmap into 500x500 gives factors 0.5 and 0.25, so s is
                    // 0.25 and the result is 250x500.
                    double s = (ws < hs ? ws : hs);

                    int width = 0;
                    int height = 0;

                    // 変換後のサイズが【1.0×変換前のサイズ】を超える場合は画像をそのまま使う。
                    if (s > 1.0)
                    {
                        // Never enlarged; when s is exactly 1.0 the image still goes through
                        // CreateScaledBitmap at its own size.
                        bmp = bitmap;
                    }
                    else
                    {
                        // 変換後のサイズ
                        width = (int)(s * bitmap.Width);
                        height = (int)(s * bitmap.Height);

                        // リサイズ後の画像を作成
                        bmp = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
                    }
                }

                // Written as JPEG at quality 80, replacing any existing file at that path.
                using (FileStream outputStream = new FileStream(saveFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    bmp.Compress(Bitmap.CompressFormat.Jpeg, 80, outputStream);
                }

            }
            catch (OutOfMemoryException oe)
            {
                // Out of memory on the .NET side or as a Java OutOfMemoryError only shows a toast
                // and is not rethrown, so the caller gets no exception and may get no file.
                var message = string.Empty;
                if (null == oe)
                {
                    message = "OutOfMemoryException";
                }
                else
                {
                    message = oe.Message;
                }

                Tools.ShowToast(message);
            }
            catch (Java.Lang.OutOfMemoryError)
            {
                Tools.ShowToast("OutOfMemoryError");
            }
            finally
            {
                // The output bitmap is recycled on every path. When no resize happened, this is
                // the decoded bitmap itself.
                if(null != bmp && !bmp.IsRecycled)
                {
                    bmp.Recycle();
                }
            }
        }

    }

}
