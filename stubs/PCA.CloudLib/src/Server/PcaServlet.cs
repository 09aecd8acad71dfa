// 代役 (stand-in): PCA.CloudLib のサーブレット (PCA クラウドのサーバー)。送られた SQL を PostgreSQL で実行します。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;

namespace PCA.CloudLib
{
	/// <summary>
	/// サーバーへの窓口 (TormetoServlet と同じ 1 つのインスタンス)。
	/// 接続先は環境変数 PCA_SERVER_DB、既定は Host=localhost;Username=postgres;Database=pcacloud。
	/// システム領域は public スキーマ、データ領域はその名前のスキーマです。
	/// デモモードでは呼び出し側が名指すテンプレートファイル (実行フォルダの DemoData/) から答えます。
	/// </summary>
	public partial class PcaServlet
	{
		private const string DefaultConnectionString = "Host=localhost;Username=postgres;Database=pcacloud";

		/// <summary>PcaSecurityScope が開いたセッション (ID → 接続とトランザクション)。</summary>
		private readonly ConcurrentDictionary<string, Session> m_Sessions = new ConcurrentDictionary<string, Session>();

		internal PcaServlet()
		{
		}

		public static PcaServlet Instance
		{
			get { return TORMETO.CloudLib.TormetoServlet.Instance; }
		}

		/// <summary>デモモード (サーバーに接続せずテンプレートファイルから答える)。</summary>
		public bool IsDemoMode { get; set; }

		internal static string ConnectionString
		{
			get { return Environment.GetEnvironmentVariable("PCA_SERVER_DB") ?? DefaultConnectionString; }
		}

		/// <summary>
		/// SQL を実行し、結果をすべて読みます。target はセッション ID かデータ領域名です。
		/// </summary>
		public ServletExecuter Execute(ExecuteTargetSpecify targetSpec, string target, string sql, IEnumerable<ServletParameter> parameters, List<string> demoFileNames = null, ExecuterCloseMode closeMode = ExecuterCloseMode.DontClose)
		{
			if (this.IsDemoMode)
			{
				return new ServletExecuter(ReadDemoFiles(demoFileNames), 0);
			}
			return this.Run(targetSpec, target, sql, parameters, Read);
		}

		/// <summary>
		/// SELECT を実行して全行を返します。行がなければ null です。
		/// </summary>
		public RecordCollection Select(ExecuteTargetSpecify targetSpec, string target, string sql, IEnumerable<ServletParameter> parameters, List<string> demoFileNames, ExecuterCloseMode closeMode = ExecuterCloseMode.DontClose)
		{
			using (var executer = this.Execute(targetSpec, target, sql, parameters, demoFileNames, closeMode))
			{
				return ServletExecuter.DetectCanFetch(executer.ResponseText) ? RecordCollection.Parse(executer.Fetch(int.MaxValue).ResponseText) : null;
			}
		}

		/// <summary>
		/// SELECT を実行して全行を列名 (大文字小文字を問わない) と値の組で返します。行がなければ null です。
		/// </summary>
		public IList<IDictionary<string, object>> Select(ExecuteTargetSpecify targetSpec, string target, string sql, ServletParameter[] parameters, string[] demoFileNames, ExecuterCloseMode closeMode)
		{
			using (var executer = this.Execute(targetSpec, target, sql, parameters, demoFileNames?.ToList(), closeMode))
			{
				var set = executer.Sets.FirstOrDefault();
				if (set == null || set.Rows.Count == 0)
				{
					return null;
				}
				return set.Rows.Select(row =>
				{
					var record = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < row.Length; i++)
					{
						record.TryAdd(set.Fields[i][0], row[i]);
					}
					return (IDictionary<string, object>)record;
				}).ToList();
			}
		}

		/// <summary>
		/// tableName の Id を count 個予約し、予約した最後の Id を返します。
		/// </summary>
		public int GetNewMaxId(ExecuteTargetSpecify targetSpec, string target, string dataAreaName, string appId, string tableName, int count)
		{
			var parameters = new List<MaxIdParameter> { new MaxIdParameter { TableName = tableName, NewIdCount = count } };
			return this.GetNewMaxId(targetSpec, target, dataAreaName, appId, parameters)[tableName];
		}

