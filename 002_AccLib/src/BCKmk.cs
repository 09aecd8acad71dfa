/*
 * Turns the outcome of a local sync step for the Kmk table into a DiffResult. FindDiff checks that
 * the sync result belongs to Kmk and sorts its log entries into rows to erase locally and rows to
 * read back. It then has FindUpdateList pull the rows to read back from the servlet.
 * FindUpdateList sends one SELECT through TormetoServlet, fetches the answer in pages of 200, and
 * hands each Record to CreateEntity, which maps the columns onto a Kmk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using TORMETO.CloudLib;

namespace AccLib {
    /// <remarks>
    /// ビジネスロジックを実装したクラスです。
    /// </remarks>
    public class BCKmk {
        
        /// <summary>
        /// 勘定科目データの差分取得レスポンスをパースしてビジネスオブジェクトのリストを作成します。
        /// </summary>
        /// <param name="targetSpec">送信先情報</param>
        /// <param name="target">送信先データ格納先指定文字列</param>
        /// <param name="syncLocalResult">同期の結果を保持したクラス</param>
        public DiffResult<Kmk> FindDiff(ExecuteTargetSpecify targetSpec, string target, SyncLocalResult syncLocalResult)
        {
            if (syncLocalResult == null)
            {
                throw new ArgumentNullException("syncLocalResult");
            }
            // Both the SyncLocal and the SyncChanges parts must name Kmk, so the criteria in a log
            // kept for another table are never run against Kmk.
            if (syncLocalResult.SyncLocal.TableName != "Kmk")
            {
                throw new TormetoArgumentException(@"syncLocalResult.SyncLocal.TableNameに指定したテーブル名がKmkではありません。");
            }
            if (syncLocalResult.SyncChanges.TableName != "Kmk")
            {
                throw new TormetoArgumentException(@"syncLocalResult.SyncChanges.TableNameに指定したテーブル名がKmkではありません。");
            }

            DiffResult<Kmk> result = new DiffResult<Kmk>();
            // groupALog gathers the rows to remove locally (updates and deletes), and groupBLog
            // the rows to read back from the server (inserts and updates).
            List<SyncLocalLog> groupALog = new List<SyncLocalLog>();
            List<SyncLocalLog> groupBLog = new List<SyncLocalLog>();

            // The change marker is added before the NoSync check, so the caller gets it even when
            // no data moves.
            result.SyncChangesList.Add(syncLocalResult.SyncChanges);
            if (syncLocalResult.SyncRangeType == SyncRangeType.NoSync)
            {
                return result;
            }
            // An Update lands in both groups: its old row is erased and its new one fetched. For
            // example, Insert of row 1, Update of row 2 and Delete of row 3 give erase criteria
            // for rows 2 and 3 and a fetch for rows 1 and 2.
            syncLocalResult.SyncLocalLogList.ForEach(log =>
            {
                if (log.CommandType == SyncCommandType.Update || log.CommandType == SyncCommandType.Delete)
                {
                    groupALog.Add(log);
                }
                if (log.CommandType == SyncCommandType.Insert || log.CommandType == SyncCommandType.Update)
                {
                    groupBLog.Add(log);
                }
            });
            // Distinct drops log entries that SyncLocalLog equality treats as the same, so a row
            // is not erased twice.
            result.EraseCriteriaList.AddRange(groupALog.Distinct().ToList());
            // A full range ignores the collected inserts and updates. The empty list makes
            // FindUpdateList leave out the WHERE, so the whole table is read. The erase criteria
            // above are still taken from the log.
            if (syncLocalResult.SyncRangeType == SyncRangeType.All)
            {
                result.EntityList.AddRange(this.FindUpdateList(targetSpec, target, new List<SyncLocalLog>()));
            }
            else if (groupBLog.Count > 0)
            {
                // With a partial range and no inserts or updates, no query is sent and the entity
                // list stays empty.
                result.EntityList.AddRange(this.FindUpdateList(targetSpec, target, groupBLog.Distinct().ToList()));
            }

            return result;
        }

        /// <summary>
        /// 勘定科目データの差分取得レスポンスの「取得している場合」をパースして
        /// 勘定科目エンティティのリストを作成します。
        /// ステートメントは明示的に指定しているため途中に終了しない限り、
        /// クローズされませんので using で閉じるようにしています。
        /// </summary>
        /// <param name="targetSpec">送信先情報</param>
        /// <param name="target">送信先データ格納先指定文字列</param>
        /// <param name="groupBLog">挿入、更新の重複を削除した同期処理情報リスト</param>
        /// <returns>Kmkのリスト</returns>
        private List<Kmk> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, List<SyncLocalLog> groupBLog)
        {
            try
            {
                StringBuilder builder = new StringBuilder(@"SELECT Id, KmkAttributeLinkNumber, Code, Name, Kana, DrCrMode, DrTaxClassId, CrTaxClassId, UseMode, DisplayMode, TaxCalcMode, TaxRoundMode, CfPriorityMode, DrCfDirectId, DrFinancingId, UpdateTime FROM Kmk");
                // Each log's Criteria becomes one alternative of a single WHERE, so two entries
                // give WHERE (c1 OR c2). An empty list leaves the SELECT without a filter.
                if (groupBLog.Count > 0)
                {
                    builder.AppendFormat(" WHERE ({0})", string.Join(" OR ", groupBLog.Select(log => log.Criteria)));
                }
                List<string> templateFileNames = null;
                if (TormetoServlet.Instance.IsDemoMode)
                {
                    // デモ版でPOST時に使うテンプレートファイル名を取得する
                    templateFileNames = new List<string> { @"KmkList.txt" };
                }

                // The using block, together with AutoClose, ends the executer on every exit,
                // including the early empty return and exceptions thrown while fetching. The
                // parameter list is null because the criteria travel inside the SQL text.
                using (ServletExecuter executer = TormetoServlet.Instance.Execute(targetSpec, target, builder.ToString(), null, templateFileNames, ExecuterCloseMode.AutoClose))
                {

                    // .NET Compact Frameworkはスレッドをフルに変更しているので脆弱な端末の場合、
                    // ウィンドウの表示切替えがスレッドが戻っていない状態にメインスレッドが戻る場合があり、応答がない状態になるので
                    // ウィンドウのスレッドに通信を渡して、戻ってくるのを待機します
                    // また「.NET Compact Framework上で動作するスマートデバイスアプリケーションではマルチスレッドの代わりにこのメソッドを使う」とのこと
                    System.Threading.Thread.Sleep(0);


                    // リクエストした件数が０件だった場合はレスポンスに{""d"":[0,{}]}が返ってくるので、
                    // {""d"":[n,...]}(nはレコード数)でない場合は終了してFetchしない
                    if (!ServletExecuter.DetectCanFetch(executer.ResponseText))
                    {
                        // The method returns an empty list rather than null, so FindDiff can
                        // AddRange the result without a check.
                        return new List<Kmk>();
                    }

                    // The collection stays null until the first page is parsed in full. Later
                    // pages reuse its field information.
                    RecordCollection recordCollection = null;
                    int fetchCount = 200;
                    List<Kmk> entityList = new List<Kmk>();
                    do
                    {
                        System.Threading.Thread.Sleep(0);
                        // ネット接続は不安定なので、繋ぐ度に待機します(オマジナイ)
                        PostResult result = executer.Fetch(fetchCount);
                        // レスポンスをパースする
                        if (recordCollection == null)
                        {
                            recordCollection = RecordCollection.Parse(result.ResponseText);
                        }
                        else
                        {
                            // Each later page is built on a new collection that takes the previous
                            // one's field information and then the new response text. The foreach
                            // below therefore walks this new collection.
                            recordCollection = recordCollection.CloneFieldInfo();
                            recordCollection.Add(result.ResponseText);
                        }
                        //レスポンスをパースした結果をビジネスオブジェクトに格納する
                        foreach (Record record in recordCollection)
                        {
                            // エンティティに変換
                            entityList.Add(this.CreateEntity(record));
                        }
                    } while (!recordCollection.EndOfFetch);
                    // Entities come back in the order the pages and their records arrived.
                    return entityList;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetchで取得してパースした結果のRecordからエンティティを生成するメソッドです。
        /// 諸々表引きして作る場合は呼出元でなくここで実装してください。
        /// </summary>
        /// <param name="record">Fetchで取得した勘定科目データRecord</param>
        /// <returns>生成した勘定科目クラス</returns>
        private Kmk CreateEntity(Record record)
        {
            // Columns read with a second indexer argument pass 0 or string.Empty along with it,
            // while the enum modes, the two flags and UpdateTime are read without one. The int and
            // DateTime casts unbox, so a stored value of any other type throws
            // InvalidCastException and ends the whole fetch. Convert.ToBoolean also accepts
            // numbers, so 1 becomes true and 0 false.
            return new Kmk()
            {
                Id = (int)record["Id", 0],
                KmkAttributeLinkNumber = (int)record["KmkAttributeLinkNumber", 0],
                Code = (string)record["Code", string.Empty],
                Name = (string)record["Name", string.Empty],
                Kana = (string)record["Kana", string.Empty],
                DrCrMode = (DrCrMode)record["DrCrMode"],
                DrTaxClassId = (int)record["DrTaxClassId", 0],
                CrTaxClassId = (int)record["CrTaxClassId", 0],
                UseMode = Convert.ToBoolean(record["UseMode"]),
                DisplayMode = Convert.ToBoolean(record["DisplayMode"]),
                TaxCalcMode = (TaxCalcMode)record["TaxCalcMode"],
                TaxRoundMode = (TaxRoundType)record["TaxRoundMode"],
                CfPriorityMode = (CfPriorityMode)record["CfPriorityMode"],
                DrCfDirectId = (int)record["DrCfDirectId", 0],
                DrFinancingId = (int)record["DrFinancingId", 0],
                UpdateTime = (DateTime)record["UpdateTime"]
            };
        }
    }
}
