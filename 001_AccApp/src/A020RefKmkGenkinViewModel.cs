/*
 * Backs a searchable list of cash accounts (Kmk in the CashKmk attribute group) that the current
 * system user may use. Accounts that have entries in the Hojo table are left out. It works like
 * the department list: scope 0 lists every matching account by code, and scope 1 lists only
 * recently picked ones in recent order. GetEntity loads entities in windows of up to 200 rows into
 * EntityCache. Recent ids and the scope title are kept in the session profile "A020" under this
 * list's own keys.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AccApp;

namespace AccApp
{
    /// <summary>
    /// 勘定科目参照
    /// 
    /// </summary>
    public class A020RefKmkGenkinViewModel : RefViewModelBase<AccLib.Kmk, int>
    {
        #region Fields

        /// <summary>
        /// Keys differ from the department list's, so both can share the "A020" profile.
        /// </summary>
        private const string KeyRecent = "A020_RefCashKmk";
        private const string KeyScope = "A020_CashKmkScope";
        /// <summary>
        /// Recently picked account ids as strings, restored by LoadProfile and extended by
        /// SaveProfile.
        /// </summary>
        private StackLimited<string> _RecentIds = new StackLimited<string>(20, true);
        /// <summary>
        /// Lock object used when GetEntity replaces EntityCache.
        /// </summary>
        object _syncRoot = new Object();

        #endregion

        #region Constructors

        public A020RefKmkGenkinViewModel()
        {
        }

        #endregion

        #region Public Methods

        public override void LoadProfile()
        {
            using (var pp = PcaAppContext.Instance.OpenProfile("A020", ProfileUnit.Session))
            {
                var left = pp.GetString(KeyRecent, string.Empty);
                if (!string.IsNullOrEmpty(left))
                {
                    // An empty stored value or a null deserialization result keeps the current
                    // stack.
                    var recents = left.XmlDeserialize<StackLimited<string>>();
                    if (recents != null)
                    {
                        this._RecentIds = recents;
                    }
                }
                // The saved scope is a button title; the title of the current scope is the
                // default.
                var v = pp.GetString(KeyScope, this.ScopeButtonTitles[SearchScope]);
                this.SetRecentScope(v, 0);
            }
        }

        public override void SaveProfile(RefCellViewModel<AccLib.Kmk> item)
        {
            using (var pp = PcaAppContext.Instance.OpenProfile("A020", ProfileUnit.Session))
            {
                // Each selection pushes the picked id and saves the whole stack along with the
                // current scope title.
                _RecentIds.Push(item.Entity.Id.ToString());
                var val = _RecentIds.XmlSerialize();

                pp.SetString(KeyRecent, val);
                pp.SetString(KeyScope, this.ScopeButtonTitles[SearchScope]);
            }
        }

        public override RefCellViewModel<Kmk> CreateCellViewModel(int index)
        {
            return new KmkRefCellViewModel(index, this);
        }

        public override List<int> GetIdList(int searchScope, string searchString)
        {
            if (_RecentIds == null)
            {
                throw new ArgumentNullException("recentIds");
            }
            var recentIds = _RecentIds.ToArray();
            try
            {
                var sb = new StringBuilder();
                // The search text becomes a GLOB pattern over code, kana or name; an empty search
                // adds no condition.
                string search = !string.IsNullOrEmpty(SearchString) ? QueryHelper.SqliteGlobString(SearchString) : string.Empty;
                if (!string.IsNullOrEmpty(search))
                {
                    sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                }

                // In both scopes, excludes every account id that appears as KmkId in the Hojo
                // table.
                sb.AppendLine("AND Id NOT IN (SELECT Distinct KmkId FROM Hojo)");

                var systemUserId = PcaAppContext.Instance.Account.SystemUserId;

                var groups = new List<KmkAttributeGroupType>();
                // Only the cash account attribute group is passed to SelectCanUseIdList.
                groups.Add(KmkAttributeGroupType.CashKmk);
                var idlist = new List<int>();
                switch (SearchScope)
                {
                    case 0:
                        using (var sqlite = SqliteScope.NewForRead())
                        {
                            sb.AppendLine("ORDER BY Code");

                            idlist = new DAKmk().SelectCanUseIdList(sqlite, systemUserId, groups, sb.ToString(), new { Text = search });
                        }
                        break;
                    case 1:
                        using (var sqlite = SqliteScope.NewForRead())
                        {
                            // Unlike the department list, only recent ids that parse as integers
                            // are kept, and they are inserted unquoted, e.g. "15" and "x" give AND
                            // Id IN (15). The ids are then sorted by the full recent array.
                            sb.AppendFormat("AND Id IN ({0})", string.Join(", ", recentIds.Where(c => int.TryParse(c, out _))));
                            idlist = new DAKmk().SelectCanUseIdList(sqlite, systemUserId, groups, sb.ToString(), new { Text = search });
                            idlist.Sort(new CompareIdByRecentsId(recentIds));
                        }
                        break;
                    default:
                        // Any scope other than 0 or 1 throws.
                        throw new ArgumentOutOfRangeException("searchScope");
                }
                return idlist.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public override object GetEntity(int indexPath)
        {
            // Rows outside the current id list return null.
            if (indexPath < 0 || IdList.Count <= indexPath)
            {
                return null;
            }
            var id = IdList[indexPath];

            // cachceヒットなら終了
            if (EntityCache.ContainsKey(id))
            {
                return EntityCache[id];
            }

            try
            {
                // Window of 100 rows before to 99 after the requested row, clipped to the list;
                // e.g. indexPath 450 of 500 rows covers rows 350 to 499.
                var allids = Enumerable.Range(indexPath - 100, 200).Where(r => 0 <= r && r < IdList.Count).Select(r => IdList[r]).ToArray();
                var ids = new List<int>();
                var cache = new Dictionary<int, Kmk>();
                foreach (var i in allids)
                {
                    // Entities already cached inside the window are reused; only ids not yet
                    // cached are queried.
                    if (EntityCache.ContainsKey(i))
                    {
                        cache[i] = EntityCache[i];
                    }
                    else
                    {
                        ids.Add(i);
                    }
                }

                // 定義取得
                var query = string.Format(@"AND Id in ({0});", string.Join(", ", ids));
                // Uncached ids go into a plain integer IN list, and the query fills the new
                // dictionary. Entries outside the window are lost when it replaces EntityCache.
                this.SetEntitiesCacheCore(cache, query);

                lock (_syncRoot)
                {
                    EntityCache = cache;
                    // Null when the query returned no account for the requested id.
                    return cache.ContainsKey(id) ? cache[id] : null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override string Title { get { return "現金科目"; } }

        #endregion

        #region Protected Methods

        /// <summary>
        /// データベースからエンティティを取得し、cacheにセットする。
        /// </summary>
        /// <returns>The entity from database core.</returns>
        /// <param name="cache">Cache.</param>
        /// <param name="query">Query.</param>
        public override void SetEntitiesCacheCore(Dictionary<int, Kmk> cache, string query)
        {
            using (var sqlite = SqliteScope.NewForRead())
            {
                var list = new DAKmk().Select(sqlite, PcaAppContext.Instance.Account.SystemUserId, query, null);
                foreach (var item in list)
                {
                    // Each returned account is stored under its Id, overwriting any carried-over
                    // entry with the same id.
                    cache[item.Id] = item;
                }

                return;
            }
        }

        #endregion
    }
}