		/// <summary>
		/// 表ごとに Id を NewIdCount 個予約し、表名 → 予約した最後の Id を返します。
		/// 予約はセッションのトランザクションの外で確定するので、取り消されても同じ Id は二度払い出しません。
		/// </summary>
		public Dictionary<string, int> GetNewMaxId(ExecuteTargetSpecify targetSpec, string target, string dataAreaName, string appId, List<MaxIdParameter> parameters)
		{
			var result = new Dictionary<string, int>();
			foreach (var parameter in parameters)
			{
				var sql = "INSERT INTO Common_Unit_MaxId (TableName, MaxId) SELECT @TableName, COALESCE(MAX(Id), 0) + @Count FROM " + parameter.TableName
					+ " ON CONFLICT (TableName) DO UPDATE SET MaxId = Common_Unit_MaxId.MaxId + @Count RETURNING MaxId";
				var sqlParameters = new[]
				{
					new ServletParameter(JavaSqlTypes.VARCHAR, "@TableName", parameter.TableName),
					new ServletParameter(JavaSqlTypes.INTEGER, "@Count", parameter.NewIdCount),
				};
				result[parameter.TableName] = this.Run(targetSpec, dataAreaName, sql, sqlParameters, cmd => (int)cmd.ExecuteScalar());
			}
			return result;
		}

