/*
 * Builds the FinancingItem part of a sync difference. FindDiff checks the SyncLocalResult and
 * splits its logs into criteria to erase and criteria to read back. FindUpdateList reads Id,
 * UniqueItemType and UpdateTime for the read-back criteria in batches of 200, mapping each row
 * through CreateEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;
using AccLib;

namespace AccLib {
    public class BCFinancingItem {
        public DiffResult<FinancingItem> FindDiff(
              PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , SyncLocalResult syncLocalResult) {

            // Both the SyncLocal and the SyncChanges table names must be FinancingItem; otherwise
            // PcaArgumentException is thrown before any work is done.
            if (syncLocalResult == null)
                throw new ArgumentNullException("syncLocalResult");
            if (syncLocalResult.SyncLocal.TableName != "FinancingItem")
                throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がFinancingItemではありません。");
            if (syncLocalResult.SyncChanges.TableName != "FinancingItem")
                throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がFinancingItemではありません。");

            var diffResult = new DiffResult<FinancingItem>();

            var listA = new List<SyncLocalLog>();
            var listB = new List<SyncLocalLog>();
            // The SyncChanges entry is added before the range check, so a None range still returns
            // it, with empty erase and entity lists.
            diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);

            if (syncLocalResult.SyncRangeType == SyncRangeType.None)
                return diffResult;

            // Update logs go to both lists, so an updated row is erased and read back; Delete only
            // erases, and Insert only reads.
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

            // All reads the whole table through an empty criteria list; any other range queries
            // only when there are Insert or Update logs.
            if (syncLocalResult.SyncRangeType == SyncRangeType.All) {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, new List<SyncLocalLog>()));
            } else {
                if (listB.Count > 0) {
                    diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, listB.Distinct().ToList()));
                }
            }

            return diffResult;
        }

        private List<FinancingItem> FindUpdateList(
            PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , List<SyncLocalLog> targetList) {
            try {
                StringBuilder cmd = new StringBuilder(
            @"SELECT Id, UniqueItemType, UpdateTime FROM FinancingItem");

                if(targetList.Count > 0) {
                    // Criteria are OR-joined in one parenthesised WHERE clause, so criteria Id=3
                    // and Id=7 give WHERE (Id=3 OR Id=7).
                    cmd.Append(string.Format(" WHERE ({0})", string.Join(" OR ", targetList.Select(log => log.Criteria))));
                }

                List<string> demoFiles = null;
                if (PcaServlet.Instance.IsDemoMode) {
                    demoFiles = new List<string>() { "FinancingItemList.txt" };
                }
                using (var executer = PcaServlet.Instance.Execute(targetSpec, target, cmd.ToString(), null, demoFiles, ExecuterCloseMode.NotCloseConnection)) {
                    System.Threading.Thread.Sleep(0);
                    // An unfetchable response yields an empty list rather than an error.
                    if (ServletExecuter.DetectCanFetch(executer.ResponseText) == false) return new List <FinancingItem>();
                    var records = (RecordCollection)null;
                    var fetchSize = 200;
                    var entityList = new List<FinancingItem>();
                    // Keeps fetching 200 rows at a time until EndOfFetch; batches after the first
                    // go into the collection returned by CloneFieldInfo before its records are
                    // mapped.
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
                    // The list is returned from inside the using block, so the executer is
                    // disposed after the last batch.
                    return entityList;
                }
            } catch (System.Exception) {
                throw;
            }
        }

        private FinancingItem CreateEntity(Record record) {
            return new FinancingItem() {
                Id = record["Id", 0, false],
                UniqueItemType = record["UniqueItemType"],
                UpdateTime = record["UpdateTime"],
            };
        }
    }
}
