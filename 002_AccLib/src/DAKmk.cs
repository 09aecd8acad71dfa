/*
 * Reads Kmk rows joined to KmkAttribute, limited to the attribute pattern held on the first DAComp
 * row, and applies the given user's locks from DAMasterLock. Select returns full entities and
 * masks locked names. Both SelectCanUseIdList overloads drop locked rows in SQL, keep rows whose
 * UseMode and DisplayMode equal 1, then filter the IDs in memory. Each method works in a child
 * SqliteScope of the caller's scope and rethrows any failure as TormetoDAException. The row
 * readers at the end read by column position, so they depend on the exact column order of the
 * SELECT strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using TORMETO.CloudLib;

namespace AccLib
{
	public partial class DAKmk 
	{

		/// <summary>
		/// phraseAfterSelect is appended after "WHERE 1 = 1 ", so it must begin with AND or another
		/// clause that may follow a WHERE; parameters are handed to ExecuteReader together with it.
		/// </summary>
		public List<Kmk> Select(SqliteScope parentScope, string systemUserId,
			string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Indexing [0] needs at least one company row; without one, the resulting
					// exception is wrapped like any other failure.
					var comp = new DAComp().Select(scope)[0];
					// The pattern is formatted directly into the SQL text, and the inner column
					// order must stay in step with CreateEntity.
					var sql = string.Format("SELECT * FROM (SELECT K.Id, K.KmkAttributeLinkNumber, K.Code, K.Name, K.Kana, K.DrCrMode, K.DrTaxClassId, K.CrTaxClassId, K.UseMode, K.DisplayMode, K.TaxCalcMode, K.TaxRoundMode, K.CfPriorityMode, K.DrCfDirectId, K.DrFinancingId, K.UpdateTime, KA.GroupType, KA.Pattern FROM Kmk AS K INNER JOIN (SELECT LinkNumber, GroupType, Pattern FROM KmkAttribute) KA ON K.KmkAttributeLinkNumber = KA.LinkNumber AND KA.Pattern = {0} ) JoinKmk WHERE 1 = 1 ", comp.DefaultKmkAttributePattern) + phraseAfterSelect;

					var retList = new List<Kmk>();

					using (var reader = scope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							var entity = CreateEntity(reader);
							retList.Add(entity);
						}
					}

					// 非表示となっている科目一覧を取得
					var lockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL");
					// A lock whose LockKmkId matches no returned row is ignored. A Name lock also
					// replaces Name with a fixed placeholder label and clears Kana, so the row is
					// still listed but without its real name.
					lockList.ForEach
					(
						masterLock =>
						{
							var kmk = retList.Find(k => k.Id == masterLock.LockKmkId);
							if (kmk != null)
							{
								kmk.MasterLockType = masterLock.LockType;

								if (masterLock.LockType == MasterLockType.Name)
								{
									kmk.Name = "不明な勘定科目";
									kmk.Kana = string.Empty;
								}
							}
						}
					);

					return retList;
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// A null or empty group type list turns off group filtering; otherwise a row is kept when
		/// any listed group type matches it.
		/// </summary>
		public List<int> SelectCanUseIdList(SqliteScope parentScope, string systemUserId,
			List<KmkAttributeGroupType> kmkAttributeGroupTypeList,
			string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// The set keeps each locked ID once, even when several locks name the same
					// row.
					var lockKmkIdList = new HashSet<int>();

					// 非表示となっている科目一覧を取得
					var lockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL");
					lockList.ForEach
					(
						masterLock =>
						{
							lockKmkIdList.Add(masterLock.LockKmkId);
						}
					);

					var comp = new DAComp().Select(scope)[0];
					var sbSql = new StringBuilder(string.Format("SELECT Id, KmkAttributeLinkNumber, DrCrMode, GroupType, Pattern FROM (SELECT K.Id, K.KmkAttributeLinkNumber, K.Code, K.Name, K.Kana, K.DrCrMode, K.DrTaxClassId, K.CrTaxClassId, K.UseMode, K.DisplayMode, K.TaxCalcMode, K.TaxRoundMode, K.CfPriorityMode, K.DrCfDirectId, K.DrFinancingId, K.UpdateTime, KA.GroupType, KA.Pattern FROM Kmk AS K INNER JOIN (SELECT LinkNumber, GroupType, Pattern FROM KmkAttribute) KA ON K.KmkAttributeLinkNumber = KA.LinkNumber AND KA.Pattern = {0} ) JoinKmk WHERE UseMode = 1 AND DisplayMode = 1 ", comp.DefaultKmkAttributePattern));

					// With no locks, rows are filtered only by UseMode and DisplayMode.
					if (lockKmkIdList.Count > 0)
					{
						sbSql.AppendFormat("AND Id NOT IN ({0}) ", string.Join(",", lockKmkIdList));
					}

					var sql = sbSql.ToString() + phraseAfterSelect;

					var kmkList = new List<Kmk>();

					using (var reader = scope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							kmkList.Add(CreateEntityFromIdList(reader));
						}
					}

					// Collecting into a HashSet returns each ID only once.
					var retIdList = new HashSet<int>();

					kmkList.ForEach
					(
						kmk =>
						{
							if (kmkAttributeGroupTypeList == null || kmkAttributeGroupTypeList.Count == 0)
							{
								retIdList.Add(kmk.Id);
								return;
							}

							if (kmkAttributeGroupTypeList.Exists(kmkAttributeGroupType => kmk.IsGroupType(kmkAttributeGroupType)) == true)
							{
								retIdList.Add(kmk.Id);
							}

						}
					);

					return retIdList.ToList();
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		/// <summary>
		/// This overload follows the same steps as the group-type one, but each KmkFilter pairs a
		/// group type with a DrCrMode, and DrCrMode.None matches any DrCrMode.
		/// </summary>
		public List<int> SelectCanUseIdList(SqliteScope parentScope, string systemUserId,
			List<KmkFilter> kmkFilterList,
			string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var lockKmkIdList = new HashSet<int>();

					// 非表示となっている科目一覧を取得
					var lockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL");
					lockList.ForEach
					(
						masterLock =>
						{
							lockKmkIdList.Add(masterLock.LockKmkId);
						}
					);

					var comp = new DAComp().Select(scope)[0];
					var sbSql = new StringBuilder(string.Format("SELECT Id, KmkAttributeLinkNumber, DrCrMode, GroupType, Pattern FROM (SELECT K.Id, K.KmkAttributeLinkNumber, K.Code, K.Name, K.Kana, K.DrCrMode, K.DrTaxClassId, K.CrTaxClassId, K.UseMode, K.DisplayMode, K.TaxCalcMode, K.TaxRoundMode, K.CfPriorityMode, K.DrCfDirectId, K.DrFinancingId, K.UpdateTime, KA.GroupType, KA.Pattern FROM Kmk AS K INNER JOIN (SELECT LinkNumber, GroupType, Pattern FROM KmkAttribute) KA ON K.KmkAttributeLinkNumber = KA.LinkNumber AND KA.Pattern = {0} ) JoinKmk WHERE UseMode = 1 AND DisplayMode = 1 ", comp.DefaultKmkAttributePattern));

					if (lockKmkIdList.Count > 0)
					{
						sbSql.AppendFormat("AND Id NOT IN ({0}) ", string.Join(",", lockKmkIdList));
					}

					var sql = sbSql.ToString() + phraseAfterSelect;

					var kmkList = new List<Kmk>();

					using (var reader = scope.ExecuteReader(sql, parameters))
					{
						while (reader.Read())
						{
							kmkList.Add(CreateEntityFromIdList(reader));
						}
					}

					var retIdList = new HashSet<int>();

					kmkList.ForEach
					(
						kmk =>
						{
							if (kmkFilterList == null || kmkFilterList.Count == 0)
							{
								retIdList.Add(kmk.Id);
								return;
							}

							// Example: a filter of group G with DrCrMode.None accepts every row in
							// G, while G with a specific DrCrMode accepts only the rows in G that
							// have that mode.
							if (kmkFilterList.Exists(kmkFilter => kmk.IsGroupType(kmkFilter.GroupType) && (kmkFilter.DrCrMode == DrCrMode.None || kmkFilter.DrCrMode == kmk.DrCrMode)) == true)
							{
								retIdList.Add(kmk.Id);
							}
						}
					);

					return retIdList.ToList();
				}
			}
			catch (Exception ex)
			{
				throw new TormetoDAException(ex.Message, ex);
			}
		}

		#region パフォーマンス向上

		/// <summary>
		/// Reads eighteen columns in the order of Select's inner SELECT, so moving a column in the
		/// SQL shifts every later read. The columns the table allows to be NULL
		/// (KmkAttributeLinkNumber, DrCfDirectId, DrFinancingId) use the two-argument GetInt32.
		/// </summary>
		private static Kmk CreateEntity(SqliteDataReader reader)
		{
			var entity = new Kmk();
			var col = 0;
			entity.Id = reader.GetInt32(col++);
			entity.KmkAttributeLinkNumber = reader.GetInt32(col++, 0);
			entity.Code = reader.GetTrimmedString(col++);
			entity.Name = reader.GetTrimmedString(col++);
			entity.Kana = reader.GetTrimmedString(col++);
			entity.DrCrMode = (DrCrMode)reader.GetInt32(col++);
			entity.DrTaxClassId = reader.GetInt32(col++);
			entity.CrTaxClassId = reader.GetInt32(col++);
			entity.UseMode = reader.GetBoolean(col++);
			entity.DisplayMode = reader.GetBoolean(col++);
			entity.TaxCalcMode = (TaxCalcMode)reader.GetInt32(col++);
			entity.TaxRoundMode = (TaxRoundType)reader.GetInt32(col++);
			entity.CfPriorityMode = (CfPriorityMode)reader.GetInt32(col++);
			entity.DrCfDirectId = reader.GetInt32(col++, 0);
			entity.DrFinancingId = reader.GetInt32(col++, 0);
			entity.UpdateTime = reader.GetTimeStamp(col++);
			entity.GroupType = reader.GetInt64(col++);
			entity.Pattern = reader.GetInt32(col++);
			return entity;
		}

		/// <summary>
		/// Reads only the five columns that SelectCanUseIdList projects; every other property of
		/// the entity keeps its default.
		/// </summary>
		private static Kmk CreateEntityFromIdList(SqliteDataReader reader)
		{
			var entity = new Kmk();
			var col = 0;
			entity.Id = reader.GetInt32(col++);
			entity.KmkAttributeLinkNumber = reader.GetInt32(col++, 0);
			entity.DrCrMode = (DrCrMode)reader.GetInt32(col++);
			entity.GroupType = reader.GetInt64(col++);
			entity.Pattern = reader.GetInt32(col++);
			return entity;
		}

		#endregion
	}
}
