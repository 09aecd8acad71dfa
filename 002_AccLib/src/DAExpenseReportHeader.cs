/*
 * Reads and writes expense report header rows in a SQLite table, creating the table when it is
 * absent and adding and backfilling the FromDateText column when an existing table lacks it. Each
 * public method opens a child SqliteScope from the caller's scope, runs its SQL, and rethrows any
 * failure as PcaDAException with the original as inner exception; only the writing methods call
 * CommitIfNeed. Insert, Update, Delete and UpdateExpenseReportState call CreateTableIfNeed first.
 * Reads go through CreateEntity and writes through SetParameters, both of which work by position,
 * so the SELECT column lists and the parameter arrays must keep the same order.
 */
namespace AccLib {
    using System;
    using System.Data;
    using System.Collections.Generic;
    using PCA.CloudLib;
    using Mono.Data.Sqlite;

    /// <summary>
    /// Has no fields, so all state lives in the database reached through the scope that callers
    /// pass in.
    /// </summary>
    internal class DAExpenseReportHeader
    {

        /// <summary>
        /// ExpenseReportHeaderテーブルの存在確認して、なければ作る
        /// </summary>
        /// <param name="parentScope"></param>
        /// <returns></returns>
        public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            // Failures in the CREATE, the ALTER, the backfill or the commit all come out as
            // PcaDAException.
            try
            {
                // Building the scope from parentScope lets Insert, Update, Delete and
                // UpdateExpenseReportState pass their own scope in, so the table check runs inside
                // their work.
                using (var scope = new SqliteScope(parentScope))
                {
                    // Current schema. Id is the primary key, dates are integer columns next to
                    // optional text forms, and FirstJournalId, JournalId, Number and both update
                    // times may be NULL. FromDateText is already in this list, so a table created
                    // here never enters the migration branch below.
                    var createIf = "" +
                        "CREATE TABLE IF NOT EXISTS [ExpenseReportHeader] (" +
                        "[Id]  INTEGER NOT NULL ," +
                        "[ExpenseReportType]  TEXT(20) NOT NULL ," +
                        "[State]  INTEGER NOT NULL ," +
                        "[Date]  INTEGER NOT NULL ," +
                        "[DateText]  TEXT(20) ," +
                        "[Business]  TEXT(40) NOT NULL ," +
                        "[BusinessTo]  TEXT(40) ," +
                        "[FromDate]  INTEGER NOT NULL ," +
                        "[EndDate]  INTEGER NOT NULL ," +
                        "[Memo]  TEXT(40) ," +
                        "[TotalMoney]  NUMERIC NOT NULL ," +
                        "[FirstJournalId]  INTEGER ," +
                        "[JournalId]  INTEGER ," +
                        "[Number]  INTEGER ," +
                        "[FirstJournalUpdateTime]  TEXT ," +
                        "[JournalUpdateTime]  TEXT ," +
                        "[ImageCount]  INTEGER NOT NULL ," +
                        "[UniqueId]  TEXT(20) NOT NULL ," +
                        "[FromDateText]  TEXT(20) ," +
                        "PRIMARY KEY (Id)" +
                        ");";
                    // IF NOT EXISTS leaves an existing table untouched, including one created
                    // before FromDateText was added to the schema; the column check below covers
                    // that case.
                    scope.ExecuteNonQuery(createIf);

                    // Runs only for a table that existed without FromDateText. Once the column is
                    // added, later calls skip this whole block.
                    if (!scope.GetColumnNames("ExpenseReportHeader").Contains("FromDateText"))
                    {
                        // ADD COLUMN leaves the new column NULL in every existing row, which is
                        // why those rows are backfilled next.
                        createIf = "" +
                            "ALTER TABLE [ExpenseReportHeader] ADD COLUMN " +
                            "[FromDateText]  TEXT(20); ";
                        scope.ExecuteNonQuery(createIf);

                        // Id/FromDate pairs are collected first, and the reader is disposed before
                        // any UPDATE runs, so no row is written while the SELECT cursor is still
                        // open on the same table.
                        var combinationList = new List<ExpenseReportIdFromDateCombination>();
                        // Matches empty strings as well as NULL. Rows that already hold a
                        // non-empty text keep it.
                        var phraseAfterSelect = $"SELECT Id, FromDate FROM ExpenseReportHeader WHERE (FromDateText IS NULL OR FromDateText = '')";
                        using (var reader = scope.ExecuteReader(phraseAfterSelect))
                        {
                            while (reader.Read())
                            {
                                var combination = new ExpenseReportIdFromDateCombination();
                                int index = 0;
                                combination.Id = reader.GetInt32(index++); // Id
                                // FromDate is stored as an integer and cast to IntDate so it can
                                // be formatted below.
                                combination.FromDate = (IntDate)reader.GetInt32(index++); // FromDate
                                combinationList.Add(combination);
                            }
                        }

                        var count = 0;
                        var updateCommand = $"UPDATE [ExpenseReportHeader] SET " +
                            $"FromDateText = @FromDateText" +
                            $" WHERE Id = @Id";
                        // One command is built and reused for every row, with only the two values
                        // changing per row. Parameters are bound by name, but the assignments
                        // below use positions: index 0 is @Id and index 1 is @FromDateText.
                        using (var command = scope.CreateCommand(updateCommand))
                        {
                            command.Parameters.AddRange(new[] {
                                new SqliteParameter("@Id", DbType.Int32),
                                new SqliteParameter("@FromDateText", DbType.String), // 開始日（文字値）
                            });
                            foreach (var combination in combinationList)
                            {
                                // The text form is derived from the stored integer date with a
                                // fixed pattern. The backfilled values therefore follow the stored
                                // FromDate, not any text the caller once entered.
                                var fromDateText = ((IntDate)combination.FromDate).ToString("yyyy/MM/dd (ddd)");
                                command.Parameters[0].Value = combination.Id; // Id
                                command.Parameters[1].Value = fromDateText; // FromDateText
                                count += command.ExecuteNonQuery();
                            }
                        }
                    }

                    // Reached after the create and any backfill. The method returns true on every
                    // path that doesn't throw, so callers learn of failure only through
                    // PcaDAException.
                    scope.CommitIfNeed();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only the message and the inner exception are carried over. Callers catch
                // PcaDAException instead of the Sqlite exception types.
                throw new PcaDAException(ex.Message, ex);
            }
        }



