/*
 * Backs a reference picker for the Hojo records of one Kmk, given at construction, in one of two
 * roles chosen by isMain. GetIdList always limits the query to that Kmk's Id, adds the optional
 * GLOB search and then either Code ordering or the recent-Id filter, and reads usable Ids through
 * DAHojo. SetEntitiesCacheCore loads the matching entities. The recent-Id stack is stored in the
 * "A010" per-database profile under a key that includes the Kmk Id, so each Kmk keeps its own
 * history. The scope title key is shared by all Kmks of the same role.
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
    public class A010RefHojoViewModel : SharedUI.RefViewModelBase<Hojo, int>
    {
        private const string KeyRecentMain = "A010_MyHojo";
        private const string KeyRecentMatch = "A010_MatchHojo";
        private const string KeyScopeMyHojo = "A010_MyHojoScope";
        private const string KeyScopeMatchHojo = "A010_MatchHojoScope";
        private bool _IsMain;

        /// <summary>
        /// Must be non-null. LoadProfile and SaveProfile read Kmk.Id to build the key, and
        /// GetIdList throws ArgumentException when it is null.
        /// </summary>
        Kmk Kmk { get; set; }

        public string KeyScope => _IsMain ? KeyScopeMyHojo : KeyScopeMatchHojo;

        public string KeyRecentId => _IsMain ? KeyRecentMain : KeyRecentMatch;

         StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        public A010RefHojoViewModel(Kmk kmk, bool isMain = true)
        {
            Kmk = kmk;
            //メイン科目かどうかのフラグ
            _IsMain = isMain;
        }

        public override void LoadProfile()
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // In the main role with Kmk Id 5 this reads "A010_MyHojo_5"; SaveProfile writes
                // the same key.
                string key = string.Format($"{KeyRecentId}_{Kmk.Id}");
                var recentIdStr = l_Pf.GetString(key, string.Empty);
                if (!string.IsNullOrEmpty(recentIdStr))
                {
                    var recentIdFn = XmlDeserialize<StackLimited<string>>(recentIdStr);
                    if (recentIdFn != null)
                    {
                        _RecentIds = recentIdFn;
                    }
                }

                // The scope key has no Kmk suffix, so the last scope is shared across Kmks.
                var scope = l_Pf.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
                SetRecentScope(scope);
            }
        }
        
        public override void SaveProfile(RefCellViewModel<Hojo> item)
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // Requires item.Entity to be non-null. The full stack is serialized again after
                // the push.
                _RecentIds.Push(item.Entity.Id.ToString());
                var recentIdStr = XmlSerialize(_RecentIds);
                string key = string.Format($"{KeyRecentId}_{Kmk.Id}");
                l_Pf.SetString(key, recentIdStr);
                l_Pf.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }
        
        public override RefCellViewModel<Hojo> CreateCellViewModel(int index)
        {
            return new HojoRefCellViewModel( index , this);
        }

        public override List<int> GetIdList(int searchScope, String searchString)
        {
            if (Kmk == null) throw new System.ArgumentException("科目が指定されていません。");
            if (_RecentIds == null) throw new System.ArgumentNullException("recentIds");
            var recentIds = _RecentIds.ToArray();
            try
            {
                var queryBuilder = new StringBuilder("");

                var myQuery = !String.IsNullOrEmpty(SearchString) ? QueryHelper.SqliteGlobString(SearchString) : String.Empty;
                // The Kmk restriction is written first and applies in both scopes, ahead of the
                // ORDER BY or Id IN text added in the switch.
                queryBuilder.AppendFormat("AND KmkId in ({0}) ", Kmk.Id);
                if (!string.IsNullOrEmpty(myQuery))
                {
                    queryBuilder.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                }

                switch (SearchScope)
                {
                    case 0: //すべて
                        queryBuilder.AppendLine("ORDER BY Code");
                        break;

                    case 1: //最近の履歴
                        // Non-numeric recents are dropped and the rest quoted: "12", "7" give "AND
                        // Id IN ('12', '7')".
                        queryBuilder.AppendFormat("AND Id IN ({0})",
                            String.Join(", ", recentIds.Where(c => int.TryParse(c, out _)).Select(c => "'" + c + "'")));
                        break;

                    default:
                        throw new System.ArgumentOutOfRangeException("searchScope");
                }
     

                List<int> idList = new List<int>();
                using (var s = SqliteScope.NewForRead())
                {
                    idList = new DAHojo().SelectCanUseIdList(s, PcaAppContext.Instance.Account.SystemUserId,
                        queryBuilder.ToString(), new { Text = myQuery }).ToList();
                }

                //最近の履歴順か？
                if (SearchScope == 1)
                {
                    // Only the recent-history scope is reordered, using CompareIdByRecentsId
                    // against the recent-Id list.
                    idList.Sort(new CompareIdByRecentsId(recentIds.ToList()));
                }

                return idList.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override string Title
        {
            get { return _IsMain ? "自分補助科目" : "相手補助科目"; }
        }

        public override void SetEntitiesCacheCore(Dictionary<int, Hojo> cache, string query)
        {
            using (SqliteScope s = SqliteScope.NewForRead())
            {
                foreach (var r in new DAHojo().Select(s, PcaAppContext.Instance.Account.SystemUserId, query, null))
                {
                    // Each returned entity is stored under its Id, overwriting any entry with the
                    // same key.
                    cache[r.Id] = r;
                }
            }
        }
    }
}
