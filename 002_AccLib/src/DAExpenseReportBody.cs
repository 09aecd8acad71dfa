/*
 * Stores and loads expense report body rows in a SQLite table named ExpenseReportBody. Each public
 * method opens a SqliteScope over the caller's parentScope, makes sure the table exists through
 * CreateTableIfNeed, does its work, calls CommitIfNeed, and rethrows any failure as PcaDAException
 * with the original as inner exception. Insert numbers new rows after the current maximum Id and
 * fills one reused command through SetParameters. Select turns each reader row back into an entity
 * through CreateEntity. Delete removes the rows of one report, or every row when given 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using PCA.CloudLib;

namespace AccLib
{
    internal class DAExpenseReportBody
    {
        /// <summary>
        /// Insert the entities to ExpenseReportBody, numbering their ids after the current maximum.
        /// </summary>
        /// <param name="entities"></param>
        public int Insert(SqliteScope parentScope, System.Collections.Generic.IEnumerable<ExpenseReportBody> entities)
        {
            try
            {
                int insertedCount = 0;
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    // Creating the table first keeps the MAX(Id) query below from failing on a new
                    // database.
                    CreateTableIfNeed(scope);
                    String sql = "INSERT INTO [ExpenseReportBody] (Id, ExpenseReportId, BodyType, Value, OrderNumber) VALUES (@Id, @ExpenseReportId, @BodyType, @Value, @OrderNumber)";
                    using (SqliteCommand cmd = scope.CreateCommand(sql))
                    {
                        // Parameters are added in the order SetParameters fills them by index, so
                        // the two must change together.
                        cmd.Parameters.AddRange(new SqliteParameter[] { new SqliteParameter("@Id", DbType.Int32), new SqliteParameter("@ExpenseReportId", DbType.Int32), new SqliteParameter("@BodyType", DbType.String), new SqliteParameter("@Value", DbType.String), new SqliteParameter("@OrderNumber", DbType.Int32) });
                        // MAX(Id) is NULL on an empty table, which arrives as DBNull.Value and
                        // starts numbering at 1; with a current maximum of 7, three entities get
                        // Ids 8, 9 and 10.
                        Object maxCounterObj = scope.ExecuteScalar("SELECT MAX(Id) FROM ExpenseReportBody");
                        int counter = 0;
                        if (maxCounterObj != DBNull.Value)
                        {
                            counter = System.Convert.ToInt32(maxCounterObj) + 1;
                        }
                        else
                        {
                            counter = 1;
                        }

                        // One command is reused for every entity, with only its parameter values
                        // changing; with no entities nothing is inserted and 0 is returned, though
                        // the table is still created and CommitIfNeed still called.
                        foreach (ExpenseReportBody entity in entities)
                        {
                            // Any Id already on the entity is overwritten, and the caller's
                            // objects carry the new Ids after the call.
                            entity.Id = counter++;
                            SetParameters(entity, cmd);
                            insertedCount += cmd.ExecuteNonQuery();
                        }
                    }
                    scope.CommitIfNeed();
                }
                return insertedCount;
            }
            catch (Exception ex)
            {
                // The message and original exception are kept, so a PcaDAException thrown by
                // CreateTableIfNeed is wrapped once more here.
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Delete the ExpenseReportBody from SQLite database.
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
                    String sql = "DELETE FROM ExpenseReportBody";
                    // Only a non-zero id adds the WHERE clause, so 0 deletes every body row of
                    // every report.
                    if (0 != targetId)
                    {
                        sql += " WHERE ExpenseReportId = @ExpenseReportId";
                    }
                    using (SqliteCommand cmd = scope.CreateCommand(sql))
                    {
                        // The parameter is added and set even when the SQL has no WHERE clause, in
                        // which case its value goes unused.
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
        /// Columns are read by position, so their order must match the SELECT list in Select;
        /// BodyType is read before Value because ExpenseReportTools.BodyValueToObject needs it to
        /// turn the stored text into the entity's value.
        /// </summary>
        private static ExpenseReportBody CreateEntity(SqliteDataReader reader)
        {
            ExpenseReportBody entity = new ExpenseReportBody();
            int cindex = 0;
            entity.Id = reader.GetInt32(cindex++);
            entity.ExpenseReportId = reader.GetInt32(cindex++);
            entity.BodyType = reader.GetTrimmedString(cindex++);
            String valueTemp = reader.GetTrimmedString(cindex++);
            entity.Value = ExpenseReportTools.BodyValueToObject(entity.BodyType, valueTemp);
            entity.OrderNumber = reader.GetInt32(cindex++);
            return entity;
        }

        /// <summary>
        /// Create the ExpenseReportBody table if not exists.
        /// </summary>
        /// <returns>true if successful.</returns>
        public Boolean CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                bool result;
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    // IF NOT EXISTS makes the call harmless to repeat, which is why every other
                    // method calls it first; an existing table keeps its schema.
                    String sql = "CREATE TABLE IF NOT EXISTS [ExpenseReportBody] ([Id]  INTEGER PRIMARY KEY NOT NULL, [ExpenseReportId]  INTEGER NOT NULL, [BodyType]  TEXT(20) NOT NULL, [Value]  TEXT(40) NOT NULL, [OrderNumber]  INTEGER NOT NULL);";
                    scope.ExecuteNonQuery(sql, null);
                    scope.CommitIfNeed();
                    result = true;
                }

                // No path returns false: success returns true and any error throws.
                return result;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the matched ExpenseReportBody list.
        /// </summary>
        /// <param name="phraseAfterSelect"></param>
        public System.Collections.Generic.List<ExpenseReportBody> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (SqliteScope scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);
                    List<ExpenseReportBody> tbody = new List<ExpenseReportBody>();

                    // phraseAfterSelect follows WHERE 1 = 1, so it should begin with AND or a
                    // clause such as ORDER BY; null concatenates as empty and returns every row,
                    // and parameters goes with it to ExecuteReader.
                    string sql = "SELECT Id, ExpenseReportId, BodyType, Value, OrderNumber FROM ExpenseReportBody WHERE 1 = 1 " + phraseAfterSelect;

                    using (SqliteDataReader reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            var target = CreateEntity(reader);
                            tbody.Add(target);
                        }
                    }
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
        private static void SetParameters(ExpenseReportBody entity, SqliteCommand cmd)
        {
            // Fills by index in the order Insert added them: Id, ExpenseReportId, BodyType, Value,
            // OrderNumber.
            int cindex = 0;
            cmd.Parameters[cindex++].Value = entity.Id;
            cmd.Parameters[cindex++].Value = entity.ExpenseReportId;
            cmd.Parameters[cindex++].Value = entity.BodyType;
            // Value goes into a DbType.String parameter as the entity holds it; CreateEntity turns
            // the stored text back through BodyValueToObject.
            cmd.Parameters[cindex++].Value = entity.Value;
            cmd.Parameters[cindex++].Value = entity.OrderNumber;
        }
    }
}
