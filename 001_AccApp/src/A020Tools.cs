/*
 * Static helpers for the expense-report screens. Three methods map an ExpenseReportState to
 * display text, a colour and a ribbon image, with different handling of unlisted states.
 * GetTotalMoney sums body values of one type. The Bu and Kmk lookups each take two steps through
 * the data-access classes: fetch the ids the current account may use, then load those rows by an
 * IN list ordered by Code. ClearLocalCache empties the cached master tables inside a nested scope
 * and commits once at the end.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

/*
 * FIlE : A020Tools.cs
 * Summary : 書類の名称などを返すクラスファイルです
 */

namespace AccApp
{
    /// <summary>
    /// Holds only static members, so no state is kept between calls.
    /// </summary>
    public class A020Tools
    {
        /// <summary>
        /// ExpenseReportStateから目的の文字列を返す
        /// </summary>
        /// <param name="state">旅費精算書の状態</param>
        /// <returns></returns>
        public static string GetExpenseReportStateText(ExpenseReportState state)
        {
            // Every listed state overwrites this, and any other value throws, so the empty start
            // value is never returned.
            string str = string.Empty;
            switch (state)
            {
                case ExpenseReportState.None:
                    str = "未申請";
                    break;
                case ExpenseReportState.Unapproved:
                    str = "申請中";
                    break;
                case ExpenseReportState.Approved:
                    str = "承認済み";
                    break;
                case ExpenseReportState.Provisional:
                    str = "仮登録";
                    break;
                default:
                    throw new ArgumentException("予期しないstateが指定されました。");
            }
            return str;
        }

        /// <summary>
        /// ExpenseReportStateから目的のステートカラーを返す
        /// </summary>
        /// <param name="state">旅費精算書の状態</param>
        /// <returns></returns>
        public static Color GetExpenseReportStateColor(ExpenseReportState state)
        {
            // Provisional has no assignment of its own, so it keeps this red default rather than
            // one of the RGB colours.
            Color col = Color.Red;
            switch (state)
            {
                case ExpenseReportState.None:
                    col = Color.FromRgb(178, 45, 45);
                    break;
                case ExpenseReportState.Unapproved:
                    col = Color.FromRgb(190, 118, 10);
                    break;
                case ExpenseReportState.Approved:
                    col = Color.FromRgb(36, 106, 37);
                    break;
                case ExpenseReportState.Provisional:
                    break;
                default:
                    throw new ArgumentException("予期しないstateが指定されました。");
            }
            return col;
        }

        /// <summary>
        /// ExpenseReportStateから目的のステートリボン画像を返す
        /// </summary>
        /// <param name="state">旅費精算書の状態</param>
        /// <returns></returns>
        public static ImageSource GetStateRibbon(ExpenseReportState state)
        {
            // Unlike the text and colour methods, an unlisted state does not throw here.
            switch (state)
            {
                case ExpenseReportState.None:
                    return ImageSource.FromFile("ic_menu_ribbon_red");
                case ExpenseReportState.Unapproved:
                    return ImageSource.FromFile("ic_menu_ribbon_yellow");
                case ExpenseReportState.Approved:
                    return ImageSource.FromFile("ic_menu_ribbon_green");
                default:
                    // Provisional and any unlisted state yield null, so callers must allow a
                    // missing ribbon.
                    return null;
            }
        }

        /// <summary>
        /// クラス内の合計金額を求めます。
        /// </summary>
        /// <param name="bodyType"></param>
        /// <param name="bodyList"></param>
        /// <returns></returns>
        public static decimal GetTotalMoney(string bodyType, List<ExpenseReportBody> bodyList)
        {
            // Matches BodyType by exact string and sums only those entries; a list with no match,
            // or an empty list, gives 0.
            return bodyList.Where(body => body.BodyType == bodyType).Sum(b => (decimal)b.Value);
        }

        /// <summary>
        /// 部門マスタからデータを取得する
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static List<Bu> GetBu(SqliteScope scope)
        {
            // Fails before the account is read, so a missing scope never reaches the queries.
            if (scope == null) throw new ArgumentNullException("scope");
            // The same SystemUserId scopes both the id query and the row query.
            string finalSystemUserId = PcaAppContext.Instance.Account.SystemUserId;

            // 使用可能な部門idリストを取得
            var idList = new DABu().SelectCanUseIdList(scope, finalSystemUserId, null, null);

            // 取得した部門idリストからデータを取得
            var where = String.Format("AND Id in ({0}) Order by Code;", String.Join(", ", idList)); ;
            // The ids are spliced into the SQL text, e.g. ids 3 and 7 give "AND Id in (3, 7) Order
            // by Code;".
            return new DABu().Select(scope, finalSystemUserId, where.ToString(), null);
        }

