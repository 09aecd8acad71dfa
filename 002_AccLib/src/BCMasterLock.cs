/*
 * Builds the DiffResult for the MasterLock rows of one area user. FindDiff validates the user id
 * and the table name, and unless the range is NoSync it marks every log entry for local erasure.
 * It then reloads all of that user's MasterLock rows through FindUpdateList, so the log never
 * narrows the reload. FindUpdateList sends one parameterised SELECT, fetches the answer in pages
 * of 200, and has CreateEntity turn each Record into a MasterLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using TORMETO.CloudLib;

namespace AccLib {
    /// <remarks>
    /// ビジネスロジックを実装したクラスです。
    /// </remarks>
    public class BCMasterLock {
        
        /// <summary>
        /// マスターロックデータの差分取得レスポンスをパースしてビジネスオブジェクトのリストを作成します。
        /// </summary>
        /// <param name="targetSpec">送信先情報</param>
        /// <param name="target">送信先データ格納先指定文字列</param>
        /// <param name="areaUserId">領域ユーザーId</param>
        /// <param name="syncLocalResult">同期の結果を保持したクラス</param>
        public DiffResult<MasterLock> FindDiff(ExecuteTargetSpecify targetSpec, string target, int areaUserId, SyncLocalResult syncLocalResult)
        {
            // A zero or negative id is rejected first, even before the null check on
            // syncLocalResult, so a bad id is reported even when both arguments are invalid.
            if (areaUserId <= 0)
            {
                throw new ArgumentOutOfRangeException("areaUserId");
            }
            if (syncLocalResult == null)
            {
                throw new ArgumentNullException("syncLocalResult");
            }
            // Both parts of the sync result must name MasterLock.
            if (syncLocalResult.SyncLocal.TableName != "MasterLock")
            {
                throw new TormetoArgumentException(@"syncLocalResult.SyncLocal.TableNameに指定したテーブル名がMasterLockではありません。");
            }
            if (syncLocalResult.SyncChanges.TableName != "MasterLock")
            {
                throw new TormetoArgumentException(@"syncLocalResult.SyncChanges.TableNameに指定したテーブル名がMasterLockではありません。");
            }

            DiffResult<MasterLock> result = new DiffResult<MasterLock>();

            // The change marker is added before the NoSync check, so it reaches the caller even
            // when no data moves.
            result.SyncChangesList.Add(syncLocalResult.SyncChanges);
            if (syncLocalResult.SyncRangeType == SyncRangeType.NoSync)
            {
                return result;
            }
            // No command type is filtered out here: inserts, updates and deletes all become erase
            // criteria, with repeats that SyncLocalLog equality treats as the same kept only once.
            List<SyncLocalLog> localLog = new List<SyncLocalLog>();
            localLog.AddRange(syncLocalResult.SyncLocalLogList);
            result.EraseCriteriaList.AddRange(localLog.Distinct().ToList());
            // This runs for both full and partial ranges, and even when the log is empty, because
            // the rows to reload are chosen by areaUserId alone.
            result.EntityList.AddRange(this.FindUpdateList(targetSpec, target, areaUserId));
            return result;
        }

        /// <summary>
        /// マスターロックデータの差分取得レスポンスの「取得している場合」をパースして
        /// マスターロックエンティティのリストを作成します。
        /// ステートメントは明示的に指定しているため途中に終了しない限り、
        /// クローズされませんので using で閉じるようにしています。
        /// </summary>
        /// <param name="targetSpec">送信先情報</param>
        /// <param name="target">送信先データ格納先指定文字列</param>
        /// <param name="areaUserId">領域ユーザーId</param>
        /// <returns>MasterLockのリスト</returns>
        private List<MasterLock> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, int areaUserId)
        {
            try
            {
                StringBuilder builder = new StringBuilder(@"SELECT AreaUserId, LockKmkId, LockBuId, LockType, UpdateTime FROM MasterLock");
                // The user id is bound as an INTEGER parameter instead of being written into the
                // text. The name in the WHERE clause must match the ServletParameter name.
                builder.Append(@" WHERE AreaUserId = @AreaUserId");
                List<ServletParameter> pcol = new List<ServletParameter>();
                pcol.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@AreaUserId", areaUserId));
                List<string> templateFileNames = null;
                if (TormetoServlet.Instance.IsDemoMode)
                {
                    // デモ版でPOST時に使うテンプレートファイル名を取得する
                    templateFileNames = new List<string> { @"MasterLockList.txt" };
                }

                // The parameter list goes along with the SQL. The using block with AutoClose ends
                // the executer on every exit, early return included.
                using (ServletExecuter executer = TormetoServlet.Instance.Execute(targetSpec, target, builder.ToString(), pcol, templateFileNames, ExecuterCloseMode.AutoClose))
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
                        // A user with no MasterLock rows gets an empty list here, so the local
                        // rows are only erased.
                        return new List<MasterLock>();
                    }

                    RecordCollection recordCollection = null;
                    // This is the number of records requested on each Fetch call.
                    int fetchCount = 200;
                    List<MasterLock> entityList = new List<MasterLock>();
                    do
                    {
                        System.Threading.Thread.Sleep(0);
                        // ネット接続は不安定なので、繋ぐ度に待機します(オマジナイ)
                        PostResult result = executer.Fetch(fetchCount);
                        // レスポンスをパースする
                        if (recordCollection == null)
                        {
                            // Only the first page is parsed from scratch. Later pages build on the
                            // field information it sets up.
                            recordCollection = RecordCollection.Parse(result.ResponseText);
                        }
                        else
                        {
                            // A new collection carries over the field information and holds only
                            // the newly fetched response text.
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
        /// <param name="record">Fetchで取得したマスターロックデータRecord</param>
        /// <returns>生成したマスターロッククラス</returns>
        private MasterLock CreateEntity(Record record)
        {
            // LockType is read without a second indexer argument and cast to MasterLockType. The
            // id columns are unboxed as int, and UpdateTime as DateTime.
            return new MasterLock()
            {
                AreaUserId = (int)record["AreaUserId", 0],
                LockKmkId = (int)record["LockKmkId", 0],
                LockBuId = (int)record["LockBuId", 0],
                LockType = (MasterLockType)record["LockType"],
                UpdateTime = (DateTime)record["UpdateTime"]
            };
        }
    }
}
