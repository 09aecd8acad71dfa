/*
 * Reads and writes the Rem table in SQLite. Each public method opens a nested SqliteScope on the
 * caller's scope, runs its SQL, and rethrows any failure as PcaDAException with the original
 * message and inner exception. The write methods first call CreateTableIfNeed on that scope and
 * call CommitIfNeed after their statements. Rows become Rem objects through CreateEntity, and Rem
 * objects become command parameters through SetParameters, both by column position.
 * SelectCanUseIdList also reads RemEntry, matching its RemId to Rem.Id, and MergeDiff applies a
 * DiffResult as delete, then insert, then sync log replacement.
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
	/// リマーク
	/// </summary>
	public class DARem
	{
		/// <summary>
		/// 使用可能なリマークId一覧を取得します。
		/// </summary>
		/// <param name="drKmkId">借方科目Id</param>
		/// <param name="crKmkId">貸方科目Id</param>
		public List<int> SelectCanUseIdList(SqliteScope parentScope, int drKmkId = 0, int crKmkId = 0, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var result = new List<int>();
					var selectBuilder = new StringBuilder("SELECT Id FROM Rem ");

					// A value of 0 or less leaves that account unfiltered. When at least one is
					// positive, Ids come from RemEntry rows that match the given accounts, and
					// DisplayMode is not checked. For drKmkId = 5 and crKmkId = 7 the condition
					// becomes WHERE Id IN (SELECT RemId FROM RemEntry WHERE EntryDrKmkId = 5 AND
					// EntryCrKmkId = 7 ).
					if (drKmkId > 0 || crKmkId > 0)
					{
						selectBuilder.Append(" WHERE Id IN (SELECT RemId FROM RemEntry WHERE ");

						if (drKmkId > 0)
						{
							selectBuilder.AppendFormat("EntryDrKmkId = {0} ", drKmkId);

							// AND is written only when both accounts are given, so a single
							// condition never ends with a dangling AND.
							if (crKmkId > 0)
							{
								selectBuilder.Append("AND ");
							}
						}

						if (crKmkId > 0)
						{
							selectBuilder.AppendFormat("EntryCrKmkId = {0} ", crKmkId);
						}

						selectBuilder.Append(") ");
					}
					else
					{
						// With no account given, only remarks whose DisplayMode is 1 are returned.
						selectBuilder.Append("WHERE DisplayMode = 1 ");
					}

                    // phraseAfterSelect is appended verbatim after the WHERE clause, so it can add
                    // AND conditions, ORDER BY or LIMIT; a null phrase concatenates as an empty
                    // string.
                    var commandText = selectBuilder.ToString() + phraseAfterSelect;

					using (var sqliteDr = scope.ExecuteReader(commandText, parameters))
					{
						while (sqliteDr.Read())
						{
							// Only the Id column is read, in the reader's row order, which SQLite
							// leaves unspecified unless phraseAfterSelect adds ORDER BY.
							result.Add(sqliteDr.GetInt32(0));
						}
					}

					return result;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}
		/// <summary>
		/// 管理テーブルにリマークテーブルを作成します。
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
					// IF NOT EXISTS makes repeated calls harmless, which lets Insert, Delete and
					// Update call this before every write; an existing table keeps its columns
					// even if this definition changes.
					var commandText =
						"CREATE TABLE IF NOT EXISTS [Rem] (" +
							"[Id]  INTEGER PRIMARY KEY NOT NULL, " +
							"[Code]  TEXT(4) NOT NULL, " +
							"[Kana]  TEXT(5), " +
							"[Name]  TEXT(34) NOT NULL, " +
							"[DisplayMode]  INTEGER NOT NULL, " +
							"[UpdateTime]  TEXT NOT NULL);";

					scope.ExecuteNonQuery(commandText, null);
					scope.CommitIfNeed();

					// Success always returns true; errors surface as PcaDAException rather than
					// false.
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// リマークテーブルを取得します。
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">SELECT文の後の文字に追加可能です。（例：" LIMIT 1000"）</param>
		/// <param name="parameters">この参数はSELECT文のパラメータです。</param>
		public List<Rem> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					List<Rem> resultList = new List<Rem>();
					// WHERE 1 = 1 lets phraseAfterSelect begin with AND; the column order here
					// must match the positional reads in CreateEntity.
					string commandText =
						"SELECT Id, Code, Kana, Name, DisplayMode, UpdateTime" +
							" FROM Rem WHERE 1 = 1 " +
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
		/// <summary>
		/// Reads columns 0 to 5 in the order of the SELECT in Select, so adding or reordering a
		/// column needs both places changed together. DisplayMode is stored as an integer and read
		/// back as a boolean, and UpdateTime is stored as text and parsed by GetTimeStamp.
		/// </summary>
		private static Rem CreateEntity(SqliteDataReader reader)
		{
			Rem result = new Rem();
			int i = 0;

			result.Id = reader.GetInt32(i++);
			result.Code = reader.GetTrimmedString(i++);
			result.Kana = reader.GetTrimmedString(i++);
			result.Name = reader.GetTrimmedString(i++);
			result.DisplayMode = reader.GetBoolean(i++);
            result.UpdateTime = reader.GetTimeStamp(i++);

			return result;
		}

		/// <summary>
		/// リマークテーブルを追加します。
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="entities">リマークデータ</param>
		/// <returns>実行は成功するレコード数を返します。</returns>
		public int Insert(SqliteScope parentScope, IEnumerable<Rem> entities)
		{
			try
			{
				int result = 0;

				using (var scope = new SqliteScope(parentScope))
				{
					// 管理テーブルにテーブルが存在しなっかったら、作成するメソッドです。
					CreateTableIfNeed(scope);

					string commandText =
						"INSERT INTO [Rem] (Id, Code, Kana, Name, DisplayMode, UpdateTime)" +
						" VALUES (@Id, @Code, @Kana, @Name, @DisplayMode, @UpdateTime)";

					using (var cmd = scope.CreateCommand(commandText))
					{
						// The parameters are added once and reused for every entity. SetParameters
						// fills them by index, so this order, not the SQL order, must match it.
						cmd.Parameters.AddRange(new SqliteParameter[]{
							new SqliteParameter("@Id", DbType.Int32),
							new SqliteParameter("@Code", DbType.String),
							new SqliteParameter("@Kana", DbType.String),
							new SqliteParameter("@Name", DbType.String),
							new SqliteParameter("@DisplayMode", DbType.Int32),
							new SqliteParameter("@UpdateTime", DbType.String)
						});

						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);

							// Each execution adds its affected row count, so an empty sequence
							// returns 0 while the table is still created. Inserting an Id that
							// already exists fails on the primary key, and the entities after it
							// are not inserted.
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
		/// リマークテーブルの指定IDを削除します。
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

					var commandText = "DELETE FROM Rem";

					// targetId 0 leaves the statement without WHERE and removes every row; the @Id
					// parameter is still bound below even though the SQL does not reference it
					// then.
					if (targetId != 0)
					{
						commandText += " WHERE Id = @Id";
					}

					using (var cmd = scope.CreateCommand(commandText))
					{
						cmd.Parameters.AddRange(new SqliteParameter[]{
							new SqliteParameter("@Id", DbType.Int32)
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
		/// リマークテーブルを更新します。
		/// 指定IDのデータを更新できます。
		/// </summary>
		/// <returns>実行は成功するレコード数を返します。</returns>
		public int Update(SqliteScope parentScope, Rem entity)
		{
			try
			{
				int result = 0;

				using (var scope = new SqliteScope(parentScope))
				{
					// 管理テーブルにテーブルが存在しなっかったら、作成するメソッドです。
					CreateTableIfNeed(scope);

					string commandText =
						"UPDATE [Rem] SET Code = @Code, Kana = @Kana, Name = @Name, DisplayMode = @DisplayMode," +
						" UpdateTime = @UpdateTime" +
						" WHERE Id = @Id";

					using (var cmd = scope.CreateCommand(commandText))
					{
						// Same index order as Insert, with @Id first even though it appears last
						// in the SQL, because SetParameters assigns by position.
						cmd.Parameters.AddRange(new SqliteParameter[]{
							new SqliteParameter("@Id", DbType.Int32),
							new SqliteParameter("@Code", DbType.String),
							new SqliteParameter("@Kana", DbType.String),
							new SqliteParameter("@Name", DbType.String),
							new SqliteParameter("@DisplayMode", DbType.Int32),
							new SqliteParameter("@UpdateTime", DbType.String)
						});

						SetParameters(entity, cmd);

						// A result of 0 means no row has entity.Id; no row is inserted in that
						// case.
						result += cmd.ExecuteNonQuery();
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
		/// リマークテーブルの差分更新
		/// </summary>
		public void MergeDiff(SqliteScope parentScope, DiffResult<Rem> diffResult)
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
							// All erase criteria are OR-ed into one DELETE; for criteria Id = 3
							// and Id = 8 the statement is DELETE FROM Rem WHERE (Id = 3 OR Id =
							// 8). It runs before the insert so a row that is both erased and
							// re-sent does not collide on the Id primary key.
							var selectBuilder = new StringBuilder("DELETE FROM Rem ");
							selectBuilder.AppendFormat("WHERE ({0})",
								string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							eraseScope.ExecuteNonQuery(selectBuilder.ToString(), null);
							eraseScope.CommitIfNeed();
						}
					}

					// データ挿入
					if (diffResult.EntityList.Count > 0)
					{
						// Insert opens its own scope under this one and creates the table if it is
						// absent.
						new DARem().Insert(scope, diffResult.EntityList);
					}

					// 同期ログ更新
					if (diffResult.SyncChangesList.Count > 0)
					{
                        DASyncChanges daSyncChanges = new DASyncChanges();
						// DASyncChanges.Delete is called once for each TableName before the whole
						// list is inserted in one call; a table name listed twice is simply passed
						// twice.
						diffResult.SyncChangesList.ForEach(syncChanges =>
						{
							daSyncChanges.Delete(scope, syncChanges.TableName);
						});

						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
					}

					// The outer scope's CommitIfNeed runs last, after the erase, insert and sync
					// log steps.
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
		private static void SetParameters(Rem entity, SqliteCommand cmd)
		{
			int i = 0;

			cmd.Parameters[i++].Value = entity.Id;
			cmd.Parameters[i++].Value = entity.Code;
			// Kana passes through ToSqliteString, while Code and Name are bound as they are.
			cmd.Parameters[i++].Value = entity.Kana.ToSqliteString();
			cmd.Parameters[i++].Value = entity.Name;
			// DisplayMode is stored as 1 or 0, matching the DisplayMode = 1 filter in
			// SelectCanUseIdList and the GetBoolean read in CreateEntity.
			cmd.Parameters[i++].Value = entity.DisplayMode ? 1 : 0;
			// UpdateTime is stored as text through ToTimeStamp and read back with GetTimeStamp.
			cmd.Parameters[i++].Value = entity.UpdateTime.ToTimeStamp();
		}
	}
}