        /// <summary>
        /// 科目マスタから現金の科目を取得する
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static List<Kmk> GetKmkGenkin(SqliteScope scope)
        {
            // Same null guard and account lookup as GetBu.
            if (scope == null) throw new ArgumentNullException("scope");
            string finalSystemUserId = PcaAppContext.Instance.Account.SystemUserId;

            // 使用可能な科目idリストを取得
            var idList = new DAKmk().SelectCanUseIdList(scope, finalSystemUserId,
                  new List<KmkAttributeGroupType>() { KmkAttributeGroupType.Cash }, "AND Id NOT IN (SELECT Distinct KmkId FROM Hojo) Order By Code", null);

            // 取得した科目idリストからデータを取得
            var where = String.Format("AND Id in ({0}) Order by Code;", String.Join(", ", idList)); ;
            // The id list was limited to the Cash attribute group and to subjects with no row in
            // Hojo, then loaded ordered by Code.
            return new DAKmk().Select(scope, finalSystemUserId, where.ToString(), null);
        }

        /// <summary>
        /// 科目マスタから仮払金の科目を取得する
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static List<Kmk> GetKmkKaribaraikin(SqliteScope scope)
        {
            // リンク番号が仮払金のものを取得する
            if (scope == null) throw new ArgumentNullException("scope");
            // Same null guard and account lookup as the other lookups.
            string finalSystemUserId = PcaAppContext.Instance.Account.SystemUserId;

            // Passed as the @LinkNumber query parameter rather than spliced into the SQL; the
            // group list given here is empty, unlike the other subject lookups.
            var linkNumCashAdvance = 11150090;
            // 使用可能な科目idリストを取得
            var idList = new DAKmk().SelectCanUseIdList(scope, finalSystemUserId,
                  new List<KmkAttributeGroupType>() { },
                  "AND Id NOT IN (SELECT Distinct KmkId FROM Hojo) AND KmkAttributeLinkNumber = @LinkNumber Order By Code",
                  new { LinkNumber = linkNumCashAdvance });

            // 取得した科目idリストからデータを取得
            var where = String.Format("AND Id in ({0}) Order by Code;", String.Join(", ", idList)); ;
            // Rows come back ordered by Code, matching the order used for the id query.
            return new DAKmk().Select(scope, finalSystemUserId, where.ToString(), null);
        }

        /// <summary>
        /// 科目マスタから旅費の科目を取得する
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static List<Kmk> GetKmkRyohiMeisai(SqliteScope scope)
        {
            if (scope == null) throw new ArgumentNullException("scope");
            // The id query below accepts two attribute groups, TransportationCost and
            // DailyAllowance, and again excludes subjects that have Hojo rows.
            string finalSystemUserId = PcaAppContext.Instance.Account.SystemUserId;

            // 使用可能な科目idリストを取得
            var idList = new DAKmk().SelectCanUseIdList(scope, finalSystemUserId,
                  new List<KmkAttributeGroupType>() {
                      KmkAttributeGroupType.TransportationCost,
                      KmkAttributeGroupType.DailyAllowance,
                  }, "AND Id NOT IN (SELECT Distinct KmkId FROM Hojo) Order By Code",  null);

            // 取得した科目idリストからデータを取得
            var where = String.Format("AND Id in ({0}) Order By Code;", String.Join(", ", idList)); ;
            // Same IN-list load as the other lookups, with Order By Code.
            return new DAKmk().Select(scope, finalSystemUserId, where.ToString(), null);
        }

        /// <summary>
        /// 同期データと画像以外のキャッシュを削除する
        /// </summary>
        /// <param name="parent"></param>
        public static void ClearLocalCache(PCA.CloudLib.SqliteScope parent)
        {
            // Work runs in a child scope of the caller's scope, and the commit is reached only if
            // every delete succeeds.
            using (var scope = new SqliteScope(parent))
            {
                // Sync-change records are deleted with no second argument; every other table below
                // is passed 0.
                new DASyncChanges().Delete(scope);
                new DAComp().Delete(scope, 0);
                new DAMonthRange().Delete(scope, 0);
                new DATaxClass().Delete(scope, 0);
                new DAKmk().Delete(scope, 0);
                new DAKmkAttribute().Delete(scope, 0);
                new DAHojo().Delete(scope, 0);
                new DABu().Delete(scope, 0);
                new DAAreaUser().Delete(scope, 0);
                new DAMasterLock().Delete(scope, 0);
                new DACashFlowItem().Delete(scope, 0);
                new DAFinancingItem().Delete(scope, 0);
                // A single commit covers all twelve deletes.
                scope.CommitIfNeed();
            }
        }
    }

}
