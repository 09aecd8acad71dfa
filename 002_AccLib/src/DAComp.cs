/*
 * Reads and writes the Comp table in SQLite, keeps its schema current and applies incoming diffs
 * after a data version check. CreateTableIfNeed creates the table and adds the SDODataVersion and
 * JournalLockJournalClass columns when an existing table lacks them. Insert, Delete and Update
 * call it before their SQL; Select and MergeDiff do not call it directly. Select maps rows through
 * CreateEntity, while Insert and Update fill a 17-parameter command through SetParameters by
 * position. Each public method wraps exceptions in TormetoDAException and reaches CommitIfNeed
 * only after success, and MergeDiff checks the SDO data version before it erases, inserts and
 * replaces SyncChanges.
 */
using Mono.Data.Sqlite;
using TORMETO.CloudLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace AccLib
{
    /// <summary>
    /// Comp クラスの DA です。
    /// </summary>
    public class DAComp
    {
        /// <summary>
        /// テーブル作成
        /// </summary>
        /// <param name="parentScope"></param>
        /// <returns></returns>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                using (var datasource = new SqliteScope(parentScope))
                {
                    // The full current column list is used for a new database. For an existing
                    // table IF NOT EXISTS does nothing, which is why the ALTER steps follow.
                    // KoyomiMode, SDODataVersion and JournalLockJournalClass are the only nullable
                    // columns.
                    var sql = "CREATE TABLE IF NOT EXISTS [Comp] ([Id]  INTEGER NOT NULL, "
                        + "[StartDate]  INTEGER NOT NULL, "
                        + "[EndDate]  INTEGER NOT NULL, "
                        + "[KoyomiMode]  INTEGER, "
                        + "[BuManageMode]  INTEGER NOT NULL, "
                        + "[JournalNumberMode]  INTEGER NOT NULL, "
                        + "[JournalNumberCheckMode]  INTEGER NOT NULL, "
                        + "[JournalLockDate]  INTEGER NOT NULL, "
                        + "[JournalApprovalMode]  INTEGER NOT NULL, "
                        + "[TaxMode]  INTEGER NOT NULL, "
                        + "[TaxCalcMode]  INTEGER NOT NULL, "
                        + "[TaxRoundMode]  INTEGER NOT NULL, "
                        + "[DefaultKmkAttributePattern]  INTEGER NOT NULL, "
                        + "[DataVersion]  TEXT(10) NOT NULL, "
                        + "[UpdateTime]  TEXT NOT NULL, "
                        + "[SDODataVersion]  TEXT(20), "
                        + "[JournalLockJournalClass]  INTEGER, "
                        + "PRIMARY KEY (Id));"
                        ;
                    // The CREATE runs first so the column check below has a table to inspect.
                    datasource.ExecuteNonQuery(sql, null);

                    var sql2 = new StringBuilder();
                    // Column names are read after the CREATE. The check sees either the fresh
                    // table, which already has both columns, or the existing one.
                    var colList = datasource.GetColumnNames("Comp");
                    // Each missing column adds one ALTER statement to the buffer. A table lacking
                    // both columns gets both statements in a single ExecuteNonQuery call.
                    if (!colList.Contains("SDODataVersion"))
                    {
                        sql2.Append("ALTER TABLE [Comp] ADD COLUMN [SDODataVersion]  TEXT(20); ");
                    }
                    if (!colList.Contains("JournalLockJournalClass"))
                    {
                        sql2.Append("ALTER TABLE [Comp] ADD COLUMN [JournalLockJournalClass]  INTEGER; ");
                    }
                    // When both columns exist the buffer is empty and no ALTER runs, so the method
                    // can be called before every write.
                    if (sql2.Length > 0)
                    {
                        datasource.ExecuteNonQuery(sql2.ToString(), null);
                    }

                    datasource.CommitIfNeed();

                    // This is the only return; any failure surfaces as TormetoDAException instead
                    // of false.
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 条件に合致する明細のリストを生成します。
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<Comp> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var datasource = new SqliteScope(parentScope))
                {
                    var entities = new List<Comp>();
                    // The column order must match CreateEntity, which reads by index.
                    // phraseAfterSelect is appended raw after WHERE 1 = 1 and must start with AND
                    // or ORDER BY. A null phrase returns every row.
                    string sql = "SELECT Id, StartDate, EndDate, KoyomiMode, BuManageMode, JournalNumberMode, JournalNumberCheckMode, JournalLockDate, JournalApprovalMode, TaxMode, TaxCalcMode, TaxRoundMode, DefaultKmkAttributePattern, DataVersion, UpdateTime, SDODataVersion, JournalLockJournalClass FROM Comp WHERE 1 = 1 " + phraseAfterSelect;
                    using (var reader = datasource.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            var entity = CreateEntity(reader);
                            entities.Add(entity);
                        }
                    }
                    // An empty table gives an empty list; MergeDiff indexes [0] on this result
                    // when the diff has no entities.
                    return entities;
                }
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps one row by position, in the SELECT order of Select. StartDate, EndDate and
        /// JournalLockDate are stored as INTEGER and cast to IntDate; the mode columns are cast
        /// straight to their enums.
        /// </summary>
        private static Comp CreateEntity(SqliteDataReader reader)
        {
            var entity = new Comp();
            int index = 0;
            entity.Id = reader.GetInt32(index++);
            entity.StartDate = (IntDate)reader.GetInt32(index++);
            entity.EndDate = (IntDate)reader.GetInt32(index++);
            entity.KoyomiMode = (KoyomiMode)reader.GetInt32(index++);
            entity.BuManageMode = (BuManageMode)reader.GetInt32(index++);
            entity.JournalNumberMode = (JournalNumberMode)reader.GetInt32(index++);
            entity.JournalNumberCheckMode = (JournalNumberCheckMode)reader.GetInt32(index++);
            entity.JournalLockDate = (IntDate)reader.GetInt32(index++);
            entity.JournalApprovalMode = (JournalApprovalMode)reader.GetInt32(index++);
            entity.TaxMode = (TaxMode)reader.GetInt32(index++);
            entity.TaxCalcMode = (TaxCalcMode)reader.GetInt32(index++);
            entity.TaxRoundMode = (TaxRoundType)reader.GetInt32(index++);
            entity.DefaultKmkAttributePattern = reader.GetInt32(index++);
            entity.DataVersion = reader.GetTrimmedString(index++);
            // The last two reads cover the columns the ALTER steps may add, which hold NULL in
            // rows that were present when the column was added. SDODataVersion goes through
            // GetTrimmedString, and JournalLockJournalClass through the two-argument GetInt32
            // given (int)JournalClass.Close3, unlike the other integer columns.
            entity.UpdateTime = reader.GetTimeStamp(index++);
            // SDODataVersion
            entity.SDODataVersion = reader.GetTrimmedString(index++);
            // JournalLockJournalClass
            entity.JournalLockJournalClass = (JournalClass)reader.GetInt32(index++, (int)JournalClass.Close3);

            return entity;
        }

        /// <summary>
        /// 明細を登録します。
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="entities"></param>
        /// <returns></returns>
        public int Insert(SqliteScope parentScope, IEnumerable<Comp> entities)
        {
            try
            {
                int result = 0;
                using (var datasource = new SqliteScope(parentScope))
                {
                    // The table and both added columns are ensured before the 17-column INSERT, so
                    // a table still lacking them gets them first.
                    this.CreateTableIfNeed(datasource);
                    string sql = "INSERT INTO [Comp] (Id, StartDate, EndDate, KoyomiMode, BuManageMode, JournalNumberMode, JournalNumberCheckMode, JournalLockDate, JournalApprovalMode, TaxMode, TaxCalcMode, TaxRoundMode, DefaultKmkAttributePattern, DataVersion, UpdateTime, SDODataVersion, JournalLockJournalClass) VALUES (@Id, @StartDate, @EndDate, @KoyomiMode, @BuManageMode, @JournalNumberMode, @JournalNumberCheckMode, @JournalLockDate, @JournalApprovalMode, @TaxMode, @TaxCalcMode, @TaxRoundMode, @DefaultKmkAttributePattern, @DataVersion, @UpdateTime, @SDODataVersion, @JournalLockJournalClass)";
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // There are 17 parameters, in exactly the order SetParameters fills them.
                        // Because SetParameters uses positions, adding a column means changing
                        // this list, the one in Update and SetParameters together.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@StartDate", DbType.Int32),
                            new SqliteParameter("@EndDate", DbType.Int32),
                            new SqliteParameter("@KoyomiMode", DbType.Int32),
                            new SqliteParameter("@BuManageMode", DbType.Int32),
                            new SqliteParameter("@JournalNumberMode", DbType.Int32),
                            new SqliteParameter("@JournalNumberCheckMode", DbType.Int32),
                            new SqliteParameter("@JournalLockDate", DbType.Int32),
                            new SqliteParameter("@JournalApprovalMode", DbType.Int32),
                            new SqliteParameter("@TaxMode", DbType.Int32),
                            new SqliteParameter("@TaxCalcMode", DbType.Int32),
                            new SqliteParameter("@TaxRoundMode", DbType.Int32),
                            new SqliteParameter("@DefaultKmkAttributePattern", DbType.Int32),
                            new SqliteParameter("@DataVersion", DbType.String),
                            new SqliteParameter("@UpdateTime", DbType.String),
                            new SqliteParameter("@SDODataVersion", DbType.String),
                            new SqliteParameter("@JournalLockJournalClass", DbType.Int32),
                        });

                        // The same command is reused for each entity. An empty sequence returns 0,
                        // and an entity whose Id already exists fails on the primary key and skips
                        // CommitIfNeed.
                        foreach (var entity in entities)
                        {
                            SetParameters(entity, cmd);
                            result += cmd.ExecuteNonQuery();
                        }
                    }

                    datasource.CommitIfNeed();
                }
                // Returns the summed affected-row count, one per inserted entity.
                return result;
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// データソースから該当データを削除します。
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="targetId"></param>
        public void Delete(SqliteScope parentScope, int targetId)
        {
            try
            {
                using (var datasource = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(datasource);
                    string sql = "DELETE FROM Comp";
                    // targetId 0 drops the WHERE clause and deletes every Comp row.
                    if (targetId != 0)
                    {
                        sql += " WHERE Id = @Id";
                    }
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // @Id is bound even when there is no WHERE clause; the SQL then does not
                        // reference it.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                        });
                        var pi = 0;
                        cmd.Parameters[pi++].Value = targetId;
                        cmd.ExecuteNonQuery();
                    }

                    // This is reached only when the DELETE succeeded.
                    datasource.CommitIfNeed();
                }
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 更新する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int Update(SqliteScope parentScope, Comp entity)
        {
            try
            {
                int result = 0;
                using (var datasource = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(datasource);
                    // Id appears only in the WHERE clause, so it selects the row and is never
                    // changed. When no row has that Id, 0 is returned.
                    string sql = "UPDATE [Comp] SET StartDate = @StartDate, EndDate = @EndDate, KoyomiMode = @KoyomiMode, BuManageMode = @BuManageMode, JournalNumberMode = @JournalNumberMode, JournalNumberCheckMode = @JournalNumberCheckMode, JournalLockDate = @JournalLockDate, JournalApprovalMode = @JournalApprovalMode, TaxMode = @TaxMode, TaxCalcMode = @TaxCalcMode, TaxRoundMode = @TaxRoundMode, DefaultKmkAttributePattern = @DefaultKmkAttributePattern, DataVersion = @DataVersion, UpdateTime = @UpdateTime, SDODataVersion = @SDODataVersion, JournalLockJournalClass = @JournalLockJournalClass WHERE Id = @Id";
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // The same 17 parameters come in the same order as in Insert, because
                        // SetParameters assigns by index and not by the order the names appear in
                        // this SQL.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@StartDate", DbType.Int32),
                            new SqliteParameter("@EndDate", DbType.Int32),
                            new SqliteParameter("@KoyomiMode", DbType.Int32),
                            new SqliteParameter("@BuManageMode", DbType.Int32),
                            new SqliteParameter("@JournalNumberMode", DbType.Int32),
                            new SqliteParameter("@JournalNumberCheckMode", DbType.Int32),
                            new SqliteParameter("@JournalLockDate", DbType.Int32),
                            new SqliteParameter("@JournalApprovalMode", DbType.Int32),
                            new SqliteParameter("@TaxMode", DbType.Int32),
                            new SqliteParameter("@TaxCalcMode", DbType.Int32),
                            new SqliteParameter("@TaxRoundMode", DbType.Int32),
                            new SqliteParameter("@DefaultKmkAttributePattern", DbType.Int32),
                            new SqliteParameter("@DataVersion", DbType.String),
                            new SqliteParameter("@UpdateTime", DbType.String),
                            new SqliteParameter("@SDODataVersion", DbType.String),
                            new SqliteParameter("@JournalLockJournalClass", DbType.Int32),
                        });

                        SetParameters(entity, cmd);
                        result += cmd.ExecuteNonQuery();
                    }

                    datasource.CommitIfNeed();
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 差分を反映する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="diffResult"></param>
        /// <param name="currentAppId"></param>
        public void MergeDiff(SqliteScope parentScope, DiffResult<Comp> diffResult, string currentAppId)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // comp is the record whose versions are checked: the first incoming entity
                    // when the diff carries any, otherwise the row already stored.
                    Comp comp;
                    if (diffResult.EntityList.Count > 0)
                    {
                        // Only EntityList[0] is checked, even when the diff carries several
                        // entities.
                        comp = diffResult.EntityList[0];
                    }
                    else
                    {
                        // With no incoming entities and an empty Comp table, [0] throws
                        // ArgumentOutOfRangeException. That is rethrown as TormetoDAException
                        // before anything is written.
                        comp = new DAComp().Select(scope)[0];
                    }
                    // SDOのバージョンチェックを行う。
                    BCComp.CheckSDODataVersion(comp.SDODataVersion, comp.DataVersion, currentAppId);

                    // The version check runs before the erase step, so if it throws, this call
                    // changes no Comp or SyncChanges row.
                    if (diffResult.EraseCriteriaList.Count > 0)
                    {
                        using (var ds = new SqliteScope(scope))
                        {
                            var sql = new StringBuilder("DELETE FROM Comp ");
                            // Criteria strings are joined with OR inside one set of parentheses
                            // and inserted as raw SQL. Criteria "Id = 1" and "Id = 2" yield DELETE
                            // FROM Comp WHERE (Id = 1 OR Id = 2).
                            sql.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));
                            ds.ExecuteNonQuery(sql.ToString(), null);
                            ds.CommitIfNeed();
                        }
                    }

                    // Inserts follow the erase so that a replaced row no longer holds its Id.
                    // Insert also runs CreateTableIfNeed, which adds any missing columns first.
                    if (diffResult.EntityList.Count > 0)
                    {
                        // Insert exec
                        var obj = new DAComp();
                        obj.Insert(scope, diffResult.EntityList);
                    }

                    if (diffResult.SyncChangesList.Count > 0)
                    {
                        // SyncChangesの削除
                        var sd = new DASyncChanges();
                        // All SyncChanges deletes by TableName run before the single Insert of the
                        // whole list.
                        diffResult.SyncChangesList.ForEach(syncChanges =>
                        {
                            sd.Delete(scope, syncChanges.TableName);
                        });

                        // SyncChangesを登録する
                        sd.Insert(scope, diffResult.SyncChangesList);
                    }
                    // The outer commit is last; a throw in any earlier step leaves this scope
                    // uncommitted.
                    scope.CommitIfNeed();
                }
            }
            catch (Exception ex)
            {
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 引数のエンティティをコマンドにパラメーターをセットします。
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="cmd"></param>
        private static void SetParameters(Comp entity, SqliteCommand cmd)
        {
            // pi walks the parameters in the order Insert and Update add them, so each line here
            // must stay in step with those lists. Dates are cast back from IntDate with (int) and
            // enums go through Convert.ToInt32. UpdateTime goes through ToTimeStamp and
            // SDODataVersion through ToSqliteString, while DataVersion is passed unchanged.
            int pi = 0;
            // Id
            cmd.Parameters[pi++].Value = entity.Id;
            // StartDate
            cmd.Parameters[pi++].Value = (int)entity.StartDate;
            // EndDate
            cmd.Parameters[pi++].Value = (int)entity.EndDate;
            // KoyomiMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.KoyomiMode);
            // BuManageMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.BuManageMode);
            // JournalNumberMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.JournalNumberMode);
            // JournalNumberCheckMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.JournalNumberCheckMode);
            // JournalLockDate
            cmd.Parameters[pi++].Value = (int)entity.JournalLockDate;
            // JournalApprovalMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.JournalApprovalMode);
            // TaxMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.TaxMode);
            // TaxCalcMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.TaxCalcMode);
            // TaxRoundMode
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.TaxRoundMode);
            // DefaultKmkAttributePattern
            cmd.Parameters[pi++].Value = entity.DefaultKmkAttributePattern;
            // DataVersion
            cmd.Parameters[pi++].Value = entity.DataVersion;
            // UpdateTime
            cmd.Parameters[pi++].Value = entity.UpdateTime.ToTimeStamp();
            // SDODataVersion
            cmd.Parameters[pi++].Value = entity.SDODataVersion.ToSqliteString();
            // JournalLockJournalClass
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.JournalLockJournalClass);
        }
    }
}
