/*
 * Builds the sync difference for a single area-user record by joining the accounting table
 * AccAreaUser with the shared table Common_App_AreaUser. GetDiff first checks that each
 * SyncLocalResult points at the right table and stores both SyncChanges in the result. It returns
 * early when neither table has a sync range. Otherwise it selects the row for the given userId,
 * adding the journal-restriction date columns only when the stored area version is at or above
 * AddedJournalRestrictionVersion, and turns the first returned row into one AreaUser through
 * CreateEntity. All logs from both tables become erase criteria, so the caller gets the keys to
 * drop alongside the freshly read entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 領域ユーザー情報のビジネスロジックを表現します。
    /// </summary>
    public class BCAreaUser
    {
        /// <summary>
        /// 日記帳制限の開始日と終了日の項目が追加された領域バージョン。
        /// </summary>
        public const string AddedJournalRestrictionVersion = "2.5";

        /// <summary>
        /// 領域ユーザー情報の同期に関する差分取得処理を実行します。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲットを指定します。</param>
        /// <param name="userId">ユーザーID。</param>
        /// <param name="dataAreaVersion">領域に保存されているシステムバージョン。</param>
        /// <param name="syncLocalResult">領域ユーザー情報の同期に関するSQLite情報。</param>
        /// <param name="syncLocalResultCommon">領域ユーザー情報(共通DB)の同期に関するSQLite情報。</param>
        /// <returns>領域ユーザー情報の差分取得の結果。</returns>
        /// <exception cref="PcaArgumentException">
        /// syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAccAreaUserではありません。<br />
        /// syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAccAreaUserではありません。<br />
        /// syncLocalResultCommon.SyncLocal.TableNameに指定したテーブル名がCommon_App_AreaUserではありません。<br />
        /// syncLocalResultCommon.SyncChanges.TableNameに指定したテーブル名がCommon_App_AreaUserではありません。
        /// </exception>
        /// <exception cref="PcaBusinessException">
        /// 領域ユーザーが取得できませんでした。
        /// </exception>
        #region GetDiff
        public DiffResult<AreaUser> GetDiff(ExecuteTargetSpecify targetSpec, string target, string userId,
            string dataAreaVersion, SyncLocalResult syncLocalResult, SyncLocalResult syncLocalResultCommon)
        {
            try
            {
                //--------------------
                // 引数をチェック
                //--------------------
                if (userId == null)
                {
                    // Null is tested on its own first so a missing userId raises
                    // ArgumentNullException; the IsNullOrEmpty check below then only reports an
                    // empty string, as PcaArgumentException.
                    throw new ArgumentNullException("userId");
                }
                if (string.IsNullOrEmpty(userId))
                {
                    throw new PcaArgumentException("userIdに文字列が設定されていません。");
                }
                // Each result object is null-checked before its TableName is read, because the
                // table-name checks reach through SyncLocal and SyncChanges.
                if (syncLocalResult == null)
                {
                    throw new ArgumentNullException("syncLocalResult");
                }
                if (syncLocalResult.SyncLocal.TableName != "AccAreaUser")
                {
                    throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAccAreaUserではありません。");
                }
                if (syncLocalResult.SyncChanges.TableName != "AccAreaUser")
                {
                    throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAccAreaUserではありません。");
                }
                if (syncLocalResultCommon == null)
                {
                    throw new ArgumentNullException("syncLocalResultCommon");
                }
                if (syncLocalResultCommon.SyncLocal.TableName != "Common_App_AreaUser")
                {
                    throw new PcaArgumentException("syncLocalResultCommon.SyncLocal.TableNameに指定したテーブル名がCommon_App_AreaUserではありません。");
                }
                if (syncLocalResultCommon.SyncChanges.TableName != "Common_App_AreaUser")
                {
                    throw new PcaArgumentException("syncLocalResultCommon.SyncChanges.TableNameに指定したテーブル名がCommon_App_AreaUserではありません。");
                }

                //--------------------
                // 領域ユーザー情報を検索
                //--------------------
                DiffResult<AreaUser> diffResult = new DiffResult<AreaUser>();
                // Both SyncChanges are stored before any early return, so the caller receives them
                // even when no query runs.
                diffResult.SyncChangesList.AddRange(new List<SyncChanges>() { syncLocalResult.SyncChanges, syncLocalResultCommon.SyncChanges });
                // The query is skipped only when both tables report NA; a range on either table
                // alone reloads the joined row, since the entity takes columns from both.
                if (syncLocalResult.SyncRangeType == SyncRangeType.NA && syncLocalResultCommon.SyncRangeType == SyncRangeType.NA)
                {
                    return diffResult;
                }
                // SELECT文を作成
                StringBuilder sqlSelect = new StringBuilder(@"SELECT AAU.Id, CoAU.UserId, CoAU.NameCache, AAU.BuId, AAU.AlterRight, CoAU.UpdateTime");
                // An empty or null version keeps the base column set. Example: "2.4" compares
                // below "2.5" and leaves out the two date columns, while "2.5" or any later
                // version includes them; CreateEntity reads those two through the overload with a
                // 0 default and a true flag.
                if (!string.IsNullOrEmpty(dataAreaVersion) && PcaBaseFrameworkVersion.Compare(dataAreaVersion, AddedJournalRestrictionVersion) >= 0)
                {
                    sqlSelect.Append(@", AAU.JournalRestrictionStartDate, AAU.JournalRestrictionEndDate");
                }
                sqlSelect.Append(@" FROM AccAreaUser AS AAU JOIN Common_App_AreaUser AS CoAU ON AAU.Id = CoAU.Id");
                // The user id is bound through the @UserId VARCHAR parameter and is not written
                // into the SQL text.
                sqlSelect.Append(" WHERE CoAU.UserId = @UserId");
                // SELECT文実行時のパラメータを作成
                List<ServletParameter> parameterList = new List<ServletParameter>();
                parameterList.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", userId));
                // デモ用ファイル名リスト
                List<string> demoFileList = null;
                // In demo mode Select receives a file name list; otherwise it receives null.
                if (PcaServlet.Instance.IsDemoMode)
                {
                    demoFileList = new List<string>() { "AreaUserList.txt" };
                }
                // 取得する
                RecordCollection recordList = PcaServlet.Instance.Select(targetSpec, target, sqlSelect.ToString(), parameterList, demoFileList, ExecuterCloseMode.DontClose);
                // 取得できなかった場合は業務上の例外
                if (recordList == null || recordList.Count == 0)
                {
                    // A missing joined row is a business error rather than an empty diff, so once
                    // a range is set this method either throws or returns exactly one entity.
                    throw new PcaBusinessException("領域ユーザーが取得できませんでした。");
                }

                // 削除キーを設定
                List<SyncLocalLog> logList = new List<SyncLocalLog>();
                // Unlike the FindDiff methods of the other classes here, logs of every command
                // type from both tables are taken as erase criteria; Distinct then drops
                // duplicates according to the log type's equality.
                logList.AddRange(syncLocalResult.SyncLocalLogList);
                logList.AddRange(syncLocalResultCommon.SyncLocalLogList);
                diffResult.EraseCriteriaList.AddRange(logList.Distinct().ToList());

                // データベースから読み込み
                diffResult.EntityList.Add(CreateEntity(recordList[0]));

                // Only the first row becomes an entity; any further rows that match the same
                // UserId are ignored.
                return diffResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 領域ユーザー情報の行データからEntityを作成します。
        /// </summary>
        /// <param name="record">領域ユーザー情報が読み込まれている行レコード。</param>
        /// <returns>領域ユーザー情報のEntity。</returns>
        private AreaUser CreateEntity(Record record)
        {
            // Id and BuId are read with 0 as the default and the text fields with an empty string,
            // while AlterRight and UpdateTime use the plain indexer and are cast directly, so
            // those two must come back as values of the cast types.
            return new AreaUser()
            {
                Id = (int)record["Id", 0],
                UserId = (string)record["UserId", string.Empty],
                NameCache = (string)record["NameCache", string.Empty],
                BuId = (int)record["BuId", 0],
                AlterRight = (AlterRight)record["AlterRight"],
                UpdateTime = (DateTime)record["UpdateTime"],
                JournalRestrictionStartDate = (IntDate)(int)record["JournalRestrictionStartDate", 0, true],
                JournalRestrictionEndDate = (IntDate)(int)record["JournalRestrictionEndDate", 0, true],
            };
        }
        #endregion
    }
}
