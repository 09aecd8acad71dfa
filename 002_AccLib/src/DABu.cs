/*
 * Reads and writes the Bu SQLite table and applies a system user's lock settings on reads. Select
 * and SelectCanUseIdList first read Comp. When exactly one Comp row exists and its BuManageMode is
 * not UseNoneManage, that user's MasterLock rows carrying a LockBuId decide visibility: Select
 * marks and may mask the matching Bu rows, while SelectCanUseIdList drops those IDs from its
 * query. The write methods create the table if needed, bind through the shared SetParameters and
 * commit their nested scope. MergeDiff erases, inserts and records sync changes in that order, and
 * every failure is rethrown wrapped in the data-access exception type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using PCA.CloudLib;

//タイトル : 部門テーブルデータアクセスオブジェクト
//バージョン : 1.0.0
//概要     : 部門テーブルテーブルデータアクセスオブジェクトです
namespace AccLib
{
	/// <summary>複数の部門テーブルテーブルデータアクセスオブジェクトクラス</summary>
	public class DABu
	{
		#region メソッド

		/// <summary>検索して結果のコレクションを返します。</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="systemUserId">部門排他設定を参照するシステムユーザーID</param>
		/// <param name="phraseAfterSelect">SELECT 以降 ORDERBY の前に追加するSQL文フレーズ</param>
		/// <param name="parameters">SQL 文で使用されているパラメータ</param>
		/// <returns>Bu の新しいコレクションです。</returns>
		public List<Bu> Select(
			SqliteScope parentScope,
			string systemUserId,
			string phraseAfterSelect = null,
			object parameters = null)
		{
			try
			{
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// As in the other selects, WHERE 1 = 1 lets the phrase start with AND. A null
					// phrase returns every Bu.
					var result = new List<Bu>();
					// SQL組み立て
					var sql = "SELECT Id, Code, Name, Kana, Deletable, UpdateTime FROM Bu WHERE 1 = 1 " + phraseAfterSelect;

					// 実行
					using (var reader = pcaScope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							var entity = CreateEntity(reader);
							result.Add(entity);
						}
					}

					// 部門管理を考慮する
					var compList = new DAComp().Select(pcaScope, null, null);
					// Lock handling runs only when DAComp returns exactly one row whose mode is
					// not UseNoneManage. With zero or several rows, every Bu is returned
					// untouched.
					if (compList.Count == 1
						&& compList[0].BuManageMode != BuManageMode.UseNoneManage)
					{
						new DAMasterLock().SelectForSystemUserId(pcaScope, systemUserId, "AND LockBuId IS NOT NULL").ForEach(masterLock =>
						{
							// Id is the table's primary key, so at most one Bu matches. Locks
							// naming an ID outside the filtered result are skipped.
							var bu = result.Find(_ => _.Id == masterLock.LockBuId);
							if (bu != null)
							{
								// Every matching lock sets MasterLockType, but only
								// LockAndNameUnknown also replaces Name with a fixed text and
								// blanks Kana. The caller still receives the row, just without its
								// real name.
								bu.MasterLockType = masterLock.LockType;
								if (masterLock.LockType == MasterLockType.LockAndNameUnknown)
								{
									// 見えなくする
									bu.Name = "不明な部門";
									bu.Kana = string.Empty;
								}
							}
						});
					}
					return result;
				}
			}
			catch (Exception ex)
			{
				throw new PcaDAException(ex.Message, ex);
			}
		}

		/// <summary>部門排他設定を考慮した部門利用可否を列挙する処理</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="systemUserId">部門排他設定を参照するシステムユーザーID</param>
		/// <param name="phraseAfterSelect">SELECT 以降 ORDERBY の前に追加するSQL文フレーズ</param>
		/// <param name="parameters">SQL 文で使用されているパラメータ</param>
		/// <returns>利用可能な部門ID</returns>
		public List<int> SelectCanUseIdList(
			SqliteScope parentScope,
			string systemUserId,
			string phraseAfterSelect = null,
			object parameters = null)
		{
			try
			{
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// 部門排他
					var lockBuIdList = new HashSet<int>();
					var compList = new DAComp().Select(pcaScope, null, null);
					if (compList.Count == 1
						&& compList[0].BuManageMode != BuManageMode.UseNoneManage)
					{
						new DAMasterLock().SelectForSystemUserId(pcaScope, systemUserId, "AND LockBuId IS NOT NULL").ForEach(masterLock =>
						{
							lockBuIdList.Add(masterLock.LockBuId);
						});
					}

					// SQL組み立て
					var ret = new List<int>();
					var sql = new StringBuilder("SELECT Id FROM Bu WHERE 1 = 1 ");
					// The exclusion is added only when at least one ID is locked; for example,
					// locks on 2 and 7 give "AND Id NOT IN (2,7) ". It comes before
					// phraseAfterSelect, so the caller's AND or ORDER BY phrase still follows it.
					// Unlike Select, any lock type excludes the ID, not only the name-hiding one.
					if (lockBuIdList.Count > 0)
						sql.AppendFormat("AND Id NOT IN ({0}) ", string.Join(",", lockBuIdList));
					var sqlStr = sql.ToString() + phraseAfterSelect;

					// 実行
					using (var reader = pcaScope.ExecuteReader(sqlStr, parameters))
					{
						while (reader.Read())
						{
							// Only the Id column is selected, so index 0 is the Id.
							ret.Add(reader.GetInt32(0));
						}
					}
					return ret;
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
				// Id is INTEGER PRIMARY KEY, so an insert with an Id already present fails, and
				// Update and Delete reach at most one row.
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// SQL
					var sql = "CREATE TABLE IF NOT EXISTS [Bu] ([Id]  INTEGER PRIMARY KEY NOT NULL, [Code]  TEXT(6) NOT NULL, [Name]  TEXT(30) NOT NULL, [Kana]  TEXT(5), [Deletable]  INTEGER NOT NULL, [UpdateTime]  TEXT NOT NULL);";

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
		private static Bu CreateEntity(SqliteDataReader reader)
		{
			var entity = new Bu();
			int i = 0;
			// Order follows the Select column list. Deletable, written as 1 or 0 by SetParameters,
			// is read as a boolean, and UpdateTime is TEXT read through GetTimeStamp, the
			// counterpart of ToTimeStamp.
			entity.Id = reader.GetInt32(i++);
			entity.Code = reader.GetTrimmedString(i++);
			entity.Name = reader.GetTrimmedString(i++);
			entity.Kana = reader.GetTrimmedString(i++);
			entity.Deletable = reader.GetBoolean(i++);
			entity.UpdateTime = reader.GetTimeStamp(i++);

			return entity;
		}

		/// <summary>引数で渡されたオブジェクトをを追加する処理</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="entities">追加する対象のデータ</param>
		/// <returns>影響を受けた行数（1件ごとに1行として計算（特殊結合UPSERTの場合は除く})</returns>
		public int Insert(
			SqliteScope parentScope,
			IEnumerable<Bu> entities)
		{
			try
			{
				int ret = 0;
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// 対象のテーブルがなければ作成
					CreateTableIfNeed(pcaScope);

					// SQL組み立て
					var sql = "INSERT INTO [Bu] (Id, Code, Name, Kana, Deletable, UpdateTime) VALUES (@Id, @Code, @Name, @Kana, @Deletable, @UpdateTime)";

					// 新規登録
					using (var cmd = pcaScope.CreateCommand(sql))
					{
						// Parameters are created once and rebound per entity. Their order must
						// match the slot order in SetParameters.
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id", DbType.Int32),
							new SqliteParameter("@Code", DbType.String),
							new SqliteParameter("@Name", DbType.String),
							new SqliteParameter("@Kana", DbType.String),
							new SqliteParameter("@Deletable", DbType.Int32),
							new SqliteParameter("@UpdateTime", DbType.String),
						});

						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// ret sums the rows reported per statement, so n entities give n when
							// all succeed. An empty sequence still creates the table and commits,
							// but returns 0.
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

		/// <summary>対象の1件又はすべてのデータを削除します</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="targetId">削除対象の部門ID. 0の場合はすべてのデータを削除</param>
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// テーブル作成
					CreateTableIfNeed(pcaScope);

					// SQL組み立て
					var sql = "DELETE FROM Bu";
					// A targetId of 0 removes every row. Any other value removes at most one row,
					// since Id is the primary key.
					if (targetId != 0)
						sql += " WHERE Id = @Id";

					// 削除
					using (var cmd = pcaScope.CreateCommand(sql))
					{
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id", DbType.Int32),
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

		/// <summary>対象の1件を更新します</summary>
		/// <param name="parentScope">接続スコープ</param>
		/// <param name="entity">更新する対象のデータ</param>
		/// <returns>影響を受けた行数</returns>
		public int Update(
			SqliteScope parentScope,
			Bu entity)
		{
			try
			{
				int ret = 0;
				using (SqliteScope pcaScope = new SqliteScope(parentScope))
				{
					// テーブル作成
					CreateTableIfNeed(pcaScope);

					// SQL組み立て
					var sql = "UPDATE [Bu] SET Code = @Code, Name = @Name, Kana = @Kana, Deletable = @Deletable, UpdateTime = @UpdateTime WHERE Id = @Id";

					// 更新
					using (var cmd = pcaScope.CreateCommand(sql))
					{
						// @Id comes first here to match SetParameters' slot order even though the
						// SQL names it last. Named parameters bind by name, so their position in
						// the text does not matter.
						cmd.Parameters.AddRange(new[] {
							new SqliteParameter("@Id", DbType.Int32),
							new SqliteParameter("@Code", DbType.String),
							new SqliteParameter("@Name", DbType.String),
							new SqliteParameter("@Kana", DbType.String),
							new SqliteParameter("@Deletable", DbType.Int32),
							new SqliteParameter("@UpdateTime", DbType.String),
						});

						SetParameters(entity, cmd);
						ret += cmd.ExecuteNonQuery();
					}

					// コミット
					pcaScope.CommitIfNeed();
				}
				// Returns 1 when a row with that Id exists and 0 otherwise. A missing row is not
				// inserted.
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
			DiffResult<Bu> diffResult)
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
							// Each criterion is SQL text joined with OR inside one pair of
							// parentheses; for example, "Id = 4" and "Id = 9" give DELETE FROM Bu
							// WHERE (Id = 4 OR Id = 9).
							var sql = new StringBuilder("DELETE FROM Bu ");
							sql.AppendFormat("WHERE ({0})",
								string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));

							sScope.ExecuteNonQuery(sql.ToString());
							sScope.CommitIfNeed();
						}
					}
					// 追加
					if (diffResult.EntityList.Count > 0)
					{
						// The erase step must run first: with Id as primary key, inserting a
						// changed Bu whose old row is still present fails on the duplicate Id and
						// throws out of the merge.
						var da = new DABu();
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
		private static void  SetParameters(Bu entity, SqliteCommand cmd)
		{
			int i = 0;
			// Slots follow the AddRange order of Insert and Update. Only Kana goes through
			// ToSqliteString, Deletable becomes 1 or 0, and UpdateTime is written as text through
			// ToTimeStamp.
			cmd.Parameters[i++].Value = entity.Id;
			cmd.Parameters[i++].Value = entity.Code;
			cmd.Parameters[i++].Value = entity.Name;
			cmd.Parameters[i++].Value = entity.Kana.ToSqliteString();
			cmd.Parameters[i++].Value = entity.Deletable ? 1 : 0;
			cmd.Parameters[i++].Value = entity.UpdateTime.ToTimeStamp();
		}
		#endregion // Private
		#endregion // メソッド
	}
}
