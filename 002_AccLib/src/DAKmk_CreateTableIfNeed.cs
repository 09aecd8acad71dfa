/*
 * Creates the Kmk table when it does not already exist, inside a child scope of the caller's
 * scope, and commits through CommitIfNeed. Delete, Insert and Update call it first so they can run
 * against an empty database.
 */
using System;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		public bool CreateTableIfNeed(SqliteScope parentScope)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// GroupType and Pattern are not stored in this table; Select obtains them
					// through its join on KmkAttribute.
					var sql = "CREATE TABLE IF NOT EXISTS [Kmk] (" +
					"[Id]  INTEGER PRIMARY KEY NOT NULL, " +
					"[KmkAttributeLinkNumber]  INTEGER, " +
					"[Code]  TEXT(10) NOT NULL, " +
					"[Name]  TEXT(14) NOT NULL, " +
					"[Kana]  TEXT(5), " +
					"[DrCrMode]  INTEGER NOT NULL, " +
					"[DrTaxClassId]  INTEGER NOT NULL, " +
					"[CrTaxClassId]  INTEGER NOT NULL, " +
					"[UseMode]  INTEGER NOT NULL, " +
					"[DisplayMode]  INTEGER, " +
					"[TaxCalcMode]  INTEGER NOT NULL, " +
					"[TaxRoundMode]  INTEGER NOT NULL, " +
					"[CfPriorityMode]  INTEGER NOT NULL, " +
					"[DrCfDirectId]  INTEGER, " +
					"[DrFinancingId]  INTEGER, " +
					"[UpdateTime]  TEXT NOT NULL);";

					scope.ExecuteNonQuery(sql);
					scope.CommitIfNeed();
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

	}
}
