// 代役 (stand-in): PCA.CloudLib のマスター同期の型 (SyncLocal / SyncLocalLog / SyncChanges / DiffResult) と、ローカルの SyncChanges テーブルの DA。
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace PCA.CloudLib
{
	/// <summary>
	/// 同期ログの操作の種類 (サーバーの Common_Unit_SyncLocalLog.CommandType、smallint)。
	/// NonExecute / Erase は Insert / Delete の別名です (BCRem などはこちらの名前で判定します)。
	/// </summary>
	public enum SyncCommandType
	{
		Insert = 1,
		Update = 2,
		Delete = 3,
		NonExecute = Insert,
		Erase = Delete,
	}

	/// <summary>
	/// 同期の方式。
	/// </summary>
	public enum DataSyncType
	{
		IncrementalUpdates = 0,
	}

	/// <summary>
	/// サーバーのテーブルごとの更新状態 (Common_Unit_SyncLocal)。
	/// </summary>
	public class SyncLocal
	{
		public string TableName { get; set; }
		public int UpdateCount { get; set; }
		public DateTime UpdateTime { get; set; }
	}

	/// <summary>
	/// サーバーの更新ログの 1 行 (Common_Unit_SyncLocalLog)。Criteria は変更された行を選ぶ SQL の条件です。
	/// </summary>
	public class SyncLocalLog : IEquatable<SyncLocalLog>
	{
		public string TableName { get; set; }
		public SyncCommandType CommandType { get; set; }
		public string Criteria { get; set; }
		public DateTime UpdateTime { get; set; }

		public bool Equals(SyncLocalLog other) =>
			other != null && TableName == other.TableName && CommandType == other.CommandType && Criteria == other.Criteria && UpdateTime == other.UpdateTime;

		public override bool Equals(object obj) => Equals(obj as SyncLocalLog);

		public override int GetHashCode() => HashCode.Combine(TableName, CommandType, Criteria, UpdateTime);
	}

	/// <summary>
	/// ローカルに取り込んだ同期の記録 (ローカルの SyncChanges テーブル)。LastUpdateCount が -1 なら全件を取り直します。
	/// </summary>
	public class SyncChanges
	{
		public string TableName { get; set; }
		public DataSyncType SyncType { get; set; }
		public int LastUpdateCount { get; set; }
		public DateTime LastUpdateTime { get; set; }
	}

	/// <summary>
	/// サーバーとの差分: 取り込む行、消す条件、同期の記録。
	/// </summary>
	public class DiffResult<T>
	{
		public List<T> EntityList { get; set; } = new List<T>();
		public List<SyncLocalLog> EraseCriteriaList { get; set; } = new List<SyncLocalLog>();
		public List<SyncChanges> SyncChangesList { get; set; } = new List<SyncChanges>();
	}

	/// <summary>
	/// ローカルの SyncChanges テーブル (無ければ作ります)。
	/// </summary>
	public class DASyncChanges
	{
		const string Columns = "TableName, SyncType, LastUpdateCount, LastUpdateTime";

		void CreateTableIfNeed(SqliteScope scope)
		{
			scope.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [SyncChanges] ([TableName] TEXT(64) PRIMARY KEY NOT NULL, [SyncType] INTEGER NOT NULL, [LastUpdateCount] INTEGER NOT NULL, [LastUpdateTime] TEXT NOT NULL)");
		}

		public List<SyncChanges> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			var list = new List<SyncChanges>();
			using (var scope = new SqliteScope(parentScope))
			{
				CreateTableIfNeed(scope);
				using (var reader = scope.ExecuteReader("SELECT " + Columns + " FROM SyncChanges " + phraseAfterSelect, parameters))
				{
					while (reader.Read())
					{
						list.Add(new SyncChanges
						{
							TableName = reader.GetString(0),
							SyncType = (DataSyncType)reader.GetInt32(1),
							LastUpdateCount = reader.GetInt32(2),
							LastUpdateTime = reader.GetTimeStamp(3),
						});
					}
				}
				scope.CommitIfNeed();
			}
			return list;
		}

		public int Insert(SqliteScope parentScope, List<SyncChanges> list)
		{
			int count = 0;
			using (var scope = new SqliteScope(parentScope))
			{
				CreateTableIfNeed(scope);
				using (SqliteCommand cmd = scope.CreateCommand("INSERT OR REPLACE INTO SyncChanges (" + Columns + ") VALUES (@TableName, @SyncType, @LastUpdateCount, @LastUpdateTime)"))
				{
					cmd.Parameters.AddRange(new[] {
						new SqliteParameter("@TableName", DbType.String),
						new SqliteParameter("@SyncType", DbType.Int32),
						new SqliteParameter("@LastUpdateCount", DbType.Int32),
						new SqliteParameter("@LastUpdateTime", DbType.String),
					});
					foreach (var changes in list)
					{
						cmd.Parameters[0].Value = changes.TableName;
						cmd.Parameters[1].Value = (int)changes.SyncType;
						cmd.Parameters[2].Value = changes.LastUpdateCount;
						cmd.Parameters[3].Value = changes.LastUpdateTime.ToTimeStamp();
						count += cmd.ExecuteNonQuery();
					}
				}
				scope.CommitIfNeed();
			}
			return count;
		}

		/// <summary>テーブルの記録を消します。tableName が null なら全部消します。</summary>
		public int Delete(SqliteScope parentScope, string tableName = null)
		{
			using (var scope = new SqliteScope(parentScope))
			{
				CreateTableIfNeed(scope);
				int count = tableName == null
					? scope.ExecuteNonQuery("DELETE FROM SyncChanges")
					: scope.ExecuteNonQuery("DELETE FROM SyncChanges WHERE TableName = @TableName", new { TableName = tableName });
				scope.CommitIfNeed();
				return count;
			}
		}
	}
}
