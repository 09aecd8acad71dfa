/*
 * Reads and writes the RemEntry table, which links a remark through RemId to a debit account
 * EntryDrKmkId and a credit account EntryCrKmkId; DARem.SelectCanUseIdList filters on these
 * columns. Each public method runs in a nested SqliteScope on the caller's scope and rethrows
 * failures as PcaDAException. Writes make sure the table exists first, use positional parameters
 * filled by SetParameters, and call CommitIfNeed after their statements. MergeDiff applies the
 * erase criteria, then the inserts, then the sync log replacement, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using PCA.CloudLib;

namespace AccLib
{
	/// <summary>
	/// リマーク_明細
	/// </summary>
	public class DARemEntry
	{
		/// <summary>
		/// 管理テーブルにリマーク_明細テーブルを作成します。
		/// このメソッドに、スコープが必要です。そして、フラグをセットする処理を実行しません。
		/// </summary>
		/// <returns>処理を終了したことを表示します。
		/// ・true：作成、特に変化なし
		/// </returns>
		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// The table has no primary key, so one RemId can own several rows and
					// duplicate rows are accepted; the two account columns allow NULL.
					var commandText =
						"CREATE TABLE IF NOT EXISTS [RemEntry] (" +
							"[RemId]  INTEGER NOT NULL, " +
							"[EntryDrKmkId]  INTEGER, " +
							"[EntryCrKmkId]  INTEGER);";

					scope.ExecuteNonQuery(commandText, null);
					scope.CommitIfNeed();

					return true;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// リマーク_明細テーブルを取得します。
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">SELECT文の後の文字に追加可能です。（例：" LIMIT 1000"）</param>
		/// <param name="parameters">この参数はSELECT文のパラメータです。</param>
		public List<RemEntry> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var resultList = new List<RemEntry>();
					// WHERE 1 = 1 lets phraseAfterSelect begin with AND; the three columns must
					// stay in the order that CreateEntity reads them.
					var commandText =
						"SELECT RemId, EntryDrKmkId, EntryCrKmkId" +
						" FROM RemEntry WHERE 1 = 1 " +
						phraseAfterSelect;

					using (SqliteDataReader sqliteDr = scope.ExecuteReader(commandText, parameters))
					{
						while (sqliteDr.Read())
						{
							var result = CreateEntity(sqliteDr);
							resultList.Add(result);
						}
					}
					return resultList;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}
		private static RemEntry CreateEntity(SqliteDataReader reader)
		{
			RemEntry result = new RemEntry();
			int i = 0;

			result.RemId = reader.GetInt32(i++);
			// The account columns allow NULL, so they are read with 0 passed as the second
			// argument, pairing with ToSqliteNullableInt in SetParameters.
			result.EntryDrKmkId = reader.GetInt32(i++, 0);
			result.EntryCrKmkId = reader.GetInt32(i++, 0);

			return result;
		}

		/// <summary>
		/// リマーク_明細テーブルを追加します。
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="entities">リマーク_明細データ</param>
		/// <returns>実行は成功するレコード数を返します。</returns>
		public int Insert(SqliteScope parentScope, IEnumerable<RemEntry> entities)
		{
			try
			{
				int result = 0;

				using (var scope = new SqliteScope(parentScope))
				{
					// 管理テーブルにテーブルが存在しなっかったら、作成するメソッドです。
					CreateTableIfNeed(scope);

					var commandText =
						"INSERT INTO [RemEntry] (RemId, EntryDrKmkId, EntryCrKmkId)" +
						" VALUES (@RemId, @EntryDrKmkId, @EntryCrKmkId)";

					using (var cmd = scope.CreateCommand(commandText))
					{
						// The parameters are added once and refilled by index for each entity in
						// SetParameters, so this order must match it.
						cmd.Parameters.AddRange(new SqliteParameter[]{
							new SqliteParameter("@RemId", DbType.Int32),
							new SqliteParameter("@EntryDrKmkId", DbType.Int32),
							new SqliteParameter("@EntryCrKmkId", DbType.Int32)
						});

						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);

							// With no primary key, inserting the same entry again adds another row
							// instead of failing; an empty sequence returns 0.
							result += cmd.ExecuteNonQuery();
						}
					}

					scope.CommitIfNeed();
				}

				return result;
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}
		
		/// <summary>
		/// リマーク_明細テーブルの指定IDを削除します。
		/// このメソッドで、管理テーブルにテーブルが存在しなっかったら、作成します。
		/// </summary>
		/// <param name="targetId">0の場合は、テーブルを初期化します。
		/// 0以外の場合は、指定したIDのデータを削除します。
		/// </param>
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// 管理テーブルにテーブルが存在しなっかったら、作成するメソッドです。
					CreateTableIfNeed(scope);

					var commandText = "DELETE FROM RemEntry";

					// targetId 0 omits the WHERE and empties the table. Otherwise every entry of
					// that RemId is removed, since RemId is not unique.
					if (targetId != 0)
					{
						commandText += " WHERE RemId = @RemId";
					}

					using (var cmd = scope.CreateCommand(commandText))
					{
						cmd.Parameters.AddRange(new SqliteParameter[]{
							new SqliteParameter("@RemId", DbType.Int32)
						});

						int i = 0;

						cmd.Parameters[i++].Value = targetId;

						cmd.ExecuteNonQuery();
					}

					scope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// リマーク_明細テーブルの差分更新
		/// </summary>
		public void MergeDiff(SqliteScope parentScope, DiffResult<RemEntry> diffResult)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// データ削除
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						using (var eraseScope = new SqliteScope(scope))
						{
							// All criteria are OR-ed into one DELETE, for example DELETE FROM
							// RemEntry WHERE (RemId = 3 OR RemId = 8). Running it before the
							// insert keeps re-sent entries from being added next to their old
							// copies.
							var selectBuilder = new StringBuilder("DELETE FROM RemEntry ");
							selectBuilder.AppendFormat("WHERE ({0})",
								string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							eraseScope.ExecuteNonQuery(selectBuilder.ToString(), null);
							eraseScope.CommitIfNeed();
						}
					}

					// データ挿入
					if (diffResult.EntityList.Count > 0)
					{
						new DARemEntry().Insert(scope, diffResult.EntityList);
					}

					// 同期ログ更新
					if (diffResult.SyncChangesList.Count > 0)
					{
                        DASyncChanges daSyncChanges = new DASyncChanges();
						// DASyncChanges.Delete is called for each TableName before the whole list
						// is inserted in one call.
						diffResult.SyncChangesList.ForEach(syncChanges =>
						{
							daSyncChanges.Delete(scope, syncChanges.TableName);
						});

						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
					}

					scope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// SQLiteのコマンドにパラメータを設定します。
		/// </summary>
		private static void SetParameters(RemEntry entity, SqliteCommand cmd)
		{
			int i = 0;

			cmd.Parameters[i++].Value = entity.RemId;
			// Both account ids go through ToSqliteNullableInt, the counterpart of the reads with a
			// 0 default in CreateEntity.
			cmd.Parameters[i++].Value = entity.EntryDrKmkId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.EntryCrKmkId.ToSqliteNullableInt();
		}
	}
}
