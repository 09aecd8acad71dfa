/*
 * Backs a pick list of TaxClass records keyed by int id, with two scopes: "同一グループ" filtered by the
 * current tax class, and "すべて" filtered by null. _IsMain selects both the profile keys and the
 * title, so the two instances keep separate recent stacks and saved scopes inside the shared
 * "A010" profile. GetIdList returns matching ids ordered by code, and GetEntity fills EntityCache
 * with a window of entities around the requested row through SetEntitiesCacheCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AccLib;
using SharedUI;
using TORMETO.CloudLib;

namespace AccApp
{
    public class A010RefTaxClassViewModel : RefViewModelBase<TaxClass, int>
    {
        private const string KeyRecentMyTaxClass = "A010_MyTaxClass";
        private const string KeyRecentMatchTaxClass = "A010_MatchTaxClass";
        private const string KeyRecentScopeMyTaxClass = "A010_MyTaxClassScope";
        private const string KeyRecentScopeMatchTaxClass = "A010_MatchTaxClassScope";

        private bool _IsMain;
        /// <summary>
        /// Both keys switch on _IsMain, so each instance reads and writes only its own pair.
        /// </summary>
        public string KeyScope => _IsMain ? KeyRecentScopeMyTaxClass : KeyRecentScopeMatchTaxClass;
        public string KeyRecentId => _IsMain ? KeyRecentMyTaxClass : KeyRecentMatchTaxClass;
        private StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        private TaxClass _CurrentTaxClass;

        public A010RefTaxClassViewModel(TaxClass currentTaxClass, bool isMain = true)
        {
            _IsMain = isMain;
            _CurrentTaxClass = currentTaxClass;
        }

        public override void LoadProfile()
        {
            using (var _ = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerCompany))
            {
                var recentIdsString = _.GetString(KeyRecentId, string.Empty);
                if (!string.IsNullOrEmpty(recentIdsString))
                {
                    var recentIds = recentIdsString.XmlDeserialize<StackLimited<string>>();
                    if (recentIds != null)
                    {
                        _RecentIds = recentIds;
                    }
                }

                var scope = _.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
                var scopeNo = 0;
                // Without a current tax class, the fallback scope number is 1, the unfiltered
                // scope.
                if (_CurrentTaxClass == null)
                {
                    scopeNo = 1;
                }
                SetRecentScope(scope, scopeNo);
            }
        }

        public override void SaveProfile(RefCellViewModel<TaxClass> item)
        {
            using (var _ = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerCompany))
            {
                // The entity id is pushed as a string and the whole stack is stored as XML, along
                // with the current scope title.
                _RecentIds.Push((item.Entity.Id).ToString());
                var recentString = _RecentIds.XmlSerialize();
                _.SetString(KeyRecentId, recentString);
                _.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }

        public override string[] ScopeButtonTitles => (new[] { "同一グループ", "すべて" });

        public override RefCellViewModel<TaxClass> CreateCellViewModel(int index)
        {
            return new TaxClassRefCellViewModel(index, this);
        }

        /// <summary>
        /// Throws ArgumentNullException when _RecentIds is null. Search text is matched against
        /// Code, Caption and Name through a GLOB filter added before ORDER BY Code.
        /// </summary>
        public override List<int> GetIdList(int searchScope, string searchString)
        {
            if (_RecentIds == null)
            {
                throw new ArgumentNullException("recentIds");
            }

            try
            {
                var recents = _RecentIds.ToArray();
                StringBuilder sb = new StringBuilder("");
                string glob = (!string.IsNullOrEmpty(SearchString)) ? QueryHelper.SqliteGlobString(SearchString) : string.Empty;
                if (!string.IsNullOrEmpty(glob))
                {
                    sb.AppendLine("AND (Code GLOB @Text OR Caption GLOB @Text OR Name GLOB @Text) ");
                }

                var ids = new List<int>();
                switch (SearchScope)
                {
                    //同一グループ
                    case 0:
                        using (var scope = SqliteScope.NewForRead())
                        {
                            sb.AppendLine("ORDER BY Code");
                            
                            // The first scope passes the current tax class to SelectCanUseIdList,
                            // and the second passes null.
                            ids = (new DATaxClass()).SelectCanUseIdList(scope, _CurrentTaxClass, sb.ToString(), new { Text = glob });
                        }
                        break;
                    //すべて
                    case 1:
                        using (var scope = SqliteScope.NewForRead())
                        {
                            sb.AppendLine("ORDER BY Code");
                            
                            ids = (new DATaxClass()).SelectCanUseIdList(scope, null, sb.ToString(), new { Text = glob });
                        }
                        break;
                    default:
                        // Any scope other than 0 or 1 throws.
                        throw new ArgumentOutOfRangeException(nameof(searchScope));
                }
                return ids.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same windowing as the other lists: null outside IdList, a direct return on a cache hit,
        /// otherwise ids from index-100 to index+99 clipped to the list. Cached entries are kept
        /// and the others are loaded.
        /// </summary>
        public override object GetEntity(int indexPath)
        {
            var index = indexPath;
            if (index < 0 || this.IdList.Count <= index) return null;

            var id = IdList[index];

            if (EntityCache.ContainsKey(id))
            {
                return EntityCache[id];
            }

            try
            {
                var targets = Enumerable.Range(index - 100, 200).Where(r => 0 <= r && r < this.IdList.Count).Select(r => this.IdList[r]).ToArray();
                var idList = new List<int>();
                var newCache = new Dictionary<int, TaxClass>();

                foreach (var target in targets)
                {
                    if (EntityCache.ContainsKey(target))
                    {
                        newCache[target] = EntityCache[target];
                    }
                    else
                    {
                        idList.Add(target);
                    }
                }

                // This point is reached only on a cache miss, so idList always holds the requested
                // id and the IN list is never empty.
                var query = string.Format("AND Id in ({0});", string.Join(", ", idList));
                this.SetEntitiesCacheCore(newCache, query);

                // Replacing EntityCache drops every entry outside the window. Null is returned
                // when no row came back for id.
                this.EntityCache = newCache;
                return newCache.ContainsKey(id) ? newCache[id] : null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override string Title => _IsMain ? "自分税区分" : "相手税区分";

        /// <summary>
        /// Runs the given query in its own read scope and stores each result under its Id,
        /// overwriting any existing entry with the same key.
        /// </summary>
        public override void SetEntitiesCacheCore(Dictionary<int, TaxClass> cache, string query)
        {
            using (var scope = SqliteScope.NewForRead())
            {
                foreach (var entity in new DATaxClass().Select(scope, query, null))
                {
                    cache[entity.Id] = entity;
                }
            }
        }
    }

    /// <summary>
    /// Shows the tax class Caption as Text and its Code as Detail, with empty strings until the
    /// entity is loaded.
    /// </summary>
    public class TaxClassRefCellViewModel : CommonRefCellViewModel<TaxClass>
    {

        public TaxClassRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public override string Text
        {
            get
            {
                if (this.Entity == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Entity.Caption;
                }
            }
        }

        public override string Detail
        {
            get
            {
                if (this.Entity == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Entity.Code;
                }
            }
        }

    }
}
