/*
 * Builds the Hojo part of a sync difference from two change sources, one for Hojo and one for
 * HojoUnion. FindDiff merges their logs into one erase list and one read-back list, and decides
 * the range from both sources. FindUpdateList reads a join of Hojo with HojoUnion, so each Hojo
 * entity carries the code, names, address and phone fields of its union row. Rows arrive in
 * batches of 200 and are mapped by CreateEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;
using AccLib;

namespace AccLib {
    public class BCHojo {
        public DiffResult<Hojo> FindDiff(
              PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , SyncLocalResult syncLocalResult
            , SyncLocalResult syncLocalResultUnion) {

            // Each source must be non-null, and both of its table names must match its own table,
            // Hojo or HojoUnion.
            if (syncLocalResult == null)
                throw new ArgumentNullException("syncLocalResult");
            if (syncLocalResult.SyncLocal.TableName != "Hojo")
                throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がHojoではありません。");
            if (syncLocalResult.SyncChanges.TableName != "Hojo")
                throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がHojoではありません。");
            if (syncLocalResultUnion == null)
                throw new ArgumentNullException("syncLocalResultUnion");
            if (syncLocalResultUnion.SyncLocal.TableName != "HojoUnion")
                throw new PcaArgumentException("syncLocalResultUnion.SyncLocal.TableNameに指定したテーブル名がHojoUnionではありません。");
            if (syncLocalResultUnion.SyncChanges.TableName != "HojoUnion")
                throw new PcaArgumentException("syncLocalResultUnion.SyncChanges.TableNameに指定したテーブル名がHojoUnionではありません。");

            var diffResult = new DiffResult<Hojo>();

            var listA = new List<SyncLocalLog>();
            var listB = new List<SyncLocalLog>();
            // Both SyncChanges entries are added before the range check, so they are returned even
            // when nothing is read.
            diffResult.SyncChangesList.AddRange(new[] { syncLocalResult.SyncChanges, syncLocalResultUnion.SyncChanges });

            // The greater of the two SyncRangeType values is used. The method returns early only
            // when that value is None, and reads the full join only when it is All.
            var syncRangeType = syncLocalResult.SyncRangeType >= syncLocalResultUnion.SyncRangeType ? syncLocalResult.SyncRangeType : syncLocalResultUnion.SyncRangeType;

            if (syncRangeType == SyncRangeType.None)
                return diffResult;

            // Update logs go to both lists; Delete only erases, and Insert only reads.
            syncLocalResult.SyncLocalLogList.ForEach(log => {
                if (log.CommandType == SyncCommandType.Delete ||
                    log.CommandType == SyncCommandType.Update)
                    listA.Add(log);
                if (log.CommandType == SyncCommandType.Insert ||
                    log.CommandType == SyncCommandType.Update)
                    listB.Add(log);
            });
            syncLocalResultUnion.SyncLocalLogList.ForEach(log => {
                // Every "Id" in a union log's criteria becomes "HojoUnionId", so Id=5 turns into
                // HojoUnionId=5 and matches every Hojo row joined to that union. The rewritten
                // text is what lands in both the erase and read-back lists.
                log.Criteria = log.Criteria.Replace("Id", "HojoUnionId");
                if (log.CommandType == SyncCommandType.Delete ||
                    log.CommandType == SyncCommandType.Update)
                    listA.Add(log);
                if (log.CommandType == SyncCommandType.Insert ||
                    log.CommandType == SyncCommandType.Update)
                    listB.Add(log);
            });

            // Repeated logs from both sources are dropped by SyncLocalLog's own equality.
            diffResult.EraseCriteriaList.AddRange(listA.Distinct().ToList());

            if (syncRangeType == SyncRangeType.All) {
                diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, new List<SyncLocalLog>()));
            } else {
                if (listB.Count > 0) {
                    diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, listB.Distinct().ToList()));
                }
            }

            return diffResult;
        }

        private List<Hojo> FindUpdateList(
        PCA.CloudLib.ExecuteTargetSpecify targetSpec
            , string target
            , List<SyncLocalLog> targetList) {
            try {
                // The join is wrapped as the derived table JoinHojo so that WHERE criteria can use
                // its column names; the inner join leaves out Hojo rows with no matching
                // HojoUnion.
                StringBuilder cmd = new StringBuilder(
            @"SELECT * FROM (SELECT H.Id, HU.Code, H.KmkId, H.HojoUnionId, HU.Name, HU.Kana, H.DrTaxClassId, H.CrTaxClassId, H.TaxCalcMode, H.TaxRoundMode, H.DrCfDirectId, HU.Address1, HU.Address2, HU.Tel, HU.Fax, H.UpdateTime FROM Hojo AS H INNER JOIN (SELECT Id, Code, Name, Kana, Address1, Address2, Tel, Fax FROM HojoUnion) AS HU ON H.HojoUnionId = HU.Id ) JoinHojo");

                if(targetList.Count > 0) {
                    // Criteria from both sources are OR-joined into one parenthesised clause.
                    cmd.Append(string.Format(" WHERE ({0}) ", string.Join(" OR ", targetList.Select(log => log.Criteria))));
                }

                List<string> demoFiles = null;
                if (PcaServlet.Instance.IsDemoMode) {
                    demoFiles = new List<string>() { "HojoList.txt" };
                }
                using (var executer = PcaServlet.Instance.Execute(targetSpec, target, cmd.ToString(), null, demoFiles, ExecuterCloseMode.NotCloseConnection)) {
                    System.Threading.Thread.Sleep(0);
                    // An unfetchable response gives an empty list.
                    if (ServletExecuter.DetectCanFetch(executer.ResponseText) == false) return new List <Hojo>();
                    var records = (RecordCollection)null;
                    var fetchSize = 200;
                    var entityList = new List<Hojo>();
                    // Fetches 200 rows per call until EndOfFetch, adding later batches to the
                    // collection returned by CloneFieldInfo and mapping each pass's records.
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
                    return entityList;
                }
            } catch (System.Exception) {
                throw;
            }
        }

        private Hojo CreateEntity(Record record) {
            // Id, code, name and contact columns are read with a default of 0 or an empty string
            // and false as the third argument; TaxCalcMode, TaxRoundMode and UpdateTime use the
            // plain indexer.
            return new Hojo() {
                Id = record["Id", 0, false],
                Code = record["Code", string.Empty, false],
                KmkId = record["KmkId", 0, false],
                HojoUnionId = record["HojoUnionId", 0, false],
                Name = record["Name", string.Empty, false],
                Kana = record["Kana", string.Empty, false],
                DrTaxClassId = record["DrTaxClassId", 0, false],
                CrTaxClassId = record["CrTaxClassId", 0, false],
                TaxCalcMode = record["TaxCalcMode"],
                TaxRoundMode = record["TaxRoundMode"],
                DrCfDirectId = record["DrCfDirectId", 0, false],
                Address1 = record["Address1", string.Empty, false],
                Address2 = record["Address2", string.Empty, false],
                Tel = record["Tel", string.Empty, false],
                Fax = record["Fax", string.Empty, false],
                UpdateTime = record["UpdateTime"],
            };
        }
    }
}
