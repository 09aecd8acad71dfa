/*
 * Reads and writes the CashFlowItem table in SQLite, and joins Kmk with Hojo to find the Kmk or
 * Hojo rows whose DrCfDirectId points at a CashFlowItem with UniqueItemType 5. Every public method
 * opens its own SqliteScope over the caller's scope, wraps any exception in TormetoDAException,
 * and reaches CommitIfNeed only after its statements succeed. Insert, Delete and Update call
 * CreateTableIfNeed first; Select and SelectFundTradeKmk do not. Insert and Update share
 * SetParameters, which fills parameters by position. MergeDiff applies a diff in a fixed order:
 * erase, insert, then replace SyncChanges.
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
    /// CashFlowItem クラスの DA です。
    /// </summary>
    public class DACashFlowItem
    {
        /// <summary>
        /// 科目も補助科目もUniqueItemTypeが資金異動科目であるFundTradeKmkを取得します。
        /// このメソッドの呼び出し前に科目テーブルの更新と, CashFlowItem(UniqueTypeが資金移動科目)を更新する必要があります。
        /// </summary>
        /// <param name="parentScope"></param>
        /// <returns>科目も補助科目もUniqueItemTypeが資金異動科目であるFundTradeKmk群</returns>
        public List<FundTradeKmk> SelectFundTradeKmk(SqliteScope parentScope)
        {
            try
            {
                var entities = new List<FundTradeKmk>();
                using (var datasource = new SqliteScope(parentScope))
                {
                    var stb = new StringBuilder();
                    // Column order here (CfPriorityMode, KMKID, HOJOID) is what CreateFundTradeKmk
                    // reads by position. KMKID is Kmk.Id only for mode 0 and NULL otherwise, so
                    // every mode 1 row comes back with KmkId 0.
                    stb.Append("SELECT CfPriorityMode, CASE WHEN CfPriorityMode = 0 THEN Kmk.Id ELSE NULL END as KMKID, Hojo.Id as HOJOID ");
                    // The join condition only attaches Hojo rows to a Kmk whose CfPriorityMode is
                    // 1. For a mode 0 Kmk the LEFT OUTER JOIN keeps a single row with all Hojo
                    // columns NULL, so HOJOID becomes 0 in the entity.
                    stb.Append(string.Format("FROM Kmk LEFT OUTER JOIN Hojo ON Kmk.Id = Hojo.KmkId and Kmk.CfPriorityMode = {0} ", (Int16)1));
                    stb.Append("WHERE ");
                    // First branch: a mode 0 Kmk qualifies through its own DrCfDirectId. Example:
                    // Kmk 10 in mode 0 whose DrCfDirectId names a CashFlowItem with UniqueItemType
                    // 5 gives one FundTradeKmk (mode 0, KmkId 10, HojoId 0).
                    stb.Append(string.Format("(Kmk.CfPriorityMode = {0} and Kmk.{1} in (SELECT Id FROM CashFlowItem WHERE UniqueItemType = {2})) ",
                        (Int16)0, "DrCfDirectId", (Int16)5));
                    stb.Append(" or ");
                    // Second branch: for a mode 1 Kmk each joined Hojo is tested on its own
                    // DrCfDirectId. A Kmk 20 with matching Hojo 201 and non-matching Hojo 202
                    // yields only (mode 1, KmkId 0, HojoId 201). A mode 1 Kmk with no Hojo has
                    // NULL Hojo columns, and NULL IN (...) is not true, so it yields nothing.
                    stb.Append(string.Format("(Kmk.CfPriorityMode = {0} and Hojo.{1} in (SELECT Id FROM CashFlowItem WHERE UniqueItemType = {2})) ",
                        (Int16)1, "DrCfDirectId", (Int16)5));

                    // The query only reads and nothing is committed. When no row qualifies, an
                    // empty list is returned rather than null.
                    using (SqliteDataReader reader = datasource.ExecuteReader(stb.ToString(), null))
                    {
                        while (reader.Read())
                        {
                            entities.Add(CreateFundTradeKmk(reader));
                        }
                    }
                    return entities;
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException and its message is copied
                // unchanged. The same pattern ends every public method here.
                throw new TormetoDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the three columns by position in the order SelectFundTradeKmk selects them. A NULL
        /// KMKID or HOJOID becomes 0, so 0 marks the side that did not apply for that mode.
        /// </summary>
        private FundTradeKmk CreateFundTradeKmk(SqliteDataReader reader)
        {
            var entity = new FundTradeKmk();
            int index = 0;
            // The mode column is read as a 16-bit integer and cast straight to the enum.
            entity.CfPriorityMode = (CfPriorityMode)reader.GetInt16(index);
            index += 1;
            entity.KmkId = (reader.IsDBNull(index)) ? 0 : reader.GetInt32(index);
            index += 1;
            entity.HojoId = (reader.IsDBNull(index)) ? 0 : reader.GetInt32(index);
            index += 1;

            return entity;
        }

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
                    // IF NOT EXISTS makes the call repeatable, so Insert, Delete and Update can
                    // run it on every call. An existing table is left as it is, columns included.
                    string sql = "CREATE TABLE IF NOT EXISTS [CashFlowItem] ([Id]  INTEGER NOT NULL, [UniqueItemType]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL, PRIMARY KEY (Id));";
                    datasource.ExecuteNonQuery(sql, null);
                    // This is reached only when the CREATE succeeded; a failure jumps to the catch
                    // and skips the commit.
                    datasource.CommitIfNeed();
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
        public List<CashFlowItem> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var datasource = new SqliteScope(parentScope))
                {
                    var entities = new List<CashFlowItem>();
                    // phraseAfterSelect is appended verbatim after WHERE 1 = 1, so it must start
                    // with a connector such as "AND Id = @Id" or with ORDER BY. A null phrase
                    // concatenates as empty and returns every row. The table is not created here,
                    // so on a database without it the error surfaces as TormetoDAException.
                    string sql = "SELECT Id, UniqueItemType, UpdateTime FROM CashFlowItem WHERE 1 = 1 " + phraseAfterSelect;
                    // parameters is handed to ExecuteReader unchanged, for the placeholders used
                    // in phraseAfterSelect.
                    using (var reader = datasource.ExecuteReader(sql, parameters))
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

        /// <summary>
        /// Columns are read by index in the order of the SELECT in Select, so the two must change
        /// together.
        /// </summary>
        private static CashFlowItem CreateEntity(SqliteDataReader reader)
        {
            var entity = new CashFlowItem();
            int index = 0;
            entity.Id = reader.GetInt32(index++);
            entity.UniqueItemType = (CfUniqueItemType)reader.GetInt32(index++);
            entity.UpdateTime = reader.GetTimeStamp(index++);

            return entity;
        }

        /// <summary>
        /// 明細を登録します。
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="entities"></param>
        /// <returns></returns>
        public int Insert(SqliteScope parentScope, IEnumerable<CashFlowItem> entities)
        {
            try
            {
                int result = 0;
                using (var datasource = new SqliteScope(parentScope))
                {
                    // The table is ensured inside the same scope before the INSERT is prepared, so
                    // a fresh database accepts the rows.
                    this.CreateTableIfNeed(datasource);
                    string sql = "INSERT INTO [CashFlowItem] (Id, UniqueItemType, UpdateTime) VALUES (@Id, @UniqueItemType, @UpdateTime)";
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // Parameters are added in the order SetParameters fills them (Id,
                        // UniqueItemType, UpdateTime). SetParameters uses positions, not names.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@UniqueItemType", DbType.Int32),
                            new SqliteParameter("@UpdateTime", DbType.String),
                        });

                        // One command is reused for every entity, and only its values change. An
                        // empty sequence runs nothing, returns 0 and still reaches CommitIfNeed. A
                        // duplicate Id violates the primary key, and the exception skips this
                        // scope's CommitIfNeed.
                        foreach (var entity in entities)
                        {
                            SetParameters(entity, cmd);
                            // result sums the affected-row counts, one per inserted entity, so
                            // three entities give 3.
                            result += cmd.ExecuteNonQuery();
                        }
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
                    string sql = "DELETE FROM CashFlowItem";
                    // targetId 0 drops the WHERE clause and deletes every row in the table.
                    if (targetId != 0)
                    {
                        sql += " WHERE Id = @Id";
                    }
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // @Id is added and set even when the WHERE clause was dropped; in that
                        // case the SQL does not reference it.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                        });
                        var pi = 0;
                        cmd.Parameters[pi++].Value = targetId;
                        cmd.ExecuteNonQuery();
                    }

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
        public int Update(SqliteScope parentScope, CashFlowItem entity)
        {
            try
            {
                int result = 0;
                using (var datasource = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(datasource);
                    // Id is only the key and is never changed. When no row has that Id nothing is
                    // updated and Update returns 0.
                    string sql = "UPDATE [CashFlowItem] SET UniqueItemType = @UniqueItemType, UpdateTime = @UpdateTime WHERE Id = @Id";
                    using (var cmd = datasource.CreateCommand(sql))
                    {
                        // The order is the same as in Insert because SetParameters fills by
                        // position, even though @Id comes last in this SQL.
                        cmd.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@UniqueItemType", DbType.Int32),
                            new SqliteParameter("@UpdateTime", DbType.String),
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
        public void MergeDiff(SqliteScope parentScope, DiffResult<CashFlowItem> diffResult)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // Erasing runs first, in its own nested scope, so rows that are about to be
                    // reinserted are gone before Insert meets the Id primary key.
                    if (diffResult.EraseCriteriaList.Count > 0)
                    {
                        using (var ds = new SqliteScope(scope))
                        {
                            var sql = new StringBuilder("DELETE FROM CashFlowItem ");
                            // Each Criteria text is inserted as raw SQL and joined with OR inside
                            // one pair of parentheses. Criteria "Id = 3" and "Id = 7" give DELETE
                            // FROM CashFlowItem WHERE (Id = 3 OR Id = 7).
                            sql.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));
                            ds.ExecuteNonQuery(sql.ToString(), null);
                            ds.CommitIfNeed();
                        }
                    }

                    if (diffResult.EntityList.Count > 0)
                    {
                        // Insert exec
                        var obj = new DACashFlowItem();
                        // Insert ensures the table and calls CommitIfNeed on its own nested scope
                        // before the SyncChanges step begins.
                        obj.Insert(scope, diffResult.EntityList);
                    }

                    if (diffResult.SyncChangesList.Count > 0)
                    {
                        // SyncChangesの削除
                        var sd = new DASyncChanges();
                        // The deletes for every listed TableName all run before the single Insert
                        // of the whole list.
                        diffResult.SyncChangesList.ForEach(syncChanges =>
                        {
                            sd.Delete(scope, syncChanges.TableName);
                        });

                        // SyncChangesを登録する
                        sd.Insert(scope, diffResult.SyncChangesList);
                    }
                    // The outer commit comes last, so when any earlier step throws, this scope is
                    // not committed.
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
        private static void SetParameters(CashFlowItem entity, SqliteCommand cmd)
        {
            // pi walks the parameters in the order Insert and Update add them. Changing either
            // order puts values into the wrong columns. The enum goes through Convert.ToInt32 and
            // UpdateTime through ToTimeStamp for the string parameter.
            int pi = 0;
            // Id
            cmd.Parameters[pi++].Value = entity.Id;
            // UniqueItemType
            cmd.Parameters[pi++].Value = Convert.ToInt32(entity.UniqueItemType);
            // UpdateTime
            cmd.Parameters[pi++].Value = entity.UpdateTime.ToTimeStamp();
        }
    }
}
