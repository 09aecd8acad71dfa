/*
 * Deletes one Kmk row by Id, or every row when targetId is 0, after making sure the table exists.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		public void Delete(SqliteScope parentScope, int targetId)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					CreateTableIfNeed(scope);

					var sql = "DELETE FROM Kmk";

					// A targetId of 0 leaves out the WHERE clause, so every row in the table is
					// deleted.
					if (targetId != 0)
					{
						sql += " WHERE Id = @Id";
					}
					
					using (var cmd = scope.CreateCommand(sql))
					{
						cmd.Parameters.AddRange(new SqliteParameter[] {
							new SqliteParameter ("@Id", System.Data.DbType.Int32)
						});
						int col = 0;
						cmd.Parameters [col++].Value = targetId;

						cmd.ExecuteNonQuery();
					}

					scope.CommitIfNeed();
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}
	}
}
