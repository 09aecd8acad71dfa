// 代役 (stand-in): PCA クラウドのサーバーのデータベースを schema.sql から作る道具 (テストとホストが使う)。
using System.IO;
using Npgsql;

namespace PCA.CloudLib
{
	/// <summary>
	/// サーバーのデータベースを作ります。
	/// </summary>
	public static class PcaServerDatabase
	{
		/// <summary>
		/// connectionString (null なら PCA_SERVER_DB か既定) のデータベースを作り直し、システム領域の表と、
		/// dataAreaNames の各データ領域 (スキーマ) の表を作ります。もとのデータベースは消えます。
		/// </summary>
		public static void Create(string connectionString, params string[] dataAreaNames)
		{
			var builder = new NpgsqlConnectionStringBuilder(connectionString ?? PcaServlet.ConnectionString);
			var database = "\"" + builder.Database.Replace("\"", "\"\"") + "\"";
			var maintenance = new NpgsqlConnectionStringBuilder(builder.ConnectionString) { Database = "postgres", Pooling = false };
			using (var connection = new NpgsqlConnection(maintenance.ConnectionString))
			{
				connection.Open();
				Execute(connection, "DROP DATABASE IF EXISTS " + database + " WITH (FORCE)");
				Execute(connection, "CREATE DATABASE " + database);
			}
			NpgsqlConnection.ClearAllPools();

			string schema;
			using (var reader = new StreamReader(typeof(PcaServerDatabase).Assembly.GetManifestResourceStream("PCA.CloudLib.schema.sql")))
			{
				schema = reader.ReadToEnd();
			}
			var area = schema.IndexOf("\n-- @area\n");
			builder.Pooling = false;
			using (var connection = new NpgsqlConnection(builder.ConnectionString))
			{
				connection.Open();
				Execute(connection, schema.Substring(0, area));
				foreach (var name in dataAreaNames)
				{
					var quoted = "\"" + name.Replace("\"", "\"\"") + "\"";
					Execute(connection, "CREATE SCHEMA " + quoted + "; SET search_path TO " + quoted + ";" + schema.Substring(area) + "; SET search_path TO public;");
				}
			}
		}

		private static void Execute(NpgsqlConnection connection, string sql)
		{
			using (var cmd = new NpgsqlCommand(sql, connection))
			{
				cmd.ExecuteNonQuery();
			}
		}
	}
}
