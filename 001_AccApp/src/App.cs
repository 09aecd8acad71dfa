/*
 * Configures the shared application context at startup. It sets how data areas are sorted,
 * formatted as a one-line term label and split into caption/value rows, and it registers this
 * app's context singleton. On a logged-in run with no app id stored on the device, it records a
 * default app id in both the context and the device profile before building the root menu page.
 * ContextByApp supplies the per-app hooks the shared layer calls. InitializeMastersPartial clears
 * local caches on request and merges server master-table diffs in one write scope, and
 * PermanentDBFileInfo derives the per-user database file name, moving files stored under the older
 * name onto the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AccLib;
using Xamarin.Forms;

namespace AccApp
{
    public class App : SharedUI.ApplicationBase
    {
        public App()
        {
            var c = SharedUI.PcaAppContext.Instance;
            // Data areas sort by term start date, then by term number, then by name. The first
            // nonzero comparison decides, so two areas equal on all three keys compare as 0.
            c.DataAreaInfoComparison = (area1, area2) =>
            {
                int order;
                if ((order = area1.CompanyTermStart.CompareTo(area2.CompanyTermStart)) != 0) return order;
                if ((order = area1.CompanyTerm.CompareTo(area2.CompanyTerm)) != 0) return order;
                if ((order = area1.Name.CompareTo(area2.Name)) != 0) return order;
                return 0;
            };

            c.ContextByApp = AccApp.ContextByApp.Instance;

            c.DataAreaInfoDetailConverter = area =>
            {
                // CompanyTermStart and CompanyTermEnd are yyyyMMdd integers. For example, 20240401
                // gives year 20240401 / 10000 = 2024, month (20240401 % 10000) / 100 = 4 and day
                // 1. A value that is not a real date makes the DateTime constructor throw.
                var startDate = new DateTime(area.CompanyTermStart / 10000, (area.CompanyTermStart % 10000) / 100, area.CompanyTermStart % 100);
                var endDate = new DateTime(area.CompanyTermEnd / 10000, (area.CompanyTermEnd % 10000) / 100, area.CompanyTermEnd % 100);
                return $"{startDate:yyyy/MM/dd}〜{endDate:yyyy/MM/dd} 第{area.CompanyTerm}期";
            };

            // The device idiom is read once here and captured by the converter below. The third
            // CaptionValue argument is true for the company name and database rows only on a
            // phone.
            var isPhone = Device.Idiom == TargetIdiom.Phone;
            c.DataAreaInfoCaptionValueConverter = area =>
            {
                return new[]{
                        new SharedUI.CaptionValue("コード", area.CompanyCode, false),
                        new SharedUI.CaptionValue("会社名", area.CompanyName, isPhone),
                        new SharedUI.CaptionValue("会計期間(開始)", ((PCA.CloudLib.IntDate)area.CompanyTermStart).ToDisplayString(PCA.CloudLib.KoyomiMode.Western, PCA.CloudLib.IntDateDisplayStyle.YMd), false),
                        new SharedUI.CaptionValue("会計期間(終了)", ((PCA.CloudLib.IntDate)area.CompanyTermEnd).ToDisplayString(PCA.CloudLib.KoyomiMode.Western, PCA.CloudLib.IntDateDisplayStyle.YMd), false),
                        new SharedUI.CaptionValue("決算期数", $"第{area.CompanyTerm}期", false),
                        new SharedUI.CaptionValue("データベース", area.Name, isPhone),
                        new SharedUI.CaptionValue("データバージョン", area.DataVersion, false),
                    };
            };

            var profile = new PCA.CloudLib.DeviceProfile();
            // This runs only when the device profile has no stored app id and the user is already
            // logged in. The context is saved first, then the same id is written to the profile.
            if (string.IsNullOrEmpty(profile.GetValueOrDefault("SelectedAppId", (string)null)) && c.IsServiceLoggedIn)
            {
                c.Account.CurrentAppId = "Acc10";
                c.Save();
                profile.AddOrUpdateValue("SelectedAppId", c.Account.CurrentAppId);
                profile.Save();
            }

            // The root page of your application
            MainPage = GetMainPage();
        }

        /// <summary>
        /// Builds a menu page whose view model keeps a back-reference to it through View, and wraps
        /// that page in the shared root navigation page.
        /// </summary>
        public static Page GetMainPage()
        {
            var mainPage = new SharedUI.MenuPage();
            mainPage.BindingContext = new MenuPageViewModel() { View = mainPage };

            return new SharedUI.RootNavigationPage(mainPage);
        }
    }

    public class ContextByApp : SharedUI.IContextByApp
    {
        /// <summary>
        /// Filled on first access to Instance. The private constructor leaves that getter as the
        /// only way to obtain an instance.
        /// </summary>
        static ContextByApp s_Instance;

        ContextByApp() { }

        public static ContextByApp Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new ContextByApp();
                return s_Instance;
            }
        }

        /// <summary>
        /// Has no body, so calls to it from the shared layer have no effect for this app.
        /// </summary>
        public void ClearAppDataPartial()
        {
        }

        public void InitializeMastersPartial(PCA.CloudLib.ExecuteTargetSpecify targetSpec, string target, bool needClearDataAreaCaches)
        {
            try
            {
                // When requested, the local caches of both tool classes are cleared in their own
                // write scope, which commits before the sync scope opens.
                if (needClearDataAreaCaches)
                {
                    using (var scope = PCA.CloudLib.SqliteScope.NewForWrite(null))
                    {
                        A010Tools.ClearLocalCache(scope);
                        A020Tools.ClearLocalCache(scope);
                        scope.CommitIfNeed();
                    }
                }

                // アプリが読むマスターをサーバー (デモモードではデモ用ファイル) から同期する。同期不要な表は BC*.FindDiff が同期情報だけを返す
                var c = SharedUI.PcaAppContext.Instance;
                var version = c.DataAreaInfo.DataVersion;
                using (var scope = PCA.CloudLib.SqliteScope.NewForWrite(null))
                {
                    // Sync info for every listed table is read first and keyed by table name. A
                    // repeated table name makes ToDictionary throw, and any r["..."] lookup below
                    // throws if Find returned no row for that name.
                    var r = new BCSyncLocal().Find(scope, targetSpec, target, new List<string> { "Comp", "KmkAttribute", "Kmk", "Hojo", "HojoUnion", "Bu", "TaxClass", "MonthRange", "Rem", "RemEntry", "Auto", "AutoEntry", "CashFlowItem", "FinancingItem", "AccAreaUser", "Common_App_AreaUser", "MasterLock" })
                        .ToDictionary(result => result.SyncLocal.TableName);
                    // Each table is created if absent and then merged with the diff from its
                    // matching BC class. The Comp, TaxClass and AutoEntry diffs also take the data
                    // version, and the Comp merge takes the current app id.
                    new DAComp().CreateTableIfNeed(scope);
                    new DAComp().MergeDiff(scope, new BCComp().FindDiff(targetSpec, target, version, r["Comp"]), c.Account.CurrentAppId);
                    new DAKmkAttribute().CreateTableIfNeed(scope);
                    new DAKmkAttribute().MergeDiff(scope, new BCKmkAttribute().FindDiff(targetSpec, target, r["KmkAttribute"]));
                    new DAKmk().CreateTableIfNeed(scope);
                    new DAKmk().MergeDiff(scope, new BCKmk().FindDiff(targetSpec, target, r["Kmk"]));
                    new DAHojo().CreateTableIfNeed(scope);
                    new DAHojo().MergeDiff(scope, new BCHojo().FindDiff(targetSpec, target, r["Hojo"], r["HojoUnion"]));
                    new DABu().CreateTableIfNeed(scope);
                    new DABu().MergeDiff(scope, new BCBu().FindDiff(targetSpec, target, r["Bu"]));
                    new DATaxClass().CreateTableIfNeed(scope);
                    new DATaxClass().MergeDiff(scope, new BCTaxClass().FindDiff(targetSpec, target, version, r["TaxClass"]));
                    new DAMonthRange().CreateTableIfNeed(scope);
                    new DAMonthRange().MergeDiff(scope, new BCMonthRange().FindDiff(targetSpec, target, r["MonthRange"]));
                    new DARem().CreateTableIfNeed(scope);
                    new DARem().MergeDiff(scope, new BCRem().FindDiff(targetSpec, target, r["Rem"]));
                    new DARemEntry().CreateTableIfNeed(scope);
                    new DARemEntry().MergeDiff(scope, new BCRemEntry().FindDiff(targetSpec, target, r["RemEntry"]));
                    new DAAuto().CreateTableIfNeed(scope);
                    new DAAuto().MergeDiff(scope, new BCAuto().FindDiff(targetSpec, target, r["Auto"]));
                    new DAAutoEntry().CreateTableIfNeed(scope);
                    new DAAutoEntry().MergeDiff(scope, new BCAutoEntry().FindDiff(targetSpec, target, version, r["AutoEntry"]));
                    new DACashFlowItem().CreateTableIfNeed(scope);
                    new DACashFlowItem().MergeDiff(scope, new BCCashFlowItem().FindDiff(targetSpec, target, r["CashFlowItem"]));
                    new DAFinancingItem().CreateTableIfNeed(scope);
                    new DAFinancingItem().MergeDiff(scope, new BCFinancingItem().FindDiff(targetSpec, target, r["FinancingItem"]));
                    new DAAreaUser().CreateTableIfNeed(scope);
                    // Area users are merged before the master-lock step because that step reads
                    // them back from this same scope.
                    new DAAreaUser().MergeDiff(scope, new BCAreaUser().GetDiff(targetSpec, target, c.Account.SystemUserId, version, r["AccAreaUser"], r["Common_App_AreaUser"]));
                    new DAMasterLock().CreateTableIfNeed(scope);
                    // Takes the Id of the first area-user row, so an empty Select result throws
                    // here, before anything is committed.
                    new DAMasterLock().MergeDiff(scope, new BCMasterLock().FindDiff(targetSpec, target, new DAAreaUser().Select(scope)[0].Id, r["MasterLock"]));
                    // All the merges above are committed together, once, after the last table.
                    scope.CommitIfNeed();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Computed on every read. Besides building the file info, the getter may rename files on
        /// disk.
        /// </summary>
        public PCA.CloudLib.SqliteFileInfo PermanentDBFileInfo
        {
            get
            {
                var c = SharedUI.PcaAppContext.Instance;

                var userId = c.Account.SystemUserId;
                var defaultUserId = c.DataAreaInfo.IntegrationId;

                // The dbname group requires C, three digits, one or more letters and four digits,
                // directly after P, two digits, V and two digits. It can match anywhere in the
                // name and ignores case. A name without this pattern throws PcaException.
                var m = System.Text.RegularExpressions.Regex.Match(c.DataAreaInfo.Name, "P\\d{2}V\\d{2}(?<dbname>C\\d{3}[A-Z]+\\d{4})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!m.Success) throw new PCA.CloudLib.PcaException("データ領域名が不明です。");
                var dbName = m.Groups["dbname"].Value;
                // The older naming scheme joins the user id and the integration id with no
                // separator, for example "u1" + "d1" gives "u1d1.db".
                var oldInfo = new PCA.CloudLib.SqliteFileInfo(PCA.CloudLib.SqliteFilePlace.PermanentFolder, $"{userId}{defaultUserId}.db");

                var info = new PCA.CloudLib.SqliteFileInfo(PCA.CloudLib.SqliteFilePlace.PermanentFolder, $"{dbName}_{defaultUserId}_{userId}.db");

                // The main file is moved only if the old one exists and the new one does not, so
                // an existing new file is never overwritten and repeated reads do nothing.
                if (System.IO.File.Exists(oldInfo.FullPath) && !System.IO.File.Exists(info.FullPath))
                {
                    System.IO.File.Move(oldInfo.FullPath, info.FullPath);
                }

                // SQLite keeps its write-ahead log and shared-memory files beside the database
                // under the same name plus "-wal" and "-shm". Each is moved separately under the
                // same exists/absent rule.
                var oldWalPath = oldInfo.FullPath + "-wal";
                var walPath = info.FullPath + "-wal";

                if (System.IO.File.Exists(oldWalPath) && !System.IO.File.Exists(walPath))
                {
                    System.IO.File.Move(oldWalPath, walPath);
                }

                var oldShmPath = oldInfo.FullPath + "-shm";
                var shmPath = info.FullPath + "-shm";

                if (System.IO.File.Exists(oldShmPath) && !System.IO.File.Exists(shmPath))
                {
                    System.IO.File.Move(oldShmPath, shmPath);
                }

                // The new-scheme info is returned even when no file exists under either name yet.
                return info;

            }
        }
    }
}
