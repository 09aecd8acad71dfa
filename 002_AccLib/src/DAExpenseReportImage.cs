namespace AccLib {
    using System;
	using System.Data;
	using System.Collections.Generic;
	using PCA.CloudLib;
	using Mono.Data.Sqlite;

    /// <summary>
    /// Data access for image names attached to an expense report. The table has no key, so the same
    /// ExpenseReportId and ImageName pair can be stored more than once.
    /// </summary>
    internal class DAExpenseReportImage
    {
        /// <summary>
        /// 経費情報イメージを削除する
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="targetId">対象の経費情報Id</param>
        public int Delete(SqliteScope parentScope, int targetId)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    this.CreateTableIfNeed(scope);
                    var sql = "DELETE FROM " + "ExpenseReportImage";
                    // A targetId of 0 leaves off the WHERE clause, so every image row for every
                    // report is deleted.
                    if (targetId != 0)
                    {
                        sql += " WHERE ExpenseReportId = @ExpenseReportId";
                    }
                    int count;
                    using (var command = scope.CreateCommand(sql))
                    {
                        command.Parameters.AddRange(new[] {
                            new SqliteParameter("@ExpenseReportId", DbType.Int32),
                        });
                        int parameterIndex = 0;
                        command.Parameters[parameterIndex++].Value = targetId;

                        count = command.ExecuteNonQuery();
                    }
                    scope.CommitIfNeed();
                    // Returns the number of rows removed, which is 0 when the report had no
                    // images.
                    return count;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 経費情報イメージを削除する
        /// </summary>
        /// <remarks>
        /// 経費情報ID (ExpenseReportId)と、イメージ名称 (ImageName)が一致するレコードが対象
        /// </remarks>
        /// <param name="parentScope"></param>
        /// <param name="targetEntity">対象イメージ情報エンティティ</param>
		public int Delete(SqliteScope parentScope, ExpenseReportImage targetEntity)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					// Both columns must match, and ImageName is compared under SQLite's default
					// case-sensitive collation. Every duplicate of the pair is removed, and the
					// return value counts them.
					var sql = "DELETE FROM ExpenseReportImage WHERE ExpenseReportId = @ExpenseReportId AND ImageName = @ImageName";
					int count;
					using (var command = scope.CreateCommand(sql))
					{
						command.Parameters.AddRange(new[] {
                            new SqliteParameter("@ExpenseReportId", DbType.Int32),
                            new SqliteParameter("@ImageName", DbType.String),
                        });
						int parameterIndex = 0;
						command.Parameters[parameterIndex++].Value = targetEntity.ExpenseReportId;
						command.Parameters[parameterIndex++].Value = targetEntity.ImageName;

						count = command.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
                    return count;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// ExpenseReportImageテーブルの存在確認して、なければ作る
		/// </summary>
		/// <param name="parentScope"></param>
		/// <returns></returns>
		public bool CreateTableIfNeed(SqliteScope parentScope)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    // No primary key or unique constraint is declared, so duplicate rows are
                    // possible.
                    var createIf = "" +
                        "CREATE TABLE IF NOT EXISTS [ExpenseReportImage] (" +
                        "[ExpenseReportId]  INTEGER NOT NULL ," +
                        "[ImageName]  TEXT(256) NOT NULL" +
                        ");";
                    scope.ExecuteNonQuery(createIf);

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
		/// ExpenseReportImageを取得する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="phraseAfterSelect"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public List<ExpenseReportImage> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    var list = new List<ExpenseReportImage>();
					// phraseAfterSelect is appended verbatim after "WHERE 1 = 1 ", so it must
					// begin with AND or similar. A null phrase returns all rows.
					var sql = "SELECT ExpenseReportId, ImageName FROM ExpenseReportImage WHERE 1 = 1 "+phraseAfterSelect;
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
		/// Reads columns by position, so the order must be ExpenseReportId then ImageName, as in
		/// Select.
		/// </summary>
		private static ExpenseReportImage CreateEntity(SqliteDataReader reader)
		{
			var entity = new ExpenseReportImage();
			int index = 0;
			entity.ExpenseReportId = reader.GetInt32(index++); // ExpenseReportId
			entity.ImageName = reader.GetTrimmedString(index++); // ImageName
			return entity;
		}

		/// <summary>
		/// 経費情報イメージ情報を追加する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="entities"></param>
		/// <returns></returns>
		public int Insert(SqliteScope parentScope, IEnumerable<ExpenseReportImage> entities)
		{
			try
			{
				var count = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					this.CreateTableIfNeed(scope);
					var sql = "INSERT INTO [ExpenseReportImage] (ExpenseReportId, ImageName) VALUES (@ExpenseReportId, @ImageName)";
					using (var command = scope.CreateCommand(sql))
					{
						command.Parameters.AddRange(new[] {
                            new SqliteParameter("@ExpenseReportId", DbType.Int32),
                            new SqliteParameter("@ImageName", DbType.String),
                        });
						// An empty sequence inserts nothing and returns 0, but the table is still
						// created.
						foreach (var entity in entities)
						{
							SetParameters(entity, command);
							count += command.ExecuteNonQuery();
						}
					}
					scope.CommitIfNeed();
				}
				return count;
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		private static void SetParameters(ExpenseReportImage entity, SqliteCommand cmd)
		{
			int index = 0;
			cmd.Parameters[index++].Value = entity.ExpenseReportId; // ExpenseReportId
			cmd.Parameters[index++].Value = entity.ImageName; // ImageName
		}
	}
}
