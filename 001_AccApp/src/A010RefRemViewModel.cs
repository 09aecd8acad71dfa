/*
 * Backs a searchable pick list that mixes two kinds of records, Rem and Hojo, told apart by string
 * ids that carry the "Rem_" or "Hojo_" prefix. GetIdList builds a SQLite filter for the current
 * search scope and returns prefixed ids. GetEntity then loads a window of rows around the
 * requested one into EntityCache, splitting the ids by prefix. OnSelectedItem writes the chosen
 * text into SelectedResult, and SaveProfile pushes the id onto a recent-id stack stored per
 * company, which LoadProfile restores and the recent scope uses to order its results.
 * CreateCellViewModel picks one of three cell view models from the scope, and RemHojoRefCell sizes
 * the taller Hojo row.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using TORMETO.CloudLib;


namespace AccApp
{
    /// <summary>
    /// GetEntity sets either Rem or Hojo on each instance, never both. OnSelectedItem fills
    /// SelectedResult before handing the item to the base class.
    /// </summary>
    public class A010RefRem
    {
        public AccLib.Rem Rem { get; set; }
        public AccLib.Hojo Hojo { get; set; }
        public string SelectedResult { get; set; }
    }

    public class A010RefRemViewModel : RefViewModelBase<A010RefRem, string>
    {
        /// <summary>
        /// Passed to SelectCanUseIdList only by the second scope on non-phone devices; the first
        /// scope passes 0 for both instead.
        /// </summary>
        private int _DrKmkId;
        private int _CrKmkId;

        /// <summary>
        /// Records whether the last id list came from Hojo rows. ChangeHojoMode clears EntityCache
        /// only when this flips from false to true; the other scopes just reset it to false.
        /// </summary>
        public bool IsHojoMode { get; set; }

        private const string KeyRecentId = "A010_Rem";
        private const string KeyScope = "A010_RemScope";
        public const string RemIdPrefix = "Rem_";
        public const string HojoIdPrefix = "Hojo_";

        /// <summary>
        /// Holds prefixed ids such as "Rem_12" or "Hojo_7" in the same format as the list ids.
        /// LoadProfile replaces it with the stored stack when one deserializes.
        /// </summary>
        StackLimited<string> _RecentIds = new StackLimited<string>(20, true);

        /// <summary>
        /// Only affects the fallback scope number passed to SetRecentScope on non-phone devices.
        /// </summary>
        private bool _HasRemEntry;

        public A010RefRemViewModel(bool hasRemEntry, int drKmkId, int crKmkId)
        {
            this._DrKmkId = drKmkId;
            this._CrKmkId = crKmkId;
            this._HasRemEntry = hasRemEntry;
        }

        /// <summary>
        /// Index of the "補助科目" title in ScopeButtonTitles: 2 in the four-title tablet layout and 1
        /// in the three-title layout.
        /// </summary>
        public int HojoScopeIndex => Device.Idiom != TargetIdiom.Tablet ? 1 : 2;

        public override void LoadProfile()
        {
            // The profile is keyed "A010" per company and shared with the tax-class list, which
            // stores under different keys.
            using (var _ = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerCompany))
            {
                var recentIdsString = _.GetString(KeyRecentId, string.Empty);
                if (!string.IsNullOrEmpty(recentIdsString))
                {
                    // The in-memory stack is replaced only when a non-empty string deserializes to
                    // a non-null stack; otherwise the empty stack built by the field initializer
                    // stays.
                    var recentIds = recentIdsString.XmlDeserialize<StackLimited<string>>();
                    if (recentIds != null)
                    {
                        _RecentIds = recentIds;
                    }
                }

                // The stored scope is a title string, not an index, and defaults to the title of
                // the current scope. scopeNo is 1 on non-phone devices when the constructor
                // received hasRemEntry true, otherwise 0.
                var scope = _.GetString(KeyScope, ScopeButtonTitles[SearchScope]);

                var scopeNo = 0;
                if (Device.Idiom != TargetIdiom.Phone && _HasRemEntry)
                {
                    scopeNo = 1;
                }
                SetRecentScope(scope, scopeNo);
            }
        }

        /// <summary>
        /// Stores the picked row under the same prefixed id that GetIdList produces, so
        /// ChangeRecentMode can later split the ids by prefix. If the entity has neither Rem nor
        /// Hojo, nothing is written.
        /// </summary>
        public override void SaveProfile(RefCellViewModel<A010RefRem> item)
        {
            using (var _ = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.PerCompany))
            {
                string target;
                if (item.Entity.Rem != null)
                {
                    target = RemToDisplayRemId(item.Entity.Rem.Id);
                }
                else if (item.Entity.Hojo != null)
                {
                    target = HojoToDisplayRemId(item.Entity.Hojo.HojoUnionId);
                }
                else
                {
                    return;
                }

                // The whole stack is serialized to XML after the push, and the current scope title
                // is saved with it so the next LoadProfile can restore that scope.
                _RecentIds.Push(target);
                var recentString = _RecentIds.XmlSerialize();
                _.SetString(KeyRecentId, recentString);
                _.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
            }
        }

        /// <summary>
        /// The Hojo scope is checked first, then the last scope (the recent list), which needs a
        /// cell that can show either kind. Tablet: 0 and 1 give Rem cells, 2 gives Hojo, 3 gives
        /// the mixed cell. Three-title layout: 0 gives Rem, 1 gives Hojo, 2 gives the mixed cell.
        /// </summary>
        public override RefCellViewModel<A010RefRem> CreateCellViewModel(int index)
        {
            if (base.SearchScope == HojoScopeIndex)
            {
                return new RemHojoRefCellViewModel(index, this);
            }
            else if (base.SearchScope == ScopeButtonTitles.Length - 1)
            {
                return new RecebtRemRefCellViewModel(index, this);
            }
            else
            {
                return new RemRefCellViewModel(index, this);
            }
        }

        /// <summary>
        /// The tablet layout inserts "連想摘要" at index 1, which moves every later scope up by one.
        /// This is why GetIdList numbers its cases by the tablet layout and branches on phones.
        /// </summary>
        public override string[] ScopeButtonTitles
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return new[] { "摘要", "連想摘要", "補助科目", "最近の履歴" };
                }
                else
                {
                    return new[] { "摘要", "補助科目", "最近の履歴" };
                }
            }
        }

        /// <summary>
        /// The row height is reset to the common height and then raised for the Hojo scope. On
        /// non-tablets the Hojo scope keeps that taller height but still uses CommonRefCell as its
        /// template.
        /// </summary>
        public override void OnSearchScopeChanged(int index)
        {
            base.OnSearchScopeChanged(index);
            base.RowHeight = CommonRefCell.RowHeight;

            if (base.SearchScope == HojoScopeIndex)
            {
                base.RowHeight = RemHojoRefCell.RowHeight;
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    CellTemplate = new DataTemplate(typeof(RemHojoRefCell));
                }
                else
                {
                    CellTemplate = new DataTemplate(typeof(CommonRefCell));
                }
            }
            else if (base.SearchScope == ScopeButtonTitles.Length - 1)
            {
                CellTemplate = new DataTemplate(typeof(CommonRefCell));
            }
            else
            {
                CellTemplate = new DataTemplate(typeof(CommonRefCell));
            }
        }

        /// <summary>
        /// Returns early without selecting when the view is not a DialogContentView, when the item
        /// is null, or while a navigation is in progress.
        /// </summary>
        public async override void OnSelectedItem(RefCellViewModel<A010RefRem> item)
        {
            if (!(this.View is DialogContentView view))
            {
                return;
            }
            if (item == null)
            {
                return;
            }
            if (IsNavigating)
            {
                return;
            }

            // 名前、住所、TEL、FAXから任意の一を選択させる
            if (item.Entity.Hojo != null)
            {
                string copyItem = string.Empty;
                try
                {
                    // IsNavigating stays true while the action sheet is open, so a second tap
                    // returns early. The finally block clears it even if the sheet throws.
                    IsNavigating = true;
                    copyItem = await view.HostPage.DisplayActionSheetExt("コピーする項目を選択してください。", "キャンセル", null, new[] { "補助科目名", "住所", "TEL", "FAX" });
                }
                finally
                {
                    IsNavigating = false;
                }
                // A null result or the cancel title returns before base.OnSelectedItem, so nothing
                // is selected. Any other unmatched text leaves SelectedResult as it was but still
                // selects.
                switch (copyItem)
                {
                    case null:
                    case "キャンセル":
                        return;

                    case "補助科目名":
                        item.Entity.SelectedResult = item.Entity.Hojo.Name;
                        break;

                    case "住所":
                        item.Entity.SelectedResult = item.Entity.Hojo.Address1;
                        break;
                    case "TEL":
                        item.Entity.SelectedResult = item.Entity.Hojo.Tel;
                        break;
                    case "FAX":
                        item.Entity.SelectedResult = item.Entity.Hojo.Fax;
                        break;
                }
            }
            else
            {
                // Rem rows skip the sheet and always copy the name.
                item.Entity.SelectedResult = item.Entity.Rem.Name;
            }
            base.OnSelectedItem(item);
        }

        /// <summary>
        /// The switch and the filter read the SearchScope and SearchString properties; the
        /// searchScope parameter is used only to name the exception.
        /// </summary>
        public override List<string> GetIdList(int searchScope, string searchString)
        {
            var recents = _RecentIds.ToArray();
            try
            {
                var ids = new List<string>();
                StringBuilder sb = new StringBuilder("");
                // With no search text, glob stays empty, no GLOB clause is added and every usable
                // row is listed. Each query appends its filter before ORDER BY, because the
                // builder text is used in append order.
                string glob = (!string.IsNullOrEmpty(SearchString)) ? QueryHelper.SqliteGlobString(SearchString) : string.Empty;
                switch (SearchScope)
                {
                    //摘要
                    case 0:
                        {
                            IsHojoMode = false;
                            if (!string.IsNullOrEmpty(glob))
                            {
                                sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                            }
                            using (var scope = SqliteScope.NewForRead())
                            {
                                sb.AppendLine("ORDER BY Code");
                                ids = (new AccLib.DARem()).SelectCanUseIdList(scope, 0, 0, sb.ToString(), new { Text = glob })
                                                          .ConvertAll(RemToDisplayRemId);
                            }
                        }
                        break;
                    //連想摘要
                    case 1:
                        {
                            // On phones index 1 is the Hojo scope, so it takes the Hojo query
                            // instead of the filtered Rem query.
                            if (Device.Idiom == TargetIdiom.Phone)
                            {
                                ids = ChangeHojoMode(sb, glob);
                            }
                            else
                            {
                                IsHojoMode = false;
                                if (!string.IsNullOrEmpty(glob))
                                {
                                    sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                                }
                                using (var scope = SqliteScope.NewForRead())
                                {
                                    sb.AppendLine("ORDER BY Code");
                                    ids = (new AccLib.DARem()).SelectCanUseIdList(scope, _DrKmkId, _CrKmkId, sb.ToString(), new { Text = glob })
                                                              .ConvertAll(RemToDisplayRemId);
                                }
                            }
                        }
                        break;
                    //補助科目
                    case 2:
                        {
                            // On phones index 2 is the last title, the recent list.
                            if (Device.Idiom == TargetIdiom.Phone)
                            {
                                ids = ChangeRecentMode(sb, glob, recents);
                            }
                            else
                            {
                                ids = ChangeHojoMode(sb, glob);
                            }
                        }
                        break;
                    //最近の履歴
                    case 3:
                        {
                            // On phones there is no fourth title, so ids stays empty there.
                            if (Device.Idiom != TargetIdiom.Phone)
                            {
                                ids = ChangeRecentMode(sb, glob, recents);
                            }
                        }
                        break;
                    default:
                        // Any SearchScope outside 0 to 3 throws.
                        throw new ArgumentOutOfRangeException(nameof(searchScope));
                }
                return ids;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Matches the search text against address, Tel and Fax as well as code, kana and name. It
        /// lists only the HojoUnionIds returned for the signed-in SystemUserId, each turned into a
        /// "Hojo_" id.
        /// </summary>
        private List<string> ChangeHojoMode(StringBuilder sb, string glob)
        {
            if (!IsHojoMode)
            {
                IsHojoMode = true;
                EntityCache.Clear();
            }

            if (!string.IsNullOrEmpty(glob))
            {
                sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text OR Tel GLOB @Text OR Fax GLOB @Text OR Address1 GLOB @Text OR Address2 GLOB @Text) ");
            }
            using (var scope = SqliteScope.NewForRead())
            {
                sb.AppendLine("ORDER BY Code");
                return new AccLib.DAHojo().SelectCanUseUnionIdList(scope, PcaAppContext.Instance.Account.SystemUserId, sb.ToString(), new { Text = glob })
                                          .ConvertAll(HojoToDisplayRemId);
            }
        }

        /// <summary>
        /// Runs two queries inside one read scope, first the Rem rows and then the Hojo rows named
        /// in recents, each filtered by the same glob. It merges them and sorts the result by
        /// position in recents. Example: recents ["Hojo_7", "Rem_3"] with both rows found gives
        /// Rem_3 from the first query and Hojo_7 from the second, sorted to Hojo_7, Rem_3.
        /// </summary>
        private List<string> ChangeRecentMode(StringBuilder sb, string glob, string[] recents)
        {
            var ids = new List<string>();

            IsHojoMode = false;
            using (var scope = SqliteScope.NewForRead())
            {
                // Keeps the entries that start with "Rem_" and whose remainder parses as an int;
                // for example, "Rem_12" becomes "12".
                var contaminedId = recents.Where(recent => recent.StartsWith(RemIdPrefix)).Select(recent => recent.Replace(RemIdPrefix, "")).Where(c => int.TryParse(c, out _));
                if (!string.IsNullOrEmpty(glob))
                {
                    sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
                }
                sb.AppendFormat("AND Id IN ({0})", string.Join(", ", contaminedId.Select(c => "\'" + c + "\'")));
                ids = (new AccLib.DARem()).Select(scope, sb.ToString(), new { Text = glob })
                                          .Select(r => r.Id).ToList()
                                          .ConvertAll(RemToDisplayRemId);
                // Empties the builder so the Hojo query does not inherit the Rem filter and IN
                // clause.
                sb.Clear();

                contaminedId = recents.Where(recent => recent.StartsWith(HojoIdPrefix)).Select(recent => recent.Replace(HojoIdPrefix, "")).Where(c => int.TryParse(c, out _));
                if (!string.IsNullOrEmpty(glob))
                {
                    sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text OR Tel GLOB @Text OR Fax GLOB @Text OR Address1 GLOB @Text OR Address2 GLOB @Text) ");
                }
                sb.AppendFormat("AND HojoUnionId IN ({0})", string.Join(", ", contaminedId.Select(c => "\'" + c + "\'")));
                var ids2 = new AccLib.DAHojo().SelectCanUseUnionIdList(scope, PcaAppContext.Instance.Account.SystemUserId, sb.ToString(), new { Text = glob })
                                          .ConvertAll(HojoToDisplayRemId);

                ids.AddRange(ids2);

                // Every id being sorted came from recents, so each has a position; an earlier
                // position in the stack's ToArray comes first.
                ids.Sort(new A010CompareRemIdByRecents(recents));

                return ids;
            }
        }

        /// <summary>
        /// Orders ids by their index in the recent collection, copying it to a list on every
        /// comparison.
        /// </summary>
        private class A010CompareRemIdByRecents : IComparer<string>
        {
            ICollection<string> _recentIds;
            public A010CompareRemIdByRecents(ICollection<string> recentIds)
            {
                _recentIds = recentIds;
            }

            public int Compare(string x, string y)
            {
                var list = _recentIds.ToList();
                return list.IndexOf(x) - list.IndexOf(y);
            }
        }

        public override string Title => "摘要";

        public override void SetEntitiesCacheCore(Dictionary<string, A010RefRem> cache, string query)
        {
            // 摘要と補助科目は GetEntity が ID の接頭辞で分けて読むため、ここでは読まない
        }

        /// <summary>
        /// Returns null for an index outside IdList and returns a cached entity directly. On a miss
        /// it loads the window from index-100 to index+99, clipped to the list bounds. Example:
        /// index 250 in a list of 300 loads rows 150 to 299.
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
                var targets = Enumerable.Range(index - 100, 200)
                                        .Where(r => 0 <= r && r < this.IdList.Count)
                                        .Select(r => this.IdList[r])
                                        .ToArray();

                var idList = new List<string>();
                var newCache = new Dictionary<string, A010RefRem>();

                foreach (var target in targets)
                {
                    // Entities already cached are carried into the new cache, so only the missing
                    // ids are queried.
                    if (EntityCache.ContainsKey(target))
                    {
                        newCache[target] = this.EntityCache[target];
                    }
                    else
                    {
                        idList.Add(target);
                    }
                }

                using (var scope = SqliteScope.NewForRead())
                {
                    // The prefix is stripped and the numbers are joined unquoted. Rem rows are
                    // matched by Id, and Hojo rows by HojoUnionId through SelectDistinctUnion for
                    // the signed-in user.
                    var remIds = idList.Where(target => target.StartsWith(RemIdPrefix)).Select(target => target.Replace(RemIdPrefix, "")).ToList();
                    if (remIds.Any())
                    {
                        var query = string.Format("AND Id in ({0});", string.Join(", ", remIds));
                        foreach (var entity in new AccLib.DARem().Select(scope, query, null))
                        {
                            newCache[RemToDisplayRemId(entity)] = new A010RefRem() { Rem = entity };
                        }
                    }

                    var hojoIds = idList.Where(target => target.StartsWith(HojoIdPrefix)).Select(target => target.Replace(HojoIdPrefix, "")).ToList();
                    if (hojoIds.Any())
                    {
                        var query = string.Format("AND HojoUnionId in ({0});", string.Join(", ", hojoIds));
                        foreach (var entity in new AccLib.DAHojo().SelectDistinctUnion(scope, PcaAppContext.Instance.Account.SystemUserId, query, null))
                        {
                            newCache[HojoToDisplayRemId(entity)] = new A010RefRem() { Hojo = entity };
                        }
                    }
                }

                // The cache is replaced, not merged, so entries outside the window are dropped. If
                // the database returned no row for id, null is returned.
                this.EntityCache = newCache;
                return newCache.ContainsKey(id) ? newCache[id] : null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// All four helpers build prefix plus number, the format that SaveProfile, GetIdList and
        /// GetEntity match with StartsWith. The entity overloads serve as ConvertAll targets.
        /// </summary>
        private static string HojoToDisplayRemId(AccLib.Hojo hojo)
        {
            return string.Format("{0}{1}", HojoIdPrefix, hojo.HojoUnionId);
        }

        public static string HojoToDisplayRemId(int hojoUnionId)
        {
            return string.Format("{0}{1}", HojoIdPrefix, hojoUnionId);
        }

        public static string RemToDisplayRemId(int remId)
        {
            return string.Format("{0}{1}", RemIdPrefix, remId);
        }

        private static string RemToDisplayRemId(AccLib.Rem rem)
        {
            return string.Format("{0}{1}", RemIdPrefix, rem.Id);
        }
    }

    /// <summary>
    /// Shows the Rem name as Text and its code as Detail, with empty strings while the entity is
    /// not loaded or holds a Hojo.
    /// </summary>
    public class RemRefCellViewModel : CommonRefCellViewModel<A010RefRem>
    {

        public RemRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public AccLib.Rem Rem
        {
            get
            {
                if (this.Entity == null)
                {
                    return default(AccLib.Rem);
                }
                else
                {
                    return this.Entity.Rem;
                }
            }
        }

        public override string Text
        {
            get
            {
                if (Rem == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Rem.Name;
                }
            }
        }

        public override string Detail
        {
            get
            {
                if (Rem == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Rem.Code;
                }
            }
        }
    }

    /// <summary>
    /// Used for the recent scope, whose rows may be either kind. Rem takes precedence, and the Hojo
    /// fields are the fallback.
    /// </summary>
    public class RecebtRemRefCellViewModel : CommonRefCellViewModel<A010RefRem>
    {

        public RecebtRemRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public AccLib.Rem Rem
        {
            get
            {
                if (this.Entity == null)
                {
                    return default(AccLib.Rem);
                }
                else
                {
                    return this.Entity.Rem;
                }
            }
        }

        public AccLib.Hojo Hojo
        {
            get
            {
                if (this.Entity == null)
                {
                    return default(AccLib.Hojo);
                }
                else
                {
                    return this.Entity.Hojo;
                }
            }
        }

        public override string Text
        {
            get
            {
                if (Rem == null && Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (Rem != null)
                    {
                        return this.Rem.Name;
                    }
                    else
                    {
                        return Hojo.Name;
                    }
                }
            }
        }

        public override string Detail
        {
            get
            {
                if (Rem == null && Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (Rem != null)
                    {
                        return this.Rem.Code;
                    }
                    else
                    {
                        return Hojo.Code;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds its entity only through a WeakReference, so the entity lives only as long as something
    /// else keeps it, such as EntityCache. Once GetEntity replaces the cache, Entity can return
    /// null and every property shows empty text. Unlike the Rem cells, Text is the code and Detail
    /// is the name.
    /// </summary>
    public class RemHojoRefCellViewModel : RefCellViewModel<A010RefRem>
    {
        System.WeakReference _Entity;

        public RemHojoRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public override A010RefRem Entity
        {
            get => _Entity?.Target as A010RefRem;
            set
            {
                // Assigning the same reference again raises no change notifications.
                if (Entity == value)
                {
                    return;
                }
                _Entity = new System.WeakReference(value);
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(Detail));
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(Tel));
                OnPropertyChanged(nameof(Fax));
            }
        }

        public AccLib.Hojo Hojo
        {
            get
            {
                if (this.Entity == null)
                {
                    return default(AccLib.Hojo);
                }
                else
                {
                    return this.Entity.Hojo;
                }
            }
        }

        public string Text
        {
            get
            {
                if (Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Hojo.Code;
                }
            }
        }

        public string Detail
        {
            get
            {
                if (Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Hojo.Name;
                }
            }
        }

        public string Address
        {
            get
            {
                if (Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Hojo.Address1;
                }
            }
        }

        public string Tel
        {
            get
            {
                if (Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Hojo.Tel;
                }
            }
        }

        public string Fax
        {
            get
            {
                if (Hojo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.Hojo.Fax;
                }
            }
        }
    }

    /// <summary>
    /// Cell for the Hojo scope on tablets. RowHeight is also used on other devices by
    /// OnSearchScopeChanged.
    /// </summary>
    public class RemHojoRefCell : ViewCell
    {
        public RemHojoRefCell()
        {
            View = new RemHojoRefCellView();
        }

        static double s_RowHeight;

        public static double RowHeight
        {
            get
            {
                // Zero means not yet computed, so the height is measured once and then reused. It
                // is 16 + h·v + 2·(v−1), where h is the height of "W" in the bold extra-large
                // system font. Example with h = 20: a tablet (v = 5) gives 16+100+8 = 124, and any
                // other device (v = 2) gives 16+40+2 = 58.
                if (s_RowHeight == 0)
                {
                    var h = SharedUI.Drawing.FontStyle.BoldSystemFontOfSize(TormetoNamedSize.Xlarge).MeasureString("W").Height;
                    var v = Device.Idiom == TargetIdiom.Tablet ? 5 : 2;
                    s_RowHeight = 16 + h * v + 2 * (v - 1);
                }
                return s_RowHeight;
            }
        }
    }
}
