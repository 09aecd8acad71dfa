/*
 * Lists suspense-payment expense report headers for a picker, with an empty row first. GetIdList
 * queries SQLite for the ordered header IDs and puts a 0 at the front. GetEntity reads the base
 * class's IdList and EntityCache. On a cache miss it reloads a window of about 200 positions
 * around the requested row through SetEntitiesCacheCore, and that method always adds a blank
 * header with Id 0. `_syncRoot` guards the swap of EntityCache.
 */
using AccLib;
using TORMETO.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccApp
{
    public class A020RefKaribaraikinViewModel : SharedUI.RefViewModelBase<ExpenseReportHeader, int>
    {
        /// <summary>
        /// Lock object held only while GetEntity replaces the EntityCache reference.
        /// </summary>
        private object _syncRoot = new object();

        //画面で使用する変数
        private int _ExpenseReportHeaderId;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="reportHeaderId">出張集計表ID</param>
        public A020RefKaribaraikinViewModel(int reportHeaderId)
        {
            _ExpenseReportHeaderId = reportHeaderId;

            // Every row uses the one static height measured once by the cell class.
            RowHeight = KaribaraikinRefCell.RowHeight;
        }

        /// <summary>
        /// The scope button is hidden because GetIdList handles only scope 0.
        /// </summary>
        public override bool ScopeButtonVisible
        {
            get { return false; }
        }


        #region Binding用

        Xamarin.Forms.DataTemplate _CellTemplate;
        /// <summary>
        /// セルテンプレート
        /// </summary>
        public virtual Xamarin.Forms.DataTemplate CellTemplate
        {
            get
            {
                // The template is built on first read, so a view that never sets it gets
                // KaribaraikinRefCell rows.
                if (_CellTemplate is null)
                {
                    //新規に設定
                    _CellTemplate = new Xamarin.Forms.DataTemplate(typeof(KaribaraikinRefCell));
                }

                return _CellTemplate;
            }
            set
            {
                // Assigning the same template again raises no PropertyChanged.
                if (_CellTemplate == value) { return; }

                _CellTemplate = value;
                OnPropertyChanged();
            }
        }
        #endregion



        public override RefCellViewModel<ExpenseReportHeader> CreateCellViewModel(int index)
        {
            // Each row view model gets its index and this list view model as its parent.
            return new KaribaraikinRefCellViewModel(index, this);
        }


        /// <summary>
        /// クエリで指定した一覧を作る。
        /// IDのリストを取得する。
        /// </summary>
        /// <returns></returns>
        public override List<int> GetIdList(int searchScope, string searchString)
        {
            #region 処理()

            try
            {

                StringBuilder condition = new StringBuilder();

                // The pattern comes from the SearchString property. When there is no text, the
                // pattern stays empty and no GLOB clause is added.
                string pattern = string.IsNullOrEmpty(SearchString) == false ? QueryHelper.SqliteGlobString(SearchString) : string.Empty;
                if (string.IsNullOrEmpty(pattern) == false)
                {
                    condition.AppendLine("AND (Business GLOB @Text OR TotalMoney GLOB @Text OR FromDateText GLOB @Text) ");
                }

                var idList = new List<int>();


                #region 検索範囲＆ソート順検索

                // Only scope 0 is supported, and any other value throws.
                if (base.SearchScope == 0)
                {
                    using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {
                        //取り消しデータはのぞく
                        condition.AppendLine("AND ExpenseReportType = @ReportType AND (State = @State1 OR State = @State2) AND ");
                        // Leaves out advances whose IDs are already stored as SuspensePaymentsId
                        // bodies of other traveling-expense reports. Bodies of the report being
                        // edited (`@EntityId`) are not counted, so its own chosen advance stays
                        // selectable.
                        condition.AppendLine("Id NOT IN(Select ExpenseReportBody.Value FROM ExpenseReportBody INNER JOIN ExpenseReportHeader ON ExpenseReportHeader.Id = ExpenseReportBody.ExpenseReportId ");
                        condition.AppendLine("WHERE ExpenseReportType = @TravelingReportType AND ExpenseReportBody.BodyType = @BodyType AND ExpenseReportHeader.Id <> @EntityId)");

                        //order
                        condition.AppendLine();
                        condition.AppendLine("ORDER BY FromDate DESC");
                        var parameter = new
                        {
                            Text = pattern,
                            ReportType = ExpenseReportHeader.ExpenseReportTypeString.SuspensePayments,
                            State1 = DataState.Add,
                            State2 = DataState.Update,
                            TravelingReportType = ExpenseReportHeader.ExpenseReportTypeString.TravelingExpenses,
                            BodyType = ExpenseReportBody.BodyTypeString.SuspensePaymentsId,
                            EntityId = _ExpenseReportHeaderId,  //編集中のIdは除く
                        };


                        idList = new DAExpenseReport().SelectIdList(scope, condition.ToString(), parameter);
                        // Position 0 is the blank row, and it matches the Id 0 header that
                        // SetEntitiesCacheCore puts into every cache.
                        idList.Insert(0, 0);
                    }
                }
                else throw new ArgumentOutOfRangeException("searchScope");
                #endregion 検索範囲＆ソート順検索

                // Returns a new list with the same IDs in the same order.
                var ret = idList.Select((r) => r).ToList();
                return ret;
            }
            catch (Exception)
            {
                throw;
            }
            #endregion
        }

        //今いるところにすごく近いデータがあるかどうか（キャッシュ効率）
        public override object GetEntity(int indexPath)
        {
            var position = indexPath;
            // A position outside IdList gives null instead of throwing.
            if (position < 0 || IdList.Count <= position)
            {
                return null;
            }

            // キャッシュにあるデータは、さっとぬける
            var entityId = IdList[position];
            if (EntityCache.ContainsKey(entityId))
            {
                return EntityCache[entityId];
            }

            try
            {
                #region 指定された位置からどんどん前後に触らせて先にキャッシュの読み込みをしてしまうという仕組み
                // The range runs from position-100 to position+99, and the filter clips it to
                // valid indices. For example, position 5 with 50 IDs gives indices 0 to 49.
                var range = Enumerable.Range(position - 100, 200);
                var InRangeList = range.Where((r) => (0 <= r && r < IdList.Count));
                var EntityIdList = InRangeList.Select((r) => IdList[r]).ToArray();  //必要な位置の前後100件を取得するためのもの

                //新しいディクショナリー準備
                var entityCacheNew = new Dictionary<int, ExpenseReportHeader>();

                // 先読み対象のIDを選び出す。キャッシュに存在するときは、それを流用する。
                var cacheAheadIdList = new List<int>();

                // Entities already cached are carried over. Only missing IDs are loaded, and
                // cached entries outside the window are dropped.
                foreach (var id in EntityIdList)
                {
                    if (EntityCache.ContainsKey(id))
                    {
                        //キャッシュがあるならそれを利用
                        entityCacheNew[id] = EntityCache[id];
                    }
                    else
                    {
                        //ないならキャッシュリストにIDを入れる
                        cacheAheadIdList.Add(id);
                    }
                }

                // Builds a clause such as "AND Id in (3, 7);" from the missing IDs only.
                var InId = string.Format("AND Id in ({0});", string.Join(", ", cacheAheadIdList));

                SetEntitiesCacheCore(entityCacheNew, InId);

                //キャッシュを新しいキャッシュで上書きする
                lock (_syncRoot)
                {
                    // The new dictionary replaces the old one as a whole, so a reader never sees a
                    // half-filled cache.
                    EntityCache = entityCacheNew;
                }

                #endregion 指定された位置からどんどん前後に触らせて先にキャッシュの読み込みをしてしまうという仕組み

                // An ID that the query did not return gives null.
                return entityCacheNew.ContainsKey(entityId) ? entityCacheNew[entityId] : null;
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
                return "仮払金額";
            }
        }


        public override void SetEntitiesCacheCore(Dictionary<int, ExpenseReportHeader> cache, string query)
        {

            #region 処理

            using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                // Rows are selected by the query fragment passed in. GetEntity passes an Id IN
                // clause.
                var list = new DAExpenseReport().SelectHeader(scope, query);
                //0をインサートで追加（出張集計表の一行目は空欄のため）
                cache[0] = new ExpenseReportHeader() { Id = 0 };
                foreach (var item in list)
                {
                    // Rows are keyed by Id. A duplicate Id keeps the later row.
                    cache[item.Id] = item;
                }
            }

            #endregion 処理

        }



    }
}