		/// <summary>
		/// ヘッダの件数を取得する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="phraseAfterSelect"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public int SelectCount(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // "WHERE 1 = 1 " lets phraseAfterSelect begin with "AND ...". A null phrase
                    // concatenates as nothing and counts every row. The phrase is raw SQL text,
                    // and any values it refers to are bound from the parameters object.
                    var sql = "SELECT COUNT (*) FROM ExpenseReportHeader WHERE 1 = 1 " + phraseAfterSelect;
                    // Convert.ToInt32 accepts whichever boxed numeric type the provider returns
                    // for COUNT, where a direct (int) cast would require an exact Int32.
                    return System.Convert.ToInt32(scope.ExecuteScalar(sql, parameters));
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }


        /// <summary>
        /// 経費情報IDのリストを取得する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
		public List<int> SelectIdList(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                // Stays empty when no row matches, so callers get an empty list, not null.
                var result = new List<int>();
                using (var scope = new SqliteScope(parentScope))
                {
                    // Uses the same filter convention as SelectCount. The phrase may also carry an
                    // ORDER BY; without one, the id order is whatever SQLite returns.
                    var sql = $"SELECT Id FROM ExpenseReportHeader WHERE 1 = 1 " + phraseAfterSelect;
                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetInt32(0));
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }


