/*
 * Backs a reference picker for Bu records used in two roles chosen by isMain. Each role has its
 * own profile keys and Title, so the two keep separate recent-Id stacks and scope choices in the
 * "A010" per-database profile. GetIdList builds extra SQL text from the search string and scope,
 * asks DABu for usable Ids, and adds a 'none' entry when showNone is set. GetEntity loads a window
 * of entities around the requested row, maps Id 0 to A010Tools.NoneSelectBu instead of querying
 * it, and loads the rest through SetEntitiesCacheCore. SaveProfile pushes the chosen Id so it can
 * appear under the recent-history scope.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using AccLib;
using TORMETO.CloudLib;
using SharedUI;

using static TORMETO.CloudLib.Extentions;

namespace AccApp
{
    public class A010RefBuViewModel : SharedUI.RefViewModelBase<Bu, int>
    {
        private const string KeyRecentMyBu = "A010_MyBu";
        private const string KeyRecentMatchBu = "A010_MatchBu";
        private const string KeyRecentScopeMyBu = "A010_MyBuScope";
        private const string KeyRecentScopeMatchBu = "A010_MatchBuScope";
        /// <summary>
        /// _IsMain picks the key pair and the Title; _ShowNone lets GetIdList add the 'none' entry.
        /// </summary>
        private bool _IsMain;
        private bool _ShowNone;

        public string KeyScope => _IsMain ? KeyRecentScopeMyBu : KeyRecentScopeMatchBu;

        public string KeyRecentId => _IsMain ? KeyRecentMyBu : KeyRecentMatchBu;

         /// <summary>
         /// Recent Ids as strings, replaced by LoadProfile when the profile holds a deserializable
         /// stack for this role.
         /// </summary>
         StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        public A010RefBuViewModel(bool isMain = true ,bool showNone = false )
        {
            //自分補助科目かどうかのフラグ
            _IsMain = isMain;
            _ShowNone = showNone;
        }

        public override void LoadProfile()
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // KeyRecentId depends on _IsMain, so each role reads only its own stack. An empty
                // or undeserializable value leaves the current stack in place.
                var recentIdStr = l_Pf.GetString(KeyRecentId, string.Empty);
                if (!string.IsNullOrEmpty(recentIdStr))
                {
                    var recentIdFn = XmlDeserialize<StackLimited<string>>(recentIdStr);
                    if (recentIdFn != null)
                    {
                        _RecentIds = recentIdFn;
                    }
                }

                var scope = l_Pf.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
                SetRecentScope(scope);
            }
        }
        
        public override void SaveProfile(RefCellViewModel<Bu> item)
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // Requires item.Entity to be non-null. A selected 'none' row pushes its Id too,
                // which is what lets the recent scope show it again.
                _RecentIds.Push(item.Entity.Id.ToString());
                var recentIdStr = XmlSerialize(_RecentIds);
                l_Pf.SetString(KeyRecentId, recentIdStr);
                l_Pf.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }
        
        public override RefCellViewModel<Bu> CreateCellViewModel(int index)
        {
            return new BuRefCellViewModel( index , this);
        }

        public override List<int> GetIdList(int searchScope, String searchString)
        {
            if (_RecentIds == null) throw new System.ArgumentNullException("recentIds");
            var recentIds = _RecentIds.ToArray();
            try
            {
                var queryBuilder = new StringBuilder();

                var myQuery = !String.IsNullOrEmpty(SearchString) ? QueryHelper.SqliteGlobString(SearchString) : String.Empty;
                if (!string.IsNullOrEmpty(myQuery))
                {
                    // The GLOB clause is written first so that the ORDER BY or Id IN text added in
                    // the switch follows it.
                    queryBuilder.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                }

                var idList = new List<int>(); 
                switch (SearchScope)
                {
                    case 0: //すべて
                        // Each scope opens its own read scope and runs its own query with the
                        // accumulated fragment.
                        using(var s = SqliteScope.NewForRead())
                        {
                            queryBuilder.AppendLine("ORDER BY Code");
                            idList =  new DABu().SelectCanUseIdList(s ,PcaAppContext.Instance.Account.SystemUserId, queryBuilder.ToString() , new { Text = myQuery } );
                            // Id 0 is placed ahead of the Code-ordered list. GetEntity resolves 0
                            // to NoneSelectBu without touching the database.
                            if(_ShowNone)
                            {
                                //表示指定の場合は、”しない”を追加
                                idList.Insert(0, 0);
                            }
                        }

                        
                        break;

                    case 1: //最近の履歴
                        using(var s = SqliteScope.NewForRead())
                            {
                            // Non-numeric recents are dropped and the rest quoted: "3", "8" give
                            // "AND Id IN ('3', '8')".
                            queryBuilder.AppendFormat("AND Id IN ({0})",
                                String.Join(", ", recentIds.Where(c => int.TryParse(c, out _)).Select(c => "'" + c + "'")));

                            idList =  new DABu().SelectCanUseIdList(s ,PcaAppContext.Instance.Account.SystemUserId, queryBuilder.ToString() , new { Text = myQuery } );
                        
                            //もしも「しない」があり、かつ表示指定にチェックがあれば、追加
                            if (recentIds.ToList().Exists(i => i == A010Tools.NoneSelectBu.Id.ToString()) && _ShowNone)
                            {
                                idList.Add(A010Tools.NoneSelectBu.Id);
                            }
                        }

                        // Recent-scope Ids are reordered with CompareIdByRecentsId against the
                        // recent-Id list.
                        idList.Sort(new CompareIdByRecentsId(recentIds.ToList()));
                        break;

                    default:
                        throw new System.ArgumentOutOfRangeException("searchScope");
                }

                return idList.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        //
        // 説明:
        //     該当する行のオブジェクトを返します。
        //
        // パラメーター:
        //   indexPath:
        //    表示位置の該当行。
        //
        // 戻り値:
        //     該当する行のオブジェクト
        public override Object GetEntity(int indexPath)
        {
            // Returns null for an index outside IdList. When the Id is already cached, the cached
            // entity is returned without a query.
            int iPath = indexPath;

            if (iPath < 0 || IdList.Count <= iPath)
            {
                return null;
            }

            var id = IdList[iPath];
            if (EntityCache.ContainsKey( id ))
            {
                return EntityCache[id];
            }

            try
            {
                // Window of row indices iPath-100 through iPath+99, clipped to IdList: iPath 30
                // with 500 rows gives indices 0 to 129, which is 130 Ids.
                var newCacheIdx = (from r in Enumerable.Range(iPath - 100, 200)
                    where 0 <= r && r < IdList.Count
                    select IdList[r]).ToArray();


                var canUseInfos = new List<int>();
                var newCache = new Dictionary<int, AccLib.Bu>();

                foreach (var temp in newCacheIdx)
                {
                    // Entities already cached are carried over into the new cache, and only the
                    // remaining non-zero Ids are collected for the query.
                    if (EntityCache.ContainsKey(temp))
                    {
                        newCache[temp] = EntityCache[temp];
                    }
                    else
                    {
                        if (temp == 0)
                        {
                            //しないの対応
                            newCache[0] = A010Tools.NoneSelectBu;
                        }
                        else
                        {
                            canUseInfos.Add(temp);
                        }
                    }
                }

                // canUseInfos of 4 and 9 gives "AND Id in (4, 9);" as the query text.
                var query = String.Format("AND Id in ({0});", String.Join(", ", canUseInfos));

                SetEntitiesCacheCore(newCache, query);
                // The new dictionary replaces the old cache, so entities outside the window are
                // dropped and are reloaded if their rows are requested again.
                EntityCache = newCache;

                // Null is returned when the query did not return the requested Id.
                return EntityCache.ContainsKey(id) ? EntityCache[id] : null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override string Title
        {
            get
            {
                return _IsMain ? "自分部門" : "相手部門";
            }
        }

        public override void SetEntitiesCacheCore(Dictionary<int, Bu> cache, string query)
        {
            using (SqliteScope s = SqliteScope.NewForRead())
            {
                // Each returned entity is stored under its Id, overwriting any entry with the same
                // key.
                foreach (var r in new DABu().Select(s, PcaAppContext.Instance.Account.SystemUserId, query, null))
                {
                    cache[r.Id] = r;
                }
            }
        }
    }
}
