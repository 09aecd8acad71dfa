/*
 * Overwrites every stored column of the Kmk row whose Id matches the entity, using the same
 * parameter setup and SetParameters as Insert, and returns how many rows changed.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		public int Update(SqliteScope parentScope, Kmk entity)
		{
			try
			{
				var affectLowCount = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					// Because the table is created first, an update on a fresh database changes
					// nothing and returns 0 rather than failing on a missing table.
					CreateTableIfNeed(scope);

					// The SQL names Id last, in its WHERE clause, while the parameter collection
					// lists it first. This works because the parameters are matched to the SQL by
					// name, and the collection order only has to match SetParameters.
					var sql = "UPDATE [Kmk] SET KmkAttributeLinkNumber = @KmkAttributeLinkNumber, Code = @Code, Name = @Name, Kana = @Kana, DrCrMode = @DrCrMode, DrTaxClassId = @DrTaxClassId, CrTaxClassId = @CrTaxClassId, UseMode = @UseMode, DisplayMode = @DisplayMode, TaxCalcMode = @TaxCalcMode, TaxRoundMode = @TaxRoundMode, CfPriorityMode = @CfPriorityMode, DrCfDirectId = @DrCfDirectId, DrFinancingId = @DrFinancingId, UpdateTime = @UpdateTime WHERE Id = @Id";
					using (var cmd = scope.CreateCommand(sql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
							new SqliteParameter ("@Id", System.Data.DbType.Int32),
							new SqliteParameter ("@KmkAttributeLinkNumber", System.Data.DbType.Int32),
							new SqliteParameter ("@Code", System.Data.DbType.String),
							new SqliteParameter ("@Name", System.Data.DbType.String),
							new SqliteParameter ("@Kana", System.Data.DbType.String),
							new SqliteParameter ("@DrCrMode", System.Data.DbType.Int32),
							new SqliteParameter ("@DrTaxClassId", System.Data.DbType.Int32),
							new SqliteParameter ("@CrTaxClassId", System.Data.DbType.Int32),
							new SqliteParameter ("@UseMode", System.Data.DbType.Int32),
							new SqliteParameter ("@DisplayMode", System.Data.DbType.Int32),
							new SqliteParameter ("@TaxCalcMode", System.Data.DbType.Int32),
							new SqliteParameter ("@TaxRoundMode", System.Data.DbType.Int32),
							new SqliteParameter ("@CfPriorityMode", System.Data.DbType.Int32),
							new SqliteParameter ("@DrCfDirectId", System.Data.DbType.Int32),
							new SqliteParameter ("@DrFinancingId", System.Data.DbType.Int32),
							new SqliteParameter ("@UpdateTime", System.Data.DbType.String)
						});

						SetParameters(entity, cmd);
						// The count is 0 when no row has that Id, because UPDATE never inserts; a
						// missing row is therefore not an error here.
						affectLowCount += cmd.ExecuteNonQuery();
					}				
					scope.CommitIfNeed();
				}
				return affectLowCount;
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}
	}
}
