/*
 * Wraps the Xamarin.Essentials MediaPicker to take or pick a photo and return the chosen file as a
 * MediaFile path. A dismissed picker surfaces as a canceled task rather than as a null result.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SharedUI
{
    /// <summary>
    /// カメラでの撮影と写真ライブラリからの選択 (Xamarin.Essentials の MediaPicker)。取り消すとタスクは取り消し状態になります。
    /// </summary>
    public class PcaMediaPicker
    {
        /// <summary>
        /// カメラが使えるかを取得します。
        /// </summary>
        public bool IsCameraAvailable
        {
            get { return MediaPicker.IsCaptureSupported; }
        }

        /// <summary>
        /// 写真ライブラリから選べるかを取得します。
        /// </summary>
        public bool IsPhotosSupported
        {
            // Library picking is always reported as supported, while capture support is asked of
            // MediaPicker.
            get { return true; }
        }

        /// <summary>
        /// 写真を撮ります。MediaPicker は画質とカメラの指定を持たないため、options は使いません。
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
        {
            return ToMediaFile(MediaPicker.CapturePhotoAsync());
        }

        /// <summary>
        /// 写真ライブラリから写真を選びます。
        /// </summary>
        public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options)
        {
            return ToMediaFile(MediaPicker.PickPhotoAsync());
        }

        private static async Task<MediaFile> ToMediaFile(Task<FileResult> picking)
        {
            // Any exception from the picker task propagates to the caller unchanged.
            var result = await picking;
            if (result == null)
            {
                // A null result means the picker closed without a choice. It becomes
                // TaskCanceledException so callers can handle it like any cancellation.
                throw new TaskCanceledException();
            }
            return new MediaFile(result.FullPath);
        }
    }

    /// <summary>
    /// 撮影・選択の設定。
    /// </summary>
    public class CameraMediaStorageOptions
    {
        /// <summary>
        /// 画質 (%) を取得または設定します。
        /// </summary>
        public int PercentQuality { get; set; } = 100;

        /// <summary>
        /// 使うカメラを取得または設定します。
        /// </summary>
        public CameraDevice DefaultCamera { get; set; }
    }

    /// <summary>
    /// 撮影・選択した写真のファイル。
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// ファイルの完全パスを取得します。
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// ファイルを読み取り用に開きます。
        /// </summary>
        public Stream GetStream()
        {
            // Each call opens a new read stream that the caller owns and must dispose; a missing
            // file makes File.OpenRead throw.
            return File.OpenRead(this.Path);
        }
    }
}
