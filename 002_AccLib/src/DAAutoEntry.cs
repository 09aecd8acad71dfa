/*
 * Reads, creates, inserts, deletes and sync-merges rows of the AutoEntry SQLite table, mapping
 * each row to an AutoEntry with two mirrored column groups, Dr and Cr. Every public method opens
 * its own SqliteScope nested in the caller's scope and rethrows any exception wrapped in the
 * data-access exception type, with the original kept as the inner exception. The write paths call
 * CreateTableIfNeed first and CommitIfNeed last. MergeDiff chains a criteria delete, Insert and
 * the DASyncChanges writes. The SELECT list, CreateEntity, the INSERT parameter list and
 * SetParameters share one column order, so all four must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using PCA.CloudLib;

//タイトル : 自動仕訳テーブルデータアクセスオブジェクト
//バージョン : 1.0.0
//概要     : 自動仕訳テーブルテーブルデータアクセスオブジェクトです
namespace AccLib
{
	/// <summary>複数の自動仕訳テーブルテーブルデータアクセスオブジェクトクラス</summary>
	public class DAAutoEntry
	{
		#region メソッド

		/// <summary>検索して結果のコレクションを返します。</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="phraseAfterSelect">SELECT 以降 ORDERBY の前に追加するSQL文フレーズ</param>
		/// <param name="parameters">SQL 文で使用されているパラメータ</param>
		/// <returns>AutoEntry の新しいコレクションです。</returns>
		public List<AutoEntry> Select(
			SqliteScope parentScope,
			string phraseAfterSelect = null,
			object parameters = null)
		{
			try
			{
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// The WHERE 1 = 1 lets phraseAfterSelect begin with AND. For example, "AND
					// AutoId = @AutoId ORDER BY LineNumber" gives one filtered, ordered query. A
					// null phrase adds nothing, so every row is returned.
					var entities = new List<AutoEntry>();
					// SQL組み立て
					var sql = "SELECT AutoId, LineNumber, DrBuId, DrKmkId, DrHojoId, DrTaxClassId, DrMoney, CrBuId, CrKmkId, CrHojoId, CrTaxClassId, CrMoney, Summary, DrTaxCalcMode, CrTaxCalcMode FROM AutoEntry WHERE 1 = 1  " + phraseAfterSelect;

					// 実行
					using (var reader = pcaScope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							// Rows are materialized in reader order; an empty table gives an empty
							// list, not null.
							var entity = CreateEntity(reader);
							entities.Add(entity);
						}
					}

					return entities;
				}
			}
			catch (Exception ex)
			{
				// The message and the original exception are both kept, so callers catch one
				// exception type for any SQL or mapping failure.
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>対象の1件又はすべてのデータを削除します</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="targetId">削除対象の自動仕訳. 0の場合はすべてのデータを削除</param>
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// テーブル作成
					CreateTableIfNeed(pcaScope);

					// SQL組み立て
					var sql = "DELETE FROM AutoEntry";
					// A targetId of 0 removes every row. Any other value removes every row with
					// that AutoId, which can be several because AutoId is not a key in this table.
					if (targetId != 0)
						sql += " WHERE AutoId = @AutoId";

					// 削除
					using (var cmd = pcaScope.CreateCommand(sql))
					{
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@AutoId", DbType.Int32),
						});

						int i = 0;
						cmd.Parameters[i++].Value = targetId;

						cmd.ExecuteNonQuery();
					}

					// コミット
					pcaScope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>対象のオブジェクトをもとにテーブル作成します。既に作られていた場合は何もしません</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <returns>true: テーブルの作成を実施 / false: テーブル作成をしない</returns>
		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				// IF NOT EXISTS lets every write path call this before its own statement without
				// failing on an existing table. The table has no primary key, and the money
				// columns are REAL.
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// SQL
					var sql = "CREATE TABLE IF NOT EXISTS [AutoEntry] ([AutoId]  INTEGER NOT NULL, [LineNumber]  INTEGER NOT NULL, [DrBuId]  INTEGER, [DrKmkId]  INTEGER, [DrHojoId]  INTEGER, [DrTaxClassId]  INTEGER, [DrMoney]  REAL NOT NULL, [CrBuId]  INTEGER, [CrKmkId]  INTEGER, [CrHojoId]  INTEGER, [CrTaxClassId]  INTEGER, [CrMoney]  REAL NOT NULL, [Summary]  TEXT(256), [DrTaxCalcMode]  INTEGER NOT NULL, [CrTaxCalcMode]  INTEGER NOT NULL);";

					// 実行
					pcaScope.ExecuteNonQuery(sql);

					// コミットする
					pcaScope.CommitIfNeed();

					return true;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		// 読み込んだ行からエンティティを生成する
		private static AutoEntry CreateEntity(SqliteDataReader reader)
		{
			var entity = new AutoEntry();
			int i = 0;
			// Indexes follow the SELECT column list in Select, and i++ keeps them in step, so a
			// column added to the query must be read here at the same position.
			entity.AutoId = reader.GetInt32(i++);
			entity.LineNumber = reader.GetInt32(i++);
			// The columns declared without NOT NULL use the overload with 0 as second argument,
			// the read-side counterpart of ToSqliteNullableInt in SetParameters.
			entity.DrBuId = reader.GetInt32(i++, 0);
			entity.DrKmkId = reader.GetInt32(i++, 0);
			entity.DrHojoId = reader.GetInt32(i++, 0);
			entity.DrTaxClassId = reader.GetInt32(i++, 0);
			// Money is stored as REAL and bound as Double, but read back as decimal.
			entity.DrMoney = reader.GetDecimal(i++);
			entity.CrBuId = reader.GetInt32(i++, 0);
			entity.CrKmkId = reader.GetInt32(i++, 0);
			entity.CrHojoId = reader.GetInt32(i++, 0);
			entity.CrTaxClassId = reader.GetInt32(i++, 0);
			entity.CrMoney = reader.GetDecimal(i++);
			entity.Summary = reader.GetTrimmedString(i++);
			// The stored integer is narrowed to short before the enum cast, so it must fit the
			// short range to round-trip. SetParameters writes it back with Convert.ToInt32.
			entity.DrTaxCalcMode = (TaxCalcMode)((short)reader.GetInt32(i++));
			entity.CrTaxCalcMode = (TaxCalcMode)((short)reader.GetInt32(i++));

			return entity;
		}

		/// <summary>引数で渡されたオブジェクトをを追加する処理</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="entities">追加する対象のデータ</param>
		/// <returns>影響を受けた行数（1件ごとに1行として計算（特殊結合UPSERTの場合は除く})</returns>
		public int Insert(
			SqliteScope parentScope,
			IEnumerable<AutoEntry> entities)
		{
			try
			{
				int ret = 0;
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// 対象のテーブルがなければ作成
					CreateTableIfNeed(pcaScope);

					// SQL組み立て
					var sql = "INSERT INTO [AutoEntry] (AutoId, LineNumber, DrBuId, DrKmkId, DrHojoId, DrTaxClassId, DrMoney, CrBuId, CrKmkId, CrHojoId, CrTaxClassId, CrMoney, Summary, DrTaxCalcMode, CrTaxCalcMode) VALUES (@AutoId, @LineNumber, @DrBuId, @DrKmkId, @DrHojoId, @DrTaxClassId, @DrMoney, @CrBuId, @CrKmkId, @CrHojoId, @CrTaxClassId, @CrMoney, @Summary, @DrTaxCalcMode, @CrTaxCalcMode)";

					// 新規登録
					using (var cmd = pcaScope.CreateCommand(sql))
					{
						// Parameters are created once and rebound for each entity. Their order
						// here must match the index order used by SetParameters.
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@AutoId", DbType.Int32),
							new SqliteParameter("@LineNumber", DbType.Int32),
							new SqliteParameter("@DrBuId", DbType.Int32),
							new SqliteParameter("@DrKmkId", DbType.Int32),
							new SqliteParameter("@DrHojoId", DbType.Int32),
							new SqliteParameter("@DrTaxClassId", DbType.Int32),
							new SqliteParameter("@DrMoney", DbType.Double),
							new SqliteParameter("@CrBuId", DbType.Int32),
							new SqliteParameter("@CrKmkId", DbType.Int32),
							new SqliteParameter("@CrHojoId", DbType.Int32),
							new SqliteParameter("@CrTaxClassId", DbType.Int32),
							new SqliteParameter("@CrMoney", DbType.Double),
							new SqliteParameter("@Summary", DbType.String),
							new SqliteParameter("@DrTaxCalcMode", DbType.Int32),
							new SqliteParameter("@CrTaxCalcMode", DbType.Int32),
						});

						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// ret sums the rows reported per statement, so three entities give 3.
							// An empty sequence still creates the table and commits, but returns
							// 0.
							ret += cmd.ExecuteNonQuery();
						}
					}


					// コミットする
					pcaScope.CommitIfNeed();
				}

				return ret;
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>同期差分を使用してマージします</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="diffResult">同期差分</param>
		public void MergeDiff(
			SqliteScope parentScope,
			DiffResult<AutoEntry> diffResult)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// 削除
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						using (var sScope = new SqliteScope(scope))
						{
							// Each erase criterion is SQL text pasted in verbatim and OR-joined
							// inside one pair of parentheses. For example, criteria "AutoId = 3"
							// and "AutoId = 5" give DELETE FROM AutoEntry WHERE (AutoId = 3 OR
							// AutoId = 5).
							var sql = new StringBuilder("DELETE FROM AutoEntry ");
							sql.AppendFormat("WHERE ({0})",
								string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							sScope.ExecuteNonQuery(sql.ToString());
							sScope.CommitIfNeed();
						}
					}
					// 追加
					if (diffResult.EntityList.Count > 0)
					{
						// Erasing runs before inserting because AutoEntry has no key: inserted
						// rows never replace existing ones, so the old versions must already be
						// gone or they remain beside the new ones.
						var da = new DAAutoEntry();
						da.Insert(scope, diffResult.EntityList);
					}
					// 同期記録
					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						// 古いデータを削除してから
						diffResult.SyncChangesList.ForEach(syncChanges => daSyncChanges.Delete(scope, syncChanges.TableName));
						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
					}

					scope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		#region Private

		// パラメータをセットする
		private static void  SetParameters(AutoEntry entity, SqliteCommand cmd)
		{
			int i = 0;
			// Values are assigned by slot in the AddRange order from Insert. The optional ID
			// columns pass through ToSqliteNullableInt, Summary through ToSqliteString, and both
			// modes are stored as int.
			cmd.Parameters[i++].Value = entity.AutoId;
			cmd.Parameters[i++].Value = entity.LineNumber;
			cmd.Parameters[i++].Value = entity.DrBuId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.DrKmkId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.DrHojoId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.DrTaxClassId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.DrMoney;
			cmd.Parameters[i++].Value = entity.CrBuId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.CrKmkId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.CrHojoId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.CrTaxClassId.ToSqliteNullableInt();
			cmd.Parameters[i++].Value = entity.CrMoney;
			cmd.Parameters[i++].Value = entity.Summary.ToSqliteString();
			cmd.Parameters[i++].Value = Convert.ToInt32(entity.DrTaxCalcMode);
			cmd.Parameters[i++].Value = Convert.ToInt32(entity.CrTaxCalcMode);
		}
		#endregion // Private
		#endregion // メソッド
	}
}
