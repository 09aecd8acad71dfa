/*
 * Stores and reads journal entry rows in the SQLite table JournalBookEntry, and checks a single
 * entry against master data before it is saved. Each data method opens a SqliteScope nested in the
 * caller's scope, and most public ones rethrow any failure as PcaDAException with the original as
 * inner exception. Insert and Update share SetParameters, which fills command parameters by
 * position, so both parameter arrays must list the 31 columns in the order SetParameters writes
 * them. Select and CreateEntity also depend on column position, through the SELECT list.
 * MergeMasterInformation fills display names and lock types on entries already loaded, and
 * CheckSafe loads master data for one user and throws PcaBusinessException at the first rule an
 * entry breaks.
 */
using Mono.Data.Sqlite;
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccLib
{
    /// <summary>
    /// Has no instance fields, so one instance can serve many calls; all database work goes through
    /// the SqliteScope each method opens from the scope it is given.
    /// </summary>
    public class DAJournalBookEntry
    {
        /// <summary>
        /// Returns true or throws. The composite key (LocalId, ExistCloud) lets the same LocalId
        /// appear once with ExistCloud 0 and once with 1. Insert, Delete and Update call this
        /// first, so callers never have to create the table themselves.
        /// </summary>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // Only MainBuId, MainHojoId, MatchBuId, MatchHojoId, Summary, ZanMoney,
                    // DefaultNumber, ErrorMessage and Acquired may hold NULL. Every other column
                    // must be bound to a non-null value on insert.
                    var sql = "CREATE TABLE IF NOT EXISTS [JournalBookEntry] (" +
                        "[LocalId]  INTEGER NOT NULL, " +
                        "[ExistCloud]  INTEGER NOT NULL, " +
                        "[JournalHeaderId]  INTEGER NOT NULL, " +
                        "[Date]  INTEGER NOT NULL, " +
                        "[Number]  INTEGER NOT NULL, " +
                        "[InputUserId]  INTEGER NOT NULL, " +
                        "[State]  INTEGER NOT NULL, " +
                        "[MainDataDrCrMode]  INTEGER NOT NULL, " +
                        "[MainDataId]  INTEGER NOT NULL, " +
                        "[MainTaxCalcMode]  INTEGER NOT NULL, " +
                        "[MainBuId]  INTEGER, " +
                        "[MainKmkId]  INTEGER NOT NULL, " +
                        "[MainHojoId]  INTEGER, " +
                        "[MainTaxClassId]  INTEGER NOT NULL, " +
                        "[MainTaxMoney]  NUMERIC NOT NULL, " +
                        "[MainTaxOrgMoney]  NUMERIC NOT NULL, " +
                        "[MatchDataId]  INTEGER NOT NULL, " +
                        "[MatchTaxCalcMode]  INTEGER NOT NULL, " +
                        "[MatchBuId]  INTEGER, " +
                        "[MatchKmkId]  INTEGER NOT NULL, " +
                        "[MatchHojoId]  INTEGER, " +
                        "[MatchTaxClassId]  INTEGER NOT NULL, " +
                        "[MatchTaxMoney]  NUMERIC NOT NULL, " +
                        "[MatchTaxOrgMoney]  NUMERIC NOT NULL, " +
                        "[Money]  NUMERIC NOT NULL, " +
                        "[Summary]  TEXT(256), " +
                        "[OrderNumber]  INTEGER NOT NULL, " +
                        "[ZanMoney]  NUMERIC, " +
                        "[DefaultNumber]  INTEGER, " +
                        "[ErrorMessage]  TEXT(1024), " +
                        "[Acquired]  INTEGER , " +
                        "PRIMARY KEY ([LocalId], [ExistCloud]));";

                    scope.ExecuteNonQuery(sql, null);

                    // CREATE TABLE IF NOT EXISTS leaves an existing table as it is, so a table
                    // that lacks Acquired gets it here through ALTER TABLE. Rows that already
                    // exist then hold NULL in that column.
                    var columnNames = scope.GetColumnNames("JournalBookEntry");
                    var stringBuilder = new StringBuilder();

                    // The builder collects ALTER statements, so further missing columns can be
                    // added the same way and run as one batch.
                    if(!columnNames.Contains("Acquired")){
                        stringBuilder.Append("ALTER TABLE [JournalBookEntry] ADD COLUMN [Acquired] INTEGER; ");
                    }

                    // With nothing to add, no second statement is run.
                    if (stringBuilder.Length > 0)
                    {
                        scope.ExecuteNonQuery(stringBuilder.ToString(), null);
                    }
                    scope.CommitIfNeed();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Keeps the original message and wraps the exception, so callers only need to
                // catch PcaDAException.
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns one JournalBookId per entity, in input order, each carrying that entity's
        /// LocalId and OrderNumber. With autoNumbering the entities passed in are changed in place.
        /// Without it, their own LocalId is used, and a pair (LocalId, ExistCloud) that already
        /// exists breaks the primary key, so the call throws PcaDAException.
        /// </summary>
        public List<JournalBookId> Insert(SqliteScope parentScope, IEnumerable<JournalBookEntry> entities, bool autoNumbering = false)
        {
            try
            {
                List<JournalBookId> idList = new List<JournalBookId>();
                using (var scope = new SqliteScope(parentScope))
                {
                    // The table has to exist before the MAX query below reads it.
                    CreateTableIfNeed(scope);

                    string cmdStr = "INSERT INTO JournalBookEntry (" +
                        "LocalId " +
                        ",ExistCloud" +
                        ", JournalHeaderId" +
                        ", Date" +
                        ", Number" +
                        ", InputUserId" +
                        ", State" +
                        ", MainDataDrCrMode" +
                        ", MainDataId" +
                        ", MainTaxCalcMode" +
                        ", MainBuId" +
                        ", MainKmkId" +
                        ", MainHojoId" +
                        ", MainTaxClassId" +
                        ", MainTaxMoney" +
                        ", MainTaxOrgMoney" +
                        ", MatchDataId" +
                        ", MatchTaxCalcMode" +
                        ", MatchBuId" +
                        ", MatchKmkId" +
                        ", MatchHojoId" +
                        ", MatchTaxClassId" +
                        ", MatchTaxMoney" +
                        ", MatchTaxOrgMoney" +
                        ", Money" +
                        ", Summary" +
                        ", OrderNumber" +
                        ", ZanMoney" +
                        ", DefaultNumber" +
                        ", ErrorMessage" +
                        ", Acquired" +
                        ") VALUES (" +
                        "@LocalId " +
                        ",@ExistCloud" +
                        ", @JournalHeaderId" +
                        ", @Date" +
                        ", @Number" +
                        ", @InputUserId" +
                        ", @State" +
                        ", @MainDataDrCrMode" +
                        ", @MainDataId" +
                        ", @MainTaxCalcMode" +
                        ", @MainBuId" +
                        ", @MainKmkId" +
                        ", @MainHojoId" +
                        ", @MainTaxClassId" +
                        ", @MainTaxMoney" +
                        ", @MainTaxOrgMoney" +
                        ", @MatchDataId" +
                        ", @MatchTaxCalcMode" +
                        ", @MatchBuId" +
                        ", @MatchKmkId" +
                        ", @MatchHojoId" +
                        ", @MatchTaxClassId" +
                        ", @MatchTaxMoney" +
                        ", @MatchTaxOrgMoney" +
                        ", @Money" +
                        ", @Summary" +
                        ", @OrderNumber" +
                        ", @ZanMoney" +
                        ", @DefaultNumber" +
                        ", @ErrorMessage" +
                        ", @Acquired" +
                        ")";

                    using (var cmd = scope.CreateCommand(cmdStr))
                    {
                        // This order is the contract with SetParameters, which writes index 0 as
                        // LocalId, index 1 as ExistCloud, and so on up to index 30 as Acquired.
                        // Adding a column means adding it here, in the INSERT text, in Update's
                        // array and in SetParameters, all at the same position.
                        cmd.Parameters.AddRange(new[] {
                            new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                            new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
                            new SqliteParameter("@JournalHeaderId", System.Data.DbType.Int32),
                            new SqliteParameter("@Date", System.Data.DbType.Int32),
                            new SqliteParameter("@Number", System.Data.DbType.Int32),
                            new SqliteParameter("@InputUserId", System.Data.DbType.Int32),
                            new SqliteParameter("@State", System.Data.DbType.Int32),
                            new SqliteParameter("@MainDataDrCrMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MainDataId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxCalcMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MainBuId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainKmkId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainHojoId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxClassId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MainTaxOrgMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MatchDataId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxCalcMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchBuId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchKmkId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchHojoId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxClassId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MatchTaxOrgMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@Money", System.Data.DbType.Decimal),
                            new SqliteParameter("@Summary", System.Data.DbType.String),
                            new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),
                            new SqliteParameter("@ZanMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@DefaultNumber", System.Data.DbType.Int32),
                            new SqliteParameter("@ErrorMessage", System.Data.DbType.String),
                            new SqliteParameter("@Acquired", System.Data.DbType.Int32),
});

                        // MAX spans rows of both ExistCloud values and is read once, before the
                        // loop. Example: if the largest LocalId is 7 and three entities are
                        // numbered, they get 8, 9 and 10. If the only row present is the one with
                        // LocalId -1, the first entity gets 0.
                        var localId = scope.ExecuteScalar("SELECT MAX(LocalId) FROM JournalBookEntry", null);
                        int nextLocalId = 0;

                        // On an empty table MAX returns NULL, which arrives as DBNull, and
                        // numbering starts from 0, so the first entity gets 1.
                        if (localId != DBNull.Value)
                        {
                            nextLocalId = Convert.ToInt32(localId);
                        }

                        int nResult = 0;
                        // One command object is reused for every entity; only the parameter values
                        // change between executions.
                        foreach (JournalBookEntry item in entities)
                        {
                            // When numbering, OrderNumber takes the same value as LocalId, so the
                            // rows inserted in one call sort in insertion order.
                            if (autoNumbering)
                            {
                                nextLocalId++;
                                item.LocalId = nextLocalId;
                                item.OrderNumber = nextLocalId;
                            }

                            SetParameters(item, cmd);
                            nResult += cmd.ExecuteNonQuery();

                            // Built after any numbering, so the returned ids match what was
                            // written.
                            JournalBookId jbId = new JournalBookId { MainJournalDataId = item.LocalId, OrderNumber = item.OrderNumber };
                            idList.Add(jbId);
                        }
                    }
                    scope.CommitIfNeed();
                }
                return idList;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Deletes only the rows whose ExistCloud matches. When targetId is 0 the LocalId condition
        /// is left out of the SQL, so every row with that ExistCloud value is removed; otherwise at
        /// most the one row keyed by (targetId, existCloud) is removed.
        /// </summary>
        public void Delete(SqliteScope parentScope, int targetId, bool existCloud)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);
                    string cmdStr = "DELETE FROM JournalBookEntry " +
                        "WHERE ExistCloud = @ExistCloud ";
                    if (targetId != 0)
                        cmdStr += " AND LocalId = @LocalId ";

                    using (var cmd = scope.CreateCommand(cmdStr))
                    {
                        cmd.Parameters.AddRange(new[] {
                            new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                            new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
});

                        int cnt = 0;
                        // Values are set by index, so they follow the order of the array above:
                        // LocalId first, then ExistCloud.
                        cmd.Parameters[cnt++].Value = targetId;
                        cmd.Parameters[cnt++].Value = (existCloud ? 1 : 0);
                        cmd.ExecuteNonQuery();
                    }
                    scope.CommitIfNeed();
                }
                return;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Update　クラウドデータ更新用
        /// </summary>
        /// <param name="entity">保存対象</param>
        /// <returns>実行結果</returns>
        public int Update(SqliteScope parentScope, JournalBookEntry entity)
        {
            try
            {
                int nResult = 0;
                using (var scope = new SqliteScope(parentScope))
                {
                    CreateTableIfNeed(scope);
                    // Rewrites every non-key column of the row found by (LocalId, ExistCloud) and
                    // returns the number of rows changed. If no row matches, the result is 0 and
                    // nothing is inserted.
                    string cmdStr = "UPDATE JournalBookEntry SET " +
                        " JournalHeaderId = @JournalHeaderId" +
                        ", Date = @Date" +
                        ", Number = @Number" +
                        ", InputUserId = @InputUserId" +
                        ", State = @State" +
                        ", MainDataDrCrMode = @MainDataDrCrMode" +
                        ", MainDataId = @MainDataId" +
                        ", MainTaxCalcMode = @MainTaxCalcMode" +
                        ", MainBuId = @MainBuId" +
                        ", MainKmkId = @MainKmkId" +
                        ", MainHojoId = @MainHojoId" +
                        ", MainTaxClassId = @MainTaxClassId" +
                        ", MainTaxMoney = @MainTaxMoney" +
                        ", MainTaxOrgMoney = @MainTaxOrgMoney" +
                        ", MatchDataId = @MatchDataId" +
                        ", MatchTaxCalcMode = @MatchTaxCalcMode" +
                        ", MatchBuId = @MatchBuId" +
                        ", MatchKmkId = @MatchKmkId" +
                        ", MatchHojoId = @MatchHojoId" +
                        ", MatchTaxClassId = @MatchTaxClassId" +
                        ", MatchTaxMoney = @MatchTaxMoney" +
                        ", MatchTaxOrgMoney = @MatchTaxOrgMoney" +
                        ", Money = @Money" +
                        ", Summary = @Summary" +
                        ", OrderNumber = @OrderNumber" +
                        ", ZanMoney = @ZanMoney" +
                        ", DefaultNumber = @DefaultNumber" +
                        ", ErrorMessage = @ErrorMessage" +
                        ", Acquired = @Acquired" +
                        " WHERE (LocalId = @LocalId AND ExistCloud = @ExistCloud) ";

                    using (var cmd = scope.CreateCommand(cmdStr))
                    {
                        // Same order as in Insert, because SetParameters fills values by index.
                        // The key parameters sit first here even though the SQL names them last in
                        // WHERE; binding goes by name, so their place in the SQL text does not
                        // matter.
                        cmd.Parameters.AddRange(new[] {
                            new SqliteParameter("@LocalId", System.Data.DbType.Int32),
                            new SqliteParameter("@ExistCloud", System.Data.DbType.Int32),
                            new SqliteParameter("@JournalHeaderId", System.Data.DbType.Int32),
                            new SqliteParameter("@Date", System.Data.DbType.Int32),
                            new SqliteParameter("@Number", System.Data.DbType.Int32),
                            new SqliteParameter("@InputUserId", System.Data.DbType.Int32),
                            new SqliteParameter("@State", System.Data.DbType.Int32),
                            new SqliteParameter("@MainDataDrCrMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MainDataId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxCalcMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MainBuId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainKmkId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainHojoId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxClassId", System.Data.DbType.Int32),
                            new SqliteParameter("@MainTaxMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MainTaxOrgMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MatchDataId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxCalcMode", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchBuId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchKmkId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchHojoId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxClassId", System.Data.DbType.Int32),
                            new SqliteParameter("@MatchTaxMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@MatchTaxOrgMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@Money", System.Data.DbType.Decimal),
                            new SqliteParameter("@Summary", System.Data.DbType.String),
                            new SqliteParameter("@OrderNumber", System.Data.DbType.Int32),
                            new SqliteParameter("@ZanMoney", System.Data.DbType.Decimal),
                            new SqliteParameter("@DefaultNumber", System.Data.DbType.Int32),
                            new SqliteParameter("@ErrorMessage", System.Data.DbType.String),
                            new SqliteParameter("@Acquired", System.Data.DbType.Int32)
});

                        SetParameters(entity, cmd);
                        nResult += cmd.ExecuteNonQuery();
                    }
                    scope.CommitIfNeed();
                }
                return nResult;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes values into indexes 0 to 30 of the command's parameters. The command must already
        /// hold at least 31 parameters in the column order that Insert and Update use. Booleans
        /// become 1 or 0, enums go through Convert.ToInt32, the optional ids go through
        /// ToSqliteNullableInt, and the two text fields go through ToSqliteString.
        /// </summary>
        private static void SetParameters(JournalBookEntry entity, SqliteCommand cmd)
        {
            int nCnt = 0;
            cmd.Parameters[nCnt++].Value = (int)entity.LocalId;
            cmd.Parameters[nCnt++].Value = (entity.ExistCloud ? 1 : 0);
            cmd.Parameters[nCnt++].Value = (int)entity.JournalHeaderId;
            cmd.Parameters[nCnt++].Value = (int)entity.Date;
            cmd.Parameters[nCnt++].Value = entity.Number;
            cmd.Parameters[nCnt++].Value = entity.InputUserId;
            // Convert.ToInt32 on an enum yields its numeric value, which is what CreateEntity
            // casts back from when reading.
            cmd.Parameters[nCnt++].Value = Convert.ToInt32(entity.State);
            cmd.Parameters[nCnt++].Value = Convert.ToInt32(entity.MainDataDrCrMode);
            cmd.Parameters[nCnt++].Value = (int)entity.MainDataId;
            cmd.Parameters[nCnt++].Value = Convert.ToInt32(entity.MainTaxCalcMode);
            cmd.Parameters[nCnt++].Value = entity.MainBuId.ToSqliteNullableInt();
            cmd.Parameters[nCnt++].Value = (int)entity.MainKmkId;
            cmd.Parameters[nCnt++].Value = entity.MainHojoId.ToSqliteNullableInt();
            cmd.Parameters[nCnt++].Value = (int)entity.MainTaxClassId;
            cmd.Parameters[nCnt++].Value = entity.MainTaxMoney;
            cmd.Parameters[nCnt++].Value = entity.MainTaxOrgMoney;
            cmd.Parameters[nCnt++].Value = (int)entity.MatchDataId;
            cmd.Parameters[nCnt++].Value = Convert.ToInt32(entity.MatchTaxCalcMode);
            cmd.Parameters[nCnt++].Value = entity.MatchBuId.ToSqliteNullableInt();
            cmd.Parameters[nCnt++].Value = (int)entity.MatchKmkId;
            cmd.Parameters[nCnt++].Value = entity.MatchHojoId.ToSqliteNullableInt();
            cmd.Parameters[nCnt++].Value = (int)entity.MatchTaxClassId;
            cmd.Parameters[nCnt++].Value = entity.MatchTaxMoney;
            cmd.Parameters[nCnt++].Value = entity.MatchTaxOrgMoney;
            cmd.Parameters[nCnt++].Value = entity.Money;
            cmd.Parameters[nCnt++].Value = entity.Summary.ToSqliteString();
            cmd.Parameters[nCnt++].Value = entity.OrderNumber;
            cmd.Parameters[nCnt++].Value = entity.ZanMoney;
            cmd.Parameters[nCnt++].Value = entity.DefaultNumber.ToSqliteNullableInt();
            cmd.Parameters[nCnt++].Value = entity.ErrorMessage.ToSqliteString();
            // Written as 1 or 0; CreateEntity treats any non-zero value as true.
            cmd.Parameters[nCnt++].Value = (entity.Acquired ? 1 : 0);
        }

        /// <summary>
        /// 仕訳帳入力情報取得
        /// </summary>
        /// <param name="parentScope">親トランザクション制御情報</param>
        /// <param name="phraseAfterSelect">Select句後文字列</param>
        /// <param name="parameters">検索対象</param>
        /// <returns>取得データ</returns>
        public List<JournalBookEntry> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    List<JournalBookEntry> JournalBookEntryList = new List<JournalBookEntry>();
					// phraseAfterSelect is appended as written after WHERE 1 = 1, so it must start
					// with AND, ORDER BY or similar, for example " AND LocalId = -1 " from
					// SelectZenzan. A null phrase joins as an empty string, so all rows are
					// returned. This method does not create the table first, so a missing table
					// surfaces as PcaDAException.
					string sql = "SELECT LocalId, ExistCloud, JournalHeaderId, Date, Number, InputUserId, State, MainDataDrCrMode, MainDataId, MainTaxCalcMode, MainBuId, MainKmkId, MainHojoId, MainTaxClassId, MainTaxMoney, MainTaxOrgMoney, MatchDataId, MatchTaxCalcMode, MatchBuId, MatchKmkId, MatchHojoId, MatchTaxClassId, MatchTaxMoney, MatchTaxOrgMoney, Money, Summary, OrderNumber, ZanMoney, DefaultNumber, ErrorMessage, Acquired FROM JournalBookEntry WHERE 1 = 1 " + phraseAfterSelect;
                    // Named placeholders in phraseAfterSelect take their values from the
                    // parameters object, as LoadMasters does by passing an anonymous object for
                    // @UserId.
                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                           // CreateEntity reads by position, so the SELECT list above and
                           // CreateEntity must stay in the same order.
                           JournalBookEntry item = CreateEntity(reader);
                           JournalBookEntryList.Add(item);
                        }
                    }
                    // An empty list, not null, when nothing matches.
                    return JournalBookEntryList;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads columns 0 to 30 in the order of Select's column list. The two-argument GetInt32
        /// with 0 is used for the columns the table lets hold NULL, and also for MatchKmkId and
        /// MatchTaxClassId. The enum fields are cast back from the integers SetParameters stored.
        /// </summary>
        private static JournalBookEntry CreateEntity(SqliteDataReader reader)
        {
            var entity = new JournalBookEntry();
            int index = 0;
            entity.LocalId = reader.GetInt32(index++);
            // ExistCloud is stored as an integer 0 or 1 and read here as a boolean.
            entity.ExistCloud = reader.GetBoolean(index++);
            entity.JournalHeaderId = reader.GetInt32(index++);
            // Dates are held as plain integers in the table and cast to IntDate only here.
            entity.Date = (IntDate)reader.GetInt32(index++);
            entity.Number = reader.GetInt32(index++);
            entity.InputUserId = reader.GetInt32(index++);
            entity.State = (JournalState)reader.GetInt32(index++);
            entity.MainDataDrCrMode = (DrCrMode)reader.GetInt32(index++);
            entity.MainDataId = reader.GetInt32(index++);
            entity.MainTaxCalcMode = (TaxCalcMode)reader.GetInt32(index++);
            entity.MainBuId = reader.GetInt32(index++, 0);
            entity.MainKmkId = reader.GetInt32(index++);
            entity.MainHojoId = reader.GetInt32(index++, 0);
            entity.MainTaxClassId = reader.GetInt32(index++);
            entity.MainTaxMoney = reader.GetDecimal(index++);
            entity.MainTaxOrgMoney = reader.GetDecimal(index++);
            entity.MatchDataId = reader.GetInt32(index++);
            entity.MatchTaxCalcMode = (TaxCalcMode)reader.GetInt32(index++);
            entity.MatchBuId = reader.GetInt32(index++, 0);
            entity.MatchKmkId = reader.GetInt32(index++, 0);
            entity.MatchHojoId = reader.GetInt32(index++, 0);
            entity.MatchTaxClassId = reader.GetInt32(index++, 0);
            entity.MatchTaxMoney = reader.GetDecimal(index++);
            entity.MatchTaxOrgMoney = reader.GetDecimal(index++);
            entity.Money = reader.GetDecimal(index++);
            // Summary and ErrorMessage are read through GetTrimmedString; their values on the way
            // in come from ToSqliteString in SetParameters.
            entity.Summary = reader.GetTrimmedString(index++);
            entity.OrderNumber = reader.GetInt32(index++);
            entity.ZanMoney = reader.GetDecimal(index++);
            entity.DefaultNumber = reader.GetInt32(index++, 0);
            entity.ErrorMessage = reader.GetTrimmedString(index++);
            // Rows that existed before the Acquired column was added hold NULL there and are read
            // through the 0 default, so such rows come back with Acquired false.
            entity.Acquired = reader.GetInt32(index++, 0) != 0;
            return entity;
        }

        /// <summary> 引数に指定される検索条件による行数を返します </summary>
        public int SelectCount(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // Takes the same kind of phrase and parameters as Select. SQLite returns COUNT
                    // as a 64-bit value, which is narrowed with Convert.ToInt32.
                    string sql = "SELECT COUNT (*) FROM JournalBookEntry WHERE 1 = 1 " + phraseAfterSelect;
                    return Convert.ToInt32(scope.ExecuteScalar(sql, parameters));
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Lists ids, without loading whole entries. When journalBookIdCondition is given, the date
        /// range always applies. MainHojoId and MainBuId filters apply only when KmkId is positive:
        /// with KmkId 0 and HojoId 5, the HojoId is ignored. phraseAfterSelect is appended after
        /// these conditions.
        /// </summary>
        public List<JournalBookId> SelectIdList(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null, JournalBookIdCondition journalBookIdCondition = null)
        {
            try
            {
                var resultList = new List<JournalBookId>();
                using (var scope = new SqliteScope(parentScope))
                {
                    var stringBuilder = new StringBuilder("SELECT LocalId, OrderNumber, ExistCloud FROM JournalBookEntry WHERE 1 = 1 ");
                    if (journalBookIdCondition != null)
                    {
                        if (journalBookIdCondition.KmkId > 0)
                        {
                            // The ids are integers, so they are formatted straight into the SQL
                            // and need no parameters.
                            stringBuilder.AppendFormat("AND MainKmkId = {0} ", journalBookIdCondition.KmkId);
                            if (journalBookIdCondition.HojoId > 0)
                            {
                                stringBuilder.AppendFormat("AND MainHojoId = {0} ", journalBookIdCondition.HojoId);
                            }
                            if (journalBookIdCondition.BuId > 0)
                            {
                                stringBuilder.AppendFormat("AND MainBuId = {0} ", journalBookIdCondition.BuId);
                            }
                        }
                        // BETWEEN includes both ends. The IntDate values are cast to int to match
                        // how the Date column is stored.
                        stringBuilder.AppendFormat("AND Date BETWEEN {0} AND {1} ", (int)journalBookIdCondition.FromDate, (int)journalBookIdCondition.ToDate);
                    }
                    var sql = stringBuilder.ToString() + phraseAfterSelect;
                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            int index = 0;
                            // MainJournalDataId receives the row's LocalId, as Insert does for the
                            // ids it returns.
                            JournalBookId item = new JournalBookId
                            {
                                MainJournalDataId = reader.GetInt32(index++),
                                OrderNumber = reader.GetInt32(index++),
                                ExistCloud = reader.GetBoolean(index++)
                            };
                            // Rows with LocalId 0 or below are left out, which excludes the
                            // LocalId -1 row that SelectZenzan reads.
                            if (item.MainJournalDataId > 0)
                            {
                                resultList.Add(item);
                            }
                        }
                    }
                }
                return resultList;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the same list it was given, with name and LockType fields filled on each entry.
        /// It loads the user's lock rows, the first Comp row and four name lookups once, then
        /// resolves each entry from memory. The number of queries therefore does not grow with the
        /// number of entries.
        /// </summary>
        public List<JournalBookEntry> MergeMasterInformation(SqliteScope parentScope, List<JournalBookEntry> entryList, string systemUserId)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    var lockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, null, null);
                    // ToDictionary throws if two lock rows share a LockBuId (or a LockKmkId
                    // below), and that failure comes out as PcaDAException. Lock rows with an id
                    // of 0 or less are left out of each dictionary.
                    var lockBuDict = lockList.FindAll(masterLock => masterLock.LockBuId > 0).ToDictionary(masterLock => masterLock.LockBuId);
                    var lockKmkDict = lockList.FindAll(masterLock => masterLock.LockKmkId > 0).ToDictionary(masterLock => masterLock.LockKmkId);

                    // Only the first Comp row is used. An empty Comp table makes the index throw,
                    // which also ends as PcaDAException.
                    Comp comp = new DAComp().Select(scope, null, null)[0];

                    // HashSets keep each id once however many entries share it. Hojo and tax ids
                    // are gathered only from the match side, because names are set only for that
                    // side. Ids of 0 are collected too and simply find no name.
                    var kmkIdList = new HashSet<int>();
                    var hojoIdList = new HashSet<int>();
                    var buIdList = new HashSet<int>();
                    var taxIdList = new HashSet<int>();
                    entryList.ForEach(delegate(JournalBookEntry entry)
                    {
                        kmkIdList.Add(entry.MainKmkId);
                        kmkIdList.Add(entry.MatchKmkId);
                        hojoIdList.Add(entry.MatchHojoId);
                        buIdList.Add(entry.MainBuId);
                        buIdList.Add(entry.MatchBuId);
                        taxIdList.Add(entry.MatchTaxClassId);
                    });

                    // With an empty entryList every set is empty, and each lookup then runs
                    // without a WHERE and reads its whole table.
                    var kmkNamesDict = SelectKmkNames(scope, comp, kmkIdList);
                    var hojoNamesDict = SelectHojoNames(scope, hojoIdList);
                    var buNamesDict = SelectBuNames(scope, buIdList);
                    var taxNamesDict = SelectTaxNames(scope, taxIdList);

                    // Order matters within an entry: the main account lock is applied first, then
                    // the match account lock, then the locks of the two Bu ids. Each step can only
                    // move LockType as SetMasterLock allows.
                    entryList.ForEach(delegate(JournalBookEntry entry)
                    {
                        MasterLock lockMainKmk;
                        if (lockKmkDict.TryGetValue(entry.MainKmkId, out lockMainKmk))
                        {
                            SetMasterLock(entry, lockMainKmk);
                        }

                        KmkNames mainKmkNames;
                        // mainKmkNames is used only to decide whether the main Bu name is shown;
                        // no main account name is set here.
                        kmkNamesDict.TryGetValue(entry.MainKmkId, out mainKmkNames);

                        MasterLock lockMatchKmk;
                        KmkNames matchKmkNames;
                        SetMatchKmkName(kmkNamesDict, lockKmkDict, entry, out lockMatchKmk, out matchKmkNames);

                        SetMatchHojoName(hojoNamesDict, entry, lockMatchKmk);
                        SetMainBuName(comp, buNamesDict, lockBuDict, entry, mainKmkNames);
                        SetMatchBuName(comp, buNamesDict, lockBuDict, entry, matchKmkNames);
                        SetMatchTaxClassName(taxNamesDict, entry);
                    });
                }
                return entryList;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Name row for one Kmk, extended with the attribute fields IsPL needs. IsPL asks
        /// KmkAttributeGroupTool whether GroupType, read under Pattern, belongs to the PL科目 group.
        /// </summary>
        class KmkNames : MasterNames
        {
            public long GroupType { get; set; }
            public int Pattern { get; set; }
            public bool IsPL { get { return KmkAttributeGroupTool.IsGroupType(this.GroupType, this.Pattern, KmkAttributeGroupType.PL科目); } }
        }

        /// <summary>
        /// Id and name read from one master row, used as the value type of the name dictionaries.
        /// </summary>
        class MasterNames
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Keyed by Kmk Id. The inner join keeps only Kmk rows that have a KmkAttribute row with
        /// the same link number and Comp's DefaultKmkAttributePattern. A Kmk without one is absent
        /// here, so SetMatchKmkName gives it the placeholder name. If the join yields two rows for
        /// one Id, Add throws.
        /// </summary>
        private static Dictionary<int, KmkNames> SelectKmkNames(SqliteScope scope, Comp comp, HashSet<int> kmkIdList)
        {
            string joinWhere = string.Empty;
            if (kmkIdList.Count > 0)
            {
                // The ids are integers from a HashSet, so they join into a list without quoting or
                // repeats. With no ids, the filter is left out and every joined row is read.
                joinWhere = string.Format("WHERE Id IN ({0})", string.Join(",", kmkIdList));
            }
            
            var result = new Dictionary<int, KmkNames>();
            using (var reader = scope.ExecuteReader("SELECT * FROM " +
                                                     "(SELECT K.Id, K.Name, KA.GroupType, KA.Pattern FROM Kmk AS K " +
                                                     "INNER JOIN (SELECT LinkNumber, GroupType, Pattern FROM KmkAttribute) KA " +
                                                     "ON K.KmkAttributeLinkNumber = KA.LinkNumber AND KA.Pattern = " + comp.DefaultKmkAttributePattern + " " +
                                                     ") JoinKmk " + joinWhere, null))
            {
                while (reader.Read())
                {
                    int i = 0;
                    var item = new KmkNames
                    {
                        Id = reader.GetInt32(i++),
                        Name = reader.GetTrimmedString(i++),
                        GroupType = reader.GetInt64(i++),
                        Pattern = reader.GetInt32(i++)
                    };
                    result.Add(item.Id, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern as SelectKmkNames, over the Hojo table, with no join. An empty set reads
        /// the whole table.
        /// </summary>
        private static Dictionary<int, MasterNames> SelectHojoNames(SqliteScope scope, HashSet<int> hojoIdList)
        {
            string joinWhere = string.Empty;
            if (hojoIdList.Count > 0)
            {
                joinWhere = string.Format("WHERE Id IN ({0})", string.Join(",", hojoIdList));
            }
            
            var result = new Dictionary<int, MasterNames>();
            using (var reader = scope.ExecuteReader("SELECT Id, Name FROM Hojo " + joinWhere, null))
            {
                while (reader.Read())
                {
                    int i = 0;
                    var item = new MasterNames
                    {
                        Id = reader.GetInt32(i++),
                        Name = reader.GetTrimmedString(i++)
                    };
                    result.Add(item.Id, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern over the Bu table, keyed by Id.
        /// </summary>
        private static Dictionary<int, MasterNames> SelectBuNames(SqliteScope scope, HashSet<int> buIdList)
        {
            string joinWhere = string.Empty;
            if (buIdList.Count > 0)
            {
                joinWhere = string.Format("WHERE Id IN ({0})", string.Join(",", buIdList));
            }
            
            var result = new Dictionary<int, MasterNames>();
            using (var reader = scope.ExecuteReader("SELECT Id, Name FROM Bu " + joinWhere, null))
            {
                while (reader.Read())
                {
                    int i = 0;
                    var item = new MasterNames
                    {
                        Id = reader.GetInt32(i++),
                        Name = reader.GetTrimmedString(i++)
                    };
                    result.Add(item.Id, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern over the TaxClass table, keyed by Id.
        /// </summary>
        private static Dictionary<int, MasterNames> SelectTaxNames(SqliteScope scope, HashSet<int> taxIdList)
        {
            string joinWhere = string.Empty;
            if (taxIdList.Count > 0)
            {
                joinWhere = string.Format("WHERE Id IN ({0})", string.Join(",", taxIdList));
            }

            var result = new Dictionary<int, MasterNames>();
            using (var reader = scope.ExecuteReader("SELECT Id, Name FROM TaxClass " + joinWhere, null))
            {
                while (reader.Read())
                {
                    int i = 0;
                    var item = new MasterNames
                    {
                        Id = reader.GetInt32(i++),
                        Name = reader.GetTrimmedString(i++)
                    };
                    result.Add(item.Id, item);
                }
            }
            return result;
        }

        /// <summary>
        /// Gives MatchKmkName one of three values: empty when MatchKmkId is 0, the placeholder name
        /// when the id has no name row or its lock is NoDataRegister, and the stored name
        /// otherwise. The match account's lock is returned so that SetMatchHojoName can apply the
        /// same hiding rule.
        /// </summary>
        private static void SetMatchKmkName(Dictionary<int, KmkNames> kmkNamesDict, Dictionary<int, MasterLock> lockKmkDict, JournalBookEntry entry, out MasterLock lockMatchKmk, out KmkNames matchKmkNames)
        {
            lockMatchKmk = null;
            // The lock is merged into the entry even when MatchKmkId is 0 or has no name, as long
            // as a lock row exists for that id.
            if (lockKmkDict.TryGetValue(entry.MatchKmkId, out lockMatchKmk))
            {
                SetMasterLock(entry, lockMatchKmk);
            }
            
            kmkNamesDict.TryGetValue(entry.MatchKmkId, out matchKmkNames);

            if (entry.MatchKmkId == 0)
            {
                entry.MatchKmkName = string.Empty;
            }
            else if (matchKmkNames == null || (lockMatchKmk != null && lockMatchKmk.LockType == MasterLockType.NoDataRegister))
            {
                entry.MatchKmkName = "不明な勘定科目";
            }
            else
            {
                entry.MatchKmkName = matchKmkNames.Name;
            }
        }

        /// <summary>
        /// Follows the same three cases as SetMatchKmkName. The lock that hides the name is the
        /// match account's lock, not a lock on the Hojo itself, because no Hojo lock is loaded.
        /// </summary>
        private static void SetMatchHojoName(Dictionary<int, MasterNames> hojoNamesDict, JournalBookEntry entry, MasterLock lockMatchKmk)
        {
            if (entry.MatchHojoId == 0)
            {
                entry.MatchHojoName = string.Empty;
            }
            else
            {
                MasterNames matchHojoNames;
                hojoNamesDict.TryGetValue(entry.MatchHojoId, out matchHojoNames);
                if (matchHojoNames == null || (lockMatchKmk != null && lockMatchKmk.LockType == MasterLockType.NoDataRegister))
                {
                    entry.MatchHojoName = "不明な補助科目";
                }
                else
                {
                    entry.MatchHojoName = matchHojoNames.Name;
                }
            }
        }

        /// <summary>
        /// The name stays empty when Comp has BuManageMode None, when the mode is PLKmk and the
        /// main account is unknown or not a PL account, or when MainBuId is 0. Example: under
        /// PLKmk, an entry on a non-PL account with MainBuId 3 gets an empty name, and the lock on
        /// 3 is not applied. Otherwise the Bu lock is merged first, and it decides between the
        /// placeholder and the stored name.
        /// </summary>
        private static void SetMainBuName(Comp comp, Dictionary<int, MasterNames> buNamesDict, Dictionary<int, MasterLock> lockBuDict, JournalBookEntry entry, KmkNames mainKmkNames)
        {
            if (comp.BuManageMode == BuManageMode.None || (comp.BuManageMode == BuManageMode.PLKmk && (mainKmkNames == null || !mainKmkNames.IsPL)) || entry.MainBuId == 0)
            {
                entry.MainBuName = string.Empty;
                return;
            }
            
            MasterLock lockMainBu = null;
            if (lockBuDict.TryGetValue(entry.MainBuId, out lockMainBu))
            {
                SetMasterLock(entry, lockMainBu);
            }

            MasterNames mainBuNames;
            buNamesDict.TryGetValue(entry.MainBuId, out mainBuNames);
            if (mainBuNames == null || (lockMainBu != null && lockMainBu.LockType == MasterLockType.NoDataRegister))
            {
                entry.MainBuName = "不明な部門";
            }
            else
            {
                entry.MainBuName = mainBuNames.Name;
            }
        }

        /// <summary>
        /// Mirror of SetMainBuName for the match side. Whether a name is shown depends on the match
        /// account's KmkNames.
        /// </summary>
        private static void SetMatchBuName(Comp comp, Dictionary<int, MasterNames> buNamesDict, Dictionary<int, MasterLock> lockBuDict, JournalBookEntry entry, KmkNames matchKmkNames)
        {
            if (comp.BuManageMode == BuManageMode.None || (comp.BuManageMode == BuManageMode.PLKmk && (matchKmkNames == null || !matchKmkNames.IsPL)) || entry.MatchBuId == 0)
            {
                entry.MatchBuName = string.Empty;
                return;
            }
            
            MasterLock lockMatchBu = null;
            if (lockBuDict.TryGetValue(entry.MatchBuId, out lockMatchBu))
            {
                SetMasterLock(entry, lockMatchBu);
            }

            MasterNames matchBuNames;
            buNamesDict.TryGetValue(entry.MatchBuId, out matchBuNames);
            if (matchBuNames == null || (lockMatchBu != null && lockMatchBu.LockType == MasterLockType.NoDataRegister))
            {
                entry.MatchBuName = "不明な部門";
            }
            else
            {
                entry.MatchBuName = matchBuNames.Name;
            }
        }

        /// <summary>
        /// Tax classes have no lock rows here, so only the id and the lookup decide: empty for 0,
        /// the placeholder when there is no row, and the stored name otherwise.
        /// </summary>
        private static void SetMatchTaxClassName(Dictionary<int, MasterNames> taxNamesDict, JournalBookEntry entry)
        {
            if (entry.MatchTaxClassId == 0)
            {
                entry.MatchTaxClassName = string.Empty;
            }
            else
            {
                MasterNames matchTaxClassNames;
                taxNamesDict.TryGetValue(entry.MatchTaxClassId, out matchTaxClassNames);
                if (matchTaxClassNames == null)
                {
                    entry.MatchTaxClassName = "不明な税区分";
                }
                else
                {
                    entry.MatchTaxClassName = matchTaxClassNames.Name;
                }
            }
        }

        /// <summary>
        /// Lets LockType only move toward a stricter lock: a Regular entry takes any lock type it
        /// meets, a ReadOnly entry changes only to NoDataRegister, and any other value stays.
        /// Example: Regular meets ReadOnly and becomes ReadOnly, then meets NoDataRegister and
        /// becomes NoDataRegister, and a later ReadOnly leaves it as it is.
        /// </summary>
        private static void SetMasterLock(JournalBookEntry entry, MasterLock masterLock)
        {
            if (MasterLockType.Regular == entry.LockType ||
                ((MasterLockType.ReadOnly == entry.LockType) && (MasterLockType.NoDataRegister == masterLock.LockType)))
            {
                entry.LockType = masterLock.LockType;
            }
        }

        /// <summary>
        /// The value comes from the row with LocalId -1, whichever its ExistCloud is. Returns 0
        /// when no such row exists; when there are two, the first one the reader returns is used.
        /// </summary>
        public decimal SelectZenzan(SqliteScope parentScope)
        {
            var list = Select(parentScope, " AND LocalId = -1 ", null);
            if (list.Count < 1)
            {
                return 0;
            }
            return list[0].ZanMoney;
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure with a
        /// PcaBusinessException carrying a user-facing message. It returns nothing on success. It
        /// is not wrapped like the data methods, so errors from LoadMasters reach the caller
        /// unchanged.
        /// </summary>
        public void CheckSafe(SqliteScope parentScope, JournalBookEntry journalBookEntry, string systemUserId)
        {
            // Both arguments are checked before any master data is loaded.
            if (journalBookEntry == null) throw new ArgumentNullException("journalBookEntry");
            if (systemUserId == null) throw new ArgumentNullException("systemUserId");

            // All master data is loaded again on every call; nothing is cached between calls.
            var masters = LoadMasters(parentScope, systemUserId);
            // Duplicate tax class Ids would make ToDictionary throw here, before any rule is
            // checked.
            var taxClassDict = masters.TaxClassList.ToDictionary(t => t.Id);

            // The entity's own Validate(false) runs before any check against master data.
            if (!journalBookEntry.Validate(false))
            {
                ThrowPcaBusinessException(
                    "指定した仕訳に誤りがあります。");
            }

            // The date must fall inside Comp's StartDate to EndDate range, both ends included.
            if (masters.Comp.StartDate > journalBookEntry.Date || masters.Comp.EndDate < journalBookEntry.Date)
            {
                ThrowPcaBusinessException(
                    "取引日付に会計期間外の日付が指定されています。");
            }

            // Data of version 3.8 or later uses Tool.IsBeforeJournalLockDate with
            // JournalClass.Normal, and its message also names the lock's journal class. Older data
            // compares dates directly, so an entry dated exactly on JournalLockDate is rejected.
            if (0 <= PcaBaseFrameworkVersion.Compare(masters.Comp.DataVersion, "3.8"))
            {
                if (Tool.IsBeforeJournalLockDate(journalBookEntry.Date, JournalClass.Normal, masters.Comp))
                {
                    throw new PcaBusinessException(
                        string.Format("取引日付に仕訳締切日付 '{0} {1}' 以前が指定されています。", masters.Comp.JournalLockDate, masters.Comp.JournalLockJournalClass.ToStringExLongText()));
                }
            }
            else
            {
                if (masters.Comp.JournalLockDate >= journalBookEntry.Date)
                {
                    ThrowPcaBusinessException(
                        string.Format("取引日付に仕訳締切日 '{0}' 以前が指定されています。", masters.Comp.JournalLockDate));
                }
            }

            // The input user loaded for systemUserId can have dates they may not enter; Tool
            // decides this from that user.
            if (Tool.IsForbiddenJournalInputDate(journalBookEntry.Date, masters.InputUser))
            {
                ThrowPcaBusinessException(
                    "取引日付に許可されていない日付が指定されています。");
            }

            // Only a zero amount is rejected at this point; the sign of Money is not checked.
            if (journalBookEntry.Money == 0)
            {
                ThrowPcaBusinessException(
                    "金額が設定されていません。");
            }

            // The main account must be present in the KmkDict loaded for this user.
            Kmk mainKmk = null;
            if (!masters.KmkDict.TryGetValue(journalBookEntry.MainKmkId, out mainKmk))
            {
                ThrowPcaBusinessException(
                    "指定された自分科目は存在しません。");
            }

            // A MainHojoId of 0 passes without checks. A non-zero one must exist, and must also be
            // paired with MainKmkId in HojoIdCombinationList. The second test also covers the
            // first, but the first gives a more specific message.
            if (journalBookEntry.MainHojoId != 0)
            {
                if (!masters.HojoIdCombinationList.Exists(h => h.Id == journalBookEntry.MainHojoId))
                {
                    ThrowPcaBusinessException(
                        "指定された自分補助は存在しません。");
                }

                if (!masters.HojoIdCombinationList.Exists(h => journalBookEntry.MainKmkId == h.KmkId && journalBookEntry.MainHojoId == h.Id))
                {
                    ThrowPcaBusinessException(
                        "自分補助に指定された補助科目は、自分科目に指定された勘定科目の補助科目ではありません。");
                }
            }

            // ValidateBu decides from Comp's BuManageMode and the main account whether MainBuId is
            // required.
            ValidateBu(journalBookEntry.MainBuId, masters, mainKmk, "自分部門");

            // A main tax class of 0 is allowed and leaves mainTaxClass null. The checks further
            // down allow for that null.
            TaxClass mainTaxClass = null;
            if (journalBookEntry.MainTaxClassId != 0 && !taxClassDict.TryGetValue(journalBookEntry.MainTaxClassId, out mainTaxClass))
            {
                ThrowPcaBusinessException(
                    "指定された自分税区分は存在しません。");
            }

            // Unlike the main side, a match account is required.
            Kmk matchKmk = null;
            if (journalBookEntry.MatchKmkId != 0)
            {
                if (!masters.KmkDict.TryGetValue(journalBookEntry.MatchKmkId, out matchKmk))
                {
                    ThrowPcaBusinessException(
                        "指定された相手科目は存在しません。");
                }
            }
            else
            {
                ThrowPcaBusinessException(
                    "相手科目が設定されていません。");
            }

            if (journalBookEntry.MatchHojoId != 0)
            {
                if (!masters.HojoIdCombinationList.Exists(h => h.Id == journalBookEntry.MatchHojoId))
                {
                    ThrowPcaBusinessException(
                        "指定された相手補助は存在しません。");
                }

                if (!masters.HojoIdCombinationList.Exists(h => journalBookEntry.MatchKmkId == h.KmkId && journalBookEntry.MatchHojoId == h.Id))
                {
                    ThrowPcaBusinessException(
                        "相手補助に指定された補助科目は、相手科目に指定された勘定科目の補助科目ではありません。");
                }
            }
            else
            {
                // With MatchHojoId 0 the entry is still rejected if the match account has any Hojo
                // paired with it in HojoIdCombinationList. The main side has no such check.
                if (masters.HojoIdCombinationList.Exists(h => h.KmkId == journalBookEntry.MatchKmkId))
                {
                    ThrowPcaBusinessException(
                        "相手補助が設定されていません。");
                }
            }

            ValidateBu(journalBookEntry.MatchBuId, masters, matchKmk, "相手部門");

            // A match tax class is required, so once this block passes, matchTaxClass is set for
            // the rate and code checks below.
            TaxClass matchTaxClass = null;
            if (journalBookEntry.MatchTaxClassId != 0)
            {
                if (!taxClassDict.TryGetValue(journalBookEntry.MatchTaxClassId, out matchTaxClass))
                {
                    ThrowPcaBusinessException(
                        "指定された相手税区分は存在しません。");
                }
            }
            else
            {
                ThrowPcaBusinessException(
                    "相手税区分が設定されていません。");
            }

            // Both accounts are known to exist here, because a missing one has already caused a
            // throw.
            ValidateKmk(mainKmk, "自分科目");
            ValidateKmk(matchKmk, "相手科目");

            // Rejects an entry whose main and match tax classes both have a non-zero rate. A null
            // main tax class skips this test.
            if (mainTaxClass != null && mainTaxClass.Rate != 0 && matchTaxClass.Rate != 0)
            {
                ThrowPcaBusinessException(
                    "貸借両方に税額が発生する仕訳は入力できません。");
            }

            // A tax account may not carry its own tax amount, on either side.
            if ((mainKmk.IsTaxKmk && journalBookEntry.MainTaxMoney != 0) ||
               (matchKmk.IsTaxKmk && journalBookEntry.MatchTaxMoney != 0))
            {
                ThrowPcaBusinessException(
                    "税額を入力できない科目で、税額が設定されています。");
            }

            // A tax class of rate 0, or no main tax class at all, may not carry a tax amount.
            if (((mainTaxClass == null || mainTaxClass.Rate == 0) && journalBookEntry.MainTaxMoney != 0) ||
                (matchTaxClass.Rate == 0 && journalBookEntry.MatchTaxMoney != 0))
            {
                ThrowPcaBusinessException(
                    "税額を入力できない税区分で、税額が設定されています。");
            }

            // The NotCalc mode forbids a tax amount on the side that uses it.
            if ((journalBookEntry.MainTaxCalcMode == TaxCalcMode.NotCalc && journalBookEntry.MainTaxMoney != 0) ||
                (journalBookEntry.MatchTaxCalcMode == TaxCalcMode.NotCalc && journalBookEntry.MatchTaxMoney != 0))
            {
                ThrowPcaBusinessException(
                    "仕訳明細の税計算モードに [税計算しない] が設定されています。" + Environment.NewLine + "消費税額は指定できません。");
            }

            // An account counts as cash when its KmkAttributeLinkNumber falls within Genyokin_From
            // to Genyokin_To, both ends included.
            var isCashMainKmk = KmkAttributeRange.Genyokin_From <= mainKmk.KmkAttributeLinkNumber && mainKmk.KmkAttributeLinkNumber <= KmkAttributeRange.Genyokin_To;
            var isCashMatchKmk = KmkAttributeRange.Genyokin_From <= matchKmk.KmkAttributeLinkNumber && matchKmk.KmkAttributeLinkNumber <= KmkAttributeRange.Genyokin_To;

            // On such an account the tax class must have Code "00". A main side with no tax class
            // passes.
            if ((isCashMainKmk && mainTaxClass != null && mainTaxClass.Code != "00") ||
                (isCashMatchKmk && matchTaxClass.Code != "00"))
            {
                ThrowPcaBusinessException(
                    "現預金科目では税区分の変更はできません。");
            }
        }

        /// <summary>
        /// The account must have the Regular lock for this user, and UseMode must be true.
        /// </summary>
        private void ValidateKmk(Kmk targetKmk, string targetName)
        {
            if (targetKmk.MasterLockType != MasterLockType.Regular)
            {
                ThrowPcaBusinessException(
                    string.Format("指定された{0}は登録権限がありません。", targetName));
            }

            if (targetKmk.UseMode == false)
            {
                ThrowPcaBusinessException(
                    string.Format("指定された{0}の使用区分は [使用しない] に設定されているため、使用できません。", targetName));
            }
        }

        /// <summary>
        /// When BuManageMode is not None and buId is non-zero, the id must exist in BuDict. A Bu is
        /// then required, with a Regular lock, when the mode is AllKmk, or when it is PLKmk and the
        /// account is in the PL科目 group; the &amp;&amp; binds before the ||. Example: under PLKmk
        /// with a non-PL account, buId 0 passes.
        /// </summary>
        private void ValidateBu(int buId, JournalMasterData masters, Kmk kmk, string targetName)
        {
            Bu bu = null;
            if (masters.Comp.BuManageMode != BuManageMode.None && buId != 0 && !masters.BuDict.TryGetValue(buId, out bu))
            {
                ThrowPcaBusinessException(
                    string.Format("指定された{0}は存在しません。", targetName));
            }

            if (masters.Comp.BuManageMode == BuManageMode.AllKmk ||
                masters.Comp.BuManageMode == BuManageMode.PLKmk && kmk.IsGroupType(KmkAttributeGroupType.PL科目))
            {
                if (buId == 0)
                {
                    ThrowPcaBusinessException(
                        string.Format("{0}が設定されていません。", targetName));
                }
                
                // bu was looked up by the check above whenever buId is non-zero and the mode is
                // not None, which holds in both modes that reach this line.
                if(bu.MasterLockType != MasterLockType.Regular)
                {
                    ThrowPcaBusinessException(
                        string.Format("指定された{0}は登録権限がありません。", targetName));
                }
            }
        }

        /// <summary>
        /// Always throws. Callers keep a statement after it only because the compiler cannot see
        /// that the method never returns.
        /// </summary>
        private void ThrowPcaBusinessException(string errorMessage)
        {
            throw new PcaBusinessException(errorMessage);
        }

        /// <summary>
        /// Builds the master data CheckSafe works from: the first Comp row, the Kmk and Bu rows
        /// loaded for this user, the Hojo-to-Kmk pairs, every tax class, and the first area user
        /// whose UserId matches. An empty Comp table or an unknown user makes the [0] index throw,
        /// and that exception is not wrapped.
        /// </summary>
        private JournalMasterData LoadMasters(SqliteScope parentScope, string systemUserId)
        {
            using (var scope = new SqliteScope(parentScope))
            {
                return new JournalMasterData
                {
                    Comp = new DAComp().Select(scope, null, null)[0],
                    KmkDict = new DAKmk().Select(scope, systemUserId, null, null).ToDictionary(k => k.Id),
                    BuDict = new DABu().Select(scope, systemUserId, null, null).ToDictionary(b => b.Id),
                    HojoIdCombinationList = new DAHojo().SelectIdCombination(scope, null, null),
                    TaxClassList = new DATaxClass().Select(scope, null, null),
                    InputUser = new DAAreaUser().Select(scope, " AND UserId = @UserId", new { UserId = systemUserId })[0]
                };
            }
        }
    }
}
