/*
 * Applies a DiffResult to the Kmk table in a fixed order. It first deletes rows matching any erase
 * criterion, then inserts the entity list, then replaces the stored sync-change records for each
 * listed table name.
 */
using System;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk
	{
		public void MergeDiff(SqliteScope parentScope, DiffResult<Kmk> diffResult)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// The criteria are joined with OR into one DELETE, so criteria A and B give
					// "WHERE (A OR B)". Erasing before inserting lets a row with an existing Id be
					// inserted again without a primary-key conflict.
					if (diffResult.EraseCriteriaList.Count > 0)
					{
						using (var erase = new SqliteScope(scope))
						{
							var sbSql = new StringBuilder("DELETE FROM Kmk ");
							sbSql.AppendFormat("WHERE ({0})", string.Join(" OR ", diffResult.EraseCriteriaList.Select(log => log.Criteria)));
							erase.ExecuteNonQuery(sbSql.ToString());
							erase.CommitIfNeed();
						}
					}

					if (diffResult.EntityList.Count > 0)
					{
						new DAKmk().Insert(scope, diffResult.EntityList);
					}

					if (diffResult.SyncChangesList.Count > 0)
					{
						var daSyncChanges = new DASyncChanges();
						diffResult.SyncChangesList.ForEach
						(
							syncChanges =>
								daSyncChanges.Delete(scope, syncChanges.TableName)
						);

						daSyncChanges.Insert(scope, diffResult.SyncChangesList);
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
