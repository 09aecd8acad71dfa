/*
 * View model for one attached expense report photo, offering Delete and Share commands. Both
 * commands are disabled while IsNavigating is true. ExecuteDelete holds that flag through the
 * whole confirm, delete and close sequence, so repeated taps cannot start a second delete or a
 * share meanwhile. Deleting removes the database row, then the image and thumbnail files, notifies
 * the owner through DeleteAction, and closes the modal page. Sharing copies the image to one fixed
 * cache file and offers it to other apps through a content URI.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using AccLib;
using SharedUI;
using PCA.CloudLib;
using System.IO;
using AndroidX.Core.Content;

namespace AccApp
{
    public class A020PhotoViewModel : ViewModelBase
    {
        /// <summary>
        /// ImageEntity supplies the image name both commands work on; deleteAction may be null, and
        /// ExecuteDelete then skips the callback.
        /// </summary>
        public A020PhotoViewModel(AccLib.ExpenseReportImage imageEntity, int entityId, Action<AccLib.ExpenseReportImage> deleteAction)
        {
            ImageEntity = imageEntity;
            EntityId = entityId;
            DeleteAction = deleteAction;

            // Command
            DeleteCommand = new Command(
                execute: ExecuteDelete,
                canExecute: CanExecuteDelete);
            ShareCommand = new Command(
                execute: ExecuteShare,
                canExecute: CanExecuteShare);

        }

        private string _ImageUrl;
        public string ImageUrl
        {
            get
            {
                return _ImageUrl;
            }
            set
            {
                if (_ImageUrl == value) { return; }

                _ImageUrl = value;
                OnPropertyChanged(nameof(ImageUrl));
            }
        }

        public AccLib.ExpenseReportImage ImageEntity { get; private set; }

        public int EntityId { get; private set; }

        public Action<AccLib.ExpenseReportImage> DeleteAction { get; set; }

        /// <summary>
        /// One path per process, built from the current activity's cache folder on first read and
        /// reused afterwards, so each share overwrites the previous copy.
        /// </summary>
        private static string _ImageCashPath;
        public static string ImageCashPath
        {
            get
            {
                if (string.IsNullOrEmpty(_ImageCashPath))
                {
                    var publicDirectory = new Java.IO.File(Xamarin.Essentials.Platform.CurrentActivity.CacheDir, "Image.jpg");

                    _ImageCashPath = publicDirectory.Path;
                }

                return _ImageCashPath;
            }
        }

        public string FileName
        {
            get
            {
                return ImageEntity.ImageName;
            }
        }

        private bool _IsNavigating;
        public bool IsNavigating
        {
            get
            {
                return this._IsNavigating;
            }
            set
            {
                if (this._IsNavigating == value) { return; }

                this._IsNavigating = value;
                this.OnPropertyChanged(nameof(IsNavigating));
                // Re-evaluating both commands makes bound buttons disable or enable as soon as the
                // flag changes.
                ChangeAllCommandCanExecute();
            }
        }

        #region DeleteCommand

        public Command DeleteCommand { get; private set; }

        private async void ExecuteDelete()
        {
            // Confirmation needs the page to show the alert; when View is not an A020PhotoPage,
            // nothing happens.
            var pv = this.View as A020PhotoPage;
            if (null == pv) { return; }

            if (IsNavigating) { return; }

            try
            {
                // Set before awaiting the alert, so taps while the dialog is open are ignored. The
                // finally clears the flag after a cancel, a completed delete or an exception.
                IsNavigating = true;
                var confirmed = await pv.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル");
                if (confirmed)
                {
                    // The row is deleted and committed before the files go; DeletePhotoImage
                    // tolerates files that are already missing.
                    using (var sqlite = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {
                        new AccLib.DAExpenseReport().DeleteImage(sqlite, ImageEntity);

                        sqlite.CommitIfNeed();
                    }

                    // 削除する。
                    A020PhotoTools.DeletePhotoImage(ImageEntity.ImageName);

                    Tools.ShowToast("削除しました。");

                    // Lets the owner drop this image from its own list before the page closes.
                    if (null != DeleteAction)
                    {
                        DeleteAction(ImageEntity);
                    }

                    var nc = this.Navigation;
                    if (null != nc)
                    {
                        await nc.PopModalAsync();
                    }

                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private bool CanExecuteDelete()
        {
            if (IsNavigating) { return false; }

            return true;
        }

        #endregion

        #region ShareCommand

        public Command ShareCommand { get; private set; }

        private void ExecuteShare()
        {
            // Quietly does nothing when the full-size image file does not exist.
            var imagePath = A020PhotoTools.GetImageFullPath(ImageEntity.ImageName);

            if (!File.Exists(imagePath)) { return; }

            try
            {
                var sharingIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);

                sharingIntent.SetType("image/jpeg");

                // The private image is copied into the cache file, because the content URI below
                // is built for that cache file, not for the original.
                using (var fs = new FileStream(imagePath, FileMode.Open, (FileAccess.Read |  FileAccess.Write)))
                {
                    using (var fs2 = new FileStream(ImageCashPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fs.CopyTo(fs2);
                        fs.Flush();
                    }
                }

                var localFile = new Java.IO.File(ImageCashPath);
                if (localFile.Exists())
                {
                    localFile.SetReadable(true, false);

                    // The authority string must match a FileProvider registration for this app.
                    // The URI is attached only when the cache copy exists.
                    var u = FileProvider.GetUriForFile(Xamarin.Essentials.Platform.CurrentActivity, "jp.pca.accapp.fileprovider", localFile);
                    sharingIntent.PutExtra(Android.Content.Intent.ExtraStream, u);
                }

                // Started with request code 2; if no app can take the intent, the
                // ActivityNotFoundException is ignored.
                Xamarin.Essentials.Platform.CurrentActivity.StartActivityForResult(sharingIntent, 2);

            }
            catch (Android.Content.ActivityNotFoundException)
            {
                // No receivers
            }
        }

        private bool CanExecuteShare()
        {
            if (IsNavigating) { return false; }

            return true;
        }

        #endregion

        #region Command.ChangeCanExecute

        private void ChangeAllCommandCanExecute()
        {
            // All Command
            DeleteCommand.ChangeCanExecute();
            ShareCommand.ChangeCanExecute();
        }

        #endregion
    }
}
