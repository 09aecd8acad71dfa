/*
 * Reads Auto rows with their lock state for a system user. Select loads matching Autos and
 * attaches their AutoEntry rows. It then fetches the user's BU-keyed master locks, the first Comp
 * row and the Kmks named on the entries. Each Auto is graded None, Warn or Lock through
 * SetMasterLock and GetAutoLockType, and the entries are cleared again. SelectCanUseIdList returns
 * Ids of Autos with a single entry, optionally filtered by Kmk, Hojo and BU, and
 * RemoveAllMasterLocked drops any with a locked Kmk or BU. Both run in a child SqliteScope and
 * rethrow failures as PcaDAException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
namespace AccLib
{
    public partial class DAAuto
    {
        /// <summary>
        /// 仕訳を取得します
        /// </summary>
        /// <param name="parentScope">PCA.DataAccess.Sqlite.SqliteScopeの親Scope</param>
        /// <param name="systemUserId">システムユーザ番号</param>
        /// <param name="phraseAfterSelect">WHERE句の後に追加する句</param>
        /// <param name="parameters">SQLパラメータ</param>
        /// <returns>選択された仕訳のリスト</returns>
        public List<Auto> Select(PCA.CloudLib.SqliteScope parentScope, string systemUserId, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
                {
                    List<Auto> resultList = new List<Auto>();

                    // phraseAfterSelect is appended after WHERE 1 = 1, so it must start with AND,
                    // ORDER BY or similar, for example "AND Code = @Code ", with parameters
                    // supplying its values. The selected column order must match CreateEntity.
                    string iSelectSql = "SELECT Id, Code, Name, Kana, UpdateTime FROM Auto WHERE 1 = 1 " + phraseAfterSelect;
                    using (SqliteDataReader reader = scope.ExecuteReader(iSelectSql, parameters))
                    {
                        while (reader.Read())
                        {
                            Auto newEntry = CreateEntity(reader);
                            resultList.Add(newEntry);
                        }
                    }

                    //データがなければ終了
                    if (resultList.Count == 0)
                    {
                        return resultList;
                    }

                    //AutoEntryをセット
                    List<AutoEntry> autoEntryResult = new DAAutoEntry().Select(scope, string.Format("AND AutoId IN ({0}) ", string.Join(",", resultList.Select(auto => { return auto.Id; }).ToList())));
                    resultList.ForEach(auto =>
                    {
                        auto.EntryList.AddRange(autoEntryResult.FindAll(autoEntry => auto.Id == autoEntry.AutoId));
                    });

                    // Only locks with a LockBuId are loaded, so this list holds BU locks. Kmk
                    // locks come from each Kmk's own MasterLockType. The Comp lookup takes row
                    // [0], so an empty company table throws and surfaces as PcaDAException.
                    List<MasterLock> masterLockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockBuId IS NOT NULL ");

                    //companyセット
                    Comp comp = new DAComp().Select(scope)[0];
                    //kmkをセット
                    HashSet<int> kmkIdList = new HashSet<int>();
                    // Both sides of every entry are collected, and 0, meaning no Kmk on that side,
                    // is removed. If every entry has 0 on both sides, the set is empty and the Kmk
                    // query runs with no Id filter.
                    autoEntryResult.ForEach(autoEntry =>
                    {
                        kmkIdList.Add(autoEntry.DrKmkId);
                        kmkIdList.Add(autoEntry.CrKmkId);
                    });
                    kmkIdList.Remove(0);

                    StringBuilder sb = new StringBuilder();
                    if (kmkIdList.Count > 0)
                    {
                        sb.AppendFormat("AND Id IN ({0}) ", string.Join(",", kmkIdList));
                    }

                    // The list is keyed by Id for the lock calculation, so a repeated Id from
                    // DAKmk.Select would make ToDictionary throw.
                    List<Kmk> kmkList = new DAKmk().Select(scope, systemUserId, sb.ToString());
                    //それぞれのlockTypeを計算する
                    SetMasterLock(resultList, comp, kmkList.ToDictionary(kmk => kmk.Id), masterLockList);

                    // Entries were needed only for grading, so callers get Autos with an empty
                    // EntryList. Name and Kana are already blanked on those graded Lock.
                    resultList.ForEach(target => target.EntryList.Clear());
                    return resultList;
                }
            }
            catch (Exception ex)
            {
                throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns Ids of Autos that have exactly one AutoEntry and no lock of any kind on that
        /// entry's Kmks or BUs. mainKmkId, mainHojoId and mainBuId each act as a filter only when
        /// above 0.
        /// </summary>
        public List<int> SelectCanUseIdList(PCA.CloudLib.SqliteScope parentScope, string systemUserId, int mainKmkId = 0, int mainHojoId = 0, int mainBuId = 0, string phraseAfterSelect = null, object parameters = null)
        {
            try
            {
                using (PCA.CloudLib.SqliteScope scope = new PCA.CloudLib.SqliteScope(parentScope))
                {

                    StringBuilder sbCodeSql = new StringBuilder("SELECT Id FROM Auto WHERE 1 = 1 ");
                    StringBuilder sbSubQuery = new StringBuilder(" AND Id IN (SELECT AutoId FROM AutoEntry ");

                    // With no positive filter, the subquery applies only the single-entry rule.
                    // Otherwise debit and credit conditions are built in parallel, and either side
                    // may match. For example, mainKmkId 10 with mainBuId 3 gives (DrKmkId = 10 AND
                    // (DrBuId IS NULL OR DrBuId = 3)) OR (CrKmkId = 10 AND (CrBuId IS NULL OR
                    // CrBuId = 3)).
                    if (mainKmkId > 0 || mainHojoId > 0 || mainBuId > 0)
                    {
                        StringBuilder sbDrWhere = new StringBuilder();
                        StringBuilder sbCrWhere = new StringBuilder();

                        if (mainKmkId > 0)
                        {
                            sbDrWhere.AppendFormat("DrKmkId = {0} ", mainKmkId);
                            sbCrWhere.AppendFormat("CrKmkId = {0} ", mainKmkId);
                        }

                        if (mainHojoId > 0)
                        {
                            // AND is added only when an earlier condition exists, so with
                            // mainKmkId 0 the Hojo test starts the clause. A NULL Hojo or BU on
                            // the entry counts as a match.
                            if (sbDrWhere.Length > 0 && sbCrWhere.Length > 0)
                            {
                                sbDrWhere.Append("AND ");
                                sbCrWhere.Append("AND ");
                            }
                            sbDrWhere.AppendFormat("(DrHojoId IS NULL OR DrHojoId = {0}) ", mainHojoId);
                            sbCrWhere.AppendFormat("(CrHojoId IS NULL OR CrHojoId = {0}) ", mainHojoId);
                        }

                        if (mainBuId > 0)
                        {
                            if (sbDrWhere.Length > 0 && sbCrWhere.Length > 0)
                            {
                                sbDrWhere.Append("AND ");
                                sbCrWhere.Append("AND ");
                            }
                            sbDrWhere.AppendFormat("(DrBuId IS NULL OR DrBuId = {0}) ", mainBuId);
                            sbCrWhere.AppendFormat("(CrBuId IS NULL OR CrBuId = {0}) ", mainBuId);
                        }
                        sbSubQuery.AppendFormat("WHERE AutoId IN (SELECT AutoId FROM AutoEntry WHERE (({0}) OR ({1}))) ", sbDrWhere, sbCrWhere);
                    }

                    // HAVING COUNT (AutoId) = 1 keeps only Autos with one entry row, whether or
                    // not filters were added above.
                    sbSubQuery.Append("GROUP BY AutoId HAVING COUNT (AutoId) = 1) ");

                    // phraseAfterSelect comes after the subquery's closing parenthesis, so it
                    // applies to the outer query on Auto.
                    string cSelectSql = sbCodeSql.ToString() + sbSubQuery + phraseAfterSelect;

                    List<int> resultList = new List<int>();
                    using (SqliteDataReader reader = scope.ExecuteReader(cSelectSql, parameters))
                    {
                        while (reader.Read())
                        {
                            resultList.Add(reader.GetInt32(0));
                        }
                    }

                    //データがなければ終了
                    if (resultList.Count == 0)
                    {
                        return resultList;
                    }

                    //AutoEntryをセット
                    List<AutoEntry> autoEntryResult = new DAAutoEntry().Select(scope, string.Format("AND AutoId IN ({0}) ", string.Join(",", resultList)));

                    List<MasterLock> masterLockList = new DAMasterLock().SelectForSystemUserId(scope, systemUserId, "AND LockBuId IS NOT NULL ");

                    //companyセット
                    Comp comp = new DAComp().Select(scope)[0];
                    //kmkをセット
                    HashSet<int> kmkIdList = new HashSet<int>();
                    autoEntryResult.ForEach(autoEntry =>
                    {
                        kmkIdList.Add(autoEntry.DrKmkId);
                        kmkIdList.Add(autoEntry.CrKmkId);
                    });
                    kmkIdList.Remove(0);
                    StringBuilder sb = new StringBuilder();
                    if (kmkIdList.Count > 0)
                    {
                        sb.AppendFormat("AND Id IN ({0}) ", string.Join(",", kmkIdList));
                    }
                    Dictionary<int, Kmk> kmkDict = new DAKmk().Select(scope, systemUserId, sb.ToString()).ToDictionary(kmk => kmk.Id);
                    //それぞれのlockTypeを計算する
                    Dictionary<int, MasterLock> buLockDict = masterLockList.ToDictionary(target => target.LockBuId);
                    // Both dictionaries need unique keys: LockBuId per lock, and AutoId per entry.
                    // The single-entry rule of the Id query is what makes AutoId unique here, and
                    // a duplicate key would make ToDictionary throw.
                    Dictionary<int, AutoEntry> entryDict = autoEntryResult.ToDictionary(taret => taret.AutoId);

                    // resultList is filtered in place and then returned.
                    RemoveAllMasterLocked(resultList, comp, kmkDict, buLockDict, entryDict);

                    return resultList;
                }
            }
            catch (Exception ex)
            {
                throw new PCA.CloudLib.PcaDAException(ex.Message, ex);
            }
        }

        //以下privateメソッドたち

        private static void RemoveAllMasterLocked(List<int> result, Comp comp, Dictionary<int, Kmk> kmkDict, Dictionary<int, MasterLock> buLockDict, Dictionary<int, AutoEntry> entryDict)
        {
            // Removes an Id when it has no entry, or when either side's Kmk has any lock type
            // other than None, Warn included. With BU management on, it also removes an Id when a
            // checked side's BU has such a lock. A Kmk missing from kmkDict counts as unlocked.
            result.RemoveAll(id =>
            {
                AutoEntry entry;
                if (!entryDict.TryGetValue(id, out entry))
                {
                    return true;
                }

                //科目セット
                Kmk drKmk = null;
                Kmk crKmk = null;
                kmkDict.TryGetValue(entry.DrKmkId, out drKmk);  //取得できなくても良い。（いい加減な）
                kmkDict.TryGetValue(entry.CrKmkId, out crKmk);

                if ((drKmk != null && drKmk.MasterLockType != PCA.CloudLib.MasterLockType.None) ||
                    (crKmk != null && crKmk.MasterLockType != PCA.CloudLib.MasterLockType.None))
                {
                    return true;
                }

                //BU管理モードが使わないなら処理終了
                if (comp.BuManageMode == BuManageMode.OFF)
                {
                    return false;
                }

                // In PLKmk mode, a side whose Kmk is in the BS科目 group skips the BU check, while
                // other non-OFF modes check both sides. For example, in PLKmk mode with a BS科目
                // debit Kmk and a non-BS credit Kmk, only CrBuId is looked up.
                bool drCheck =
                    !(comp.BuManageMode == BuManageMode.PLKmk
                    && drKmk != null && drKmk.IsGroupType(KmkAttributeGroupType.BS科目)); //BUロックモードBS科目の場合 BSならばfalse
                bool crCheck =
                    !(comp.BuManageMode == BuManageMode.PLKmk
                    && crKmk != null && crKmk.IsGroupType(KmkAttributeGroupType.BS科目));

                MasterLock drBuLock;
                if (drCheck && buLockDict.TryGetValue(entry.DrBuId, out drBuLock) && drBuLock.LockType != PCA.CloudLib.MasterLockType.None)
                {
                    return true;
                }
                MasterLock crBuLock;
                if (crCheck && buLockDict.TryGetValue(entry.CrBuId, out crBuLock) && crBuLock.LockType != PCA.CloudLib.MasterLockType.None)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// ロック状態をセットします。
        /// </summary>
        /// <param name="targetList">値を入れる対象のリスト</param>
        /// <param name="kmkDict">科目リスト</param>
        /// <param name="masterLockList">部門ロックのリスト</param>
        private static void SetMasterLock(List<Auto> targetList, Comp comp, Dictionary<int, Kmk> kmkDict,
            List<MasterLock> masterLockList)
        {
            targetList.ForEach(auto =>
            {
                auto.MasterLockType = GetAutoLockType(auto.EntryList, comp, kmkDict, masterLockList);
                // An Auto graded Lock has Name and Kana emptied, while Warn leaves them as they
                // are.
                if (auto.MasterLockType == PCA.CloudLib.MasterLockType.Lock)
                {
                    auto.Name = string.Empty;
                    auto.Kana = string.Empty;
                }
            });
        }

        /// <summary>
        /// 仕訳のmasterLockを計算します
        /// </summary>
        /// <param name="entryList">target内の仕訳リスト</param>
        /// <param name="kmkDict">科目リスト</param>
        /// <param name="masterLockList">部門ロックのリスト</param>
        /// <returns></returns>
        private static PCA.CloudLib.MasterLockType GetAutoLockType(List<AutoEntry> entryList, Comp comp, Dictionary<int, Kmk> kmkDict, List<MasterLock> masterLockList)
        {
            // Grades by escalation: it starts at None, takes the first non-None type found, and
            // only moves from Warn to Lock, never back. Exists serves as a loop that stops once
            // Lock is reached, and its bool result is discarded. For example, entry 1 with a Warn
            // debit Kmk gives Warn, then entry 2 with a Lock BU gives Lock and the scan stops.
            PCA.CloudLib.MasterLockType lockType = PCA.CloudLib.MasterLockType.None;
            //おかしなロック以外のものがあれば終了
            entryList.Exists(autoEntry =>
            {
                // Once an earlier entry has settled on Lock, no further entry is examined.
                if (lockType.Equals(PCA.CloudLib.MasterLockType.Lock))
                {
                    return true;
                }

                //科目セット
                Kmk drKmk;
                kmkDict.TryGetValue(autoEntry.DrKmkId, out drKmk);
                Kmk crKmk;
                kmkDict.TryGetValue(autoEntry.CrKmkId, out crKmk);

                if (drKmk != null && drKmk.MasterLockType != PCA.CloudLib.MasterLockType.None)
                {
                    if (lockType.Equals(PCA.CloudLib.MasterLockType.None) //ロックタイプが設定過多又は未設定なら
                        || (lockType.Equals(PCA.CloudLib.MasterLockType.Warn) && drKmk.MasterLockType.Equals(PCA.CloudLib.MasterLockType.Lock))) //または"1(入力注意)"が設定されているのに 現在の設定が"2(ロック)"ならば
                    {
                        lockType = drKmk.MasterLockType; //ロック状況確定
                    }
                }

                //どちらかにLockがあれば終了
                if (lockType.Equals(PCA.CloudLib.MasterLockType.Lock))
                {
                    return true;
                }

                if (crKmk != null && crKmk.MasterLockType != PCA.CloudLib.MasterLockType.None)
                {
                    if (lockType.Equals(PCA.CloudLib.MasterLockType.None) //ロックタイプが設定過多又は未設定なら
                        || (lockType.Equals(PCA.CloudLib.MasterLockType.Warn) && crKmk.MasterLockType.Equals(PCA.CloudLib.MasterLockType.Lock))) //"1(入力注意)"が設定されているのに 現在の設定が"2(ロック)"ならば
                    {
                        lockType = crKmk.MasterLockType; //ロック状況確定
                    }
                }

                if (lockType.Equals(PCA.CloudLib.MasterLockType.Lock))
                {
                    return true;
                }

                //BU管理モードが使わないなら処理終了
                if ((comp.BuManageMode == BuManageMode.OFF))
                {
                    return false;
                }

                // Same BS科目 rule as in RemoveAllMasterLocked: in PLKmk mode, BU locks are ignored
                // on a side whose Kmk is BS科目.
                bool drCheck =
                    !(comp.BuManageMode == BuManageMode.PLKmk
                    && drKmk != null && drKmk.IsGroupType(KmkAttributeGroupType.BS科目)); //BUロックモードBS科目の場合 BSならばfalse
                bool crCheck =
                    !(comp.BuManageMode == BuManageMode.PLKmk
                    && crKmk != null && crKmk.IsGroupType(KmkAttributeGroupType.BS科目));
                //どちらかにLockがあれば終了
                masterLockList.Exists(masterLock =>
                {
                    // A BuId of 0 is skipped here, so an entry side without a BU never matches a
                    // lock.
                    if ((drCheck && autoEntry.DrBuId != 0 //BU管理モードでない、部門入力(0）でない は スキップ 
                        && autoEntry.DrBuId == masterLock.LockBuId) //または 部門ロック情報の部門と一致 確定
                    || (crCheck && autoEntry.CrBuId != 0
                        && autoEntry.CrBuId == masterLock.LockBuId))
                    {
                        if (lockType.Equals(PCA.CloudLib.MasterLockType.None) //ロックタイプが設定過多又は未設定なら
                           || (lockType.Equals(PCA.CloudLib.MasterLockType.Warn) && masterLock.LockType.Equals(PCA.CloudLib.MasterLockType.Lock))) //または"1(入力注意)"が設定されているのに 現在の設定が"2(ロック)"ならば
                        {
                            lockType = masterLock.LockType; //ロック状況確定
                        }
                    }

                    //どちらかにLockがあれば終了
                    if (lockType.Equals(PCA.CloudLib.MasterLockType.Lock))
                    {
                        // Returning true stops the scan over locks, and the check after it then
                        // stops the scan over entries.
                        return true;
                    }

                    return false;
                });

                //どちらかにLockがあれば終了
                if (lockType.Equals(PCA.CloudLib.MasterLockType.Lock))
                {
                    return true;
                }

                return false;
            });

            // Stays None when the list is empty or nothing on the entries is locked.
            return lockType;
        }

    }
}
