/*
 * Maps AreaUser entities to and from an SQLite table of the same name. CreateTableIfNeed creates
 * the table and adds the two journal restriction columns to older tables. Insert, Update and
 * Delete call it first, so they work on a database that lacks the table. Every public method opens
 * its own SqliteScope on top of the caller's scope, calls CommitIfNeed after its work, and
 * rethrows any failure as PcaDAException. Reads go through CreateEntity and writes go through
 * SetParameters, and both rely on one fixed column order.
 */
using Mono.Data.Sqlite;
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace AccLib
{
    using System;
    using System.Collections.Generic;
    using Mono.Data.Sqlite;
    using PCA.CloudLib;

    public class DAAreaUser
    {
        #region テーブル生成
        /// <summary>
        /// Returns true on success and has no false path, because any failure comes out as
        /// PcaDAException instead.
        /// </summary>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    string sql;
                    
                    // Id is the primary key. On an existing table, IF NOT EXISTS makes this
                    // statement do nothing, so columns added later are handled by the checks
                    // below.
                    sql = 
                    @"CREATE TABLE IF NOT EXISTS [AreaUser] ([Id]  INTEGER NOT NULL, [UserId]  TEXT(90) NOT NULL, [NameCache]  TEXT(50) NOT NULL, [BuId]  INTEGER NOT NULL, [AlterRight]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL, [JournalRestrictionStartDate]  INTEGER NOT NULL, [JournalRestrictionEndDate]  INTEGER NOT NULL, PRIMARY KEY (Id));";
                    scope.ExecuteNonQuery(sql, null);
                    

                    var sb = new StringBuilder();
                    // Reading the live column list lets a table created before the journal
                    // restriction columns existed be upgraded in place.
                    var columns = scope.GetColumnNames("AreaUser");
                    
                    // DEFAULT 0 is needed because SQLite will not add a NOT NULL column without a
                    // default. Rows that already exist get 0 for both dates.
                    if (!columns.Contains("JournalRestrictionStartDate"))
                        sb.Append(@"ALTER TABLE [AreaUser] ADD COLUMN [JournalRestrictionStartDate]  INTEGER NOT NULL DEFAULT 0; ");
                    if (!columns.Contains("JournalRestrictionEndDate"))
                        sb.Append(@"ALTER TABLE [AreaUser] ADD COLUMN [JournalRestrictionEndDate]  INTEGER NOT NULL DEFAULT 0; ");

                    // Both ALTER statements run as one batch, and nothing runs when the table
                    // already has both columns.
                    if (sb.Length > 0)
                        scope.ExecuteNonQuery(sb.ToString(), null);

                    scope.CommitIfNeed();

                    return true;
                }
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region マージ
        /// <summary>
        /// Applies a diff in a fixed order: erase, then insert, then refresh the sync records. All
        /// three steps run under one scope built on the caller's scope.
        /// </summary>
        public void MergeDiff(SqliteScope parentScope, DiffResult<AreaUser> diffResult)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // 削除
                    if (diffResult.EraseCriteriaList.Count > 0)
                    {
                        using (var newScope = new SqliteScope(scope))
                        {
                            // The statement has no WHERE clause, so any non-empty
                            // EraseCriteriaList removes every AreaUser row before the new entities
                            // are inserted.
                            var sb = new StringBuilder(@"DELETE FROM AreaUser ");
                            
                            newScope.ExecuteNonQuery(sb.ToString(), null);

                            newScope.CommitIfNeed();
                        }
                    }

                    // 追加
                    if (diffResult.EntityList.Count > 0)
                    {
                        // Runs on the outer scope, because the inner delete scope has already been
                        // disposed at this point.
                        new DAAreaUser().Insert(scope, diffResult.EntityList);
                    }

                    // 同期情報更新
                    if (diffResult.SyncChangesList.Count > 0)
                    {
                        DASyncChanges daSyncChanges = new DASyncChanges();
                        // Existing sync records for each listed table name are deleted before the
                        // whole list is inserted. The inserted records then take the place of
                        // those removed for the same table names.
                        diffResult.SyncChangesList.ForEach(syncChanges =>
                        {
                            daSyncChanges.Delete(scope, syncChanges.TableName);
                        });
                        daSyncChanges.Insert(scope, diffResult.SyncChangesList);
                    }

                    scope.CommitIfNeed();
                }
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region 取得
        public List<AreaUser> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    var list = new List<AreaUser>();

                    // The column order here must stay in step with the positional reads in
                    // CreateEntity.
                    string sql =
                    @"SELECT Id, UserId, NameCache, BuId, AlterRight, UpdateTime, JournalRestrictionStartDate, JournalRestrictionEndDate FROM AreaUser WHERE 1 = 1 " + phraseAfterSelect;

                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            AreaUser entity = CreateEntity(reader);
                            list.Add(entity);
                        }
                    }

                    return list;
                }
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region エンティティ生成
        /// <summary>
        /// Reads columns by position 0 to 7, so it only works with readers whose column order
        /// matches the SELECT in Select.
        /// </summary>
        private static AreaUser CreateEntity(SqliteDataReader reader)
        {
            AreaUser entity = new AreaUser();

            int icolumn = 0;
            
            entity.Id = reader.GetInt32(icolumn++);
            entity.UserId = reader.GetTrimmedString(icolumn++);
            entity.NameCache = reader.GetTrimmedString(icolumn++);
            entity.BuId = reader.GetInt32(icolumn++);
            // The stored integer is narrowed to Int16 before the enum cast. For example, a stored
            // 1 becomes AlterRight value 1.
            entity.AlterRight = (AlterRight)(Int16)reader.GetInt32(icolumn++);
            entity.UpdateTime = reader.GetTimeStamp(icolumn++);
            // Both dates are stored as plain integers, so rows filled by the migration defaults
            // read back as (IntDate)0.
            entity.JournalRestrictionStartDate = (IntDate)reader.GetInt32(icolumn++);
            entity.JournalRestrictionEndDate = (IntDate)reader.GetInt32(icolumn++);

            return entity;
        }

        #endregion

        #region 追加
        /// <summary>
        /// Returns the total affected row count. An empty sequence inserts nothing and returns 0,
        /// though the table is still created.
        /// </summary>
        public int Insert(SqliteScope parentScope, IEnumerable<AreaUser> entities)
        {
            try
            {
                int rows = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);

                    string sql = "INSERT INTO [AreaUser] (Id, UserId, NameCache, BuId, AlterRight, UpdateTime, JournalRestrictionStartDate, JournalRestrictionEndDate) VALUES (@Id, @UserId, @NameCache, @BuId, @AlterRight, @UpdateTime, @JournalRestrictionStartDate, @JournalRestrictionEndDate)";

                    using (var cmd = scope.CreateCommand(sql))
                    {
                        // The order of these parameters must match the positions that
                        // SetParameters writes, with @Id first.
                        cmd.Parameters.AddRange(
                            new[]
                            {
                                new SqliteParameter("@Id", DbType.Int32),
                                new SqliteParameter("@UserId", DbType.String),
                                new SqliteParameter("@NameCache", DbType.String),
                                new SqliteParameter("@BuId", DbType.Int32),
                                new SqliteParameter("@AlterRight", DbType.Int32),
                                new SqliteParameter("@UpdateTime", DbType.String),
                                new SqliteParameter("@JournalRestrictionStartDate", DbType.Int32),
                                new SqliteParameter("@JournalRestrictionEndDate", DbType.Int32),
                            });

                        // One command is reused, and each entity overwrites the parameter values
                        // before it runs. A duplicate Id fails on the primary key, and the
                        // exception ends the loop through the catch.
                        foreach (var entity in entities)
                        {
                            SetParameters(entity, cmd);
                            rows += cmd.ExecuteNonQuery();
                        }
                    }

                    scope.CommitIfNeed();
                }

                return rows;
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region 削除

        public void Delete(SqliteScope parentScope, int targetId)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);

                    string sql = "DELETE FROM AreaUser";
                    
                    if(targetId != 0)
                    {
                        sql += " WHERE Id = @Id";
                    }

                    using (var cmd = scope.CreateCommand(sql))
                    {
                        cmd.Parameters.AddRange(new[]
                            {
                                new SqliteParameter("@Id", DbType.Int32)
                            });
                        int i = 0;
                        cmd.Parameters[i++].Value = targetId;

                        cmd.ExecuteNonQuery();
                    }
                    scope.CommitIfNeed();
                }
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region 更新

        /// <summary>
        /// Matches on Id and returns the affected row count. The count is 0 when no row has that
        /// Id, and no row is inserted in that case.
        /// </summary>
        public int Update(SqliteScope parentScope, AreaUser entity)
        {
            try
            {
                int rows = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);

                    string sql = "UPDATE [AreaUser] SET UserId = @UserId, NameCache = @NameCache, BuId = @BuId, AlterRight = @AlterRight, UpdateTime = @UpdateTime, JournalRestrictionStartDate = @JournalRestrictionStartDate, JournalRestrictionEndDate = @JournalRestrictionEndDate WHERE Id = @Id";

                    using (var cmd = scope.CreateCommand(sql))
                    {
                        // @Id is added first even though the SQL names it last, because
                        // SetParameters fills parameters by index, not by their order in the
                        // statement.
                        cmd.Parameters.AddRange(
                            new[]
                            {
                                new SqliteParameter("@Id", DbType.Int32),
                                new SqliteParameter("@UserId", DbType.String),
                                new SqliteParameter("@NameCache", DbType.String),
                                new SqliteParameter("@BuId", DbType.Int32),
                                new SqliteParameter("@AlterRight", DbType.Int32),
                                new SqliteParameter("@UpdateTime", DbType.String),
                                new SqliteParameter("@JournalRestrictionStartDate", DbType.Int32),
                                new SqliteParameter("@JournalRestrictionEndDate", DbType.Int32),
                            });

                        SetParameters(entity, cmd);
                        
                        rows += cmd.ExecuteNonQuery();
                    }

                    scope.CommitIfNeed();
                }

                return rows;
            }
            catch (Exception e)
            {
                throw new PcaDAException(e.Message, e);
            }
        }
        #endregion

        #region パラメータ設定
        /// <summary>
        /// Writes values by index into the eight parameters added by Insert or Update, in the same
        /// order as the table's columns.
        /// </summary>
        private static void SetParameters(AreaUser entity, SqliteCommand cmd)
        {
            int i = 0;
            cmd.Parameters[i++].Value = entity.Id;
            cmd.Parameters[i++].Value = entity.UserId;
            cmd.Parameters[i++].Value = entity.NameCache;
            cmd.Parameters[i++].Value = entity.BuId;
            // The enum is sent as Int32, matching the INTEGER column and the Int32 read in
            // CreateEntity.
            cmd.Parameters[i++].Value = Convert.ToInt32(entity.AlterRight);
            // UpdateTime is stored in the TEXT column through ToTimeStamp and read back with
            // GetTimeStamp in CreateEntity.
            cmd.Parameters[i++].Value = entity.UpdateTime.ToTimeStamp();
            cmd.Parameters[i++].Value = (int)entity.JournalRestrictionStartDate;
            cmd.Parameters[i++].Value = (int)entity.JournalRestrictionEndDate;
        }
        #endregion
    }
}
