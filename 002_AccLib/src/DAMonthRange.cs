/*
 * Reads and writes the MonthRange SQLite table, where each row keyed by Id holds a Month, a
 * FromDate and ToDate stored as integers, a State flag and an OrderNumber. Each method runs in a
 * nested SqliteScope on the caller's scope, and Insert, Update and Delete call CreateTableIfNeed
 * first so the table exists. The column order Id, Month, FromDate, ToDate, State, OrderNumber is
 * shared by the SELECT list read in CreateEntity and by the parameter lists that SetParameters
 * fills by position. MergeDiff applies a DiffResult by deleting rows matching its criteria,
 * inserting its entities and replacing the sync-change records.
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
	/// Holds no fields, so MergeDiff can use a new instance for its insert with the same effect.
	/// </summary>
	public class DAMonthRange
	{
		//CreateTableIfNeed
		#region CreateTableIfNeed

		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					// Id is the primary key, so a duplicate Id fails on insert; ToDate is the only
					// column allowed to be NULL.
					string sql = @"CREATE TABLE IF NOT EXISTS [MonthRange] (" +
								  @"[Id]  INTEGER NOT NULL, " +
								  @"[Month]  INTEGER NOT NULL, " +
								  @"[FromDate]  INTEGER NOT NULL, " +
								  @"[ToDate]  INTEGER, " +
								  @"[State]  INTEGER NOT NULL, " +
								  @"[OrderNumber]  INTEGER NOT NULL, " +
								  @"PRIMARY KEY (Id));";
					scope.ExecuteNonQuery(sql, null);
					scope.CommitIfNeed();
					// Returns true on success; a failure throws, so false is never returned.
					return true;
				}
			}
			catch (Exception ex)
			{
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
		public List<MonthRange> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					var entities = new List<MonthRange>();

					// phraseAfterSelect is appended raw after the always-true WHERE 1 = 1, so it
					// can add AND conditions or an ORDER BY; null selects every row. The table is
					// not created here, so it must already exist.
					string sql = "SELECT Id, Month, FromDate, ToDate, State, OrderNumber FROM MonthRange WHERE 1 = 1 " + phraseAfterSelect;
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

		private static MonthRange CreateEntity(SqliteDataReader reader)
		{
			var entity = new MonthRange();
			int i = 0;
			// Indexes 0 to 5 follow the SELECT list order in Select, so a change to one must be
			// mirrored in the other.
			entity.Id = reader.GetInt32(i++);
			entity.Month = reader.GetInt32(i++);
			// The stored integers are cast to IntDate, the reverse of the int casts in
			// SetParameters.
			entity.FromDate = (IntDate)reader.GetInt32(i++);
			entity.ToDate = (IntDate)reader.GetInt32(i++);
			// State is written as 1 or 0 by SetParameters, so 1 reads back as true and 0 as false.
			Boolean state = reader.GetBoolean(i++);
			entity.State = state;
			entity.OrderNumber = reader.GetInt32(i++);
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
		public int Insert(SqliteScope parentScope, IEnumerable<MonthRange> entities)
		{
			try
			{
				// An empty collection runs no INSERT and returns 0, though the table is still
				// created.
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//                              [Id]				"INTEGER NOT NULL, "
					//                              [Month]				"INTEGER NOT NULL, "
					//                              [FromDate]				"INTEGER NOT NULL, "
					//                              [ToDate]				"INTEGER, "
					//                              [State]				"INTEGER NOT NULL, "
					//                              [OrderNumber]				"INTEGER NOT NULL, "
					//                              PRIMARY KEY (Id)
					string sql = @"INSERT INTO [MonthRange] (Id, Month, FromDate, ToDate, State, OrderNumber) VALUES (@Id, @Month, @FromDate, @ToDate, @State, @OrderNumber)";

					using (var cmd = scope.CreateCommand(sql))
					{
						// This order is the index order SetParameters writes to; State is sent as
						// Int32 because the flag is stored as 1 or 0.
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                            new SqliteParameter("@Month", System.Data.DbType.Int32),//				[Month]
                            new SqliteParameter("@FromDate", System.Data.DbType.Int32),//				[FromDate]
                            new SqliteParameter("@ToDate", System.Data.DbType.Int32),//				[ToDate]
                            new SqliteParameter("@State", System.Data.DbType.Int32),//				[State]
                            new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),//				[OrderNumber]
                        });
						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// One command is reused for every entity; a failing row, such as a
							// duplicate Id, skips the CommitIfNeed below.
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
					string whereKeysSql = "DELETE FROM MonthRange";
					// A targetId of 0 leaves no WHERE clause and removes every row; Delete(scope,
					// 4) removes only the row with Id 4.
					if (targetId != 0)
					{
						whereKeysSql += " WHERE Id = @Id";
					}
					using (SqliteCommand cmd = scope.CreateCommand(whereKeysSql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                        });
						int i = 0;
						// Set even when the statement has no @Id placeholder.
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
		public int Update(SqliteScope parentScope, MonthRange entity)
		{
			try
			{
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//UPDATE 文                                
					//                                [Id]				"INTEGER NOT NULL, "
					//                                [Month]				"INTEGER NOT NULL, "
					//                                [FromDate]				"INTEGER NOT NULL, "
					//                                [ToDate]				"INTEGER, "
					//                                [State]				"INTEGER NOT NULL, "
					//                                [OrderNumber]				"INTEGER NOT NULL, "
					//                                PRIMARY KEY (Id)
					string sql = @"UPDATE [MonthRange] SET Month = @Month, FromDate = @FromDate, ToDate = @ToDate, State = @State, OrderNumber = @OrderNumber WHERE Id = @Id";
					using (var cmd = scope.CreateCommand(sql))
					{

						// Id is added first although the SQL names it last, because SetParameters
						// fills by position and the names bind the values.
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@Id", System.Data.DbType.Int32),//				[Id]
                            new SqliteParameter("@Month", System.Data.DbType.Int32),//				[Month]
                            new SqliteParameter("@FromDate", System.Data.DbType.Int32),//				[FromDate]
                            new SqliteParameter("@ToDate", System.Data.DbType.Int32),//				[ToDate]
                            new SqliteParameter("@State", System.Data.DbType.Int32),//				[State]
                            new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),//				[OrderNumber]
                        });
						SetParameters(entity, cmd);
						// Adds 1 when a row with entity.Id exists and 0 otherwise, since Id is the
						// primary key.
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

		public void MergeDiff(SqliteScope parentScope, DiffResult<MonthRange> diffResult)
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
							var whereSqlBuilder = new StringBuilder(@"DELETE FROM MonthRange ");
							// Criteria "Month = 4" and "Month = 5" give "DELETE FROM MonthRange
							// WHERE (Month = 4 OR Month = 5)"; this runs before Insert creates the
							// table, so the table must already exist.
							whereSqlBuilder.AppendFormat(@"WHERE ({0})", string.Join(@" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							childScope.ExecuteNonQuery(whereSqlBuilder.ToString(), null);
							childScope.CommitIfNeed();
						}
					}

					// Runs after the erase, so deleted rows can be replaced by the diff's entities
					// in the same scope.
					if (diffResult.EntityList.Count > 0) new DAMonthRange().Insert(scope, diffResult.EntityList);

					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						// Records under each sync-change TableName are deleted before the whole
						// list is inserted, replacing rather than adding to them.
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
		private static void SetParameters(MonthRange entity, SqliteCommand cmd)
		{
			int i = 0;
			// Indexes follow the AddRange order in Insert and Update: Id, Month, FromDate, ToDate,
			// State, OrderNumber.
			cmd.Parameters[i++].Value = entity.Id; //		[Id]
			cmd.Parameters[i++].Value = entity.Month; //		[Month]
			cmd.Parameters[i++].Value = (int)entity.FromDate; //		[FromDate]
			cmd.Parameters[i++].Value = (int)entity.ToDate; //		[ToDate]
			// Example: State true is stored as 1, false as 0.
			cmd.Parameters[i++].Value = entity.State == true ? 1 : 0; //		[State]
			cmd.Parameters[i++].Value = entity.OrderNumber; //		[OrderNumber]
		}
		#endregion
	}
}
