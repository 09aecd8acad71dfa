/*
 * Decides, for each requested table, whether a sync needs to send every row, only logged changes,
 * or nothing, by comparing this machine's stored SyncChanges rows with SyncLocal and SyncLocalLog
 * data fetched through the servlet. Find loads the stored SyncChanges, adds a placeholder for any
 * table without one, and passes the list to FindLocal. FindLocal runs one UNION ALL query built by
 * SelectQuery and groups the returned rows into a SyncLocalResult per table. Find then sets each
 * result's range type and attaches the SyncChanges values to store once the sync finishes.
 */
using TORMETO.CloudLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccLib
{
	public class BCSyncLocal
	{
		/// <summary>
		/// Tables whose whole contents are resent whenever their newest UpdateTime changes, rather
		/// than being synced from log entries.
		/// </summary>
		private static readonly List<string> s_MaxUpdateTimeTargetList = new List<string>() {
			"CashFlowItem",     // キャッシュフロー項目
			"FinancingItem",    // 財務分析項目
		};

		// DBは置換・マージの可能性があるため、DbEmptyには対象テーブルを無条件で送信させ、必要ならユーザーが削除する。
		/// <summary>
		/// 比較するためのSyncLocalを検索する
		/// </summary>
		/// <param name="parentScope">親Scope</param>
		/// <param name="tableNameList">対象とするテーブル名リスト</param>
		/// <returns>テーブルをキーとしたSyncLocalResult</returns>
		public List<SyncLocalResult> Find(SqliteScope parentScope, ExecuteTargetSpecify targetSpec, string target,  List<string> tableNameList)
		{
			// 引数チェック
			if (tableNameList == null)
			{
				// エラー．
				throw new TORMETO.CloudLib.TormetoArgumentException("tableNameListが設定されていません。");
			}
			// An empty list is rejected here because the IN clause below would otherwise be empty.
			if (tableNameList.Count == 0)
			{
				throw new ArgumentOutOfRangeException("tableNameList");
			}

			List<SyncChanges> syncChangesList;
			// Only the SyncChanges read uses this child scope; it is disposed before the servlet
			// call.
			using (SqliteScope scope = new SqliteScope(parentScope))
			{
				// Query
				syncChangesList = new DASyncChanges().Select(scope, string.Format("WHERE TableName IN ({0})",
					string.Join(",",
						tableNameList.Select(
							delegate(string s)
							{
								// Replacing the whole string with itself in quotes gives the
								// quoted name, so ["A","B"] becomes WHERE TableName IN ("A","B").
								return s.Replace(s, "\"" + s + "\"");
							}))));
			}

			// 無いTableName分を登録
			tableNameList.ForEach(delegate(string tableName)
				{
					// A table with no stored row gets LastUpdateCount -1, which makes SelectQuery
					// use the all-rows query and sends Find down the All branch below.
					if (!syncChangesList.Exists(syncChanges => syncChanges.TableName == tableName))
					{
						// 期首から全て登録
						syncChangesList.Add(new SyncChanges()
						{
							TableName = tableName,
							SyncType = DataSyncType.IncrementalUpdates,
							LastUpdateCount = -1,
							LastUpdateTime = DateTimeExtension.DbEmpty
						});
					}
				}
			);

			// サーバーのSyncLocalを取得
			Dictionary<string, SyncLocalResult> findResult = FindLocal(targetSpec, target, syncChangesList);

			// データベースの検索とローカルデータベースのテーブルのUpdateCountの差異から変更範囲を決める
			List<SyncLocalResult> results = new List<SyncLocalResult>();
			// The range decision depends on which query shape SelectQuery used for the table, so
			// the branches must stay in step with the checks there.
			syncChangesList.ForEach(delegate(SyncChanges synChanges)
			{
				SyncLocalResult res;
				// A table with no returned row is skipped and does not appear in the returned
				// list.
				if (!findResult.TryGetValue(synChanges.TableName, out res))
				{
					// SyncLocalが登録されていないのはありえない。
					return;
				}

				// For these tables SyncLocal.UpdateTime holds the table's own MAX(UpdateTime), so
				// the sync is either complete or skipped. The comparison goes through
				// IsEqualsWithinMargin instead of strict equality.
				if (s_MaxUpdateTimeTargetList.Contains(synChanges.TableName))
				{
					// 同じでなければ
					if (!res.SyncLocal.UpdateTime.IsEqualsWithinMargin(synChanges.LastUpdateTime))
					{
						// 全て（キャッシュフロー項目は順番が大事）
						res.SyncRangeType = SyncRangeType.All;
					}
					else
					{
						// Clearing the log list leaves a None result with nothing to send.
						res.SyncRangeType = SyncRangeType.None;
						res.SyncLocalLogList.Clear();
					}
				}
				else if (synChanges.LastUpdateCount == -1)
				{
					// （マシンが変わって）IncrementalなIDが最終IDより少なくなってしまった。
					// 操作ログディレクトリをこのマシンに引き継いでいないので、操作ログを送る事が出来ない。
					res.SyncRangeType = SyncRangeType.All;
				}
				else if (res.SyncLocalLogList.Count > 0 && synChanges.LastUpdateCount != res.SyncLocal.UpdateCount)
				{
					// 差分あり
					res.SyncRangeType = SyncRangeType.Difference;
				}
				else
				{
					// 更新なし
					res.SyncRangeType = SyncRangeType.None;
					res.SyncLocalLogList.Clear();
				}
				// The new SyncChanges copies the current SyncLocal count and time, so the next
				// Find starts from this point.
				res.SyncChanges = CreateSyncChanges(synChanges, res.SyncLocal);
				results.Add(res);
			});

			return results;
		}

		//検索
		private Dictionary<string, SyncLocalResult> FindLocal(ExecuteTargetSpecify targetSpec, string target, List<SyncChanges> syncChangesList)
		{
			try
			{
				// A null list is passed on in normal mode; demo mode supplies a fixed file name to
				// the servlet Select.
				List<string> inTableTargetCsv = null;
				if (TormetoServlet.Instance.IsDemoMode)
				{
					inTableTargetCsv = new List<string>() { @"SyncLocalList.txt" };
				}

				List<ServletParameter> parameters = new List<ServletParameter>();
				Dictionary<string, SyncLocalResult> results = new Dictionary<string, SyncLocalResult>();
				// Each row joins one SyncLocal row with one log row, so a table can span several
				// rows that repeat the same SyncLocal columns.
				foreach (Record record in TormetoServlet.Instance.Select(targetSpec, target, SelectQuery(syncChangesList, parameters), parameters, inTableTargetCsv))
				{
					string tableName = (string)record["TableName"];
					// Only the first row of a table creates its SyncLocal; later rows only add
					// logs.
					if (!results.ContainsKey(tableName))
					{
						results.Add(tableName, new SyncLocalResult()
						{
							SyncLocal = CreateFromReaderSyncLocal(record)
						});
					}

					// The placeholder log row in queryFormat has a null CommandType and is dropped
					// here, so a table with no real logs ends up with an empty log list.
					SyncLocalLog log = CreateFromReaderSyncLocalLog(record);
					if (log != null)
					{
						results[tableName].SyncLocalLogList.Add(log);
					}
				}
				return results;
			}
			catch (Exception)
			{
				throw;
			}
		}

		// Local SyncLocalからRecordに格納された内容をSyncLocalに詰める
		private static SyncLocal CreateFromReaderSyncLocal(Record record)
		{
			// The casts assume the column aliases and types that all three queries in SelectQuery
			// return.
			return new SyncLocal()
			{
				TableName = (string)record["TableName"],
				UpdateCount = (int)record["UpdateCount"],
				UpdateTime = (DateTime)record["SyncLocal_UpdateTime"]
			};
		}

		// SyncChangesとSyncLocalから設定予定のSyncChangesを作成
		private static SyncChanges CreateSyncChanges(SyncChanges synChanges, SyncLocal getSyncLocal)
		{
			// SyncType is kept from the stored entry, while the count and time come from the
			// server's SyncLocal.
			return new SyncChanges()
			{
				TableName = synChanges.TableName,
				SyncType = synChanges.SyncType,
				LastUpdateCount = getSyncLocal.UpdateCount,
				LastUpdateTime = getSyncLocal.UpdateTime
			};
		}

		// Local SyncLocalLogからRecordに格納された内容をSyncLocalLogに詰める
		private static SyncLocalLog CreateFromReaderSyncLocalLog(Record record)
		{
			// データが存在しなかった場合(CommandType == null)、新規データなのでnullを返す
			if (record["CommandType"] == null)
			{
				// A null return tells FindLocal to add no log for this row.
				return null;
			}
			return new SyncLocalLog()
			{
				TableName = (string)record["TableName"],
				CommandType = (SyncCommandType)record["CommandType"],
				Criteria = (string)record["Criteria"],
				UpdateTime = (DateTime)record["SyncLocalLog_UpdateTime"]
			};
		}

		//抽出
		private string SelectQuery(List<SyncChanges> syncChangesList, List<ServletParameter> parameters)
		{
			// Takes the newest SyncLocal row for the table. A fallback row (UpdateCount 0,
			// UpdateTime @DbEmpty) is used if none exists, so one row is always found. The query
			// then joins the logs dated from @LastUpdateTime up to that row's UpdateTime, or up to
			// @MaxDate when the fallback row was chosen. The placeholder log dated @LastUpdateTime
			// keeps the table in the result even when it has no logs.
			string queryFormat = @"
SELECT SyncLocal.TableName AS TableName, SyncLocal.UpdateCount AS UpdateCount, SyncLocal.Incremental AS Incremental, SyncLocal.UpdateTime AS SyncLocal_UpdateTime, SyncLocalLog.CommandType AS CommandType, SyncLocalLog.Criteria AS Criteria, SyncLocalLog.UpdateTime AS SyncLocalLog_UpdateTime FROM (
SELECT TableName, UpdateCount, Incremental, UpdateTime FROM (
SELECT TableName, UpdateCount, Incremental, UpdateTime FROM Common_Unit_SyncLocal WHERE TableName = {0}
UNION ALL
SELECT {0} AS TableName, 0 AS UpdateCount, 1 AS Incremental, {1} AS UpdateTime
) AS UnionSyncLocal ORDER BY UpdateTime DESC LIMIT 1
) AS SyncLocal, 
(SELECT TableName, CommandType, Criteria, UpdateTime FROM Common_Unit_SyncLocalLog
 UNION ALL
 SELECT {0} AS TableName, NULL AS CommandType, NULL AS Criteria, {2} AS UpdateTime) AS SyncLocalLog
WHERE SyncLocal.TableName = SyncLocalLog.TableName AND SyncLocalLog.UpdateTime BETWEEN {2} AND
 (CASE SyncLocal.UpdateTime WHEN {1} THEN {3} ELSE SyncLocal.UpdateTime END)
";
			// Used for tables with no stored SyncChanges. It returns one row per table with
			// CommandType 2 and the criterion ' 1 = 1 ', which matches every row.
			string allQueryFormat = @"
SELECT SyncLocal.TableName AS TableName, SyncLocal.UpdateCount AS UpdateCount, SyncLocal.Incremental AS Incremental, SyncLocal.UpdateTime AS SyncLocal_UpdateTime, CAST (2 AS smallint) AS CommandType, ' 1 = 1 ' AS Criteria, SyncLocal.UpdateTime AS SyncLocalLog_UpdateTime FROM (
SELECT TableName, UpdateCount, Incremental, UpdateTime FROM (
SELECT TableName, UpdateCount, Incremental, UpdateTime FROM Common_Unit_SyncLocal WHERE TableName = {0}
UNION ALL
SELECT {0} AS TableName, 0 AS UpdateCount, 1 AS Incremental, {1} AS UpdateTime
) AS UnionSyncLocal ORDER BY UpdateTime DESC LIMIT 1
) AS SyncLocal
";
			// For the tables in s_MaxUpdateTimeTargetList, it reads MAX(UpdateTime) from the table
			// itself, or @DbEmpty if the table is empty, and returns it as both time columns with
			// CommandType 1.
			string updateTimeQueryFormat = @"
SELECT {0} AS TableName, 0 AS UpdateCount, 1 AS Incremental, COALESCE(MAX({1}.UpdateTime), {2}) AS SyncLocal_UpdateTime, CAST(1 AS smallint) AS CommandType, ' 1 = 1 ' AS Criteria, COALESCE(MAX({1}.UpdateTime), {2}) AS SyncLocalLog_UpdateTime
FROM {1}
";
			StringBuilder query = new StringBuilder();

			// syncChangesListで一致するテーブルリストを取得
			int count = 0;

			// Each table adds one block, joined by UNION ALL, and the parameters go into the
			// caller's list in the same pass.
			syncChangesList.ForEach(delegate(SyncChanges syncChanges)
			{
				// queryが空ではない事
				if (query.Length > 0)
				{
					query.AppendLine("UNION ALL");
				}

				// The index suffix keeps parameter names unique across blocks, so the second table
				// uses @TableName1 and @DbEmpty1.
				string index = count.ToString();
				// キャッシュフロー項目は順番が大事。全SyncLocalLogを取るため常によりUpdateTimeが大きい物を取って全て取り出す
				if (s_MaxUpdateTimeTargetList.Contains(syncChanges.TableName))
				{
					// The table name is written straight into FROM because an identifier cannot be
					// passed as a parameter; @TableName still supplies the value of the TableName
					// column.
					query.AppendFormat(updateTimeQueryFormat, "@TableName" + index, syncChanges.TableName, "@DbEmpty" + index);
					parameters.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@TableName" + index, syncChanges.TableName, 64));
					parameters.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@DbEmpty" + index, DateTimeExtension.DbEmpty));
				}
				else
				{
					// The -1 set in Find for tables with no stored row selects the all-rows query,
					// which needs no @LastUpdateTime or @MaxDate.
					if (syncChanges.LastUpdateCount == -1)
					{
						query.AppendFormat(allQueryFormat, "@TableName" + index, "@DbEmpty" + index);
					}
					else
					{
						query.AppendFormat(queryFormat, "@TableName" + index, "@DbEmpty" + index, "@LastUpdateTime" + index,
							"@MaxDate" + index);
						parameters.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@LastUpdateTime" + index, Tool.ToDBDateTime(syncChanges.LastUpdateTime)));
						// The upper bound is DateTime.MaxValue with the time dropped, used when
						// the table has no SyncLocal row.
						parameters.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@MaxDate" + index,  DateTime.MaxValue.Date));
					}
					parameters.Add(new ServletParameter(JavaSqlTypes.VARCHAR, "@TableName" + index, syncChanges.TableName, 64));
					parameters.Add(new ServletParameter(JavaSqlTypes.TIMESTAMP, "@DbEmpty" + index, DateTimeExtension.DbEmpty));
				}
				query.AppendLine();
				count++;
			});
			return query.ToString();
		}
	}
}
