/*
 * Reads and writes the KmkAttribute SQLite table, mapping each row to a KmkAttribute entity with
 * Id, LinkNumber, GroupType, Pattern and UpdateTime. Each public method opens a nested SqliteScope
 * on the caller's scope, and Insert, Update and Delete call CreateTableIfNeed first so the table
 * exists before they touch it. Three places share one column order and must stay in step: the
 * SELECT list read by CreateEntity, and the parameter lists built in Insert and Update that
 * SetParameters fills by position. MergeDiff applies a DiffResult by deleting matching rows,
 * inserting new entities and then replacing the sync-change records for the affected tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// Holds no fields, so every instance behaves the same; MergeDiff creates a fresh one for its
	/// insert and gets the same result as using this one.
	/// </summary>
	public class DAKmkAttribute
	{
		//CreateTableIfNeed
		#region CreateTableIfNeed

		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					// IF NOT EXISTS lets this run on every write call without error once the table
					// exists; Id is the primary key, so inserting an Id already present fails with
					// a constraint error.
					string sql = "CREATE TABLE IF NOT EXISTS [KmkAttribute] ([Id]  INTEGER PRIMARY KEY NOT NULL, [LinkNumber]  INTEGER NOT NULL, [GroupType]  INTEGER NOT NULL, [Pattern]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL);";
					scope.ExecuteNonQuery(sql, null);
					scope.CommitIfNeed();
					// Returns true on every successful path; a failure throws instead, so false is
					// never returned.
					return true;
				}
			}
			catch (Exception ex)
			{
				// Every catch in this class wraps the failure with its message and the original as
				// inner exception, so a failure inside a nested call such as CreateTableIfNeed
				// arrives wrapped twice.
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#endregion

		// Select
		#region SelectAll
		///  <summary>
		/// SELECT文の取得
		///  EXAMPLE:
		/// Select(cacheScope.SqlScope, "ORDER BY Id DESC");
		///  </summary>
		public List<KmkAttribute> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					var entities = new List<KmkAttribute>();

					// phraseAfterSelect is appended as raw SQL after the always-true WHERE 1 = 1,
					// so it may start with AND conditions or an ORDER BY; a null phrase
					// concatenates as empty and selects every row. Example: "AND Pattern = @P
					// ORDER BY Id" with parameters new { P = 2 }. This method does not create the
					// table, so it requires the table to exist.
					string sql = "SELECT Id, LinkNumber, GroupType, Pattern, UpdateTime FROM KmkAttribute WHERE 1 = 1 " + phraseAfterSelect;
					using (var reader = scope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							var entity = CreateEntity(reader);
							entities.Add(entity);
						}
					}
					return entities;
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#endregion

		// CreateEntity
		#region CreateEntity

		private static KmkAttribute CreateEntity(SqliteDataReader reader)
		{
			// Columns are read by position, so indexes 0 to 4 must follow the SELECT list order in
			// Select; GroupType is read as a 64-bit value, matching the Int64 parameter type used
			// when writing it.
			var entity = new KmkAttribute();
			int i = 0;
			entity.Id = reader.GetInt32(i++);
			entity.LinkNumber = reader.GetInt32(i++);
			entity.GroupType = reader.GetInt64(i++);
			entity.Pattern = reader.GetInt32(i++);
			// UpdateTime is written as text through ToTimeStamp in SetParameters and read back
			// here through GetTimeStamp.
			entity.UpdateTime = reader.GetTimeStamp(i++);
			return entity;
		}

		#endregion

		// Entity の Insert処理
		#region Insert

		/// <summary>
		/// エンティティの Insert処理
		/// </summary>
		/// <param name="parentScope">親となる SqliteScope</param>
		/// <param name="entities">エンティティのコレクション</param>
		/// <returns>挿入されたエンティティの数（注意：挿入対象が0の場合は0が返ります）</returns>
		public int Insert(SqliteScope parentScope, IEnumerable<KmkAttribute> entities)
		{
			try
			{
				// Sums the affected-row counts of each insert; an empty collection runs no INSERT
				// and returns 0, though the table is still created.
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//                              [Id]				"INTEGER PRIMARY KEY NOT NULL, "
					//                              [LinkNumber]		"INTEGER NOT NULL, "
					//                              [GroupType]		"INTEGER NOT NULL, "
					//                              [Pattern]		"INTEGER NOT NULL, "
					//                              [UpdateTime]		"TEXT NOT NULL"
					string sql = @"INSERT INTO [KmkAttribute] (Id, LinkNumber, GroupType, Pattern, UpdateTime) VALUES (@Id, @LinkNumber, @GroupType, @Pattern, @UpdateTime)";

					using (var cmd = scope.CreateCommand(sql))
					{
						// One command is prepared and reused for every entity, only its values
						// change; this list order is the index order SetParameters writes to.
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                            new SqliteParameter("@LinkNumber", System.Data.DbType.Int32),//				[LinkNumber]
                            new SqliteParameter("@GroupType", System.Data.DbType.Int64),//				[GroupType]
                            new SqliteParameter("@Pattern", System.Data.DbType.Int32),//				[Pattern]
                            new SqliteParameter("@UpdateTime", System.Data.DbType.DateTime),//				[UpdateTime]
                        });
						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// If an entity fails, for example with a duplicate Id, the exception
							// leaves the loop and the CommitIfNeed below is not reached for this
							// scope.
							count += cmd.ExecuteNonQuery();
						}
					}
					scope.CommitIfNeed(); // トランザクション実行
				}
				return count;
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#endregion

		//Delete
		#region Delete

		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					string whereKeysSql = "DELETE FROM KmkAttribute";
					// A targetId of 0 leaves the statement without a WHERE clause and removes
					// every row; Delete(scope, 5) runs "DELETE FROM KmkAttribute WHERE Id = @Id"
					// with @Id set to 5.
					if (targetId != 0)
					{
						whereKeysSql += " WHERE Id = @Id";
					}
					using (SqliteCommand cmd = scope.CreateCommand(whereKeysSql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                        });
						// The parameter is added and set even when the statement has no @Id
						// placeholder.
						int i = 0;
						cmd.Parameters[i++].Value = targetId; //[Id]
						cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed(); // トランザクション実行
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#endregion

		//Update
		#region Update
		/// <summary>
		/// エンティティの Update処理
		/// </summary>
		/// <param name="parentScope">親となる SqliteScope</param>
		/// <param name="entity">エンティティ</param>
		/// <returns>更新されたエンティティの数</returns>
		public int Update(SqliteScope parentScope, KmkAttribute entity)
		{
			try
			{
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//UPDATE 文                                
					//                                [Id]				"INTEGER NOT NULL, "
					//                                [LinkNumber]		"INTEGER NOT NULL, "
					//                                [GroupType]		"INTEGER NOT NULL, "
					//                                [Pattern]		"INTEGER NOT NULL, "
					//                                [UpdateTime]		"TEXT NOT NULL"
					string sql = @"UPDATE [KmkAttribute] SET LinkNumber = @LinkNumber, GroupType = @GroupType, Pattern = @Pattern, UpdateTime = @UpdateTime WHERE Id = @Id";
					using (var cmd = scope.CreateCommand(sql))
					{

						// Id is added first although the SQL names it last, because SetParameters
						// fills by position and the parameter names bind the values to the
						// statement.
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                            new SqliteParameter("@LinkNumber", System.Data.DbType.Int32),//				[LinkNumber]
                            new SqliteParameter("@GroupType", System.Data.DbType.Int64),//				[GroupType]
                            new SqliteParameter("@Pattern", System.Data.DbType.Int32),//				[Pattern]
                            new SqliteParameter("@UpdateTime", System.Data.DbType.DateTime),//				[UpdateTime]
                        });
						SetParameters(entity, cmd);
						// Because Id is the primary key, this adds 0 when no row has entity.Id and
						// 1 otherwise.
						count += cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed(); // トランザクション実行
				}
				return count;
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}
		#endregion

		// MergeDiff (Diff保守)
		#region MergeDiff

		public void MergeDiff(SqliteScope parentScope, DiffResult<KmkAttribute> diffResult)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{

					// SyncLocalLogから消す場合
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						using (var childScope = new SqliteScope(scope))
						{

							//OR句はかっこで囲ってあげる
							var whereSqlBuilder = new StringBuilder(@"DELETE FROM KmkAttribute ");
							// Each criterion is a raw SQL fragment joined with OR; criteria "Id =
							// 3" and "Id = 7" give "DELETE FROM KmkAttribute WHERE (Id = 3 OR Id =
							// 7)". This step runs before Insert creates the table, so it requires
							// the table to exist.
							whereSqlBuilder.AppendFormat(@"WHERE ({0})", string.Join(@" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							childScope.ExecuteNonQuery(whereSqlBuilder.ToString(), null);
							childScope.CommitIfNeed();
						}
					}

					// Runs after the erase, so rows just deleted by criteria can be replaced by
					// the diff's entities in the same scope.
					if (diffResult.EntityList.Count > 0) new DAKmkAttribute().Insert(scope, diffResult.EntityList);

					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						// For each sync-change entry, the records stored under its TableName are
						// deleted before the whole list is inserted, so these records are replaced
						// rather than added alongside old ones.
						diffResult.SyncChangesList.ForEach(syncChanges =>
						{
							daSyncChanges.Delete(scope, syncChanges.TableName);
						});
						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
					}
					scope.CommitIfNeed(); // トランザクション実行
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#endregion

		//SetParameters
		#region SetParameters
		private static void SetParameters(KmkAttribute entity, SqliteCommand cmd)
		{
			// Indexes follow the AddRange order in Insert and Update: Id, LinkNumber, GroupType,
			// Pattern, UpdateTime.
			int i = 0;
			cmd.Parameters[i++].Value = entity.Id; //		[Id]
			cmd.Parameters[i++].Value = entity.LinkNumber; //		[LinkNumber]
			cmd.Parameters[i++].Value = entity.GroupType; //		[GroupType]
			cmd.Parameters[i++].Value = entity.Pattern; //		[Pattern]
			cmd.Parameters[i++].Value = entity.UpdateTime.ToTimeStamp(); //		[UpdateTime]
		}
		#endregion
	}
}
