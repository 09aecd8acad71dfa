/*
 * Inserts a sequence of Kmk entities through one command. Its sixteen parameters are refilled by
 * SetParameters for each entity, and the method returns the total affected-row count. The table is
 * created first if needed, and the whole batch runs in a child scope that is committed once at the
 * end.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		public int Insert(SqliteScope parentScope, IEnumerable<Kmk> entities)
		{
			try
			{
				var affectLowCount = 0;
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					var sql = "INSERT INTO [Kmk] (Id, KmkAttributeLinkNumber, Code, Name, Kana, DrCrMode, DrTaxClassId, CrTaxClassId, UseMode, DisplayMode, TaxCalcMode, TaxRoundMode, CfPriorityMode, DrCfDirectId, DrFinancingId, UpdateTime) VALUES (@Id, @KmkAttributeLinkNumber, @Code, @Name, @Kana, @DrCrMode, @DrTaxClassId, @CrTaxClassId, @UseMode, @DisplayMode, @TaxCalcMode, @TaxRoundMode, @CfPriorityMode, @DrCfDirectId, @DrFinancingId, @UpdateTime)";
					using (var cmd = scope.CreateCommand(sql))
					{
						// The parameters must be added in exactly the order SetParameters writes
						// them, because it assigns values by index and not by name.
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

						// An empty sequence inserts nothing and returns 0. An Id that is already
						// present violates the primary key; that exception is rethrown as
						// TormetoDAException and ends the loop.
						foreach (var entity in entities)
						{
							SetParameters(entity, cmd);
							// Each ExecuteNonQuery adds the rows it wrote, normally 1, so three
							// entities yield 3.
							affectLowCount += cmd.ExecuteNonQuery();
						}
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
