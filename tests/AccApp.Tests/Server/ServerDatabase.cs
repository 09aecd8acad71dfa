/*
 * Rebuilds the server's PostgreSQL database for each test from the embedded schema.sql and seeds
 * one company, after pointing the environment variables at this database and a fresh device data
 * folder. Dispose closes the app and deletes that folder, retrying while files are still in use.
 * Sql runs statements in the area schema. SyncMasters copies the masters into device SQLite,
 * creating each table before merging its diff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AccLib;
using Npgsql;
using PCA.CloudLib;
using Xunit;

namespace AccApp.Tests.Server
{
	/// <summary>
	/// サーバーの代役を使うテストは環境変数 (PCA_SERVER_DB、ACCAPP_DATA_DIR) とサーブレットの
	/// インスタンスを共有するので、ほかのテストと並行させない。
	/// </summary>
	[CollectionDefinition("Server", DisableParallelization = true)]
	public class ServerCollection
	{
	}

	/// <summary>
	/// テストごとに新しいサーバーのデータベース (データ領域 area1) と空の端末データフォルダを作る。
	/// </summary>
	public abstract class ServerDatabase : IDisposable
	{
		protected const string Area = "area1";

		/// <summary>並行して走らせる作業ツリーごとに PCA_TEST_DB で別のデータベースを指せる。</summary>
		protected static readonly string ConnectionString = Environment.GetEnvironmentVariable("PCA_TEST_DB") ?? "Host=localhost;Username=postgres;Database=pcacloud_test";

		/// <summary>
		/// Unique per instance, so each test starts with an empty device folder.
		/// </summary>
		private readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "accapp-server-" + Guid.NewGuid().ToString("N"));

		/// <summary>会社 1 社分のマスター。user1 は A250 (出納帳入力) を更新の権限で実行でき、user2 はできない。</summary>
		private const string Seed = @"
INSERT INTO Common_Global_SystemUser VALUES ('user1', 'pass1'), ('user2', 'pass2');
SET search_path TO area1;
INSERT INTO Common_App_AreaUser VALUES (1, 'user1', '経理 太郎', 0, '2024-04-01 09:00:00'), (2, 'user2', '営業 花子', 0, '2024-04-01 09:00:00');
INSERT INTO AccAreaUser VALUES (1, 1, 0, NULL, NULL), (2, 1, 0, NULL, NULL);
INSERT INTO Common_App_ProgramLevelPerm VALUES ('user1', 'A250', 'update');
INSERT INTO Comp VALUES (1, 20240401, 20250331, 0, 0, 0, 0, 20240331, 0, 0, 0, 0, 1, '3.8', '1.0', 5, '2024-04-01 09:00:00');
INSERT INTO KmkAttribute VALUES (1, 11110100, 0, 1, '2024-04-01 09:00:00'), (2, 41110100, 0, 1, '2024-04-01 09:00:00'),
    (3, 11150100, 0, 1, '2024-04-01 09:00:00'), (4, 12120420, 0, 1, '2024-04-01 09:00:00'), (5, 19900010, 0, 1, '2024-04-01 09:00:00');
INSERT INTO Kmk VALUES
    (34, 11110100, '111', '現金', 'ｹﾞﾝｷﾝ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00'),
    (80, 41110100, '811', '売上高', 'ｳﾘｱｹﾞﾀﾞｶ', 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00'),
    (50, 11150100, '152', '仮払消費税等', 'ｶﾘﾊﾞﾗｲ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00'),
    (60, 12120420, '335', '仮受消費税等', 'ｶﾘｳｹ', 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00'),
    (99, 19900010, '999', '諸口', 'ｼｮｸﾁ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00');
INSERT INTO Bu VALUES (1, '0000', '共通部門', 'ｷｮｳﾂｳ', 0, '2024-04-01 09:00:00');
INSERT INTO TaxClass VALUES (1, '00', '対象外', '対象外', 0, 0, 19000101, 99991231, 0, 1, 0, 0, 0, '2024-04-01 09:00:00');
INSERT INTO MonthRange SELECT m, m, to_char(date '2024-04-01' + (m - 1) * interval '1 month', 'YYYYMMDD')::int,
    to_char(date '2024-04-01' + m * interval '1 month' - interval '1 day', 'YYYYMMDD')::int, 0, m FROM generate_series(1, 12) m;
INSERT INTO CashFlowItem VALUES (1, 0, '2024-04-01 09:00:00');
INSERT INTO FinancingItem VALUES (1, 0, '2024-04-01 09:00:00');
INSERT INTO JournalNumber (BuId, Month1, UpdateTime) VALUES (NULL, 5, '2024-04-01 09:00:00');
";

		protected ServerDatabase()
		{
			// The variables are set before Create and Seed so everything that reads them sees this
			// test's database and folder.
			Environment.SetEnvironmentVariable("PCA_SERVER_DB", ConnectionString);
			Environment.SetEnvironmentVariable("ACCAPP_DATA_DIR", this.m_DataDir);
			PcaServlet.Instance.IsDemoMode = false;
			Create();
			this.Sql(Seed);
		}

		/// <summary>
		/// 画面をすべて閉じて、データフォルダを消す。画面の読み込みが裏でまだ書いていることがあるので、消せるまで待つ。
		/// </summary>
		public void Dispose()
		{
			SharedUITests.SharedUIState.CloseApp();
			// Up to 50 retries at 100 ms, about 5 seconds; the 51st failure is no longer caught
			// and propagates.
			for (var retry = 0; ; retry++)
			{
				try
				{
					Directory.Delete(this.m_DataDir, true);
					return;
				}
				catch (IOException) when (retry < 50)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// データベースを作り直し、サーバーの代役のスキーマ (schema.sql) からシステム領域の表と、データ領域 area1 (スキーマ) の表を作る。
		/// </summary>
		private static void Create()
		{
			// Connects to the postgres database, since a database cannot be dropped from its own
			// connection, and without pooling so the connection really closes.
			var maintenance = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres", Pooling = false };
			using (var connection = new NpgsqlConnection(maintenance.ConnectionString))
			{
				connection.Open();
				var name = new NpgsqlConnectionStringBuilder(ConnectionString).Database;
				// WITH (FORCE) ends other sessions still on the database so the drop succeeds.
				Execute(connection, $"DROP DATABASE IF EXISTS {name} WITH (FORCE); CREATE DATABASE {name}");
			}
			// Clears pools so no pooled connection to the dropped database is reused.
			NpgsqlConnection.ClearAllPools();
			string schema;
			using (var reader = new StreamReader(typeof(PcaServlet).Assembly.GetManifestResourceStream("PCA.CloudLib.schema.sql")))
			{
				schema = reader.ReadToEnd();
			}
			// The marker splits the system-wide tables from the data-area tables.
			var area = schema.IndexOf("\n-- @area\n");
			using (var connection = new NpgsqlConnection(ConnectionString + ";Pooling=false"))
			{
				connection.Open();
				Execute(connection, schema.Substring(0, area));
				// The area part runs with search_path set to area1 so its tables land in that
				// schema; the substring starts at the marker, a comment line.
				Execute(connection, $"CREATE SCHEMA {Area}; SET search_path TO {Area};{schema.Substring(area)}");
			}
		}

		private static void Execute(NpgsqlConnection connection, string sql)
		{
			using (var cmd = new NpgsqlCommand(sql, connection))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>サーバーのデータベースで SQL を実行し、最初の列の値を返す。</summary>
		protected object Sql(string sql)
		{
			// Unqualified names resolve in area1 first, then public.
			using (var connection = new NpgsqlConnection(ConnectionString + ";Search Path=" + Area + ",public"))
			{
				connection.Open();
				using (var cmd = new NpgsqlCommand(sql, connection))
				{
					// Returns the first column of the first row, or null when there is none; a
					// multi-statement batch such as Seed runs in full.
					return cmd.ExecuteScalar();
				}
			}
		}

		/// <summary>アプリの初期同期と同じく、出納帳入力が読むマスターをサーバーから端末の SQLite へ取り込む。</summary>
		protected static void SyncMasters(SqliteScope scope)
		{
			const ExecuteTargetSpecify spec = ExecuteTargetSpecify.DataArea;
			var tables = new List<string> { "Comp", "KmkAttribute", "Kmk", "Hojo", "HojoUnion", "Bu", "TaxClass", "MonthRange", "CashFlowItem", "FinancingItem", "MasterLock", "AccAreaUser", "Common_App_AreaUser" };
			// Keyed by table name so each diff below gets its own table's result; a table missing
			// from the results throws KeyNotFoundException.
			var results = new BCSyncLocal().Find(scope, spec, Area, tables).ToDictionary(r => r.SyncLocal.TableName);
			var comp = new DAComp();
			var kmkAttribute = new DAKmkAttribute();
			var kmk = new DAKmk();
			var hojo = new DAHojo();
			var bu = new DABu();
			var taxClass = new DATaxClass();
			var monthRange = new DAMonthRange();
			var cashFlowItem = new DACashFlowItem();
			var financingItem = new DAFinancingItem();
			var masterLock = new DAMasterLock();
			var areaUser = new DAAreaUser();
			// 端末の表を作ってから差分を取り込む
			comp.CreateTableIfNeed(scope);
			kmkAttribute.CreateTableIfNeed(scope);
			kmk.CreateTableIfNeed(scope);
			hojo.CreateTableIfNeed(scope);
			bu.CreateTableIfNeed(scope);
			taxClass.CreateTableIfNeed(scope);
			monthRange.CreateTableIfNeed(scope);
			cashFlowItem.CreateTableIfNeed(scope);
			financingItem.CreateTableIfNeed(scope);
			masterLock.CreateTableIfNeed(scope);
			areaUser.CreateTableIfNeed(scope);
			// "3.8" matches the data version in the seeded Comp and the app context; "Acc10"
			// matches the context's CurrentAppId.
			comp.MergeDiff(scope, new BCComp().FindDiff(spec, Area, "3.8", results["Comp"]), "Acc10");
			kmkAttribute.MergeDiff(scope, new BCKmkAttribute().FindDiff(spec, Area, results["KmkAttribute"]));
			kmk.MergeDiff(scope, new BCKmk().FindDiff(spec, Area, results["Kmk"]));
			// Hojo and HojoUnion feed one diff, as AccAreaUser and Common_App_AreaUser do below.
			hojo.MergeDiff(scope, new BCHojo().FindDiff(spec, Area, results["Hojo"], results["HojoUnion"]));
			bu.MergeDiff(scope, new BCBu().FindDiff(spec, Area, results["Bu"]));
			taxClass.MergeDiff(scope, new BCTaxClass().FindDiff(spec, Area, "3.8", results["TaxClass"]));
			monthRange.MergeDiff(scope, new BCMonthRange().FindDiff(spec, Area, results["MonthRange"]));
			cashFlowItem.MergeDiff(scope, new BCCashFlowItem().FindDiff(spec, Area, results["CashFlowItem"]));
			financingItem.MergeDiff(scope, new BCFinancingItem().FindDiff(spec, Area, results["FinancingItem"]));
			// 1 is the area user id of user1.
			masterLock.MergeDiff(scope, new BCMasterLock().FindDiff(spec, Area, 1, results["MasterLock"]));
			areaUser.MergeDiff(scope, new BCAreaUser().GetDiff(spec, Area, "user1", "3.8", results["AccAreaUser"], results["Common_App_AreaUser"]));
		}
	}
}
