/*
 * Builds the Comp part of a sync difference. FindDiff sorts the change logs of a SyncLocalResult
 * into criteria to erase and criteria to read back. FindUpdateList turns the read-back criteria
 * into a SELECT whose column list depends on the data area version, then fetches rows in batches
 * of 200 and maps them through CreateEntity. When the area is at most 2.0 but the stored data
 * version is 2.1 or later, a second query fills SDODataVersion on the first entity.
 * CheckSDODataVersion separately rejects data whose SDO version is newer than the calling app
 * supports.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;
using AccLib;


namespace AccLib {
    public class BCComp {
        /// <summary>
        /// Highest SDO data version each app id can work with; CheckSDODataVersion looks the id up
        /// with the indexer, so an id missing here throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, string> SupportedSDODataVersionDict = new Dictionary<string, string>
        {
            { "Acc10", "1.1" },
            { "Acc20", "1.0" },
        };
        /// <summary>
        /// Data area version from which the query includes SDODataVersion; the next constant does
        /// the same for JournalLockJournalClass.
        /// </summary>
        public const string AddedSDODataVersionAreaVersion = "2.1";
        public const string AddedJournalLockJournalClassAreaVersion = "3.8";

        public DiffResult<Comp> FindDiff(
              PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , string dataAreaVersion
            , SyncLocalResult syncLocalResult) {

            if (syncLocalResult == null)
                throw new ArgumentNullException("syncLocalResult");
            if (syncLocalResult.SyncLocal.TableName != "Comp")
                throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がCompではありません。");
            if (syncLocalResult.SyncChanges.TableName != "Comp")
                throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がCompではありません。");

            var diffResult = new DiffResult<Comp>();

            var listA = new List<SyncLocalLog>();
            var listB = new List<SyncLocalLog>();
            // The SyncChanges entry is added before the range check, so even a None range returns
            // a result carrying it, with empty erase and entity lists.
            diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);

            if (syncLocalResult.SyncRangeType == SyncRangeType.None)
                return diffResult;

            // Update logs land in both lists, so the old row is erased by its criteria and the
            // current row is read back; Delete only erases, and Insert only reads.
            syncLocalResult.SyncLocalLogList.ForEach(log => {
                if (log.CommandType == SyncCommandType.Delete ||
                    log.CommandType == SyncCommandType.Update)
                    listA.Add(log);
                if (log.CommandType == SyncCommandType.Insert ||
                    log.CommandType == SyncCommandType.Update)
                    listB.Add(log);
            });


            // Distinct drops repeated logs by SyncLocalLog's own equality.
            diffResult.EraseCriteriaList.AddRange(listA.Distinct().ToList());

            // All passes an empty list, which leaves out the WHERE clause and reads every Comp
            // row; otherwise a query runs only if some Insert or Update log exists, so a range of
            // deletes alone yields no entities.
            if (syncLocalResult.SyncRangeType == SyncRangeType.All) {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, new List<SyncLocalLog>()));
            } else {
                if (listB.Count > 0) {
                    diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, listB.Distinct().ToList()));
                }
            }

            return diffResult;
        }

        private List<Comp> FindUpdateList(
              PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , string dataAreaVersion
            , List<SyncLocalLog> targetList) {
            try {
                // A column is added only when dataAreaVersion is set and at least that column's
                // constant: "3.0" adds SDODataVersion but not JournalLockJournalClass, and an
                // empty version adds neither.
                StringBuilder cmd = new StringBuilder(
            @"SELECT Id, StartDate, EndDate, KoyomiMode, BuManageMode, JournalNumberMode, JournalNumberCheckMode, JournalLockDate, JournalApprovalMode, TaxMode, TaxCalcMode, TaxRoundMode, DefaultKmkAttributePattern, DataVersion, UpdateTime"
/*  改日付分追加カラム  */
                        +(string.IsNullOrEmpty(dataAreaVersion) || PcaBaseFrameworkVersion.Compare(dataAreaVersion, AddedSDODataVersionAreaVersion) < 0 ? string.Empty : ", SDODataVersion")
                        +(string.IsNullOrEmpty(dataAreaVersion) || PcaBaseFrameworkVersion.Compare(dataAreaVersion, AddedJournalLockJournalClassAreaVersion) < 0 ? string.Empty : ", JournalLockJournalClass")
                        + " FROM Comp");

                if(targetList.Count > 0) {
                    // Criteria are OR-joined inside one pair of parentheses, so criteria Id=1 and
                    // Id=2 end the command with WHERE (Id=1 OR Id=2).
                    cmd.Append(string.Format(" WHERE ({0})", string.Join(" OR ", targetList.Select(log => log.Criteria))));
                }

                List<string> demoFiles = null;
                if (PcaServlet.Instance.IsDemoMode) {
                    demoFiles = new List<string>() { "CompList.txt" };
                }
                var entityList = new List<Comp>();
                using (var executer = PcaServlet.Instance.Execute(targetSpec, target, cmd.ToString(), null, demoFiles, ExecuterCloseMode.NotCloseConnection)) {
                    System.Threading.Thread.Sleep(0);
                    // A response with nothing to fetch returns an empty list and skips the SDO
                    // lookup.
                    if (ServletExecuter.DetectCanFetch(executer.ResponseText) == false) return new List <Comp>();
                    var records = (RecordCollection)null;
                    var fetchSize = 200;
                    // Fetches 200 rows per call until EndOfFetch; the first batch is parsed
                    // directly, later ones go into the collection returned by CloneFieldInfo, and
                    // each pass maps that collection's records.
                    do {
                        System.Threading.Thread.Sleep(0);
                        var fechResult = executer.Fetch(fetchSize, false);
                        if (records == null) {
                            records = RecordCollection.Parse(fechResult.ResponseText);
                        } else {
                            records = records.CloneFieldInfo();
                            records.Add(fechResult.ResponseText);
                        }
                        foreach (var record in records) {
                            entityList.Add(CreateEntity(record));
                        }
                    } while (records.EndOfFetch == false);
                }

                // Demo mode returns here, so the SDO query below never runs on demo data.
                if (PcaServlet.Instance.IsDemoMode == true) {
                    return entityList;
                }

                // For an area of 2.0 or lower, the main query left out SDODataVersion, so it is
                // read separately once the stored DataVersion reaches 2.1. Example: area "2.0"
                // with DataVersion "2.1" runs the lookup, and area "2.1" does not because its main
                // query already had the column.
                if (!string.IsNullOrEmpty(dataAreaVersion) && PcaBaseFrameworkVersion.Compare(dataAreaVersion, "2.0") <= 0
                    && entityList.Count > 0
                    && PcaBaseFrameworkVersion.Compare(entityList[0].DataVersion, AddedSDODataVersionAreaVersion) >= 0) {
                    using (var executer = PcaServlet.Instance.Execute(targetSpec, target, "SELECT SDODataVersion From Comp", null, null, ExecuterCloseMode.NotCloseConnection)) {
                        var records = (RecordCollection)null;
                        System.Threading.Thread.Sleep(0);
                        // Unlike the main query, an unfetchable response here is an error, not an
                        // empty result.
                        if (ServletExecuter.DetectCanFetch(executer.ResponseText) == false)
                            throw new PcaException("SDOデータバージョンの取得に失敗しました。");

                        do {
                            System.Threading.Thread.Sleep(0);
                            var fechResult = executer.Fetch(200, false);
                            if (records == null) {
                                records = RecordCollection.Parse(fechResult.ResponseText);
                            } else {
                                records.Add(fechResult.ResponseText);
                            }
                        } while (records.EndOfFetch == false);
                        // Only the first record's value is used, and only the first entity
                        // receives it.
                        entityList[0].SDODataVersion = (string)records[0]["SDODataVersion"];
                    }
                }

                return entityList;
            } catch (System.Exception) {
                throw;
            }
        }

        /// <summary>
        /// The two columns the query may omit are read with true as the third argument and a
        /// default (empty string, JournalClass.Close3); date columns are read as int and cast to
        /// IntDate.
        /// </summary>
        private Comp CreateEntity(Record record) {
            return new Comp() {
                Id = record["Id", 0, false],
                StartDate = (IntDate)(int)record["StartDate"],
                EndDate = (IntDate)(int)record["EndDate"],
                KoyomiMode = record["KoyomiMode"],
                BuManageMode = record["BuManageMode"],
                JournalNumberMode = record["JournalNumberMode"],
                JournalNumberCheckMode = record["JournalNumberCheckMode"],
                JournalLockDate = (IntDate)(int)record["JournalLockDate"],
                JournalApprovalMode = record["JournalApprovalMode"],
                TaxMode = record["TaxMode"],
                TaxCalcMode = record["TaxCalcMode"],
                TaxRoundMode = record["TaxRoundMode"],
                DefaultKmkAttributePattern = record["DefaultKmkAttributePattern", 0, false],
                DataVersion = record["DataVersion", string.Empty, false],
                UpdateTime = record["UpdateTime"],
/*  改日付分追加カラム  */
                SDODataVersion = record["SDODataVersion", string.Empty, true],
                JournalLockJournalClass = record["JournalLockJournalClass", JournalClass.Close3, true],
            };
        }

        public static void CheckSDODataVersion(string sdoDataVersion, string dataAreaVersion, string appId)
        {
            // A null or empty SDO version skips the check.
            if (string.IsNullOrEmpty(sdoDataVersion)) {
                return;
            }
            // Throws only when the data is newer than the app's limit: for Acc10, 1.2 fails and
            // 1.1 passes. The message shows the data area version, not the SDO version.
            if (PcaBaseFrameworkVersion.Compare(sdoDataVersion, SupportedSDODataVersionDict[appId]) > 0) {
                throw new PcaBusinessException(string.Format("このアプリは現在のデータ領域のデータバージョン {0} に対応していません。",
                    dataAreaVersion));
            }
        }
    }
}
