/*
 * Creates the Hojo table and handles its row-level reads and writes in SQLite. CreateEntity reads
 * the 16 columns in the order that DAHojo.Select lists them. SetParameters binds 16 parameters by
 * index in the order that Insert and Update declare them, so these three orders must stay aligned.
 * Insert, Delete and Update ensure the table exists, run in a SqliteScope nested in the caller's
 * and finish with CommitIfNeed. Every public method rethrows failures as PcaDAException. MergeDiff
 * applies a diff made of delete criteria, new rows and sync-change records.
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
    /// <summary>
    /// 補助科目
    /// </summary>
    public partial class DAHojo
    {
        /// <summary>
        /// テーブル作成
        /// </summary>
        /// <param name="parentScope"></param>
        /// <returns></returns>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            // IF NOT EXISTS makes this harmless to repeat, so each write method calls it first. It
            // returns true on success and throws otherwise.
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // SQLite does not enforce the lengths written as TEXT(n), so a Name longer
                    // than 14 characters is stored as given. Kana, DrCfDirectId, Address1,
                    // Address2, Tel and Fax may be NULL; every other column is NOT NULL. Id is
                    // INTEGER PRIMARY KEY, so it identifies at most one row.
                    string phrase = "CREATE TABLE IF NOT EXISTS [Hojo] (" +
                      "[Id]  INTEGER PRIMARY KEY NOT NULL, " +
                      "[Code]  TEXT(10) NOT NULL, " +
                      "[KmkId]  INTEGER NOT NULL, " +
                      "[HojoUnionId]  INTEGER NOT NULL, " +
                      "[Name]  TEXT(14) NOT NULL, " +
                      "[Kana]  TEXT(5), " +
                      "[DrTaxClassId]  INTEGER NOT NULL, " +
                      "[CrTaxClassId]  INTEGER NOT NULL, " +
                      "[TaxCalcMode]  INTEGER NOT NULL, " +
                      "[TaxRoundMode]  INTEGER NOT NULL, " +
                      "[DrCfDirectId]  INTEGER, " +
                      "[Address1]  TEXT(40), " +
                      "[Address2]  TEXT(40), " +
                      "[Tel]  TEXT(26), " +
                      "[Fax]  TEXT(26), " +
                      "[UpdateTime]  TEXT NOT NULL" +
                      ");";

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

        /// <summary>
        /// Positions 0 to 15 follow the column list of DAHojo.Select, and any change there must be
        /// repeated here. Text columns go through GetTrimmedString. The two tax modes are read as
        /// int and narrowed to Int16 before the enum cast.
        /// </summary>
        private static Hojo CreateEntity(SqliteDataReader reader)
        {
            Hojo entity = new Hojo();

            int ordinal = 0;

            entity.Id = reader.GetInt32(ordinal++);
            entity.Code = reader.GetTrimmedString(ordinal++);
            entity.KmkId = reader.GetInt32(ordinal++);
            entity.HojoUnionId = reader.GetInt32(ordinal++);
            entity.Name = reader.GetTrimmedString(ordinal++);
            entity.Kana = reader.GetTrimmedString(ordinal++);
            entity.DrTaxClassId = reader.GetInt32(ordinal++);
            entity.CrTaxClassId = reader.GetInt32(ordinal++);
            entity.TaxCalcMode = (TaxCalcMode)(Int16)reader.GetInt32(ordinal++);
            entity.TaxRoundMode = (TaxRoundType)(Int16)reader.GetInt32(ordinal++);
            // DrCfDirectId is nullable in the schema. It is read with the two-argument GetInt32
            // and 0, and SetParameters writes it back through ToSqliteNullableInt.
            entity.DrCfDirectId = reader.GetInt32(ordinal++, 0);
            entity.Address1 = reader.GetTrimmedString(ordinal++);
            entity.Address2 = reader.GetTrimmedString(ordinal++);
            entity.Tel = reader.GetTrimmedString(ordinal++);
            entity.Fax = reader.GetTrimmedString(ordinal++);
            entity.UpdateTime = reader.GetTimeStamp(ordinal++);

            return entity;
        }

        /// <summary>
        /// 登録
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="entities"></param>
        /// <returns></returns>
        public int Insert(SqliteScope parentScope, IEnumerable<Hojo> entities)
        {
            // One command is prepared and reused, and each entity rebinds all 16 parameters before
            // running. The result is the sum of rows inserted. An empty sequence returns 0 but
            // still creates the table and calls CommitIfNeed.
            try
            {
                int resultCount = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "INSERT INTO [Hojo] (Id, Code, KmkId, HojoUnionId, Name, Kana, DrTaxClassId, CrTaxClassId, TaxCalcMode, TaxRoundMode, DrCfDirectId, Address1, Address2, Tel, Fax, UpdateTime) VALUES (@Id, @Code, @KmkId, @HojoUnionId, @Name, @Kana, @DrTaxClassId, @CrTaxClassId, @TaxCalcMode, @TaxRoundMode, @DrCfDirectId, @Address1, @Address2, @Tel, @Fax, @UpdateTime)";

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // SetParameters fills these by position, so this list must keep the same
                        // order as the column list in the INSERT text.
                        cmd.Parameters.AddRange(new[] {
                          new SqliteParameter("@Id", DbType.Int32),
                          new SqliteParameter("@Code", DbType.String),
                          new SqliteParameter("@KmkId", DbType.Int32),
                          new SqliteParameter("@HojoUnionId", DbType.Int32),
                          new SqliteParameter("@Name", DbType.String),
                          new SqliteParameter("@Kana", DbType.String),
                          new SqliteParameter("@DrTaxClassId", DbType.Int32),
                          new SqliteParameter("@CrTaxClassId", DbType.Int32),
                          new SqliteParameter("@TaxCalcMode", DbType.Int32),
                          new SqliteParameter("@TaxRoundMode", DbType.Int32),
                          new SqliteParameter("@DrCfDirectId", DbType.Int32),
                          new SqliteParameter("@Address1", DbType.String),
                          new SqliteParameter("@Address2", DbType.String),
                          new SqliteParameter("@Tel", DbType.String),
                          new SqliteParameter("@Fax", DbType.String),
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
        /// 削除
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="targetId"></param>
        public void Delete(SqliteScope parentScope, int targetId)
        {
            // A targetId of 0 (default int) deletes every Hojo row. Any other value deletes at
            // most the one row with that Id.
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "DELETE FROM Hojo";

                    if (targetId != default(int))
                    {
                        phrase += " WHERE Id = @Id";
                    }

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // @Id is bound even when the WHERE clause was left out and the SQL does
                        // not use it.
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
        /// 更新
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public int Update(SqliteScope parentScope, Hojo entity)
        {
            // Overwrites every column except Id on the row with entity.Id. Because Id is the
            // primary key, the result is 1 when that row exists and 0 when it does not.
            try
            {
                int result = 0;

                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);

                    string phrase = "UPDATE [Hojo] SET Code = @Code, KmkId = @KmkId, HojoUnionId = @HojoUnionId, Name = @Name, Kana = @Kana, DrTaxClassId = @DrTaxClassId, CrTaxClassId = @CrTaxClassId, TaxCalcMode = @TaxCalcMode, TaxRoundMode = @TaxRoundMode, DrCfDirectId = @DrCfDirectId, Address1 = @Address1, Address2 = @Address2, Tel = @Tel, Fax = @Fax, UpdateTime = @UpdateTime WHERE Id = @Id";

                    using (var cmd = scope.CreateCommand(phrase))
                    {
                        // Id comes first to match SetParameters' positional order, even though @Id
                        // appears last in the SQL text.
                        cmd.Parameters.AddRange(new[] {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@Code", DbType.String),
                            new SqliteParameter("@KmkId", DbType.Int32),
                            new SqliteParameter("@HojoUnionId", DbType.Int32),
                            new SqliteParameter("@Name", DbType.String),
                            new SqliteParameter("@Kana", DbType.String),
                            new SqliteParameter("@DrTaxClassId", DbType.Int32),
                            new SqliteParameter("@CrTaxClassId", DbType.Int32),
                            new SqliteParameter("@TaxCalcMode", DbType.Int32),
                            new SqliteParameter("@TaxRoundMode", DbType.Int32),
                            new SqliteParameter("@DrCfDirectId", DbType.Int32),
                            new SqliteParameter("@Address1", DbType.String),
                            new SqliteParameter("@Address2", DbType.String),
                            new SqliteParameter("@Tel", DbType.String),
                            new SqliteParameter("@Fax", DbType.String),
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
        /// entities, then replace the sync-change records. Deleting first lets a changed Hojo be
        /// inserted again under the same Id without a primary key clash. Each step is skipped when
        /// its list is empty, and the final CommitIfNeed covers the outer scope.
        /// </summary>
        public void MergeDiff(SqliteScope parentScope, DiffResult<Hojo> diffResult)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // 1. 削除優先
                    if (diffResult.EraseCriteriaList.Count > 0)
                    {
                        // The deletion runs in its own nested scope and calls CommitIfNeed there
                        // before the inserts start.
                        using (var localScope = new SqliteScope(scope))
                        {
                            StringBuilder sb = new StringBuilder("DELETE FROM Hojo ");

                            // Each Criteria is SQL text that is inserted as is and joined with OR.
                            // For example, criteria "A" and "B" produce "DELETE FROM Hojo WHERE (A
                            // OR B)". Unlike Insert, this step does not create the table first.
                            sb.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

                            localScope.ExecuteNonQuery(sb.ToString(), null);
                            localScope.CommitIfNeed();
                        }
                    }
                    // 2. 登録
                    if (diffResult.EntityList.Count > 0)
                    {
                        // Insert runs inside the outer scope and creates the table if it is
                        // missing.
                        new DAHojo().Insert(scope, diffResult.EntityList);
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
        /// Assigns parameters by index, so the sequence must match the parameter lists in Insert
        /// and Update. Code and Name, which are NOT NULL columns, are bound as is. The nullable
        /// text columns Kana, Address1, Address2, Tel and Fax go through ToSqliteString.
        /// </summary>
        private static void SetParameters(Hojo entity, SqliteCommand cmd)
        {
            int parameterIndex = 0;

            cmd.Parameters[parameterIndex++].Value = entity.Id;
            cmd.Parameters[parameterIndex++].Value = entity.Code;
            cmd.Parameters[parameterIndex++].Value = entity.KmkId;
            cmd.Parameters[parameterIndex++].Value = entity.HojoUnionId;
            cmd.Parameters[parameterIndex++].Value = entity.Name;
            cmd.Parameters[parameterIndex++].Value = entity.Kana.ToSqliteString();
            cmd.Parameters[parameterIndex++].Value = entity.DrTaxClassId;
            cmd.Parameters[parameterIndex++].Value = entity.CrTaxClassId;
            // Both tax modes are stored as int, the inverse of the Int16 enum casts in
            // CreateEntity.
            cmd.Parameters[parameterIndex++].Value = Convert.ToInt32(entity.TaxCalcMode);
            cmd.Parameters[parameterIndex++].Value = Convert.ToInt32(entity.TaxRoundMode);
            cmd.Parameters[parameterIndex++].Value = entity.DrCfDirectId.ToSqliteNullableInt();
            cmd.Parameters[parameterIndex++].Value = entity.Address1.ToSqliteString();
            cmd.Parameters[parameterIndex++].Value = entity.Address2.ToSqliteString();
            cmd.Parameters[parameterIndex++].Value = entity.Tel.ToSqliteString();
            cmd.Parameters[parameterIndex++].Value = entity.Fax.ToSqliteString();
            // UpdateTime is written as text through ToTimeStamp, the counterpart of GetTimeStamp
            // in CreateEntity.
            cmd.Parameters[parameterIndex++].Value = entity.UpdateTime.ToTimeStamp();
        }
    }
}
