/*
 * Saves a captured or picked photo, scaled to the display size, under a new unique name, then
 * writes its thumbnail. It records the image as an attachment of the current expense report in the
 * permanent SQLite database. Returns null when no file is given or the scaled image was not
 * written.
 */
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.IO;

namespace AccApp
{
    public partial class A020PhotoTools
    {
        /// <summary>
        /// 撮影・選択した写真を画面の大きさに縮小して保存し、サムネイルを作って経費申請添付画像に登録する。
        /// </summary>
        /// <param name="file">撮影・選択した写真</param>
        /// <param name="displaySize">画面の大きさ</param>
        /// <returns>登録した添付画像 (保存できなかった時は null)</returns>
        private AccLib.ExpenseReportImage SavePhotoImage(MediaFile file, Xamarin.Forms.Size displaySize)
        {
            if (file == null) { return null; }

            // UniqueId plus a GUID in N format (32 hex digits, no hyphens) keeps names from
            // colliding.
            var imageName = string.Format("{0}_{1:N}", UniqueId, Guid.NewGuid());
            var imagePath = GetImageFullPath(imageName, true);
            using (var stream = file.GetStream())
            {
                SaveScaledImage(stream, displaySize.Width, displaySize.Height, imagePath);
            }

            // メモリ不足などで保存できなかった (SaveScaledImage がトーストで知らせている)
            if (!File.Exists(imagePath)) { return null; }

            // The thumbnail is made only after the full image is confirmed on disk.
            CreateAndSaveThumbnail(imagePath, GetThumbnailFullPath(GetThumbnailName(imageName), true));

            // Linked to the report through HeaderId.
            var image = new AccLib.ExpenseReportImage { ExpenseReportId = HeaderId, ImageName = imageName };
            using (var sqlite = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                new AccLib.DAExpenseReport().InsertImage(sqlite, new List<AccLib.ExpenseReportImage> { image });
                sqlite.CommitIfNeed();
            }

            return image;
        }
    }
}
