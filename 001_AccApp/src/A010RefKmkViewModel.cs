/*
 * Backs a reference picker for Kmk records in one of two roles chosen by isMain, with separate
 * recent-Id and scope keys in the "A010" per-database profile. The constructor taking a DrCrMode
 * turns on easy filter mode. That mode adds a leading scope button for frequently used accounts
 * and shifts the others, so what each SearchScope value means in GetIdList depends on the mode. In
 * that leading scope, the Ids come from DAKmk filtered by a list of KmkFilter entries chosen by
 * DrCrMode. Other scopes pass a KmkAttributeGroupType list that holds Profit only in the main
 * role. SetEntitiesCacheCore loads entities for the listed Ids.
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
    public class A010RefKmkViewModel : SharedUI.RefViewModelBase<Kmk, int>
    {
        private const string KeyRecentMyKmk = "A010_MyKmk";
        private const string KeyRecentMatchKmk = "A010_MatchKmk";

        private const string KeyRecentScopeMyKmk = "A010_MyKmkScope";
        private const string KeyRecentScopeMatchKmk = "A010_MatchKmkScope";

        private bool _IsMain;

        public string KeyScope => _IsMain ? KeyRecentScopeMyKmk : KeyRecentScopeMatchKmk;

        public string KeyRecentId => _IsMain ? KeyRecentMyKmk : KeyRecentMatchKmk;

         /// <summary>
         /// Recent Ids as strings, replaced by LoadProfile when the profile holds a deserializable
         /// stack for this role.
         /// </summary>
         StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        /// <summary>
        /// Plain mode: the scopes are all (0) and recent history (1).
        /// </summary>
        public A010RefKmkViewModel(bool isMain)
        {
            //メイン科目かどうかのフラグ
            _IsMain = isMain;
            IsEasyFilterMode = false;
        }

        /// <summary>
        /// Easy mode: the scopes are frequently used (0), all (1) and recent history (2).
        /// MainDrCrMode picks the filters for scope 0.
        /// </summary>
        public A010RefKmkViewModel(DrCrMode mainDrCrMode, bool isMain)
        {
            //メイン科目かどうかのフラグ
            _IsMain = isMain;
            IsEasyFilterMode = true;
            MainDrCrMode = mainDrCrMode;
        }

        public override void LoadProfile()
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // An empty or undeserializable value leaves the current stack in place.
                var recentIdFn = l_Pf.GetString(KeyRecentId, string.Empty);
                if (!string.IsNullOrEmpty(recentIdFn))
                {
                    var newRecent = XmlDeserialize<StackLimited<string>>(recentIdFn);
                    if (newRecent != null)
                    {
                        _RecentIds = newRecent;
                    }
                }

                // The current scope's title is the fallback, and it is looked up in the
                // mode-dependent ScopeButtonTitles.
                var scope = l_Pf.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
                SetRecentScope(scope);
            }
        }
        
        public override void SaveProfile(SharedUI.RefCellViewModel<Kmk> item)
        {
            using (var l_Pf = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerDB))
            {
                // Requires item.Entity to be non-null. Both the stack and the current scope title
                // are written on every save.
                _RecentIds.Push(item.Entity.Id.ToString());
                var recentIdStr = XmlSerialize(_RecentIds);
                l_Pf.SetString(KeyRecentId, recentIdStr);
                l_Pf.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }
        
        public bool IsEasyFilterMode { get; private set; }
        public DrCrMode MainDrCrMode { get; private set; }

        public override string Title
        {

            get
            {
                return _IsMain ? "自分勘定科目" : "相手勘定科目";
            }
            
        }

        public override string[] ScopeButtonTitles
        {
            get
            {
                // The index order here fixes the SearchScope numbers handled by GetIdList and the
                // titles stored by SaveProfile.
                return IsEasyFilterMode ? new[] {"よく使う科目", "すべて", "最近の履歴"} : new[] {"すべて", "最近の履歴",};
            }
        }

        public override List<int> GetIdList(int searchScope, String searchString)
        {
            if (_RecentIds == null) throw new System.ArgumentNullException("recentIds");
            var recentIds = _RecentIds.ToArray();
            try
            {
                var queryBuilder = new StringBuilder("");

                var myQuery = !String.IsNullOrEmpty(SearchString) ? QueryHelper.SqliteGlobString(SearchString) : String.Empty;
                if (!string.IsNullOrEmpty(myQuery))
                {
                    queryBuilder.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                }

                // Profit is the only type ever added, and only in the main role; the other role
                // passes an empty list.
                var myKmkTypeList = new List<KmkAttributeGroupType>();
                if(_IsMain)
                {
                    myKmkTypeList.Add(KmkAttributeGroupType.Profit);
                }

                switch (SearchScope)
                {
                    case 0: //すべて
                        // In easy mode, scope 0 runs its own query and returns, so the query after
                        // the switch is never reached for it.
                        if (IsEasyFilterMode)
                        {
                            queryBuilder.AppendLine("ORDER BY Code");

                            using (var s = SqliteScope.NewForRead())
                            {
                                var kmkFilterList = new List<KmkFilter>();
                                //現金主義時またそれかそれ以外かで出し分け
                                if (MainDrCrMode == DrCrMode.Cash)
                                {
                                    //よく使う科目
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode = DrCrMode.Debit, GroupType = KmkAttributeGroupType.Profit});
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode = DrCrMode.Debit, GroupType = KmkAttributeGroupType.Bad});
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode = DrCrMode.Credit, GroupType = KmkAttributeGroupType.Fund});
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode = DrCrMode.Credit, GroupType = KmkAttributeGroupType.Recent});
                                }
                                else
                                {
                                    //よく使う科目
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode =  DrCrMode.Debit, GroupType = KmkAttributeGroupType.Profit});
                                    kmkFilterList.Add(
                                        new KmkFilter {DrCrMode =  DrCrMode.Debit, GroupType = KmkAttributeGroupType.Asset});
                                    kmkFilterList.Add(
                                       new KmkFilter {DrCrMode =  DrCrMode.Debit, GroupType = KmkAttributeGroupType.Debt});
                                }

                                //よく使う科目
                                var idList = new DAKmk().SelectCanUseIdList(s, PcaAppContext.Instance.Account.SystemUserId,
                                    kmkFilterList, queryBuilder.ToString(), new { Text = myQuery });

                                if (SearchScope == 1)
                                {
                                    idList.Sort(new CompareIdByRecentsId(recentIds));
                                }

                                return idList.ToList();
                            }
                        }

                        queryBuilder.AppendLine("ORDER BY Code");
                        break;

                    // Scope 1 means all, ordered by Code, in easy mode, and recent history
                    // otherwise.
                    case 1: //すべて
                        if (IsEasyFilterMode)
                        {
                            queryBuilder.AppendLine("ORDER BY Code");
                        }
                        else
                        {
                            queryBuilder.AppendFormat("AND Id IN ({0})",
                                String.Join(", ", recentIds.Where(c => int.TryParse(c, out _)).Select(c => "'" + c + "'")));
                        }

                        break;

                    case 2: //最近の履歴
                        // Scope 2 is the recent-history scope of easy mode. Non-numeric entries
                        // are dropped and the rest quoted, e.g. "12", "7" give "AND Id IN ('12',
                        // '7')".
                        queryBuilder.AppendFormat("AND Id IN ({0})",
                            String.Join(", ", recentIds.Where(c => int.TryParse(c, out _)).Select(c => "'" + c + "'")));
                        break;

                    default:
                        throw new System.ArgumentOutOfRangeException("searchScope");
                }

                using (var s = SqliteScope.NewForRead())
                {
                    var idList = new DAKmk().SelectCanUseIdList(s, PcaAppContext.Instance.Account.SystemUserId,
                        myKmkTypeList, queryBuilder.ToString(), new { Text = myQuery });

                    //最近の履歴順か？
                    if ((SearchScope == 1 && !IsEasyFilterMode) || SearchScope == 2)
                    {
                        idList.Sort(new CompareIdByRecentsId(recentIds));
                    }

                    return idList.ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SetEntitiesCacheCore(Dictionary<int, Kmk> cache, string query)
        {
            using (SqliteScope s = SqliteScope.NewForRead())
            {
                foreach (var r in new DAKmk().Select(s, PcaAppContext.Instance.Account.SystemUserId, query, null))
                {
                    // Each returned entity is stored under its Id, overwriting any entry with the
                    // same key.
                    cache[r.Id] = r;
                }
            }
        }

        public override RefCellViewModel<Kmk> CreateCellViewModel(int index)
        {
            return new KmkRefCellViewModel( index, this );
        }
    }
}
