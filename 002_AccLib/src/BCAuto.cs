/*
 * Computes the sync difference for the Auto table, whose rows carry Id, Code, Name, Kana and
 * UpdateTime. FindDiff checks that the SyncLocalResult belongs to Auto and keeps its SyncChanges.
 * It then sorts the change logs into erase criteria (Update and Delete) and rows to reload (Insert
 * and Update). FindUpdateList reads the whole table for an All range, or otherwise only the rows
 * matched by the reload logs' criteria, pulling the result from the servlet executer in batches of
 * 200. CreateEntity maps each row to an Auto, and the returned DiffResult carries the SyncChanges,
 * the erase criteria and the reloaded entities together.
 */
using System;
using System.Threading;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 振替伝票情報のビジネスロジックを表現します。
    /// </summary>
    public class BCAuto
    {
        /// <summary>
        /// 振替伝票情報の同期に関する差分取得処理を実行します。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲットを指定します。</param>
        /// <param name="syncLocalResult">振替伝票情報の同期に関するSQLite情報。</param>
        /// <returns>振替伝票情報の差分取得の結果。</returns>
        /// <exception cref="PcaArgumentException">
        /// syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAutoではありません。<br />
        /// syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAutoではありません。
        /// </exception> 
        #region FindDiff
        /// <summary>
        /// 操作DBのデータを読み込みます。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲット。</param>
        /// <param name="syncLocalResult">同期用SQLite情報。</param>
        /// <returns>差分取得の結果。</returns>
        public DiffResult<Auto> FindDiff(ExecuteTargetSpecify targetSpec, string target, SyncLocalResult syncLocalResult)
        {
            //--------------------
            // 引数をチェック
            //--------------------
            if (syncLocalResult == null)
            {
                // The null check comes before the TableName checks, which read SyncLocal and
                // SyncChanges through this object.
                throw new ArgumentNullException("syncLocalResult");
            }
            if (syncLocalResult.SyncLocal.TableName != "Auto")
            {
                throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がAutoではありません。");
            }
            if (syncLocalResult.SyncChanges.TableName != "Auto")
            {
                throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がAutoではありません。");
            }

            //--------------------
            // 振替伝票情報を検索
            //--------------------
            // 返却データ
            DiffResult<Auto> diffResult = new DiffResult<Auto>();
            List<SyncLocalLog> logListA = new List<SyncLocalLog>();
            List<SyncLocalLog> logListB = new List<SyncLocalLog>();

            // 更新対象がなければ返却
            diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);
            // NA means there is nothing to synchronise: the result then holds only the SyncChanges
            // added above, with no erase criteria and no entities.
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
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, new List<SyncLocalLog>()));
            }
            else if (logListB.Count > 0)
            {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, logListB.Distinct().ToList()));
            }

            return diffResult;
        }

        /// <summary>
        /// 振替伝票情報を検索します。
        /// </summary>
        /// <param name="targetSpec">ターゲット指定種別。</param>
        /// <param name="target">接続ターゲットを指定します。</param>
        /// <param name="logList">動的WHERE 句。</param>
        /// <returns>振替伝票情報の一覧。</returns>
        private List<Auto> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, List<SyncLocalLog> logList)
        {
            try
            {
                // SELECT文を作成
                StringBuilder sqlSelect = new StringBuilder(@"SELECT Id, Code, Name, Kana, UpdateTime FROM Auto");
                if (logList.Count > 0)
                {
                    // Each log's Criteria text is joined with OR inside one pair of brackets.
                    // Example: criteria "Id = 1" and "Id = 2" give " WHERE (Id = 1 OR Id = 2)".
                    // The criteria go into the SQL as text, and null is passed for the parameter
                    // list.
                    sqlSelect.AppendFormat(" WHERE ({0})", string.Join(" OR ", logList.Select((log) => { return log.Criteria; })));
                }
                // デモ用ファイル名リスト
                List<string> demoFileList = null;
                if (PcaServlet.Instance.IsDemoMode)
                {
                    demoFileList = new List<string>() { "AutoList.txt" };
                }
                // The using block disposes the executer on every exit, including the early empty
                // return and any exception thrown while fetching.
                using (ServletExecuter executer = PcaServlet.Instance.Execute(targetSpec, target, sqlSelect.ToString(), null, demoFileList, ExecuterCloseMode.DontClose))
                {
                    // 他のスレッドに処理を譲る
                    Thread.Sleep(0);
                    // 1レコードもなかったら取得不要
                    if (!ServletExecuter.DetectCanFetch(executer.ResponseText))
                    {
                        // When the first response shows no fetchable rows, no Fetch call is made
                        // and an empty list is returned.
                        return new List<Auto>();
                    }

                    // 本文を解析して全件取得
                    RecordCollection recordList = null;
                    // Rows are requested 200 per Fetch call, and the loop keeps fetching until the
                    // current collection reports EndOfFetch.
                    int reqSize = 200;
                    List<Auto> retList = new List<Auto>();
                    do
                    {
                        // 他のスレッドに処理を譲る
                        Thread.Sleep(0);
                        // 取得
                        PostResult post = executer.Fetch(reqSize, false);
                        // ２回目以降はクローンに追加する
                        if (recordList == null)
                        {
                            // Only the first response is parsed with RecordCollection.Parse; later
                            // batches are added to a clone made by CloneFieldInfo, so they reuse
                            // the field information from that first parse.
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
                    // retList holds the entities from every batch, in fetch order.
                    return retList;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 振替伝票情報の行データからEntityを作成します。
        /// </summary>
        /// <param name="record">振替伝票情報が読み込まれている行レコード。</param>
        /// <returns>振替伝票情報のEntity。</returns>
        private Auto CreateEntity(Record record)
        {
            // Id defaults to 0 and the three text fields to an empty string, while UpdateTime is
            // cast directly from the plain indexer and must therefore come back as a DateTime.
            return new Auto()
            {
                Id = (int)record["Id", 0],
                Code = (string)record["Code", string.Empty],
                Name = (string)record["Name", string.Empty],
                Kana = (string)record["Kana", string.Empty],
                UpdateTime = (DateTime)record["UpdateTime"],
            };
        }
        #endregion
    }
}
