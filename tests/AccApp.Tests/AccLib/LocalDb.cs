/*
 * Gives each test a fresh SQLite file and write scope, preloaded through the AccLib data-access
 * classes with the masters the tests rely on. Disposing closes the scope and deletes the file. The
 * static constructor points the app's data folder at a unique temp directory once per process, and
 * each instance creates its own uniquely named file, so tests never share rows.
 */
using System;
using System.IO;
using AccLib;
using PCA.CloudLib;

namespace AccApp.Tests.AccLibTests
{
	/// <summary>
	/// テストごとの一時 SQLite ファイル (書き込み用の作業単位) と、AccLib の DA クラスで入れた最小限のマスター:
	/// 会社 (会計期間 2024/04/01～2025/03/31、仕訳締切 2024/04/30 決算整理３次)、ユーザー user1、
	/// 科目 1 現金 (借方) と 2 売上高 (貸方)、税区分 1 対象外 (00) と 2 課税売上 10%。
	/// </summary>
	public sealed class LocalDb : IDisposable
	{
		/// <summary>
		/// Matches the single AreaUser row inserted below.
		/// </summary>
		public const string UserId = "user1";

		static LocalDb()
		{
			Environment.SetEnvironmentVariable("ACCAPP_DATA_DIR", Path.Combine(Path.GetTempPath(), "accapp-acclib-" + Guid.NewGuid().ToString("N")));
		}

		/// <summary>
		/// A new GUID per instance keeps files of separate tests apart.
		/// </summary>
		readonly SqliteFileInfo m_File = new SqliteFileInfo(SqliteFilePlace.PermanentFolder, Guid.NewGuid().ToString("N") + ".db");

		public readonly SqliteScope Scope;

		/// <summary>
		/// The period bounds and JournalLockDate drive the date errors that CheckSafe reports.
		/// </summary>
		public readonly Comp Comp = new Comp
		{
			Id = 1, StartDate = (IntDate)20240401, EndDate = (IntDate)20250331, JournalLockDate = (IntDate)20240430,
			DefaultKmkAttributePattern = 1, DataVersion = "3.8", BuManageMode = BuManageMode.None,
		};

		public readonly AreaUser User = new AreaUser { Id = 1, UserId = UserId, NameCache = "経理 太郎" };

		public LocalDb()
		{
			// Opened first, because every insert below goes through this scope.
			this.Scope = SqliteScope.NewForWrite(this.m_File);
			new DAComp().Insert(this.Scope, new[] { this.Comp });
			new DAAreaUser().Insert(this.Scope, new[] { this.User });
			// Link numbers match the accounts' KmkAttributeLinkNumber values.
			new DAKmkAttribute().Insert(this.Scope, new[] { Attribute(1, 11110100), Attribute(2, 41110100) });
			new DAKmk().Insert(this.Scope, new[] { Kmk(1, "現金", 11110100, DrCrMode.Dr, 1), Kmk(2, "売上高", 41110100, DrCrMode.Cr, 2) });
			new DATaxClass().Insert(this.Scope, new[] { Tax(1, "00", "対象外", 0m), Tax(2, "B1", "課税売上10%", 0.1m) });
			// These tables are created without rows so later inserts and reads of them work.
			new DAMasterLock().CreateTableIfNeed(this.Scope);
			new DABu().CreateTableIfNeed(this.Scope);
			new DAHojo().CreateTableIfNeed(this.Scope);
		}

		/// <summary>
		/// Uses one tax class for both sides, and the Code is the Id as text.
		/// </summary>
		public static Kmk Kmk(int id, string name, int linkNumber, DrCrMode drCrMode, int taxClassId) => new Kmk
		{
			Id = id, Code = id.ToString(), Name = name, KmkAttributeLinkNumber = linkNumber, DrCrMode = drCrMode,
			DrTaxClassId = taxClassId, CrTaxClassId = taxClassId, UseMode = true, DisplayMode = true,
		};

		static KmkAttribute Attribute(int id, int linkNumber) => new KmkAttribute { Id = id, LinkNumber = linkNumber, Pattern = 1 };

		static TaxClass Tax(int id, string code, string name, decimal rate) => new TaxClass
		{
			Id = id, Code = code, Name = name, Caption = name, Rate = rate, StartDate = (IntDate)19000101, EndDate = (IntDate)99991231, DisplayMode = true,
		};

		public void Dispose()
		{
			// The scope is disposed first so the file is no longer held open when deleted.
			this.Scope.Dispose();
			File.Delete(this.m_File.FullPath);
		}
	}
}
