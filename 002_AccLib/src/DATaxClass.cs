/*
 * Data access for the TaxClass table in the local SQLite database. It creates, reads, inserts,
 * updates, deletes and merges tax-class rows, and looks up the tax class that applies to an
 * account or sub-account on a slip date. Each method opens a child SqliteScope from the caller's
 * scope, and methods that write call CommitIfNeed after their work. Exceptions are rethrown as
 * TormetoDAException. Column order is shared: Select matches CreateEntity, and the parameter lists
 * in Insert and Update match SetParameters.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TORMETO.CloudLib;

namespace AccLib
{
	public class DATaxClass
	{
		// TaxClassテーブルを絞り込み、選択可能なIDのリストを返す
		public List<int> SelectCanUseIdList(SqliteScope parentScope, TaxClass taxClass = null, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Reads the first Comp row; if there are none, indexing throws and the
					// exception is wrapped below.
					var comp = new DAComp().Select(scope)[0];
					var sql = new StringBuilder("SELECT Id FROM TaxClass WHERE DisplayMode = 1 ");
					if (taxClass != null)
					{
						// With a tax class, the filters are grouped so the given Id is also
						// listed. For example, RefGroupType 2, Id 15 and a non-itemized TaxMode
						// give "DisplayMode = 1 AND ((RefGroupType = 2 AND ItemizedDisplayMode = 0
						// ) OR Id = 15)".
						sql.AppendFormat("AND ((RefGroupType = {0} ", (Int16)(taxClass.RefGroupType));
					}
					// 最新版で選択可能性を判定する。
					if (comp.TaxMode != TaxMode.Itemize)
					{
						sql.Append("AND ItemizedDisplayMode = 0 ");
					}

					if (taxClass != null)
					{
						// Closes the group opened above, so these two appends must stay under the
						// same null check.
						sql.AppendFormat(") OR Id = {0}) ", taxClass.Id);
					}
					// phraseAfterSelect is added as raw SQL after the filter, for ordering or
					// further conditions.
					var query = sql + phraseAfterSelect;
					var entities = new List<int>();
					using (var reader = scope.ExecuteReader(query, parameters))
					{
						while (reader.Read())
						{
							// Only the Id column is read, in the order the database returns the
							// rows.
							entities.Add(reader.GetInt32(0));
						}
					}
					return entities;
				}
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// 科目、及び補助科目のデフォルトの消費税区分を返す
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="inputSlipDate"></param>
		/// <param name="drcrMode"></param>
		/// <param name="kmk"></param>
		/// <param name="hojo"></param>
		/// <param name="entities">消費税区分リスト</param>
		/// <returns></returns>
		public TaxClass SelectDefaultTaxClass(SqliteScope parentScope, IntDate inputSlipDate, DrCrMode drcrMode,
			Kmk kmk, Hojo hojo = null, IEnumerable<TaxClass> entities = null)
		{
			var taxClassId = 0;

			// A sub-account with Id > 0 takes priority over the account. A DrCrMode that is
			// neither Dr nor Cr leaves the Id at 0.
			if (hojo != null && hojo.Id > 0)
			{
				if (drcrMode == DrCrMode.Dr)
				{
					taxClassId = hojo.DrTaxClassId;
				}
				else if (drcrMode == DrCrMode.Cr)
				{
					taxClassId = hojo.CrTaxClassId;
				}
			}
			else
			{
				if (drcrMode == DrCrMode.Dr)
				{
					taxClassId = kmk.DrTaxClassId;
				}
				else if (drcrMode == DrCrMode.Cr)
				{
					taxClassId = kmk.CrTaxClassId;
				}
			}

			// The looked-up Id and the date are handed to the Id-based overload, which checks for
			// a prior version.
			return SelectDefaultTaxClass(parentScope, inputSlipDate, taxClassId, entities);
		}

		/// <summary>
		/// 消費税区分を返す
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="inputSlipDate">伝票日付</param>
		/// <param name="taxClassId">消費税区分ID</param>
		/// <param name="entities">消費税区分のリスト</param>
		/// <returns>デフォルト消費税区分(補助科目未設定時) or 補助科目の消費税区分 or null </returns>
		public TaxClass SelectDefaultTaxClass(SqliteScope parentScope, IntDate inputSlipDate, int taxClassId, IEnumerable<TaxClass> entities = null)
		{
			try
			{
				TaxClass taxClass;

				// entityから取得する場合
				if (entities != null)
				{
					// ToDictionary throws on duplicate Ids, and that exception is wrapped below.
					// If the Id is not found, taxClass stays null and null is returned.
					var dicEntities = entities.ToDictionary(target => target.Id);
					dicEntities.TryGetValue(taxClassId, out taxClass);

					// 入力が適用開始日未満であれば、過去の適用開始日を取得し直す
					TaxClass priorTaxClass;
					// Goes back only one step, through PriorId. If the prior entry is not in the
					// list, the current one is kept.
					if (taxClass != null && inputSlipDate < taxClass.StartDate &&
						dicEntities.TryGetValue(taxClass.PriorId, out priorTaxClass))
						taxClass = priorTaxClass;
				}
				else
				{
					using (var scope = new SqliteScope(parentScope))
					{
						// それ以外の場合は消費税区分クラスのSelectメソッドから取得
						taxClass = new DATaxClass().Select(scope, string.Format("AND Id = {0}", taxClassId))[0];
						// 過去の消費税区分を取得しなおす
						if (inputSlipDate < taxClass.StartDate)
							taxClass = new DATaxClass().Select(scope, string.Format("AND Id = {0}", taxClass.PriorId)).FirstOrDefault() ?? taxClass;
					}
				}

				return taxClass;
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// テーブルが無ければ作る
		/// </summary>
		/// <returns></returns>
		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// IF NOT EXISTS makes this safe to repeat, which is why Insert, Delete and
					// Update call it first.
					string query = "CREATE TABLE IF NOT EXISTS [TaxClass] ([Id]  INTEGER PRIMARY KEY NOT NULL, [Code]  TEXT(2) NOT NULL, [Name]  TEXT(14) NOT NULL, [Caption]  TEXT(40) NOT NULL, [Rate]  REAL NOT NULL, [TargetKmkAttributeId]  INTEGER, [StartDate]  INTEGER NOT NULL, [EndDate]  INTEGER NOT NULL, [RevisedId]  INTEGER NOT NULL, [DisplayMode]  INTEGER NOT NULL, [RefGroupType]  INTEGER NOT NULL, [ItemizedDisplayMode]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL, [PriorId]  INTEGER);";
					scope.ExecuteNonQuery(query, null);
					scope.CommitIfNeed();
				}
				// This method returns true or throws; it never returns false.
				return true;
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// データベースから指定した条件のエンティティリストを取得する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="phraseAfterSelect">SELECT文に結合させるフレーズ</param>
		/// <param name="parameters">SQLパラメーター</param>
		/// <returns>エンティティリスト</returns>
		public List<TaxClass> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var entities = new List<TaxClass>();
					// The phrase follows "WHERE 1 = 1 ", so callers start it with AND, as in "AND
					// Id = 5".
					string query = "SELECT Id, Code, Name, Caption, Rate, TargetKmkAttributeId, StartDate, EndDate, RevisedId, DisplayMode, RefGroupType, ItemizedDisplayMode, UpdateTime, PriorId FROM TaxClass WHERE 1 = 1 " + phraseAfterSelect;
					using (var reader = scope.ExecuteReader(query, parameters))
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
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		// SqliteDataReaderの内容をTaxClassに格納する
		// 項目とSelect文の連携は強く、Select文の項目設定に内容を合わせる事
		private static TaxClass CreateEntity(SqliteDataReader reader)
		{
			var entity = new TaxClass();
			// The ordinals follow the column order in Select's query; adding or moving a column
			// there means changing this method too.
			var ord = 0;
			entity.Id = reader.GetInt32(ord++);
			entity.Code = reader.GetTrimmedString(ord++);
			entity.Name = reader.GetTrimmedString(ord++);
			entity.Caption = reader.GetTrimmedString(ord++);
			entity.Rate = reader.GetDecimal(ord++);
			// TargetKmkAttributeId and PriorId are nullable columns and are read through the
			// two-argument GetInt32.
			entity.TargetKmkAttributeId = reader.GetInt32(ord++, 0);
			entity.StartDate = (IntDate)(reader.GetInt32(ord++));
			entity.EndDate = (IntDate)(reader.GetInt32(ord++));
			entity.RevisedId = reader.GetInt32(ord++);
			entity.DisplayMode = reader.GetBoolean(ord++);
			entity.RefGroupType = (RefGroupType)reader.GetInt32(ord++);
			entity.ItemizedDisplayMode = reader.GetBoolean(ord++);
			entity.UpdateTime = reader.GetTimeStamp(ord++);
			entity.PriorId = reader.GetInt32(ord++, 0);
			return entity;
		}

		/// <summary>
		/// エンティティをデータベースに保存する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="entities">エンティティリスト</param>
		/// <returns>影響を受けた行数</returns>
		public int Insert(SqliteScope parentScope, IEnumerable<TaxClass> entities)
		{
			try
			{
				int rows = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);
					string queryInsert = "INSERT INTO [TaxClass] (Id, Code, Name, Caption, Rate, TargetKmkAttributeId, StartDate, EndDate, RevisedId, DisplayMode, RefGroupType, ItemizedDisplayMode, UpdateTime, PriorId) VALUES (@Id, @Code, @Name, @Caption, @Rate, @TargetKmkAttributeId, @StartDate, @EndDate, @RevisedId, @DisplayMode, @RefGroupType, @ItemizedDisplayMode, @UpdateTime, @PriorId)";
					// One command is prepared and re-bound for each entity. A duplicate Id breaks
					// the primary key, and the whole call fails with a wrapped exception.
					using (var cmd = scope.CreateCommand(queryInsert))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {       
						new SqliteParameter("@Id", DbType.Int32),
						new SqliteParameter("@Code", DbType.String),
						new SqliteParameter("@Name", DbType.String),
						new SqliteParameter("@Caption", DbType.String),
						new SqliteParameter("@Rate", DbType.Decimal),
						new SqliteParameter("@TargetKmkAttributeId", DbType.Int32),
						new SqliteParameter("@StartDate", DbType.Int32),
						new SqliteParameter("@EndDate", DbType.Int32),
						new SqliteParameter("@RevisedId", DbType.Int32),
						new SqliteParameter("@DisplayMode", DbType.Int32),
						new SqliteParameter("@RefGroupType", DbType.Int32),
						new SqliteParameter("@ItemizedDisplayMode", DbType.Int32),
						new SqliteParameter("@UpdateTime", DbType.String),
						new SqliteParameter("@PriorId", DbType.Int32),
					});

						foreach (var one in entities)
						{
							SetParameters(one, cmd);
							// rows adds up the per-row counts, so inserting three entities returns
							// 3.
							rows += cmd.ExecuteNonQuery();
						}
					}
					scope.CommitIfNeed();
				}

				return rows;
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// データベースのテーブルをリセットする
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="targetId">削除するID(0は全て)</param>
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);
					string queryDelete = "DELETE FROM TaxClass";
					// A targetId of 0 removes every row; any other value removes only that Id.
					if (targetId != 0)
					{
						queryDelete += " WHERE Id = @Id";
					}
					using (SqliteCommand cmd = scope.CreateCommand(queryDelete))
					{
						// @Id is added and set even when the query has no WHERE clause.
						cmd.Parameters.AddRange(new SqliteParameter[] { 

						new SqliteParameter("@Id", DbType.Int32),});
						int ord = 0;
						cmd.Parameters[ord++].Value = targetId;
						cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
				}
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// エンティティをデータベースに更新する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="entity">エンティティ</param>
		/// <returns>影響を受けた行数</returns>
		public int Update(SqliteScope parentScope, TaxClass entity)
		{
			try
			{
				int rows = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);
					string queryUpdate = "UPDATE [TaxClass] SET Code = @Code, Name = @Name, Caption = @Caption, Rate = @Rate, TargetKmkAttributeId = @TargetKmkAttributeId, StartDate = @StartDate, EndDate = @EndDate, RevisedId = @RevisedId, DisplayMode = @DisplayMode, RefGroupType = @RefGroupType, ItemizedDisplayMode = @ItemizedDisplayMode, UpdateTime = @UpdateTime, PriorId = @PriorId WHERE Id = @Id";
					using (var cmd = scope.CreateCommand(queryUpdate))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {       
						new SqliteParameter("@Id", DbType.Int32),
						new SqliteParameter("@Code", DbType.String),
						new SqliteParameter("@Name", DbType.String),
						new SqliteParameter("@Caption", DbType.String),
						new SqliteParameter("@Rate", DbType.Decimal),
						new SqliteParameter("@TargetKmkAttributeId", DbType.Int32),
						new SqliteParameter("@StartDate", DbType.Int32),
						new SqliteParameter("@EndDate", DbType.Int32),
						new SqliteParameter("@RevisedId", DbType.Int32),
						new SqliteParameter("@DisplayMode", DbType.Int32),
						new SqliteParameter("@RefGroupType", DbType.Int32),
						new SqliteParameter("@ItemizedDisplayMode", DbType.Int32),
						new SqliteParameter("@UpdateTime", DbType.String),
						new SqliteParameter("@PriorId", DbType.Int32)
					});
						SetParameters(entity, cmd);
						// rows is 0 when no row has the entity's Id.
						rows += cmd.ExecuteNonQuery();
					}
					scope.CommitIfNeed();
				}

				return rows;
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// ローカルデータベースをマージする
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="diffResult"></param>
		public void MergeDiff(SqliteScope parentScope, DiffResult<TaxClass> diffResult)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Deletes run first, so inserted rows are not removed by the criteria. Each
					// criterion is ORed, so "Id = 3" and "Id = 5" give WHERE (Id = 3 OR Id = 5).
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						using (var scope2 = new SqliteScope(scope))
						{
							// 削除するべきレコードを削除する
							var query = new StringBuilder("DELETE FROM TaxClass ");
							query.AppendFormat("WHERE ({0})", string.Join(" OR ",
								diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							scope2.ExecuteNonQuery(query.ToString(), null);
							scope2.CommitIfNeed();
						}
					}

					if (diffResult.EntityList.Count > 0)
					{
						// Inserting into the outer scope goes through Insert, which commits inside
						// its own child scope.
						new DATaxClass().Insert(scope, diffResult.EntityList);
					}

					// そのテーブルのSyncChangesをいったん削除
					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						// Each table's SyncChanges row is deleted before the list is inserted
						// again, so the table keeps a single row for each name.
						diffResult.SyncChangesList.ForEach(delegate(SyncChanges syncChanges)
						{
							// 再挿入において重複登録しないように削除
							daSyncChanges.Delete(scope, syncChanges.TableName);
						});

						// そのテーブルのSyncChangesを更新
						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
					}

					scope.CommitIfNeed();
				}
			}
			catch (Exception e)
			{
				throw new TormetoDAException(e.Message, e);
			}
		}

		/// <summary>
		/// Parameters are set by position, in the same order that Insert and Update add them.
		/// Nullable integers go through ToSqliteNullableInt, booleans are stored as 1 or 0, and
		/// UpdateTime goes through ToTimeStamp.
		/// </summary>
		private static void SetParameters(TaxClass entity, SqliteCommand cmd)
		{
			int ord = 0;
			cmd.Parameters[ord++].Value = entity.Id;
			cmd.Parameters[ord++].Value = entity.Code;
			cmd.Parameters[ord++].Value = entity.Name;
			cmd.Parameters[ord++].Value = entity.Caption;
			cmd.Parameters[ord++].Value = entity.Rate;
			cmd.Parameters[ord++].Value = entity.TargetKmkAttributeId.ToSqliteNullableInt();
			cmd.Parameters[ord++].Value = (int)entity.StartDate;
			cmd.Parameters[ord++].Value = (int)entity.EndDate;
			cmd.Parameters[ord++].Value = entity.RevisedId;
			cmd.Parameters[ord++].Value = (entity.DisplayMode ? 1 : 0);
			cmd.Parameters[ord++].Value = Convert.ToInt32(entity.RefGroupType);
			cmd.Parameters[ord++].Value = (entity.ItemizedDisplayMode ? 1 : 0);
			cmd.Parameters[ord++].Value = entity.UpdateTime.ToTimeStamp();
			cmd.Parameters[ord++].Value = entity.PriorId.ToSqliteNullableInt();
		}
	}
}
