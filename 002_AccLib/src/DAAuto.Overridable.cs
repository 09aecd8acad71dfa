/*
 * Maintains the SQLite table Auto for DAAuto. It creates the table on demand, inserts, updates and
 * deletes rows, maps a read row to an Auto, and applies a DiffResult. Each public method opens a
 * child SqliteScope under the caller's scope and ends with CommitIfNeed. Any exception is rethrown
 * as PcaDAException, carrying the original message and the inner exception. Insert, Update and
 * Delete call CreateTableIfNeed before writing. Insert and Update share SetParameters, which fills
 * parameters by position, so the parameter lists and the column order must stay in step.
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
	public partial class DAAuto
	{
		/// <summary>
		/// テーブルを作成 テーブルが存在する場合、何も処理を行いません。(エラーにはならない)
		/// </summary>
		/// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
		/// <returns>成功ならばTrue 失敗ならばException</returns>
		public bool CreateTableIfNeed(PCA.CloudLib.SqliteScope parentScope)
		{
			try
			{
				using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
				{
					// IF NOT EXISTS makes repeated calls harmless, which is why the write methods
					// can call this before every write. The column order here (Id, Code, Name,
					// Kana, UpdateTime) is the order CreateEntity and SetParameters assume. Kana
					// is the only nullable column, and UpdateTime is stored as TEXT.
					string commandString = @"CREATE TABLE IF NOT EXISTS [Auto] ([Id]  INTEGER PRIMARY KEY NOT NULL, [Code]  TEXT(6) NOT NULL, [Name]  TEXT(30) NOT NULL, [Kana]  TEXT(5), [UpdateTime]  TEXT NOT NULL);";
					scope.ExecuteNonQuery(commandString, null);
					scope.CommitIfNeed();
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
			}
		}//end method

		/// <summary>
		/// 一行読み取ってEntityを生成
		/// </summary>
		/// <param name="reader">SqliteDataReader</param>
		/// <returns>生成したクラス</returns>
		private static Auto CreateEntity(SqliteDataReader reader)
		{
			Auto newEntry = new Auto();
			// Columns are read by ordinal with a running index, so the query feeding this reader
			// must select Id, Code, Name, Kana, UpdateTime in exactly this order, as Select does.
			int iRtn = 0;
			newEntry.Id = reader.GetInt32(iRtn++);
			newEntry.Code = reader.GetTrimmedString(iRtn++);
			newEntry.Name = reader.GetTrimmedString(iRtn++);
			newEntry.Kana = reader.GetTrimmedString(iRtn++);
			// UpdateTime is read with GetTimeStamp from the TEXT column that SetParameters writes
			// through ToTimeStamp.
			newEntry.UpdateTime = reader.GetTimeStamp(iRtn++);
			return newEntry;
		}

		/// <summary>
		/// 仕訳行をすべて新規追加
		/// </summary>
		/// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
		/// <param name="entities">自動仕訳情報のリスト</param>
		/// <returns>成功ならば追加した件数 失敗ならばException</returns>
		public Int32 Insert(PCA.CloudLib.SqliteScope parentScope, IEnumerable<Auto> entities)
		{
			try
			{
				// Adds up the rows each INSERT reports, so three entities normally give 3. An
				// empty sequence gives 0 but still ensures the table and commits.
				Int32 iRtn = 0;
				using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
				{
					// テーブルが無ければ作る
					CreateTableIfNeed(scope);

					string cSql = @"INSERT INTO [Auto] (Id, Code, Name, Kana, UpdateTime) VALUES (@Id, @Code, @Name, @Kana, @UpdateTime)";
					using (SqliteCommand cmd = scope.CreateCommand(cSql))
					{
						// One command is built once and reused for every entity, with only the
						// values changing per row. The parameter order must match the positional
						// assignments in SetParameters.
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id",DbType.Int32)
							,new SqliteParameter("@Code",DbType.String)
							,new SqliteParameter("@Name",DbType.String)
							,new SqliteParameter("@Kana",DbType.String)
							,new SqliteParameter("@UpdateTime",DbType.String)
						});
						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// A duplicate Id violates the primary key, and the exception leaves
							// the loop before CommitIfNeed is reached.
							iRtn += cmd.ExecuteNonQuery();
						}
					}
					scope.CommitIfNeed();
				}
				return iRtn;
			}
			catch (Exception ex)
			{
				throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// データをテーブルから削除
		/// </summary>
		/// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
		/// <param name="targetId">削除対象のキー</param>
		public void Delete(PCA.CloudLib.SqliteScope parentScope, Int32 targetId)
		{
			try
			{
				using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
				{
					// テーブルが無ければ作る
					CreateTableIfNeed(scope);

					string cSql = "DELETE FROM Auto";
					// A targetId of 0 means all rows: the WHERE clause is left off and the whole
					// table is emptied.
					if (targetId != 0)
					{
						cSql = cSql + " WHERE Id = @Id";
					}
					using (SqliteCommand cmd = scope.CreateCommand(cSql))
					{
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id",DbType.Int32)
						});
						int iCol = 0;
						cmd.Parameters[iCol++].Value = targetId;
						cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
			}
		}


		/// <summary>
		/// データを更新
		/// </summary>
		/// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
		/// <param name="entity">更新する自動仕訳情報</param>
		/// <returns>成功ならば更新件数 失敗ならばException</returns>
		public int Update(PCA.CloudLib.SqliteScope parentScope, Auto entity)
		{
			try
			{
				// Id is the primary key, so the result is 1 when a row with entity.Id exists and 0
				// when none does, with no error in that case.
				Int32 iRtn = 0;

				using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
				{
					// テーブルが無ければ作る
					CreateTableIfNeed(scope);

					// Kanaだけnull許可
					string cSql = @"UPDATE [Auto] SET Code = @Code, Name = @Name, Kana = @Kana, UpdateTime = @UpdateTime WHERE Id = @Id";
					using (SqliteCommand cmd = scope.CreateCommand(cSql))
					{
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id",DbType.Int32)
							,new SqliteParameter("@Code",DbType.String)
							,new SqliteParameter("@Name",DbType.String)
							,new SqliteParameter("@Kana",DbType.String)
							,new SqliteParameter("@UpdateTime",DbType.String)
						});
						SetParameters(entity, cmd);
						iRtn += cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
				}
				return iRtn;
			}
			catch (Exception ex)
			{
				throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
			}

		}
		/// <summary>
		/// diffResultによるデータベース変更を行います。（削除、挿入、IDの同期）
		/// </summary>
		/// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
		/// <param name="diffResult">同期するためのデータ情報</param>
		public void MergeDiff(PCA.CloudLib.SqliteScope parentScope, DiffResult<Auto> diffResult)
		{
			try
			{
				DASyncChanges daSyncChanges;
				using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
				{
					//削除を実行
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						// The erase criteria run in their own child scope before the inserts, so
						// rows they match are gone before Insert adds the incoming entities.
						using (PCA.CloudLib.SqliteScope iDeleteScope = new PCA.CloudLib.SqliteScope(scope))
						{
							StringBuilder cmdStr = new StringBuilder("DELETE FROM Auto ");
							// Each criteria entry supplies a ready SQL condition, and they are
							// ORed into one statement. For example, criteria Id = 3 and Id = 5
							// give DELETE FROM Auto WHERE (Id = 3 OR Id = 5).
							cmdStr.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => { return log.Criteria; })));

							iDeleteScope.ExecuteNonQuery(cmdStr.ToString(), null);
							iDeleteScope.CommitIfNeed();
						}
					}

					//挿入を実行
					if (diffResult.EntityList.Count > 0)
					{
						// Insert opens its own child scope under this one and ensures the table
						// before inserting.
						new DAAuto().Insert(scope, diffResult.EntityList);
					}

					//同期情報の変更を実行
					if (diffResult.SyncChangesList.Count > 0)
					{
						daSyncChanges = new DASyncChanges();
						// Delete runs once per record's TableName, so a name listed twice is
						// deleted twice, before the full list goes in with one Insert call.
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
				throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// SqliteCommandにパラメータをセットします。
		/// </summary>
		/// <param name="entity">設定する値</param>
		/// <param name="cmd">値を設定するコマンド（パラメタが設定されている必要がある）</param>
		private static void SetParameters(Auto entity, SqliteCommand cmd)
		{
			int iCol = 0;
			// Values are assigned by index, so the command's parameters must be Id, Code, Name,
			// Kana, UpdateTime in that order. A different order would bind values to the wrong
			// names.
			cmd.Parameters[iCol++].Value = entity.Id;
			cmd.Parameters[iCol++].Value = entity.Code;
			cmd.Parameters[iCol++].Value = entity.Name;
			// Kana, the one nullable column, goes through ToSqliteString. UpdateTime is written
			// via ToTimeStamp to match its TEXT column and DbType.String parameter.
			cmd.Parameters[iCol++].Value = entity.Kana.ToSqliteString();
			cmd.Parameters[iCol++].Value = entity.UpdateTime.ToTimeStamp();

		}

	}//end class
}//end namespace
