/*
 * Reads and writes the MasterLock SQLite table, whose rows carry an AreaUserId, an optional
 * LockKmkId and LockBuId, a LockType and an UpdateTime. Each method works in a nested SqliteScope
 * on the caller's scope, and Insert, Update and Delete call CreateTableIfNeed first. CreateEntity
 * and SetParameters share the column order AreaUserId, LockKmkId, LockBuId, LockType, UpdateTime
 * with the SELECT and parameter lists. SelectForSystemUserId first resolves a user id to an
 * AreaUser row through DAAreaUser and then reads the locks for that row. MergeDiff clears the
 * table when the diff has erase criteria, then inserts its entities and replaces sync-change
 * records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// Holds no fields, so MergeDiff can use a new instance for its insert with the same effect.
	/// </summary>
	public class DAMasterLock
	{
		// Delete
		#region Delete

		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					string whereKeysSql = "DELETE FROM MasterLock";
					// The table has no key on AreaUserId, so a non-zero targetId deletes every row
					// with that AreaUserId, and 0 leaves no WHERE clause and deletes all rows.
					if (targetId != 0)
					{
						whereKeysSql += " WHERE AreaUserId = @AreaUserId";
					}
					using (SqliteCommand cmd = scope.CreateCommand(whereKeysSql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@AreaUserId", System.Data.DbType.Int32),//				[AreaUserId]
                        });
						int i = 0;
						cmd.Parameters[i++].Value = targetId; //[AreaUserId]
						cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed(); // トランザクション実行
				}
			}
			catch (Exception ex)
			{
				// The original exception is kept as the inner exception of the TormetoDAException
				// thrown here.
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
		public int Update(SqliteScope parentScope, MasterLock entity)
		{
			try
			{
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//UPDATE 文                                
					//                                [AreaUserId]				"INTEGER NOT NULL, "
					//                                [LockKmkId]				"INTEGER, "
					//                                [LockBuId]				"INTEGER, "
					//                                [LockType]				"INTEGER NOT NULL, "
					//                                [UpdateTime]				"TEXT NOT NULL, "
					//                                
					string sql = @"UPDATE [MasterLock] SET AreaUserId = @AreaUserId, LockKmkId = @LockKmkId, LockBuId = @LockBuId, LockType = @LockType, UpdateTime = @UpdateTime WHERE AreaUserId = @AreaUserId";
					using (var cmd = scope.CreateCommand(sql))
					{

						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@AreaUserId", System.Data.DbType.Int32),//				[AreaUserId]
                            new SqliteParameter("@LockKmkId", System.Data.DbType.Int32),//				[LockKmkId]
                            new SqliteParameter("@LockBuId", System.Data.DbType.Int32),//				[LockBuId]
                            new SqliteParameter("@LockType", System.Data.DbType.Int32),//				[LockType]
                            new SqliteParameter("@UpdateTime", System.Data.DbType.DateTime),//				[UpdateTime]
                        });
						SetParameters(entity, cmd);
						// Can add more than 1 when several rows share the AreaUserId, and adds 0
						// when none match.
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

		public void MergeDiff(SqliteScope parentScope, DiffResult<MasterLock> diffResult)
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

							// Only the count of EraseCriteriaList is checked; the statement has no
							// WHERE clause, so every MasterLock row is removed before the diff's
							// entities are inserted.
							var whereSqlBuilder = new StringBuilder(@"DELETE FROM MasterLock ");
							childScope.ExecuteNonQuery(whereSqlBuilder.ToString(), null);
							childScope.CommitIfNeed();
						}
					}

					// Insert creates the table if needed, so this step does not depend on the
					// erase step having run.
					if (diffResult.EntityList.Count > 0) new DAMasterLock().Insert(scope, diffResult.EntityList);

					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						// Records under each sync-change TableName are deleted first, then the
						// whole list is inserted, so they are replaced rather than added alongside
						// older ones.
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

		/// <summary>
		///  SelectForSystemUserId
		/// </summary>
		public List<MasterLock> SelectForSystemUserId(SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					// Finds AreaUser rows whose UserId equals systemUserId; with none the result
					// is an empty list and MasterLock is never queried.
					var areaUsers = new DAAreaUser().Select(scope, "AND UserId = @UserId", new { UserId = systemUserId });
					if (areaUsers.Count == 0)
					{
						return new List<MasterLock>();
					}
					var entities = new List<MasterLock>();

					// Only the first match's Id is used, written into the SQL as a number;
					// phraseAfterSelect follows directly, so it should begin with AND or ORDER BY.
					// Example: Id 12 and phrase "ORDER BY LockType" give "... WHERE AreaUserId =
					// 12 ORDER BY LockType". parameters bind only placeholders in that phrase.
					string sql = String.Format(@"SELECT AreaUserId, LockKmkId, LockBuId, LockType, UpdateTime FROM MasterLock WHERE AreaUserId = {0} ", areaUsers[0].Id) + phraseAfterSelect;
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


		//CreateTableIfNeed
		#region CreateTableIfNeed

		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					// No primary key is declared, so several rows may share an AreaUserId;
					// LockKmkId and LockBuId are the only nullable columns.
					string sql = @"CREATE TABLE IF NOT EXISTS [MasterLock] (" +
								  @"[AreaUserId]  INTEGER NOT NULL, " +
								  @"[LockKmkId]  INTEGER, " +
								  @"[LockBuId]  INTEGER, " +
								  @"[LockType]  INTEGER NOT NULL, " +
								  @"[UpdateTime]  TEXT NOT NULL);";
					scope.ExecuteNonQuery(sql, null);
					scope.CommitIfNeed();
					// Returns true on success; any failure throws, so false is never returned.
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
		/// Select(cacheScope.SqlScope, "ORDER BY AreaUserId DESC");
		///  </summary>
		public List<MasterLock> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (SqliteScope scope = new SqliteScope(parentScope))
				{
					var entities = new List<MasterLock>();

					// A null phraseAfterSelect concatenates as empty and returns every row; this
					// method does not create the table first.
					string sql = "SELECT AreaUserId, LockKmkId, LockBuId, LockType, UpdateTime FROM MasterLock WHERE 1 = 1 " + phraseAfterSelect;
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

		private static MasterLock CreateEntity(SqliteDataReader reader)
		{
			var entity = new MasterLock();
			int i = 0;
			// Indexes 0 to 4 follow the SELECT lists in Select and SelectForSystemUserId, so a
			// reordered column list must be mirrored here.
			entity.AreaUserId = reader.GetInt32(i++);
			// The nullable columns use the two-argument GetInt32 with 0, paired with
			// ToSqliteNullableInt in SetParameters.
			entity.LockKmkId = reader.GetInt32(i++, 0);
			entity.LockBuId = reader.GetInt32(i++, 0);
			// LockType is stored as the enum's integer value and cast back here.
			entity.LockType = (PCA.CloudLib.MasterLockType)reader.GetInt32(i++);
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
		public int Insert(SqliteScope parentScope, IEnumerable<MasterLock> entities)
		{
			try
			{
				// An empty collection runs no INSERT and returns 0; each executed row adds its
				// affected count.
				int count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					//                              [AreaUserId]				"INTEGER NOT NULL, "
					//                              [LockKmkId]		"INTEGER, "
					//                              [LockBuId]		"INTEGER, "
					//                              [LockType]		"INTEGER NOT NULL, "
					//                              [UpdateTime]		"TEXT NOT NULL, "
					string sql = @"INSERT INTO [MasterLock] (AreaUserId, LockKmkId, LockBuId, LockType, UpdateTime) VALUES (@AreaUserId, @LockKmkId, @LockBuId, @LockType, @UpdateTime)";

					using (var cmd = scope.CreateCommand(sql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
                            new SqliteParameter("@AreaUserId", System.Data.DbType.Int32),//				[AreaUserId]
                            new SqliteParameter("@LockKmkId", System.Data.DbType.Int32),//				[LockKmkId]
                            new SqliteParameter("@LockBuId", System.Data.DbType.Int32),//				[LockBuId]
                            new SqliteParameter("@LockType", System.Data.DbType.Int32),//				[LockType]
                            new SqliteParameter("@UpdateTime", System.Data.DbType.DateTime),//				[UpdateTime]
                        });
						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// One command is reused for every entity; if a row fails, the
							// exception skips the CommitIfNeed below.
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

		//SetParameters
		#region SetParameters
		private static void SetParameters(MasterLock entity, SqliteCommand cmd)
		{
			int i = 0;
			// Indexes follow the AddRange order in Insert and Update: AreaUserId, LockKmkId,
			// LockBuId, LockType, UpdateTime.
			cmd.Parameters[i++].Value = entity.AreaUserId; //		[AreaUserId]
			cmd.Parameters[i++].Value = entity.LockKmkId.ToSqliteNullableInt(); //		[LockKmkId]
			cmd.Parameters[i++].Value = entity.LockBuId.ToSqliteNullableInt(); //		[LockBuId]
			// Convert.ToInt32 turns the enum into the integer that CreateEntity casts back to
			// MasterLockType.
			cmd.Parameters[i++].Value = Convert.ToInt32(entity.LockType); //		[LockType]
			cmd.Parameters[i++].Value = entity.UpdateTime.ToTimeStamp(); //		[UpdateTime]
		}
		#endregion
	}
}
