// 代役 (stand-in): PCA.CloudLib のセキュリティスコープ (データ領域のセッションとプログラムの実行権限) とレコードロック。
using System.Collections.Generic;

namespace PCA.CloudLib
{
	/// <summary>
	/// 実行するプログラム。
	/// </summary>
	public class ProgramInfo
	{
		/// <param name="programId">プログラム ID ("A250" など)。</param>
		/// <param name="programName">プログラム名。</param>
		/// <param name="operation">拒否したときに添える文 ("転送できません。" など)。</param>
		/// <param name="updates">更新するプログラムかどうか (更新の権限が要る)。</param>
		public ProgramInfo(string programId, string programName, string operation, bool updates = false)
		{
			this.ProgramId = programId;
			this.ProgramName = programName;
			this.Operation = operation;
			this.Updates = updates;
		}

		public string ProgramId { get; }

		public string ProgramName { get; }

		public string Operation { get; }

		public bool Updates { get; }
	}

	/// <summary>
	/// セキュリティスコープに入る利用者と、実行するプログラム。
	/// </summary>
	public class PcaSecurityScopeTarget
	{
		/// <param name="oneTimePassword">RSA SecurID のワンタイムパスワード (この代役では使えない)。</param>
		public PcaSecurityScopeTarget(string appId, string systemUserId, string password, string oneTimePassword = null)
		{
			this.SystemUserId = systemUserId;
			this.Password = password;
		}

		public List<ProgramInfo> Programs { get; } = new List<ProgramInfo>();

		internal string SystemUserId { get; }

		internal string Password { get; }
	}

	/// <summary>
	/// データ領域のセッション。入るときにシステムユーザー、領域ユーザー、各プログラムの実行権限 (更新するプログラムなら更新の権限) を確かめ、
	/// 破棄するとセッションを閉じます (コミットしていないトランザクションは取り消されます)。
	/// </summary>
	public class PcaSecurityScope : TORMETO.CloudLib.TormetoSecurityScope, System.IDisposable
	{
		private PcaSecurityScope(string jSessionId)
		{
			this.JSessionId = jSessionId;
		}

		/// <summary>Execute などの target に渡すセッション ID。</summary>
		public string JSessionId { get; }

		/// <param name="openSession">セッションを開くかどうか (呼び出し側はいつも true)。</param>
		public static PcaSecurityScope Enter(string dataAreaName, PcaSecurityScopeTarget target, bool openSession)
		{
			var servlet = PcaServlet.Instance;
			if (servlet.IsDemoMode)
			{
				return new PcaSecurityScope("DEMO");
			}
			var connection = PcaServlet.Connect(dataAreaName, false);
			try
			{
				PcaServlet.CheckSystemUser(connection, target.SystemUserId, target.Password, true);
				foreach (var program in target.Programs)
				{
					var parameters = new[]
					{
						new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", target.SystemUserId),
						new ServletParameter(JavaSqlTypes.VARCHAR, "@ProgramId", program.ProgramId),
					};
					var granted = PcaServlet.Command(connection, null, "SELECT COUNT(*) FROM Common_App_ProgramLevelPerm WHERE UserId = @UserId AND ProgramId = @ProgramId" + (program.Updates ? " AND Level = 'update'" : ""), parameters, cmd => (long)cmd.ExecuteScalar());
					if (granted == 0)
					{
						throw new PcaSecurityException(string.Format("{0} の実行権限がありません。{1}", program.ProgramName, program.Operation), false);
					}
				}
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return new PcaSecurityScope(servlet.OpenSession(connection));
		}

		public void Dispose()
		{
			PcaServlet.Instance.CloseSession(this.JSessionId);
		}
	}

	/// <summary>
	/// レコードのキー。
	/// </summary>
	public class MultipleKey
	{
		public MultipleKey(int key)
		{
			this.Key = key;
		}

		public int Key { get; }
	}

	/// <summary>
	/// セッションが持つレコードロック (データ領域、表、キーごとの PostgreSQL のアドバイザリーロック)。
	/// ほかのセッションが持っていれば拒否します。破棄すると放します。
	/// </summary>
	public class PcaRecordLockScope : System.IDisposable
	{
		private const string LockKey = "hashtext(current_schema() || '.' || @TableName), @Key";

		private readonly string m_JSessionId;

		private readonly ServletParameter[] m_Parameters;

		private PcaRecordLockScope(string jSessionId, ServletParameter[] parameters)
		{
			this.m_JSessionId = jSessionId;
			this.m_Parameters = parameters;
		}

		/// <param name="program">実行するプログラム。</param>
		/// <param name="option">(呼び出し側はいつも null)</param>
		/// <param name="userId">ロックする利用者。</param>
		public static PcaRecordLockScope Lock(PcaSecurityScope scope, string tableName, string displayName, MultipleKey key, ProgramInfo program, object option, string userId)
		{
			var servlet = PcaServlet.Instance;
			if (servlet.IsDemoMode)
			{
				return new PcaRecordLockScope(null, null);
			}
			var parameters = new[]
			{
				new ServletParameter(JavaSqlTypes.VARCHAR, "@TableName", tableName),
				new ServletParameter(JavaSqlTypes.INTEGER, "@Key", key.Key),
			};
			if (!servlet.RunInSession<bool>(scope.JSessionId, "SELECT pg_try_advisory_lock(" + LockKey + ")", parameters))
			{
				throw new PcaException(string.Format("{0}は他のユーザーが使用中です。\nしばらく待ってから、実行してください。", displayName));
			}
			return new PcaRecordLockScope(scope.JSessionId, parameters);
		}

		public void Dispose()
		{
			if (this.m_JSessionId == null)
			{
				return;
			}
			try
			{
				PcaServlet.Instance.RunInSession<bool>(this.m_JSessionId, "SELECT pg_advisory_unlock(" + LockKey + ")", this.m_Parameters);
			}
			catch (PcaServletException ex) when (ex.Error.SqlErrorCode == "25P02")
			{
				// 失敗したトランザクションの中では放せない。セッションの接続を閉じるときに放される。
			}
		}
	}
}
