/*
 * Copies a Kmk entity into a command's parameters by position, following the column order shared
 * by Insert and Update. Booleans become 1 or 0, and enums become their integer values.
 */
using System;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		private static void SetParameters(Kmk entity, SqliteCommand cmd)
		{
			int col = 0;
		cmd.Parameters [col++].Value = entity.Id;
		// The table's nullable integer columns go through ToSqliteNullableInt and the nullable
		// Kana through ToSqliteString, while NOT NULL columns are written directly.
		cmd.Parameters [col++].Value = entity.KmkAttributeLinkNumber.ToSqliteNullableInt();
		cmd.Parameters [col++].Value = entity.Code;
		cmd.Parameters [col++].Value = entity.Name;
		cmd.Parameters [col++].Value = entity.Kana.ToSqliteString();
		cmd.Parameters [col++].Value = Convert.ToInt32 (entity.DrCrMode);
		cmd.Parameters [col++].Value = entity.DrTaxClassId;
		cmd.Parameters [col++].Value = entity.CrTaxClassId;
		cmd.Parameters [col++].Value = entity.UseMode? 1: 0;
		cmd.Parameters [col++].Value = entity.DisplayMode? 1: 0;
		cmd.Parameters [col++].Value = Convert.ToInt32 (entity.TaxCalcMode);
		cmd.Parameters [col++].Value = Convert.ToInt32 (entity.TaxRoundMode);
		cmd.Parameters [col++].Value = Convert.ToInt32 (entity.CfPriorityMode);
		cmd.Parameters [col++].Value = entity.DrCfDirectId.ToSqliteNullableInt();
		cmd.Parameters [col++].Value = entity.DrFinancingId.ToSqliteNullableInt();
		cmd.Parameters [col++].Value = entity.UpdateTime.ToTimeStamp();
		}
	}
}
