/*
 * Loads the data areas a system user may enter and groups them for the selection dialog.
 * Initialize runs GetDataAreaInfosCanAccess on a worker thread and turns the results into
 * DataAreaViewModel rows grouped by DataAreaGroupViewModel. On any error it shows the message and
 * pops its own dialog. GetDataAreaInfosCanAccess validates the user and optional one-time password
 * through the servlet, then queries the system area database twice. The first query finds the
 * active data-area names for this app, and the second keeps those in which the user is an active
 * area user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
    using PCA.CloudLib;

    public class DataAreaSelectViewModel : ViewModelBase
    {
        public DataAreaSelectViewModel()
            : base()
        {
        }

        /// <summary>
        /// Guards Initialize against running twice at once.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.m_IsBusy;
            }
            set
            {
                if (this.m_IsBusy == value)
                {
                    return;
                }
                this.m_IsBusy = value;
                OnPropertyChanged("IsBusy");
                return;
            }
        }

        public ListView DataAreaList
        {
            get
            {
                return View.FindByName<ListView>("DataAreaList");
            }
        }
        public SmartObservableCollection<DataAreaGroupViewModel> Groups
        {
            get
            {
                if (m_Groups == null)
                {
                    m_Groups = new SmartObservableCollection<DataAreaGroupViewModel>();
                }
                return m_Groups;
            }
        }
        /// <summary>
        /// Set from the list. The login view model reads it when the dialog pops, and null means
        /// nothing was chosen.
        /// </summary>
        public DataAreaViewModel SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
            set
            {
                if (m_SelectedItem == value)
                {
                    return;
                }
                m_SelectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Returns true when the groups were filled. It returns false when already busy or after a
        /// failure, in which case the error has been shown and the dialog popped. An empty user ID
        /// throws before any work, and an empty area list becomes an error naming the user.
        /// </summary>
        public async Task<bool> Initialize(string systemUserId, string passowrd, string oneTimePassword)
        {
            if (string.IsNullOrEmpty(systemUserId))
            {
                throw new ArgumentNullException("systemUserId");
            }
            if (IsBusy)
            {
                return false;
            }
            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;
            Exception exception = null;
            try
            {
                this.IsBusy = true;
                // The server calls run inside Task.Run, but Select is lazy. DataAreaViewModel
                // objects are therefore created on the calling thread, anew for each enumeration:
                // once by Any and again by CreateGroups.
                var viewModels = await Task.Run(() =>
                {
                    return GetDataAreaInfosCanAccess(systemUserId, passowrd, oneTimePassword).Select(area => new DataAreaViewModel(area));
                });
                if (!viewModels.Any())
                {
                    throw new PcaException(string.Format("{0} は領域ユーザーに登録されていません。", systemUserId));
                }
                var groups = DataAreaGroupViewModel.CreateGroups(viewModels);
                // Replaces the contents in one call, then resumes the collection's change
                // notifications.
                this.Groups.ClearAddRange(groups);
                this.Groups.ResumeCollectionChangeNotification();
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                this.IsBusy = false;
            }
            if (exception != null)
            {
                var view = View as DialogContentView;
                await view.HostPage.DisplayAlertExt(string.Empty, exception.Message, "OK");
                await view.PopAsync();
            }
            return false;
        }

        /// <summary>
        /// Also used by the login view model for demo-mode auto-selection. A null data area makes
        /// ValidateUser check the user alone. As in StartAsync, certification failures raise the
        /// failure count and success resets it. Returns an empty array when the servlet has no user
        /// info for this app or when either query returns null.
        /// </summary>
        internal static IEnumerable<DataAreaInfo> GetDataAreaInfosCanAccess(string systemUserId, string planePassword, string oneTimePassword)
        {
            var appContext = PcaAppContext.Instance;
            var appLockSettings = AppLockSettings.Instance;
            appLockSettings.SystemLoginJustBeforeCertFailed = false;
            try
            {
                var servlet = PcaServlet.Instance;
                servlet.ValidateUser(AppInfo.CurrentAppIdForCert, systemUserId, planePassword, null);
                var rsaInfo = servlet.GetRSASecurIdInfo(AppInfo.CurrentAppIdForCert, systemUserId);
                appContext.RSASecurIdInfo = rsaInfo;
                if (rsaInfo.IsServiceAvailable && rsaInfo.IsSystemAvailable)
                {
                    if (!appLockSettings.IsCertifiedOneTimePassword(rsaInfo.RSATokenUserId, oneTimePassword))
                    {
                        servlet.CertifyRSASecurId(AppInfo.CurrentAppIdForCert, rsaInfo.RSATokenUserId, oneTimePassword);
                        appLockSettings.RSASecurIDCertifiedTime = DateTime.Now;
                        appLockSettings.RSASecurIDCertifiedTokenUserId = rsaInfo.RSATokenUserId;
                        appLockSettings.RSASecurIDCertifiedPassword = oneTimePassword;
                        appLockSettings.RSASecurIDCertifyFailedAttempts = 0;
                    }
                }
                else if (!string.IsNullOrEmpty(oneTimePassword))
                {
                    throw new PcaRSASecurIDException(SecurIdCertResult.SystemUserNotExist);
                }
                appLockSettings.SystemLogonFailedAttempts = 0;
                appLockSettings.Save();
                var systemUserInfo = servlet.ServiceUserInfos[AppInfo.CurrentAppIdForCert];
                if (systemUserInfo == null)
                {
                    return new DataAreaInfo[0];
                }

                // Selects active areas (Status 0) mapped to this app, matched on the first five
                // characters of the app id, ordered by name.
                var sql = @"
SELECT info.Name FROM
Common_Global_AppUnitMap map JOIN Common_Unit_DataAreaInfo info ON map.UnitId = info.UnitId
WHERE map.AppId = @AppId AND info.Status = 0 ORDER BY Name;
";
                var parameters = new[]
                {
                    new ServletParameter(JavaSqlTypes.VARCHAR, "@AppId", AppInfo.CurrentAppIdForCert.Substring(0, 5)),
                    new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", systemUserId),
                };
                var dbName = servlet.Open(systemUserInfo.SystemAreaName);
                var records = servlet.Select(ExecuteTargetSpecify.SQLite, dbName, sql, parameters, new string[] { "DataAreaNames.txt" }, ExecuterCloseMode.CloseAfter);

                if (records == null)
                {
                    return new DataAreaInfo[0];
                }

                // Builds one SELECT per area name, joined by UNION, each against the
                // Common_App_AreaUser table of the schema named after that area. Only names where
                // the user is an active area user are kept, and the outer query returns their full
                // active rows. Each name is escaped as a literal by doubling ' and as an
                // identifier by doubling ". Example: areas A and B yield SELECT DISTINCT 'A' …
                // FROM "A".Common_App_AreaUser UNION SELECT DISTINCT 'B' … FROM
                // "B".Common_App_AreaUser.
                var sb = new StringBuilder();
                sb.AppendLine("SELECT * FROM Common_Unit_DataAreaInfo WHERE Status = 0 AND Name IN (");
                for (int i = 0; i < records.Count; i++)
                {
                    var name = (string)records[i]["Name"] ?? string.Empty;
                    var nameLiteral = name.Replace("'", "''");
                    var nameIdentifier = "\"" + name.Replace("\"", "\"\"") + "\"";
                    if (i > 0)
                    {
                        sb.AppendLine("  UNION ");
                    }
                    sb.AppendFormat("  SELECT DISTINCT '{0}' AS name FROM {1}.Common_App_AreaUser WHERE UserId = @UserId AND Status = 0 ", nameLiteral, nameIdentifier);
                    sb.AppendLine();
                }
                sb.AppendLine(") ORDER BY Name;");
                sql = sb.ToString();
                var records2 = servlet.Select(ExecuteTargetSpecify.SQLite, dbName, sql, parameters, new string[] { "DataAreaInfoList.txt" }, ExecuterCloseMode.CloseAfter);

                if (records2 == null)
                {
                    return new DataAreaInfo[0];
                }
                var list = new List<DataAreaInfo>();
                foreach (var record in records2)
                {
                    // Each row is parsed together with the system area name the queries ran
                    // against.
                    var info = DataAreaInfo.Parse(record, systemUserInfo.SystemAreaName);
                    list.Add(info);
                }
                return list;
            }
            catch (PcaSecurityException exception)
            {
                if (exception.CertFailed)
                {
                    appLockSettings.SystemLogonFailedAttempts++;
                    appLockSettings.SystemLoginJustBeforeCertFailed = true;
                    appLockSettings.Save();
                    if (exception is PcaRSASecurIDException)
                    {
                        switch ((exception as PcaRSASecurIDException).CertResult)
                        {
                            case SecurIdCertResult.SystemUserNotExist:
                            case SecurIdCertResult.SystemLoginUserNotExist:
                                throw new PcaSecurityException("システムユーザーIDまたはパスワードが間違っています。", true);
                        }
                    }
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool m_IsBusy;

        private SmartObservableCollection<DataAreaGroupViewModel> m_Groups;

        private DataAreaViewModel m_SelectedItem;
    }
}
