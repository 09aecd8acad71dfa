/*
 * Backs a reference picker for Auto records. GetIdList turns the search string and the selected
 * scope into extra SQL text and asks DAAuto for the usable Ids. Those Ids are also filtered by the
 * main Kmk, Hojo and Bu passed to the constructor. SetEntitiesCacheCore loads the entities for a
 * query. LoadProfile reads the recent-Id stack and the last scope title from the "A010"
 * per-database profile, and SaveProfile pushes the chosen Id and writes both back, so the
 * recent-history scope only has entries once a selection has been saved. AutoRefCellViewModel
 * shows each row's Name as text and its Code as detail.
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
    public class A010RefAutoViewModel : SharedUI.RefViewModelBase<Auto, int>
    {
        /// <summary>
        /// Profile keys under "A010": one holds the XML-serialized recent-Id stack, the other the
        /// title of the last scope button.
        /// </summary>
        private const string KeyRecentId = "A010_Auto";
        private const string KeyScope = "A010_AutoScope";

        Kmk _MainKmk;
        Hojo _MainHojo;
        Bu _MainBu;

        /// <summary>
        /// Recent Ids are kept as strings. LoadProfile replaces this instance only when the profile
        /// holds a value that deserializes; otherwise this empty stack stays.
        /// </summary>
        StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        /// <summary>
        /// Hojo and Bu may be null and are then sent to the query as Id 0. Kmk is dereferenced in
        /// GetIdList without a check, so it must be set.
        /// </summary>
        public A010RefAutoViewModel(Kmk mainKmk, Hojo mainHojo, Bu mainBu)
        {
            _MainKmk = mainKmk;
            _MainHojo = mainHojo;
            _MainBu = mainBu;
        }

        public override void LoadProfile()
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                var recentIdStr = l_Pf.GetString(KeyRecentId, string.Empty);
                if (!string.IsNullOrEmpty(recentIdStr))
                {
                    var recentIdFn = XmlDeserialize<StackLimited<string>>(recentIdStr);
                    if (recentIdFn != null)
                    {
                        _RecentIds = recentIdFn;
                    }
                }

                // The current scope's title is the fallback when no title was saved, and
                // SetRecentScope receives a title rather than an index.
                var scope = l_Pf.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
                SetRecentScope(scope);
            }
        }
        
        public override void SaveProfile(RefCellViewModel<Auto> item)
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // Requires item.Entity to be non-null. The whole stack, including this push, is
                // serialized again on every save.
                _RecentIds.Push(item.Entity.Id.ToString());
                var recentIdStr = XmlSerialize(_RecentIds);
                l_Pf.SetString(KeyRecentId, recentIdStr);
                l_Pf.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }
        
        public override RefCellViewModel<Auto> CreateCellViewModel(int index)
        {
            return new AutoRefCellViewModel(index, this);
        }

        public override List<int> GetIdList(int searchScope, String searchString)
        {
            if (_RecentIds == null) throw new System.ArgumentNullException("recentIds");
            try
            {
                var recentIds = _RecentIds.ToArray();
                var queryBuilder = new StringBuilder();

                // QueryHelper.SqliteGlobString turns the search text into the @Text pattern. The
                // GLOB clause is appended before the switch so that any ORDER BY ends up last in
                // the fragment.
                var myQuery = !String.IsNullOrEmpty(SearchString) ? QueryHelper.SqliteGlobString(SearchString) : String.Empty;
                if (!string.IsNullOrEmpty(myQuery))
                {
                    queryBuilder.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text)");
                }

                switch (searchScope)
                {
                    case 0: //すべて
                        queryBuilder.AppendLine("ORDER BY Code");
                        break;

                    case 1: //最近の履歴
                        // Only entries that parse as int are kept, each wrapped in quotes: recents
                        // "12", "x", "7" give " AND Id IN ('12', '7')".
                        queryBuilder.AppendFormat(" AND Id IN ({0})",
                            string.Join(", ", recentIds.Where(c => int.TryParse(c, out _)).Select(c => "'" + c + "'")));
                        break;

                    default:
                        throw new System.ArgumentOutOfRangeException("searchScope");
                }

                var idList = new List<int>();
                using (var s = SqliteScope.NewForRead())
                {
                    // The extra SQL text and the anonymous object binding @Text are passed
                    // together. Text is bound even when no GLOB clause uses it.
                    idList = new DAAuto().SelectCanUseIdList(s, PcaAppContext.Instance.Account.SystemUserId,
                        _MainKmk.Id, _MainHojo == null ? 0 : _MainHojo.Id, _MainBu == null ? 0 : _MainBu.Id,
                        queryBuilder.ToString(), new { Text = myQuery });
                }

                if (SearchScope == 1)
                {
                    // Recent results are reordered with CompareIdByRecentsId against the recent-Id
                    // array instead of keeping database order.
                    idList.Sort(new CompareIdByRecentsId(recentIds));
                }

                return idList.ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public override string Title
        {
            get { return "自動仕訳"; }
        }
        
        public override void SetEntitiesCacheCore(Dictionary<int, Auto> cache, string query)
        {
            using (SqliteScope s = SqliteScope.NewForRead())
            {
                foreach (var r in new DAAuto().Select(s, PcaAppContext.Instance.Account.SystemUserId, query, null))
                {
                    // Indexer assignment overwrites an entity already cached under the same Id
                    // instead of throwing.
                    cache[r.Id] = r;
                }
            }
        }
    }

    public class AutoRefCellViewModel : CommonRefCellViewModel<Auto>
    {
        public AutoRefCellViewModel( int index, IRefViewModel parentViewModel )
            : base( index , parentViewModel)
        {}

        /// <summary>
        /// Row text is the entity Name, and is empty while no entity is bound. Detail below does
        /// the same with Code.
        /// </summary>
        public override string Text
        {
            get
            {
                if (Entity == null)
                {
                    return string.Empty;
                }
                else
                {
                    return Entity.Name;
                }
            }
        }

        public override string Detail
        {
            get
            {
                if (Entity == null)
                {
                    return string.Empty;
                }
                else
                {
                    return Entity.Code;
                }
            }
        }
        
    }        
}
