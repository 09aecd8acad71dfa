/*
 * Reads the embedded AppInfo.xml once, when the class is first used, and exposes the root's
 * Version and BuildNo attributes. It also builds one AppInfoItem per Application element, keyed by
 * AppIdForDb, so a duplicate id makes type initialization fail. s_Root is declared first because
 * static initializers run in text order. The Current properties look up the entry for the
 * account's CurrentAppId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SharedUI
{
    /// <summary>
    /// このビルドが提供するアプリの情報 (埋め込みリソース AppInfo.xml)。
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// AppInfo.xml のルート要素。
        /// </summary>
        private static readonly XElement s_Root = XDocument.Load(typeof(AppInfo).Assembly.GetManifestResourceStream("AppInfo.xml")).Root;

        /// <summary>
        /// アプリの ID (AppIdForDb) ごとのアプリ情報を、AppInfo.xml の順に取得します。
        /// </summary>
        public static IDictionary<string, AppInfoItem> ApplicationDict { get; } = s_Root.Elements("Application")
            .Select(e => new AppInfoItem
            {
                AppIdForDb = (string)e.Attribute("AppIdForDb"),
                AppIdForCert = (string)e.Attribute("AppIdForCert"),
                ServiceAppName = (string)e.Attribute("ServiceAppName"),
                Title = (string)e.Attribute("Title"),
            })
            .ToDictionary(item => item.AppIdForDb);

        /// <summary>
        /// A missing attribute makes the string cast return null rather than throw.
        /// </summary>
        public static string Version => (string)s_Root.Attribute("Version");

        public static string BuildNo => (string)s_Root.Attribute("BuildNo");

        /// <summary>
        /// ログインしているアプリの情報を取得します。
        /// </summary>
        private static AppInfoItem Current => ApplicationDict[PcaAppContext.Instance.Account.CurrentAppId];

        /// <summary>
        /// Current is resolved again on each access, so these values follow changes to
        /// CurrentAppId; an id absent from the XML throws KeyNotFoundException.
        /// </summary>
        public static string CurrentAppIdForCert => Current.AppIdForCert;

        public static string CurrentServiceAppName => Current.ServiceAppName;

        public static string CurrentTitle => Current.Title;
    }

    /// <summary>
    /// アプリ 1 つの情報。
    /// </summary>
    public class AppInfoItem
    {
        /// <summary>
        /// アプリの ID (Account.CurrentAppId)。
        /// </summary>
        public string AppIdForDb { get; set; }

        /// <summary>
        /// 認証サービスでのアプリの ID。
        /// </summary>
        public string AppIdForCert { get; set; }

        /// <summary>
        /// サービスログイン画面に出すアプリ名。
        /// </summary>
        public string ServiceAppName { get; set; }

        /// <summary>
        /// メニュー画面のタイトル。
        /// </summary>
        public string Title { get; set; }
    }
}
