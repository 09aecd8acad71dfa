/*
 * Queries the Hojo table while taking account of the master locks that
 * DAMasterLock.SelectForSystemUserId returns for a user, limited to locks with a LockKmkId. Select
 * tags each Hojo with the lock on its KmkId and masks the row's name when the lock is REPLACEABLE.
 * SelectCanUseIdList and SelectCanUseUnionIdList drop any Hojo whose KmkId is locked, whatever the
 * lock type. SelectDistinctUnion narrows Select's output to one Hojo per HojoUnionId, preferring
 * the least locked row. Each query takes a raw SQL suffix that is appended after "WHERE 1 = 1".
 */
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccLib
{
    public partial class DAHojo
    {
        /// <summary>
        /// 表示すべき補助科目を取得
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="systemUserId"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<Hojo> Select(SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
        {
            // Rows are read first and the user's locks afterwards. A Hojo whose KmkId has a lock
            // receives that lock's type; Hojo without a matching lock are left unchanged.
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    List<Hojo> results = new List<Hojo>();

                    string phrase = "SELECT Id, Code, KmkId, HojoUnionId, Name, Kana, DrTaxClassId, CrTaxClassId, TaxCalcMode, TaxRoundMode, DrCfDirectId, Address1, Address2, Tel, Fax, UpdateTime FROM Hojo WHERE 1 = 1  " + phraseAfterSelect;

                    using (var reader = scope.ExecuteReader(phrase, parameters))
                    {
                        while (reader.Read())
                        {
                            Hojo entity = CreateEntity(reader);
                            results.Add(entity);
                        }
                    }

                    // The "AND LockKmkId IS NOT NULL" suffix keeps only locks tied to an account,
                    // which are the only ones matched against Hojo.KmkId.
                    List<MasterLock> masterLockResult = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL", null);

                    results.ForEach(hojo =>
                    {
                        // Find returns the first matching lock, so if several locks share one
                        // KmkId, only the first in list order applies.
                        MasterLock result = masterLockResult.Find(target => target.LockKmkId == hojo.KmkId);
                        if (result != null)
                        {
                            hojo.MasterLockType = result.LockType;

                            // Only REPLACEABLE rows are masked: Name is overwritten with fixed
                            // placeholder text and Kana is emptied. READONLY rows keep their real
                            // values and only carry the lock type.
                            if (result.LockType == MasterLockType.REPLACEABLE)
                            {
                                hojo.Name = "不明な補助科目";
                                hojo.Kana = string.Empty;
                            }
                        }
                    });

                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 選択できる補助IDのみ取得
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="systemUserId"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<int> SelectCanUseIdList(SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
        {
            // Every locked KmkId excludes its Hojo, whatever the lock type. So a READONLY Hojo
            // that Select still returns is left out here.
            try
            {
                using (var scope = new SqliteScope(parentScope))
                {
                    HashSet<int> lockKmkIdList = new HashSet<int>();
                    new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL", null)
                                      .ForEach(masterLock => lockKmkIdList.Add(masterLock.LockKmkId));

                    List<int> results = new List<int>();

                    StringBuilder sb = new StringBuilder("SELECT " +
                                                         "Id " +
                                                         "FROM Hojo WHERE 1 = 1 ");

                    // The clause is added only when there are locks. For example, locks on KmkId 4
                    // and 9 give "AND KmkId NOT IN (4,9) ", and the HashSet keeps each KmkId once.
                    if (lockKmkIdList.Count > 0)
                    {
                        sb.AppendFormat("AND KmkId NOT IN ({0}) ", string.Join(",", lockKmkIdList));
                    }

                    // The caller's suffix follows the lock filter, so it must begin with AND,
                    // ORDER BY or another clause that can follow a WHERE condition.
                    string phrase = sb.ToString() + phraseAfterSelect;

                    using (var reader = scope.ExecuteReader(phrase, parameters))
                    {
                        while (reader.Read())
                        {
                            results.Add(reader.GetInt32(0));
                        }
                    }

                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 補助科目とユニオンの組み合わせ情報を取得（無効な組み合わせも取得）
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<HojoIdCombination> SelectIdCombination(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
        {
            // No lock filtering is applied here, so combinations whose KmkId is locked are
            // returned too. SelectCanUseUnionIdList relies on this to see every row before it
            // filters.
            try
            {
                List<HojoIdCombination> results = new List<HojoIdCombination>();

                using (var scope = new SqliteScope(parentScope))
                {
                    string phrase = "SELECT Id, KmkId, HojoUnionId, UpdateTime FROM Hojo WHERE 1 = 1 " + phraseAfterSelect;

                    using (var reader = scope.ExecuteReader(phrase, parameters))
                    {
                        while (reader.Read())
                        {
                            results.Add(this.CreateHojoIdCombination(reader));
                        }
                    }
                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Positions 0 to 3 follow the Id, KmkId, HojoUnionId, UpdateTime order of the query in
        /// SelectIdCombination.
        /// </summary>
        private HojoIdCombination CreateHojoIdCombination(Mono.Data.Sqlite.SqliteDataReader reader)
        {
            HojoIdCombination entity = new HojoIdCombination();
            int ordinal = 0;

            entity.Id = reader.GetInt32(ordinal++);
            entity.KmkId = reader.GetInt32(ordinal++);
            entity.HojoUnionId = reader.GetInt32(ordinal++);
            entity.UpdateTime = reader.GetTimeStamp(ordinal++);

            return entity;
        }

        /// <summary>
        /// ユニオン補助で表示すべき補助科目（重複除去）を取得
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="systemUserId"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<Hojo> SelectDistinctUnion(SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
        {
            // This method has no catch of its own; failures from Select are already rethrown as
            // PcaDAException. The result has at most one Hojo per HojoUnionId.
            using (var scope = new SqliteScope(parentScope))
            {
                List<Hojo> defaultList = this.Select(scope, systemUserId, phraseAfterSelect, parameters);

                if (defaultList.Count == 0)
                {
                    return defaultList;
                }

                // Maps each HojoUnionId to the Hojo currently chosen for it. The first row seen is
                // chosen, and a later row replaces it only under the rules below.
                Dictionary<int, Hojo> pickOutHojoDict = new Dictionary<int, Hojo>();
                defaultList.ForEach(beHojo =>
                {
                    if (!pickOutHojoDict.ContainsKey(beHojo.HojoUnionId))
                    {
                        pickOutHojoDict.Add(beHojo.HojoUnionId, beHojo);
                    }
                    else
                    {
                        Hojo targetHojo = pickOutHojoDict[beHojo.HojoUnionId];

                        // このまま処理を継続すると、結果が安定しない
                        // なぜなら、差し替え可能科目が先にピックアップされているかと、ロックされている科目が先にピックアップされているかによって、ピックアップ結果が変わるから

                        // 例１：先にピックアップされているとき
                        // 差し替え可能科目 -> ロックされている科目
                        // 結果：ロックされている科目だけどうにかすれば良い

                        // 例２：後にピックアップされているとき
                        // ロックされている科目 -> 差し替え可能科目
                        // 結果：ロックされている科目を今からでも差し替え可能科目にしてあげないといけない

                        if (targetHojo.MasterLockType == MasterLockType.REPLACEABLE)
                        {
                            // A REPLACEABLE pick gives way to a later NONE or READONLY row, and a
                            // READONLY pick gives way to a later NONE row; a NONE pick is never
                            // replaced. For example, one union with rows in the order REPLACEABLE,
                            // READONLY, NONE ends with the NONE row. With the rows in the order
                            // NONE, REPLACEABLE, the NONE row is kept.
                            if (beHojo.MasterLockType == MasterLockType.NONE
                             || beHojo.MasterLockType == MasterLockType.READONLY)
                            {
                                pickOutHojoDict.Remove(targetHojo.HojoUnionId);
                                pickOutHojoDict.Add(beHojo.HojoUnionId, beHojo);
                            }
                        }
                        if (targetHojo.MasterLockType == MasterLockType.READONLY
                         && beHojo.MasterLockType == MasterLockType.NONE)
                        {
                            pickOutHojoDict.Remove(targetHojo.HojoUnionId);
                            pickOutHojoDict.Add(beHojo.HojoUnionId, beHojo);
                        }
                    }

                });

                // Filtering defaultList, rather than returning the dictionary values, keeps the
                // chosen rows in the order the query returned them.
                HashSet<Hojo> hash = new HashSet<Hojo>(pickOutHojoDict.Values);
                return defaultList.FindAll(target => hash.Contains(target));
            }
        }

        /// <summary>
        /// 選択できるユニオンIDのみ取得
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="systemUserId"></param>
        /// <param name="phraseAfterSelect"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<int> SelectCanUseUnionIdList(SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
        {
            // A union Id is returned if at least one of its Hojo rows has an unlocked KmkId. For
            // example, a union with rows on KmkId 4 (locked) and 5 (not locked) is included, and
            // it is excluded only when all of its rows are locked.
            using (var scope = new SqliteScope(parentScope))
            {
                HashSet<int> lockKmkIdList = new HashSet<int>();
                new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockKmkId IS NOT NULL", null)
                                  .ForEach(masterLock => lockKmkIdList.Add(masterLock.LockKmkId));

                List<HojoIdCombination> list = this.SelectIdCombination(scope, phraseAfterSelect, parameters);

                // Returns an empty list when the query matches no rows, without building the
                // result set.
                if (list.Count == 0)
                {
                    return new List<int>();
                }

                HashSet<int> results = new HashSet<int>();
                list.ForEach(combination =>
                {
                    if (lockKmkIdList.Contains(combination.KmkId))
                    {
                        return;
                    }

                    // The HashSet drops duplicate union Ids, because several Hojo rows share one
                    // union.
                    results.Add(combination.HojoUnionId);
                });

                return results.ToList();
            }
        }
    }
}