        /// <summary>
        /// 経費情報（ID、仮仕訳ID）の組み合わせを取得する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
		public List<ExpenseReportIdCombination> SelectIdCombination(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                var result = new List<ExpenseReportIdCombination>();
                using (var scope = new SqliteScope(parentScope))
                {
                    var sql = $"SELECT Id, FirstJournalId FROM ExpenseReportHeader WHERE 1 = 1 " + phraseAfterSelect;
                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            var combination = new ExpenseReportIdCombination();
                            int index = 0;
                            combination.Id = reader.GetInt32(index++); // Id
                            // FirstJournalId may be NULL in the schema. It is read with 0 as the
                            // second argument, like the other nullable integer columns in
                            // CreateEntity, so 0 stands for a header without a first journal.
                            combination.FirstJournalId = reader.GetInt32(index++, 0); // FirstJournalId
                            // This query reads only the two ids, so JournalInformation is left for
                            // callers to fill.
                            combination.JournalInformation = null;
                            result.Add(combination);
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// ヘッダを取得する (ExpenseReportType=SuspensePaymentsの場合は、関連する従業員立替の経費情報IDも返す)
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<ExpenseReportHeader> Select2(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    var list = new List<ExpenseReportHeader>();
                    // Alias for the derived table of SuspensePaymentsId body rows. It is used in
                    // both the FROM and the ON clause.
                    const string table = "Body";
                    // Each header is left-joined to ExpenseReportBody rows whose BodyType is
                    // 'SuspensePaymentsId' and whose Value equals the header's Id, which exposes
                    // the referring report's id as the 20th column, RefExpenseReportHeaderId. A
                    // header with no such row still appears, with that column NULL. A header that
                    // two body rows refer to appears twice. The first 19 columns repeat Select's
                    // order, so CreateEntity can read both.
                    var sql = $@"SELECT Id, ExpenseReportType, State, Date, DateText, Business, BusinessTo, FromDate, EndDate, Memo, TotalMoney, 
FirstJournalId, JournalId, Number, FirstJournalUpdateTime, JournalUpdateTime, ImageCount, UniqueId, FromDateText, RefExpenseReportHeaderId FROM ExpenseReportHeader 
LEFT OUTER JOIN (SELECT ExpenseReportBody.ExpenseReportId AS RefExpenseReportHeaderId, ExpenseReportBody.Value FROM ExpenseReportBody WHERE ExpenseReportBody.BodyType = 'SuspensePaymentsId') {table} 
ON {table}.Value = ExpenseReportHeader.Id WHERE 1 = 1 {phraseAfterSelect}";
                    using (var reader = scope.ExecuteReader(sql, parameters))
                    {
                        while (reader.Read())
                        {
                            // Here the reader has 20 fields, so CreateEntity also fills
                            // RefExpenseReportHeaderId.
                            var entity = CreateEntity(reader);
                            list.Add(entity);
                        }
                    }
                    return list;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 状態を更新する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="id"></param>
        /// <param name="newState"></param>
        /// <returns></returns>
		public int UpdateExpenseReportState(SqliteScope parentScope, int id, ExpenseReportState newState)
        {
            try
            {
                var count = 0;
                using (var scope = new SqliteScope(parentScope))
                {
                    // テーブルがない場合に備えて、テーブルの作成だけ行っておく
                    CreateTableIfNeed(scope);

                    // 更新する
                    var sql = $"UPDATE [ExpenseReportHeader] SET " +
                        $"State = @State " +
                        $"WHERE Id = @Id";
                    // For example, id 5 with a state whose underlying value is 2 runs UPDATE ...
                    // SET State = 2 WHERE Id = 5. No other column changes.
                    using (var command = scope.CreateCommand(sql))
                    {
                        command.Parameters.AddRange(new[] {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@State", DbType.Int32),
                        });

                        command.Parameters[0].Value = id;
                        // Convert.ToInt32 stores the enum's underlying integer, which matches the
                        // (ExpenseReportState) cast that CreateEntity uses when reading it back.
                        command.Parameters[1].Value = System.Convert.ToInt32(newState);
                        count += command.ExecuteNonQuery();
                    }
                    scope.CommitIfNeed();
                }

                // Returns 0 when no header has this id, and at most 1 otherwise because Id is the
                // primary key.
                return count;
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps one row to a header by column position. The first 19 columns must come in Select's
        /// order, which Select2 repeats. Inserting or reordering a column in either SELECT shifts
        /// every later field. The 20th column is read only when present, so the same mapper serves
        /// both queries.
        /// </summary>
        private static ExpenseReportHeader CreateEntity(SqliteDataReader reader)
        {
            var entity = new ExpenseReportHeader();
            int index = 0;
            entity.Id = reader.GetInt32(index++); // Id
            entity.ExpenseReportType = reader.GetTrimmedString(index++); // ExpenseReportType
            entity.State = (ExpenseReportState)reader.GetInt32(index++); // State
            entity.Date = (IntDate)reader.GetInt32(index++); // Date
            entity.DateText = reader.GetTrimmedString(index++); // DateText
            entity.Business = reader.GetTrimmedString(index++); // Business
            entity.BusinessTo = reader.GetTrimmedString(index++); // BusinessTo
            entity.FromDate = (IntDate)reader.GetInt32(index++); // FromDate
            entity.EndDate = (IntDate)reader.GetInt32(index++); // EndDate
            entity.Memo = reader.GetTrimmedString(index++); // Memo
            // TotalMoney is a NUMERIC column. It is read with GetDecimal to match the
            // DbType.Decimal used when writing.
            entity.TotalMoney = reader.GetDecimal(index++); // TotalMoney
            // FirstJournalId, JournalId and Number are nullable columns. Each is read with 0 as
            // the second argument, and SetParameters writes them through ToSqliteNullableInt.
            entity.FirstJournalId = reader.GetInt32(index++, 0); // FirstJournalId
            entity.JournalId = reader.GetInt32(index++, 0); // JournalId
            entity.Number = reader.GetInt32(index++, 0); // Number
            // The update times are TEXT columns. They go through GetTimeStamp here and through
            // ToTimeStamp in SetParameters.
            entity.FirstJournalUpdateTime = reader.GetTimeStamp(index++); // FirstJournalUpdateTime
            entity.JournalUpdateTime = reader.GetTimeStamp(index++); // JournalUpdateTime
            entity.ImageCount = reader.GetInt32(index++); // ImageCount
            entity.UniqueId = reader.GetTrimmedString(index++); // UniqueId
            entity.FromDateText = reader.GetTrimmedString(index++); // FromDateText
            // Select returns 19 fields, so after FromDateText the index is 19, the check fails and
            // RefExpenseReportHeaderId is left as initialised. Select2 returns 20 fields, so the
            // value is read.
            if (index < reader.FieldCount)
            {
                entity.RefExpenseReportHeaderId = reader.GetInt32(index++, 0); // 関連する従業員立替の経費情報ID
            }
            return entity;
        }

        /// <summary>
        /// ヘッダを取得する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<ExpenseReportHeader> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            // Select does not call CreateTableIfNeed, so on a database without the table the query
            // fails and surfaces as PcaDAException.
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    var list = new List<ExpenseReportHeader>();
					// This column list and its order must match the first 19 columns of Select2,
					// because CreateEntity depends on it. phraseAfterSelect follows "WHERE 1 = 1 "
					// as in the other queries.
					var sql = "SELECT Id, ExpenseReportType, State, Date, DateText, Business, BusinessTo, FromDate, EndDate, Memo, TotalMoney, FirstJournalId, JournalId, Number, FirstJournalUpdateTime, JournalUpdateTime, ImageCount, UniqueId, FromDateText FROM ExpenseReportHeader WHERE 1 = 1 "+phraseAfterSelect;
					using (var reader = scope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							var entity = CreateEntity(reader);
							list.Add(entity);
						}
					}
					return list;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

		/// <summary>
		/// ヘッダを追加する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="entities"></param>
		/// <returns></returns>
		public int Insert(SqliteScope parentScope, IEnumerable<ExpenseReportHeader> entities)
		{
			try
			{
				var count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					// Makes sure the table and its FromDateText column, which this INSERT names,
					// exist before the command is built.
					this.CreateTableIfNeed(scope);
					var sql = "INSERT INTO [ExpenseReportHeader] (Id, ExpenseReportType, State, Date, DateText, Business, BusinessTo, FromDate, EndDate, Memo, TotalMoney, FirstJournalId, JournalId, Number, FirstJournalUpdateTime, JournalUpdateTime, ImageCount, UniqueId, FromDateText) VALUES (@Id, @ExpenseReportType, @State, @Date, @DateText, @Business, @BusinessTo, @FromDate, @EndDate, @Memo, @TotalMoney, @FirstJournalId, @JournalId, @Number, @FirstJournalUpdateTime, @JournalUpdateTime, @ImageCount, @UniqueId, @FromDateText)";
					using (var command = scope.CreateCommand(sql))
					{
						// This order must match the positional assignments in SetParameters, from
						// index 0 (@Id) through index 18 (@FromDateText).
						command.Parameters.AddRange(new[] {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@ExpenseReportType", DbType.String),
                            new SqliteParameter("@State", DbType.Int32),
                            new SqliteParameter("@Date", DbType.Int32),
                            new SqliteParameter("@DateText", DbType.String),
                            new SqliteParameter("@Business", DbType.String),
                            new SqliteParameter("@BusinessTo", DbType.String),
                            new SqliteParameter("@FromDate", DbType.Int32),
                            new SqliteParameter("@EndDate", DbType.Int32),
                            new SqliteParameter("@Memo", DbType.String),
                            new SqliteParameter("@TotalMoney", DbType.Decimal),
                            new SqliteParameter("@FirstJournalId", DbType.Int32),
                            new SqliteParameter("@JournalId", DbType.Int32),
                            new SqliteParameter("@Number", DbType.Int32),
                            new SqliteParameter("@FirstJournalUpdateTime", DbType.String),
                            new SqliteParameter("@JournalUpdateTime", DbType.String),
                            new SqliteParameter("@ImageCount", DbType.Int32),
                            new SqliteParameter("@UniqueId", DbType.String),
                            new SqliteParameter("@FromDateText", DbType.String),
                        });
						// One command is reused for each entity. count sums the rows inserted, so
						// an empty sequence returns 0. An entity whose Id already exists breaks
						// the primary key; the exception surfaces as PcaDAException and
						// CommitIfNeed is not reached.
						foreach (var entity in entities)
						{
							SetParameters(entity, command);
							count += command.ExecuteNonQuery();
						}
					}
					scope.CommitIfNeed();
				}
				// Equals the number of entities when every insert succeeds.
				return count;
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// ヘッダを削除する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="targetId">対象のID</param>
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					var sql = "DELETE FROM " + "ExpenseReportHeader";
					// A targetId of 0 leaves out the WHERE clause, so the statement removes every
					// header row. Any other value removes at most the one row with that Id.
					if (targetId != 0)
					{
						sql += " WHERE Id = @Id";
					}
					using (var command = scope.CreateCommand(sql))
					{
						command.Parameters.AddRange(new[] {
                            new SqliteParameter("@Id", DbType.Int32),
                        });
						int idParameterIndex = 0;
						command.Parameters[idParameterIndex++].Value = targetId;

						// The affected row count is discarded. Deleting an id that doesn't exist
						// is not treated as an error.
						command.ExecuteNonQuery();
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
		/// ヘッダを更新する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public int Update(SqliteScope parentScope, ExpenseReportHeader entity)
		{
			try
			{
				var count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					// Every column except Id is overwritten from the entity, and Id picks the row.
					// Parameters bind by name, so @Id coming last in the SQL text does not
					// conflict with it being parameter 0 in the array below.
					var sql = "UPDATE [ExpenseReportHeader] SET ExpenseReportType = @ExpenseReportType, State = @State, Date = @Date, DateText = @DateText, Business = @Business, BusinessTo = @BusinessTo, FromDate = @FromDate, EndDate = @EndDate, Memo = @Memo, TotalMoney = @TotalMoney, FirstJournalId = @FirstJournalId, JournalId = @JournalId, Number = @Number, FirstJournalUpdateTime = @FirstJournalUpdateTime, JournalUpdateTime = @JournalUpdateTime, ImageCount = @ImageCount, UniqueId = @UniqueId, FromDateText = @FromDateText WHERE Id = @Id";
					using (var command = scope.CreateCommand(sql))
					{
						// This array must keep Insert's order, because both methods fill it
						// through SetParameters by position.
						command.Parameters.AddRange(new[] {
                            new SqliteParameter("@Id", DbType.Int32),
                            new SqliteParameter("@ExpenseReportType", DbType.String),
                            new SqliteParameter("@State", DbType.Int32),
                            new SqliteParameter("@Date", DbType.Int32),
                            new SqliteParameter("@DateText", DbType.String),
                            new SqliteParameter("@Business", DbType.String),
                            new SqliteParameter("@BusinessTo", DbType.String),
                            new SqliteParameter("@FromDate", DbType.Int32),
                            new SqliteParameter("@EndDate", DbType.Int32),
                            new SqliteParameter("@Memo", DbType.String),
                            new SqliteParameter("@TotalMoney", DbType.Decimal),
                            new SqliteParameter("@FirstJournalId", DbType.Int32),
                            new SqliteParameter("@JournalId", DbType.Int32),
                            new SqliteParameter("@Number", DbType.Int32),
                            new SqliteParameter("@FirstJournalUpdateTime", DbType.String),
                            new SqliteParameter("@JournalUpdateTime", DbType.String),
                            new SqliteParameter("@ImageCount", DbType.Int32),
                            new SqliteParameter("@UniqueId", DbType.String),
                            new SqliteParameter("@FromDateText", DbType.String),
                        });
						SetParameters(entity, command);
						count += command.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
				}
				// Returns 0 when no row has entity.Id. Update never inserts a missing row.
				return count;
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Fills parameters by position, so it suits any command whose parameter array follows the
		/// Insert/Update order. Required columns get the raw value, while the nullable text,
		/// integer and time columns go through ToSqliteString, ToSqliteNullableInt and ToTimeStamp
		/// first.
		/// </summary>
		private static void SetParameters(ExpenseReportHeader entity, SqliteCommand cmd)
		{
			int index = 0;
			cmd.Parameters[index++].Value = entity.Id; // Id
			cmd.Parameters[index++].Value = entity.ExpenseReportType; // ExpenseReportType
			// Writes the enum's underlying integer, the same conversion UpdateExpenseReportState
			// uses, so both write paths store State alike.
			cmd.Parameters[index++].Value = System.Convert.ToInt32(entity.State); // State
			cmd.Parameters[index++].Value = (int)entity.Date; // Date
			cmd.Parameters[index++].Value = entity.DateText.ToSqliteString(); // DateText
			cmd.Parameters[index++].Value = entity.Business; // Business
			cmd.Parameters[index++].Value = entity.BusinessTo.ToSqliteString(); // BusinessTo
			cmd.Parameters[index++].Value = (int)entity.FromDate; // FromDate
			cmd.Parameters[index++].Value = (int)entity.EndDate; // EndDate
			cmd.Parameters[index++].Value = entity.Memo.ToSqliteString(); // Memo
			cmd.Parameters[index++].Value = entity.TotalMoney; // TotalMoney
			cmd.Parameters[index++].Value = entity.FirstJournalId.ToSqliteNullableInt(); // FirstJournalId
			cmd.Parameters[index++].Value = entity.JournalId.ToSqliteNullableInt(); // JournalId
			cmd.Parameters[index++].Value = entity.Number.ToSqliteNullableInt(); // Number
			cmd.Parameters[index++].Value = entity.FirstJournalUpdateTime.ToTimeStamp(); // FirstJournalUpdateTime
			cmd.Parameters[index++].Value = entity.JournalUpdateTime.ToTimeStamp(); // JournalUpdateTime
			cmd.Parameters[index++].Value = entity.ImageCount; // ImageCount
			cmd.Parameters[index++].Value = entity.UniqueId; // UniqueId
			// Index 18, the last slot. A new column needs a parameter added at the same position
			// in both Insert's and Update's arrays and an assignment here.
			cmd.Parameters[index++].Value = entity.FromDateText.ToSqliteString(); // FromDateText
        }
	}
}
