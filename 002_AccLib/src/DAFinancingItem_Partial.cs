/*
 * Reads and writes the FinancingItem table (Id, UniqueItemType, UpdateTime) in SQLite. Each public
 * method opens a SqliteScope nested in the caller's, and any exception is rethrown as
 * PcaDAException. Insert, Delete and Update first call CreateTableIfNeed and end with
 * CommitIfNeed. CreateEntity reads columns by position and SetParameters binds parameters by
 * index, so both rely on the Id, UniqueItemType, UpdateTime order used in the SQL and parameter
 * lists. MergeDiff combines deletion by criteria, Insert and the DASyncChanges calls into a single
 * pass that applies a diff.
 */
using Mono.Data.Sqlite;
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AccLib
{
    public partial class DAFinancingItem
    {
        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless, which is why every write method can call
        /// this first. It returns true on success and throws otherwise.
        /// </summary>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    string phrase = "CREATE TABLE IF NOT EXISTS [FinancingItem] ([Id]  INTEGER NOT NULL, [UniqueItemType]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL, PRIMARY KEY (Id));";
                    scope.ExecuteNonQuery(phrase, null);
                    scope.CommitIfNeed();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        public List<FinancingItem> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    List<FinancingItem> results = new List<FinancingItem>();

                    string phrase = "SELECT Id, UniqueItemType, UpdateTime FROM FinancingItem WHERE 1 = 1 " + phraseAfterSelect;

                    using (var reader = scope.ExecuteReader(phrase, parameters))
                    {
                        while (reader.Read())
                        {
                            FinancingItem entity = CreateEntity(reader);
                            results.Add(entity);
                        }
                    }

                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Positions 0 to 2 follow the column order in Select's query. UniqueItemType is read as an
        /// int and narrowed to Int16 before the enum cast.
        /// </summary>
        private static FinancingItem CreateEntity(SqliteDataReader reader)
        {
            FinancingItem entity = new FinancingItem();

            int ordinal = 0;

            entity.Id = reader.GetInt32(ordinal++);
            entity.UniqueItemType = (FnUniqueItemType)(Int16)reader.GetInt32(ordinal++);
            entity.UpdateTime = reader.GetTimeStamp(ordinal++);

            return entity;
        }

        /// <summary>
        /// One command is prepared and reused: each entity rebinds the same three parameters and
        /// runs again. The result is the sum of rows inserted. An empty sequence returns 0, but the
        /// table is still created and CommitIfNeed still runs.
        /// </summary>
        public int Insert(SqliteScope parentScope, IEnumerable<FinancingItem> entities)
        {
            try
            {
                int resultCount = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "INSERT INTO [FinancingItem] (Id, UniqueItemType, UpdateTime) VALUES (@Id, @UniqueItemType, @UpdateTime)";

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // SetParameters fills these by index, so the order Id, UniqueItemType,
                        // UpdateTime must stay as it is.
                        cmd.Parameters.AddRange(new[] {
                                                        new SqliteParameter("@Id", DbType.Int32),
                                                        new SqliteParameter("@UniqueItemType", DbType.Int32),
                                                        new SqliteParameter("@UpdateTime", DbType.String),
                                                      });
                        foreach (var entity in entities)
                        {
                            SetParameters(entity, cmd);

                            resultCount += cmd.ExecuteNonQuery();
                        }
                    }

                    scope.CommitIfNeed();
                }

                return resultCount;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A targetId of 0 (default int) leaves out the WHERE clause and deletes every row. Any
        /// other value deletes only the row with that Id.
        /// </summary>
        public void Delete(SqliteScope parentScope, int targetId)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "DELETE FROM FinancingItem";

                    if (targetId != default(int))
                    {
                        phrase += " WHERE Id = @Id";
                    }

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // @Id is declared and bound even when the WHERE clause was left out and
                        // the SQL does not use it.
                        cmd.Parameters.AddRange(new[] {
                                                        new SqliteParameter("@Id", DbType.Int32),
                                                      });
                        int parameterIndex = 0;
                        cmd.Parameters[parameterIndex++].Value = targetId;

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
        /// Writes every column except Id onto the row matched by entity.Id. It returns the affected
        /// row count, which is 0 when no row has that Id.
        /// </summary>
        public int Update(SqliteScope parentScope, FinancingItem entity)
        {
            try
            {
                int result = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "UPDATE [FinancingItem] SET UniqueItemType = @UniqueItemType, UpdateTime = @UpdateTime WHERE Id = @Id";

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // Id is declared first even though @Id comes last in the SQL, because
                        // SetParameters assigns parameters by position in the Id, UniqueItemType,
                        // UpdateTime order.
                        cmd.Parameters.AddRange(new[] {
                                                        new SqliteParameter("@Id", DbType.Int32),
                                                        new SqliteParameter("@UniqueItemType", DbType.Int32),
                                                        new SqliteParameter("@UpdateTime", DbType.String),
                                                      });

                        SetParameters(entity, cmd);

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
        /// Applies a diff in three steps: delete rows matching the erase criteria, insert the new
        /// entities, then replace the sync-change records. Deleting first lets an entity whose row
        /// is being replaced be inserted again without clashing on the Id primary key. Each step is
        /// skipped when its list is empty.
        /// </summary>
        public void MergeDiff(SqliteScope parentScope, DiffResult<FinancingItem> diffResult)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // 1. 削除優先
                    if (diffResult.EraseCriteriaList.Count > 0)
                    {
                        using (var localScope = new SqliteScope(scope))
                        {
                            StringBuilder sb = new StringBuilder("DELETE FROM FinancingItem ");
                            // Each Criteria is SQL text that is inserted as is and joined with OR.
                            // For example, criteria "A" and "B" produce "DELETE FROM FinancingItem
                            // WHERE (A OR B)".
                            sb.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

                            localScope.ExecuteNonQuery(sb.ToString(), null);
                            localScope.CommitIfNeed();
                        }
                    }
                    // 2. 登録
                    if (diffResult.EntityList.Count > 0)
                    {
                        // Insert runs inside the outer scope, not localScope, and creates the
                        // table if it is missing.
                        new DAFinancingItem().Insert(scope, diffResult.EntityList);
                    }
                    // 3. 同期用テーブル操作
                    if (diffResult.SyncChangesList.Count > 0)
                    {
                        DASyncChanges da = new DASyncChanges();

                        // 削除
                        diffResult.SyncChangesList.ForEach(syncChanges =>
                        {
                            // Deletes the sync records once for each entry's TableName, repeating
                            // the call when names are duplicated. The whole list is then inserted,
                            // so each listed table's records are replaced rather than added to.
                            da.Delete(scope, syncChanges.TableName);
                        });

                        // 登録
                        da.Insert(scope, diffResult.SyncChangesList);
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
        /// Index 0, 1 and 2 must be Id, UniqueItemType and UpdateTime in the command's parameter
        /// list. The enum is stored as an int, and UpdateTime is written as text through
        /// ToTimeStamp.
        /// </summary>
        private static void SetParameters(FinancingItem entity, SqliteCommand cmd)
        {
            int parameterIndex = 0;

            cmd.Parameters[parameterIndex++].Value = entity.Id;
            cmd.Parameters[parameterIndex++].Value = Convert.ToInt32(entity.UniqueItemType);
            cmd.Parameters[parameterIndex++].Value = entity.UpdateTime.ToTimeStamp();
        }
    }
}
