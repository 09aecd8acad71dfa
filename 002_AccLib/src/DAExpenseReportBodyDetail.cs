/*
 * Stores and loads expense report detail rows, each carrying both an ExpenseReportId and a BodyId,
 * in a SQLite table named ExpenseReportBodyDetail. Each public method opens a SqliteScope over the
 * caller's parentScope, makes sure the table exists, does its work, calls CommitIfNeed and
 * rethrows failures as PcaDAException. Insert gives new rows Ids after the table's current maximum
 * and fills a reused command through SetParameters, while Select rebuilds entities through
 * CreateEntity. Delete filters by ExpenseReportId rather than BodyId, so it clears all details of
 * a report at once, or every row for id 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using PCA.CloudLib;

namespace AccLib
{
    internal class DAExpenseReportBodyDetail
    {
        /// <summary>
        /// Insert the entities to ExpenseReportBodyDetail, numbering their ids after the current maximum.
        /// </summary>
        /// <param name="entities"></param>
        public int Insert(SqliteScope parentScope, System.Collections.Generic.IEnumerable<ExpenseReportBodyDetail> entities)
        {
            try
            {
                int insertedCount = 0;
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    // The table must exist before the MAX(Id) query below can run on a new
                    // database.
                    CreateTableIfNeed(scope);
                    String sql = "INSERT INTO [ExpenseReportBodyDetail] (Id, ExpenseReportId, BodyId, ExpenseDetailType, Value, OrderNumber) VALUES (@Id, @ExpenseReportId, @BodyId, @ExpenseDetailType, @Value, @OrderNumber)";
                    using (SqliteCommand cmd = scope.CreateCommand(sql))
                    {
                        // The six parameters are added in the same order SetParameters fills them
                        // by index; adding a column means changing both lists, the SQL and the
                        // table definition together.
                        cmd.Parameters.AddRange(new SqliteParameter[] { new SqliteParameter("@Id", DbType.Int32), new SqliteParameter("@ExpenseReportId", DbType.Int32), new SqliteParameter("@BodyId", DbType.Int32), new SqliteParameter("@ExpenseDetailType", DbType.String), new SqliteParameter("@Value", DbType.String), new SqliteParameter("@OrderNumber", DbType.Int32) });
                        // An empty table yields NULL, seen as DBNull.Value, so numbering starts at
                        // 1; with a current maximum of 12, two entities get Ids 13 and 14.
                        Object maxCounterObj = scope.ExecuteScalar("SELECT MAX(Id) FROM ExpenseReportBodyDetail");
                        int counter = 0;
                        if (maxCounterObj != DBNull.Value)
                        {
                            counter = System.Convert.ToInt32(maxCounterObj) + 1;
                        }
                        else
                        {
                            counter = 1;
                        }

                        // Each pass reuses the same command with fresh values; an empty sequence
                        // inserts nothing and returns 0 after still creating the table and calling
                        // CommitIfNeed.
                        foreach (ExpenseReportBodyDetail entity in entities)
                        {
                            // The caller's entities receive the assigned Ids, replacing any they
                            // had, so they can be matched to the stored rows afterwards.
                            entity.Id = counter++;
                            SetParameters(entity, cmd);
                            // ExecuteNonQuery returns the rows affected, so the sum counts rows
                            // actually inserted.
                            insertedCount += cmd.ExecuteNonQuery();
                        }
                    }
                    scope.CommitIfNeed();
                }
                return insertedCount;
            }
            catch (Exception ex)
            {
                // Keeps the message and the original as inner exception, so a PcaDAException from
                // CreateTableIfNeed ends up wrapped twice.
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Delete the ExpenseReportBodyDetail from SQLite database.
        /// </summary>
        /// <param name="targetId">The expense report's id; 0 deletes all rows.</param>
        public void Delete(SqliteScope parentScope, int targetId)
        {
            try
            {
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    //表が作られていなければ作る。
                    CreateTableIfNeed(scope);

                    //Body部を消す
                    String sql = "DELETE FROM ExpenseReportBodyDetail";
                    // A zero id leaves the statement unfiltered and deletes every detail row of
                    // every report.
                    if (0 != targetId)
                    {
                        sql += " WHERE ExpenseReportId = @ExpenseReportId";
                    }
                    using (SqliteCommand cmd = scope.CreateCommand(sql))
                    {
                        // The parameter is bound even without a WHERE clause, where the SQL never
                        // refers to it.
                        cmd.Parameters.AddRange(new SqliteParameter[] { new SqliteParameter("@ExpenseReportId", DbType.Int32) });

                        int cindex = 0;
                        cmd.Parameters[cindex++].Value = targetId;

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
        /// Reads columns by position in the order of the SELECT list in Select; ExpenseDetailType
        /// comes before Value because ExpenseReportTools.DetailValueToObject uses it to convert the
        /// stored text.
        /// </summary>
        private static ExpenseReportBodyDetail CreateEntity(SqliteDataReader reader)
        {
            ExpenseReportBodyDetail entity = new ExpenseReportBodyDetail();
            int cindex = 0;
            entity.Id = reader.GetInt32(cindex++);
            entity.ExpenseReportId = reader.GetInt32(cindex++);
            entity.BodyId = reader.GetInt32(cindex++);
            entity.ExpenseDetailType = reader.GetTrimmedString(cindex++);
            String valueTemp = reader.GetTrimmedString(cindex++);
            entity.Value = ExpenseReportTools.DetailValueToObject(entity.ExpenseDetailType, valueTemp);
            entity.OrderNumber = reader.GetInt32(cindex++);
            return entity;
        }

        /// <summary>
        /// Create the ExpenseReportBodyDetail table if not exists.
        /// </summary>
        /// <returns>true if successful.</returns>
        public Boolean CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                bool result;
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    // IF NOT EXISTS lets every method call this first without harm; an existing
                    // table keeps whatever schema it already has.
                    String sql = "CREATE TABLE IF NOT EXISTS [ExpenseReportBodyDetail] ([Id]  INTEGER NOT NULL, [ExpenseReportId]  INTEGER NOT NULL, [BodyId]  INTEGER NOT NULL, [ExpenseDetailType]  TEXT(20) NOT NULL, [Value]  TEXT(40) NOT NULL, [OrderNumber]  INTEGER NOT NULL, PRIMARY KEY (Id));";
                    scope.ExecuteNonQuery(sql, null);
                    scope.CommitIfNeed();
                    result = true;
                }

                // Returns true or throws; no path returns false.
                return result;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the matched ExpenseReportBodyDetail list.
        /// </summary>
        /// <param name="phraseAfterSelect"></param>
        public System.Collections.Generic.List<ExpenseReportBodyDetail> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);
                    List<ExpenseReportBodyDetail> tbody = new List<ExpenseReportBodyDetail>();

                    // phraseAfterSelect is appended after WHERE 1 = 1, so it should start with AND
                    // or a clause such as ORDER BY; a null phrase concatenates as empty and
                    // returns every row, and parameters is passed with it to ExecuteReader.
                    string sql = "SELECT Id, ExpenseReportId, BodyId, ExpenseDetailType, Value, OrderNumber FROM ExpenseReportBodyDetail WHERE 1 = 1 " + phraseAfterSelect;

                    using (SqliteDataReader reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            var target = CreateEntity(reader);
                            tbody.Add(target);
                        }
                    }
                    // No matching rows gives an empty list rather than null.
                    return tbody;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Set parameters to cmd.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="cmd"></param>
        private static void SetParameters(ExpenseReportBodyDetail entity, SqliteCommand cmd)
        {
            // Index order must match Insert: Id, ExpenseReportId, BodyId, ExpenseDetailType,
            // Value, OrderNumber.
            int cindex = 0;
            cmd.Parameters[cindex++].Value = entity.Id;
            cmd.Parameters[cindex++].Value = entity.ExpenseReportId;
            cmd.Parameters[cindex++].Value = entity.BodyId;
            cmd.Parameters[cindex++].Value = entity.ExpenseDetailType;
            // Value is written to a DbType.String parameter as the entity holds it; reading
            // converts it back through DetailValueToObject.
            cmd.Parameters[cindex++].Value = entity.Value;
            cmd.Parameters[cindex++].Value = entity.OrderNumber;
        }
    }
}
