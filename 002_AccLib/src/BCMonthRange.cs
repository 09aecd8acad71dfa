using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using PCA.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 月度期間のビジネスロジックコンポーネント
	/// </summary>
	public class BCMonthRange
	{
		/// <summary>
		/// 前回までの取込結果との差分を取得する
		/// </summary>
		/// <param name="targetSpec">実行対象の指定</param>
		/// <param name="target">実行対象</param>
		/// <param name="syncLocalResult">ローカルDB取込結果</param>
		/// <returns>差分結果</returns>
		public DiffResult<MonthRange> FindDiff(ExecuteTargetSpecify targetSpec, string target, SyncLocalResult syncLocalResult)
		{
			// 引数チェック
			if (syncLocalResult == null)
			{
				throw new ArgumentNullException("syncLocalResult");
			}
			if (syncLocalResult.SyncLocal.TableName != "MonthRange")
			{
				throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がMonthRangeではありません。");
			}
			if (syncLocalResult.SyncChanges.TableName != "MonthRange")
			{
				throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がMonthRangeではありません。");
			}

			DiffResult<MonthRange> diffResult = new DiffResult<MonthRange>();
			List<SyncLocalLog> groupALog = new List<SyncLocalLog>();
			List<SyncLocalLog> groupBLog = new List<SyncLocalLog>();
			// 取込範囲を含めたローカル変更履歴の取得
			diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);
			if (syncLocalResult.SyncRangeType == SyncRangeType.None) {
				// 無し指定の場合は、戻り値にローカル変更履歴以外を含めない
				return diffResult;
			}

			// グループ毎にローカル取込ログを分ける
			syncLocalResult.SyncLocalLogList.ForEach(log =>
						{
							if (log.CommandType == SyncCommandType.Update
								|| log.CommandType == SyncCommandType.Erase)
							{
								groupALog.Add(log);
							}
							if (log.CommandType == SyncCommandType.NonExecute
								|| log.CommandType == SyncCommandType.Update)
							{
								groupBLog.Add(log);
							}
						});

			// 削除対象の設定
			diffResult.EraseCriteriaList.AddRange(groupALog.Distinct().ToList());

			// クラウド差分同期対象の取得
			// 全件指定時は、取込条件を指定しない
			if(syncLocalResult.SyncRangeType == SyncRangeType.All) {
				diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, new List<SyncLocalLog>()));
			}
			else if (groupBLog.Count > 0) // 一項目でも取込対象がある場合
			{
				diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, groupBLog.Distinct().ToList()));
			}
			return diffResult;
		}

		/// <summary>
		/// 取込条件に合致した一覧を取得する
		/// </summary>
		/// <param name="targetSpec">実行対象の指定</param>
		/// <param name="target">実行対象</param>
		/// <param name="groupBLog">ローカル取込ログ</param>
		/// <returns>取込条件に合致した一覧</returns>
		private List<MonthRange> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, List<SyncLocalLog> groupBLog)
		{
			try
			{
				var stb = new StringBuilder("SELECT Id, Month, FromDate, ToDate, State, OrderNumber FROM MonthRange");
				if (groupBLog.Count > 0)
				{
					stb.AppendFormat(" WHERE ({0})", string.Join(" OR ", groupBLog.Select(log => log.Criteria)));
				}

				List<string> classPathList = null;
				if (PcaServlet.Instance.IsDemoMode)
				{
					// デモデータの場合は、デモ用データファイル名を指定する
					classPathList = new List<string>() { "MonthRangeList.txt" };
				}

				// 実行する
				using (ServletExecuter executer = PcaServlet.Instance.Execute(targetSpec, target, stb.ToString(), null, classPathList, ExecuterCloseMode.Discard)) {
#if !Mono
					System.Threading.Thread.Sleep(0);
#endif
					// 受信したデータがサーバから取込まれたことを示すものであるかの検査
					if (!ServletExecuter.DetectCanFetch(executer.ResponseText))
					{
						// 空のリストを戻す
						return new List<MonthRange>();
					}
					RecordCollection recordsResult = null;
					int fetchLimit = 200;
					List<MonthRange> updateList = new List<MonthRange>();

					// fetchメソッドで取込むデータがEndOfFetch指定（クラウド側で取込んだ最後のデータ）まで
					// データをダウンロードする亊が可能
					do {
#if !Mono
						System.Threading.Thread.Sleep(0);
#endif
						PostResult result = executer.Fetch(fetchLimit);
						if (recordsResult == null)
						{
							// 受信したレスポンスをRecordCollection型に変換して、レコードの解析を開始
							recordsResult = RecordCollection.Parse(result.ResponseText);
						}
						else  // 2回目以降は、前回取込んだデータの項目情報にAddする
						{
							recordsResult = recordsResult.CloneFieldInfo();
							recordsResult.Add(result.ResponseText);
						}
						foreach (Record record in recordsResult)
						{
							updateList.Add(CreateEntity(record));
						}			
					} while (!recordsResult.EndOfFetch);
					// データの返還
					return updateList;
				}
				}
				catch
				{
					throw;
				}
			}

			/// <summary>
			/// エンティティクラスのインスタンスを作成する
			/// </summary>
			/// <param name="record">レコード</param>
			/// <returns>エンティティクラスのインスタンス</returns>
			private MonthRange CreateEntity(Record record)
			{
				return new MonthRange()
				{
					Id = (int)record["Id", 0, false],
					Month = (int)record["Month", 0, false],
					FromDate = (IntDate)(int)record["FromDate"],
					ToDate = (IntDate)(int)record["ToDate"],
					State = Convert.ToBoolean(record["State"]),
					OrderNumber = (int)record["OrderNumber", 0, false],
				};
			}
			}
		}
