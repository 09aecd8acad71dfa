// 代役 (stand-in): PCA.CloudLib の SqliteScope (Mono.Data.Sqlite の上の入れ子の作業単位) と SqliteFileInfo / SqliteFilePlace。
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace PCA.CloudLib
{
	/// <summary>
	/// SQLite ファイルの置き場所。
	/// </summary>
	public enum SqliteFilePlace
	{
		/// <summary>アプリのデータフォルダ (環境変数 ACCAPP_DATA_DIR、既定は ~/.accapp)</summary>
		PermanentFolder,
	}

	/// <summary>
	/// SQLite ファイルの場所と名前。
	/// </summary>
	public class SqliteFileInfo
	{
		/// <summary>既定のデータベース (マスターのキャッシュ、アカウントなど): データフォルダの Pocket.db</summary>
		internal static readonly SqliteFileInfo Default = new SqliteFileInfo(SqliteFilePlace.PermanentFolder, "Pocket.db");

		readonly string m_FileName;

		public SqliteFileInfo(SqliteFilePlace place, string fileName)
		{
			m_FileName = fileName;
		}

		/// <summary>データフォルダ: 環境変数 ACCAPP_DATA_DIR、無ければ ~/.accapp</summary>
		internal static string DataFolder
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("ACCAPP_DATA_DIR");
				return string.IsNullOrEmpty(dir)
					? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".accapp")
					: dir;
			}
		}

		/// <summary>ファイルの完全パス</summary>
		public string FullPath => Path.Combine(DataFolder, m_FileName);
	}

	/// <summary>
	/// SQLite の作業単位です。ルート (NewForRead / NewForWrite) が接続を開き、書き込み用なら
	/// トランザクションを始めます。new SqliteScope(parent) は親の接続とトランザクションを共有し、
	/// CommitIfNeed はトランザクションを持つルートでだけコミットします。コミットせずに
	/// 破棄されたルートはロールバックします。
	/// </summary>
	public class SqliteScope : IDisposable
	{
		readonly SqliteScope m_Root;
		readonly SqliteConnection m_Connection;
		SqliteTransaction m_Transaction;
		/// <summary>ExecuteReader のコマンド (読み終えた後もステートメントが残るため、ルートの破棄で閉じます)</summary>
		readonly List<SqliteCommand> m_ReaderCommands = new List<SqliteCommand>();

		/// <summary>
		/// 親の作業単位に入れ子にします。親が null なら既定のデータベースに書き込み用のルートを作ります。
		/// </summary>
		public SqliteScope(SqliteScope parent)
		{
			if (parent == null)
			{
				m_Root = this;
				m_Connection = Open(null);
				m_Transaction = m_Connection.BeginTransaction();
			}
			else
			{
				m_Root = parent.m_Root;
				m_Connection = parent.m_Connection;
			}
		}

		SqliteScope(SqliteFileInfo fileInfo, bool forWrite)
		{
			m_Root = this;
			m_Connection = Open(fileInfo);
			if (forWrite) m_Transaction = m_Connection.BeginTransaction();
		}

		static SqliteConnection Open(SqliteFileInfo fileInfo)
		{
			var path = (fileInfo ?? SqliteFileInfo.Default).FullPath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var connection = new SqliteConnection("Data Source=" + path + ";Version=3;Journal Mode=WAL");
			connection.Open();
			return connection;
		}

		/// <summary>データフォルダを用意します。</summary>
		public static void Initialize()
		{
			Directory.CreateDirectory(SqliteFileInfo.DataFolder);
		}

		/// <summary>既定のデータベースを読み取り用に開きます (トランザクションなし)。</summary>
		public static SqliteScope NewForRead() => new SqliteScope(null, false);

		/// <summary>指定のデータベース (null なら既定) を読み取り用に開きます。</summary>
		public static SqliteScope NewForRead(SqliteFileInfo fileInfo) => new SqliteScope(fileInfo, false);

		/// <summary>既定のデータベースを書き込み用に開きます。</summary>
		public static SqliteScope NewForWrite() => new SqliteScope(null, true);

		/// <summary>指定のデータベース (null なら既定) を書き込み用に開きます。</summary>
		public static SqliteScope NewForWrite(SqliteFileInfo fileInfo) => new SqliteScope(fileInfo, true);

		/// <summary>ルートのトランザクションをコミットします。入れ子の作業単位では何もしません。</summary>
		public void CommitIfNeed()
		{
			if (m_Root == this && m_Transaction != null)
			{
				m_Transaction.Commit();
				m_Transaction = null;
			}
		}

		/// <summary>接続とトランザクションに結び付いたコマンドを作ります。</summary>
		public SqliteCommand CreateCommand(string sql)
		{
			return new SqliteCommand(sql, m_Connection, m_Root.m_Transaction);
		}

		/// <summary>parameters の公開プロパティを @プロパティ名 に結び付けて実行します。</summary>
		public int ExecuteNonQuery(string sql, object parameters = null)
		{
			using (var cmd = CreateCommand(sql, parameters))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar(string sql, object parameters = null)
		{
			using (var cmd = CreateCommand(sql, parameters))
			{
				return cmd.ExecuteScalar();
			}
		}

		public SqliteDataReader ExecuteReader(string sql, object parameters = null)
		{
			var cmd = CreateCommand(sql, parameters);
			m_Root.m_ReaderCommands.Add(cmd);
			return cmd.ExecuteReader();
		}

		/// <summary>テーブルの列名 (無いテーブルなら空)。</summary>
		public List<string> GetColumnNames(string tableName)
		{
			var names = new List<string>();
			using (var reader = ExecuteReader("PRAGMA table_info([" + tableName + "])"))
			{
				while (reader.Read())
				{
					names.Add(reader.GetString(1));
				}
			}
			return names;
		}

		SqliteCommand CreateCommand(string sql, object parameters)
		{
			var cmd = CreateCommand(sql);
			if (parameters != null)
			{
				foreach (var property in parameters.GetType().GetProperties())
				{
					var value = property.GetValue(parameters);
					if (value is IntDate date) value = (int)date;
					else if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
					cmd.Parameters.Add(new SqliteParameter("@" + property.Name, value ?? DBNull.Value));
				}
			}
			return cmd;
		}

		public void Dispose()
		{
			if (m_Root != this) return;
			m_ReaderCommands.ForEach(cmd => cmd.Dispose());
			if (m_Transaction != null)
			{
				m_Transaction.Rollback();
				m_Transaction = null;
			}
			m_Connection.Dispose();
		}
	}
}