		/// <summary>
		/// 運用記録を書きます (target のセッションのトランザクションの中)。
		/// </summary>
		public void InsertOpLogs(ExecuteTargetSpecify targetSpec, string target, string appId, string unitId, string inputUserId, List<OpLogEntry> entries)
		{
			const string sql = "INSERT INTO Common_Unit_OpLog (AppId, UnitId, DataAreaName, UserId, Level, ProgramId, ProgramName, Type, Summary, LogTime)"
				+ " VALUES (@AppId, @UnitId, @DataAreaName, @UserId, @Level, @ProgramId, @ProgramName, @Type, @Summary, @LogTime)";
			foreach (var entry in entries)
			{
				var parameters = new[]
				{
					new ServletParameter(JavaSqlTypes.VARCHAR, "@AppId", appId),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@UnitId", unitId),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@DataAreaName", entry.DataAreaName),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", inputUserId),
					new ServletParameter(JavaSqlTypes.INTEGER, "@Level", entry.Level),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@ProgramId", entry.ProgramId),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@ProgramName", entry.ProgramName),
					new ServletParameter(JavaSqlTypes.INTEGER, "@Type", entry.Type),
					new ServletParameter(JavaSqlTypes.VARCHAR, "@Summary", entry.Summary),
					new ServletParameter(JavaSqlTypes.TIMESTAMP, "@LogTime", DateTime.Now),
				};
				this.Run(targetSpec, target, sql, parameters, cmd => cmd.ExecuteNonQuery());
			}
		}

		/// <summary>セッションのトランザクションを始めます (デモモードでは何もしません)。</summary>
		public void BeginTransaction(string jSessionId)
		{
			if (this.IsDemoMode)
			{
				return;
			}
			var session = this.GetSession(jSessionId);
			session.Transaction = session.Connection.BeginTransaction();
		}

		public void Commit(string jSessionId)
		{
			if (this.IsDemoMode)
			{
				return;
			}
			var session = this.GetSession(jSessionId);
			session.Transaction.Commit();
			session.Transaction = null;
		}

		public void Rollback(string jSessionId)
		{
			if (this.IsDemoMode)
			{
				return;
			}
			var session = this.GetSession(jSessionId);
			session.Transaction?.Rollback();
			session.Transaction = null;
		}

		/// <summary>
		/// データ領域 (null ならシステム領域) を検索パスにした接続を開きます。
		/// </summary>
		internal static NpgsqlConnection Connect(string dataAreaName, bool pooling)
		{
			var builder = new NpgsqlConnectionStringBuilder(ConnectionString)
			{
				Pooling = pooling,
				SearchPath = dataAreaName == null ? "public" : "\"" + dataAreaName.Replace("\"", "\"\"") + "\",public",
			};
			var connection = new NpgsqlConnection(builder.ConnectionString);
			try
			{
				connection.Open();
				return connection;
			}
			catch (NpgsqlException ex)
			{
				connection.Dispose();
				throw ToServletException(ex);
			}
		}

		/// <summary>
		/// 接続の上で SQL を実行します。PostgreSQL のエラーは PcaServletException (SqlErrorCode は SQLSTATE) になります。
		/// </summary>
		internal static T Command<T>(NpgsqlConnection connection, NpgsqlTransaction transaction, string sql, IEnumerable<ServletParameter> parameters, Func<NpgsqlCommand, T> run)
		{
			try
			{
				using (var cmd = new NpgsqlCommand(sql, connection, transaction))
				{
					foreach (var parameter in parameters ?? Enumerable.Empty<ServletParameter>())
					{
						cmd.Parameters.Add(parameter.ToNpgsql());
					}
					return run(cmd);
				}
			}
			catch (NpgsqlException ex)
			{
				throw ToServletException(ex);
			}
		}

		/// <summary>セッションの ID を返します (PcaSecurityScope が呼ぶ)。</summary>
		internal string OpenSession(NpgsqlConnection connection)
		{
			var id = Guid.NewGuid().ToString("N");
			this.m_Sessions[id] = new Session { Connection = connection };
			return id;
		}

		/// <summary>セッションを閉じます。コミットしていないトランザクションは取り消されます。</summary>
		internal void CloseSession(string jSessionId)
		{
			if (this.m_Sessions.TryRemove(jSessionId, out var session))
			{
				session.Transaction?.Dispose();
				session.Connection.Dispose();
			}
		}

		/// <summary>セッションの接続の上で SQL を実行します (PcaRecordLockScope が呼ぶ)。</summary>
		internal T RunInSession<T>(string jSessionId, string sql, IEnumerable<ServletParameter> parameters)
		{
			var session = this.GetSession(jSessionId);
			return Command(session.Connection, session.Transaction, sql, parameters, cmd => (T)cmd.ExecuteScalar());
		}

		private T Run<T>(ExecuteTargetSpecify targetSpec, string target, string sql, IEnumerable<ServletParameter> parameters, Func<NpgsqlCommand, T> run)
		{
			this.m_Sessions.TryGetValue(target ?? string.Empty, out var session);
			var connection = session?.Connection ?? Connect(targetSpec == ExecuteTargetSpecify.SQLite ? null : target, true);
			try
			{
				return Command(connection, session?.Transaction, sql, parameters, run);
			}
			finally
			{
				if (session == null)
				{
					connection.Dispose();
				}
			}
		}

		private Session GetSession(string jSessionId)
		{
			if (!this.m_Sessions.TryGetValue(jSessionId ?? string.Empty, out var session))
			{
				throw new PcaException(string.Format("セッション {0} は開かれていません。", jSessionId));
			}
			return session;
		}

		private static ServletExecuter Read(NpgsqlCommand cmd)
		{
			var sets = new List<ResultSet>();
			using (var reader = cmd.ExecuteReader())
			{
				do
				{
					// 更新系の文は結果セットを持たない
					if (reader.FieldCount == 0)
					{
						continue;
					}
					var fields = Enumerable.Range(0, reader.FieldCount).Select(i => new[] { reader.GetName(i), reader.GetFieldType(i).Name }).ToArray();
					var rows = new List<object[]>();
					while (reader.Read())
					{
						var row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
					}
					sets.Add(new ResultSet(fields, rows));
				}
				while (reader.NextResult());
				reader.Close();
				return new ServletExecuter(sets, reader.RecordsAffected);
			}
		}

		private static List<ResultSet> ReadDemoFiles(List<string> demoFileNames)
		{
			if (demoFileNames == null || demoFileNames.Count == 0)
			{
				return new List<ResultSet> { new ResultSet(new string[0][], new List<object[]>()) };
			}
			return demoFileNames.Select(name => ResultSet.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DemoData", name)))).ToList();
		}

		private static PcaServletException ToServletException(NpgsqlException ex)
		{
			var postgres = ex as PostgresException;
			var error = new ServletErrorInfo
			{
				Error = postgres == null ? ServletError.ConnectionFailed : ServletError.SqlException,
				SqlErrorCode = postgres?.SqlState,
				SqlErrorMessage = postgres?.MessageText ?? ex.Message,
			};
			return new PcaServletException(error, ex);
		}

		private sealed class Session
		{
			public NpgsqlConnection Connection;

			public NpgsqlTransaction Transaction;
		}
	}
}
