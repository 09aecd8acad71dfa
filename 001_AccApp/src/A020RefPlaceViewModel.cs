/*
 * Backs the place picker with the distinct detail values of the three place body types from the
 * permanent DB. GetIdList builds an optional GLOB filter plus ordering and returns the matching
 * row ids. SetEntitiesCacheCore then loads the rows for a query into the shared cache by Id.
 * CreateCellViewModel renders each row as its place text.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System.Collections.Generic;
using System.Text;

namespace AccApp
{
    /// <summary>
    /// 出発地・目的地・経由地の参照画面のViewModelクラス。入力済みの交通費明細の地名から選ぶ。
    /// </summary>
    public class A020RefPlaceViewModel : RefViewModelBase<ExpenseReportBodyDetail, int>
    {
        /// <summary>
        /// These are the body types whose detail values are offered. The list is passed as one
        /// argument to SelectDistinctDetailValueId.
        /// </summary>
        static readonly List<string> s_PlaceTypes = new List<string> { "PlaceFrom", "PlaceTo", "PlaceThrough" };

        string _Title;

        /// <param name="title">画面タイトル (出発地・目的地・経由地)</param>
        public A020RefPlaceViewModel(string title)
        {
            _Title = title;
        }

        public override string Title => _Title;

        /// <summary>
        /// There is no search-scope switch, so the searchScope argument of GetIdList is ignored.
        /// </summary>
        public override bool ScopeButtonVisible => false;

        public override RefCellViewModel<ExpenseReportBodyDetail> CreateCellViewModel(int index)
        {
            return new RefPlaceCellViewModel(index, this);
        }

        public override List<int> GetIdList(int searchScope, string searchString)
        {
            var sb = new StringBuilder();
            // An empty or null search string leaves text empty, which skips the GLOB condition and
            // orders all values. A non-empty string is converted by QueryHelper.SqliteGlobString
            // before it is bound as @Text.
            var text = !string.IsNullOrEmpty(searchString) ? QueryHelper.SqliteGlobString(searchString) : string.Empty;
            if (!string.IsNullOrEmpty(text))
            {
                sb.AppendLine("AND Value GLOB @Text ");
            }
            sb.AppendLine("ORDER BY Value");

            using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                return new DAExpenseReport().SelectDistinctDetailValueId(scope, s_PlaceTypes, sb.ToString(), new { Text = text });
            }
        }

        public override void SetEntitiesCacheCore(Dictionary<int, ExpenseReportBodyDetail> cache, string query)
        {
            using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                foreach (var item in new DAExpenseReport().SelectDetail(scope, query))
                {
                    // The indexer assignment overwrites instead of throwing, so a row Id returned
                    // twice keeps its last instance.
                    cache[item.Id] = item;
                }
            }
        }
    }
}
