/*
 * Computes the sync difference for the AutoEntry table, whose rows are selected by AutoId and
 * LineNumber and carry paired Dr and Cr ids and amounts plus a Summary. FindDiff validates the
 * table name and keeps the SyncChanges. It splits the change logs into erase criteria and reload
 * targets, then calls FindUpdateList. FindUpdateList builds the SELECT according to the stored
 * area version and reads the result from the servlet executer in batches of 200. The two tax
 * calculation mode columns are requested only from areas at or above AddedTaxCalcModeVersion, and
 * CreateEntity maps every row to an AutoEntry using fixed defaults for values that are absent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 振替伝票明細情報のビジネスロジックを表現します。
    /// </summary>
    public class BCAutoEntry
    {
        /// <summary>
        /// 消費税の計算方式が追加された領域システムのバージョン。
        /// </summary>
        public const string AddedTaxCalcModeVersion = "1.7";

        /// <summary>
        /// 明細情報の同期に関する差分取得処理を実行します。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲットを指定します。</param>
        /// <param name="dataAreaVersion">会社情報取得で得られたシステムバージョン。</param>
        /// <param name="syncLocalResult">明細情報の同期に関するSQLite情報。</param>
        /// <returns>明細情報の差分取得の結果。</returns>
        /// <exception cref="PcaArgumentException">
        /// syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAutoEntryではありません。<br />
        /// syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAutoEntryではありません。
        /// </exception> 
        #region FindDiff
        /// <summary>
        /// 操作DBのデータを読み込みます。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲット。</param>
        /// <param name="dataAreaVersion">領域に保存されているシステムバージョン。</param>
        /// <param name="syncLocalResult">同期用SQLite情報。</param>
        /// <returns>差分取得の結果。</returns>
        public DiffResult<AutoEntry> FindDiff(ExecuteTargetSpecify targetSpec, string target, string dataAreaVersion, SyncLocalResult syncLocalResult)
        {
            //--------------------
            // 引数をチェック
            //--------------------
            if (syncLocalResult == null)
            {
                // Null is rejected before the TableName checks, which dereference SyncLocal and
                // SyncChanges.
                throw new ArgumentNullException("syncLocalResult");
            }
            if (syncLocalResult.SyncLocal.TableName != "AutoEntry")
            {
                throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAutoEntryではありません。");
            }
            if (syncLocalResult.SyncChanges.TableName != "AutoEntry")
            {
                throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAutoEntryではありません。");
            }

            //--------------------
            // 明細情報を検索
            //--------------------
            // 返却データ
            DiffResult<AutoEntry> diffResult = new DiffResult<AutoEntry>();
            List<SyncLocalLog> logListA = new List<SyncLocalLog>();
            List<SyncLocalLog> logListB = new List<SyncLocalLog>();

            // 更新対象がなければ返却
            diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);
            // With an NA range the result carries only the SyncChanges; the logs are not examined
            // and no query runs.
            if (syncLocalResult.SyncRangeType == SyncRangeType.NA)
            {
                return diffResult;
            }

            // 削除対象と更新対象のログを分ける
            syncLocalResult.SyncLocalLogList.ForEach((log) =>
            {
                // 削除は削除キー作成
                if (log.CommandType == SyncCommandType.Update || log.CommandType == SyncCommandType.Delete)
                {
                    logListA.Add(log);
                }

                // 更新対象
                if (log.CommandType == SyncCommandType.Insert || log.CommandType == SyncCommandType.Update)
                {
                    logListB.Add(log);
                }
            });
            // 削除対象は削除キーを設定
            diffResult.EraseCriteriaList.AddRange(logListA.Distinct().ToList());

            // 更新対象を検索
            if (syncLocalResult.SyncRangeType == SyncRangeType.All)
            {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, new List<SyncLocalLog>()));
            }
            else if (logListB.Count > 0)
            {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, logListB.Distinct().ToList()));
            }

            return diffResult;
        }

        /// <summary>
        /// 明細情報を検索します。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲットを指定します。</param>
        /// <param name="dataAreaVersion">領域に保存されているシステムバージョン。</param>
        /// <param name="logList">動的WHERE 句。</param>
        /// <returns>明細情報の一覧。</returns>
        private List<AutoEntry> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, string dataAreaVersion, List<SyncLocalLog> logList)
        {
            try
            {
                // SELECT文を作成
                StringBuilder sqlSelect = new StringBuilder(@"SELECT AutoId, LineNumber, DrBuId, DrKmkId, DrHojoId, DrTaxClassId, DrMoney, CrBuId, CrKmkId, CrHojoId, CrTaxClassId, CrMoney, Summary");
                // 消費税の計算方式 (APVersion.1.7以上)
                if (!string.IsNullOrEmpty(dataAreaVersion) && PcaBaseFrameworkVersion.Compare(dataAreaVersion, AddedTaxCalcModeVersion) >= 0)
                {
                    // Reached only when dataAreaVersion is non-empty and compares at or above
                    // "1.7". Example: "1.6" leaves both columns out, so CreateEntity falls back to
                    // TaxCalcMode.NA, while "1.7" or later selects DrTaxCalcMode and
                    // CrTaxCalcMode.
                    sqlSelect.Append(@", DrTaxCalcMode, CrTaxCalcMode");
                }
                // 使用する表
                sqlSelect.Append(@" FROM AutoEntry");
                if (logList.Count > 0)
                {
                    // Each log's Criteria is joined with OR inside one bracket pair. Example: two
                    // criteria X and Y give " WHERE (X OR Y) ". They are inserted as SQL text,
                    // since the executer receives null for parameters.
                    sqlSelect.AppendFormat(" WHERE ({0}) ", string.Join(" OR ", logList.Select((log) => { return log.Criteria; })));
                }
                // デモ用ファイル名リスト
                List<string> demoFileList = null;
                if (PcaServlet.Instance.IsDemoMode)
                {
                    demoFileList = new List<string>() { "AutoEntryList.txt" };
                }
                // Disposal of the executer is tied to this using block, so it happens on the empty
                // return, the normal return and any exception.
                using (ServletExecuter executer = PcaServlet.Instance.Execute(targetSpec, target, sqlSelect.ToString(), null, demoFileList, ExecuterCloseMode.DontClose))
                {
                    // 他のスレッドに処理を譲る
                    Thread.Sleep(0);
                    // 1レコードもなかったら取得不要
                    if (!ServletExecuter.DetectCanFetch(executer.ResponseText))
                    {
                        // When the first response reports nothing to fetch, the method returns an
                        // empty list without calling Fetch.
                        return new List<AutoEntry>();
                    }

                    // 本文を解析して全件取得
                    RecordCollection recordList = null;
                    // Each Fetch asks for up to 200 rows; the do-while runs at least once and
                    // stops when the current collection's EndOfFetch is set.
                    int reqSize = 200;
                    List<AutoEntry> retList = new List<AutoEntry>();
                    do
                    {
                        // 他のスレッドに処理を譲る
                        Thread.Sleep(0);
                        // 取得
                        PostResult post = executer.Fetch(reqSize, false);
                        // ２回目以降はクローンに追加する
                        if (recordList == null)
                        {
                            // The first batch is parsed from text with RecordCollection.Parse;
                            // every later batch is added to a clone from CloneFieldInfo so it
                            // keeps the same field information.
                            recordList = RecordCollection.Parse(post.ResponseText);
                        }
                        else
                        {
                            // フィールド情報を引き継いだクローンを作成
                            recordList = recordList.CloneFieldInfo();
                            // 取得結果を追加
                            recordList.Add(post.ResponseText);
                        }

                        // 行データごと
                        foreach (Record record in recordList)
                        {
                            // データベースから読み込み
                            retList.Add(CreateEntity(record));
                        }
                    }
                    while (!recordList.EndOfFetch);
                    // The list holds the entities from all batches, in the order they were
                    // fetched.
                    return retList;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 明細情報の行データからEntityを作成します。
        /// </summary>
        /// <param name="record">明細情報が読み込まれている行レコード。</param>
        /// <returns>明細情報のEntity。</returns>
        private AutoEntry CreateEntity(Record record)
        {
            // Ids and LineNumber default to 0, the amounts to a decimal 0 and Summary to an empty
            // string. The two tax calculation modes, which the select may omit, are read through
            // the overload with TaxCalcMode.NA as the default and a true flag.
            return new AutoEntry()
            {
                AutoId = (int)record["AutoId", 0],
                LineNumber = (int)record["LineNumber", 0],
                DrBuId = (int)record["DrBuId", 0],
                DrKmkId = (int)record["DrKmkId", 0],
                DrHojoId = (int)record["DrHojoId", 0],
                DrTaxClassId = (int)record["DrTaxClassId", 0],
                DrMoney = (decimal)record["DrMoney", 0],
                CrBuId = (int)record["CrBuId", 0],
                CrKmkId = (int)record["CrKmkId", 0],
                CrHojoId = (int)record["CrHojoId", 0],
                CrTaxClassId = (int)record["CrTaxClassId", 0],
                CrMoney = (decimal)record["CrMoney", 0],
                Summary = (string)record["Summary", string.Empty],
                DrTaxCalcMode = (TaxCalcMode)record["DrTaxCalcMode", TaxCalcMode.NA, true],
                CrTaxCalcMode = (TaxCalcMode)record["CrTaxCalcMode", TaxCalcMode.NA, true],
            };
        }
        #endregion
    }
}
