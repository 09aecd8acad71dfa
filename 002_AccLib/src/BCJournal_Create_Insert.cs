/*
 * Saves a journal (header, lines and remarks) and, when approval is not used, its daily-balance
 * (DateZan) rows, all sent to the server in one batch. CreateCore takes a session sync lock and
 * runs validations against the master data. It then issues or reconciles the journal number
 * through the JournalNumber auto-numbering counter and fills the header and line fields. Next it
 * reserves ID blocks from the server, hands everything to InsertWrapper, and writes an operation
 * log for new records. The helpers build the counter SQL for each numbering mode, set the line and
 * counter-side departments, and check for duplicate numbers or sub-accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 出納帳入力(スマートデバイスオプション)、出張旅費精算(スマートデバイスオプション)で使用する取引伝票のビジネスロジック
    /// </summary>
    public partial class BCJournal
    {
        #region 保存処理


        /// <summary>
        /// 伝票の保存（登録）用データ作成処理
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="defaultNumber"></param>
        /// <param name="jsessionId"></param>
        /// <param name="dataAreaName"></param>
        /// <param name="securityScope"></param>
        /// <param name="masters"></param>
        /// <param name="isNewRecord"></param>
        /// <param name="appId"></param>
        /// <returns>作成済みの伝票情報</returns>
        private Journal CreateCore(
            Journal journal,
            int defaultNumber,
            string jsessionId,
            string dataAreaName,
            PcaSecurityScope securityScope,
            JournalMasterData masters,
            bool isNewRecord,
            string appId)
        {

            // Every later step dereferences journal.JournalHeader, so a null journal is rejected
            // before the sync lock is requested.
            if (journal == null)
            {
                throw new ArgumentNullException("journal");
            }

            //#4180 【SDO対応】ユニットID発行方法の変更に対応
            this.SyncLock(jsessionId, UnitIdDict[appId]);

            //勘定科目マスタが存在しないパターンの場合エラー
            string errorMessage = ValidateNeedKmk(masters);
            // Each check below throws through a ThrowError_ helper, so a failing check stops the
            // save before any number is issued or any row is written.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ThrowError_006(errorMessage);
            }

            // サーバ側で状態削除されていないことを事前に確認。（ログイン時以外で更新されている可能性に対応）
            ValidateUpdateTimeMasters(masters, jsessionId, appId);

            // 受信期間内チェック
            if (masters.Comp.StartDate > journal.JournalHeader.Date || masters.Comp.EndDate < journal.JournalHeader.Date)
            {
                // The journal date must fall inside the company's StartDate..EndDate, both ends
                // inclusive.
                ThrowError_008(journal);
            }

            // 削除済みチェック
            if (journal.JournalHeader.DeleteAreaUserId != 0)
            {
                // A nonzero DeleteAreaUserId marks the header as already deleted, so it cannot be
                // saved again.
                ThrowError_009();
            }

            // 入力者が承認者と同一かチェック
            if (InputApprovalUser(journal.JournalHeader) == true)
            {
                ThrowError_010();
            }

            // 伝票にDr及びCr側の税率情報が含まれていないかをチェックする #3016対応
            if (ContainsDrCrTaxRate(journal, masters))
            {
                ThrowError_014();
            }

            // #2311 伝票ロック日付が入力日付以後の場合（3.8対応版）
            if (PcaBaseFrameworkVersion.Compare(masters.Comp.DataVersion, "3.8") >= 0)
            {
                // From data version 3.8 the lock-date test goes to Tool, which also takes the
                // journal class. Older data compares the dates directly, so a lock date equal to
                // the journal date already rejects the journal.
                if (Tool.IsBeforeJournalLockDate(journal.JournalHeader.Date, journal.JournalHeader.JournalClass, masters.Comp))
                {
                    ThrowError_018_2(masters);
                }
            }
            else if (masters.Comp.JournalLockDate >= journal.JournalHeader.Date)
            {
                ThrowError_018_1(masters);
            }

            // 管理コン月次操作日の前月以前が入力されていないか #4556
            if (Tool.IsForbiddenJournalInputDate(journal.JournalHeader.Date, masters.InputUser))
            {
                // Dates that the input user's monthly-operation setting forbids are rejected, and
                // the offending date is passed to the error.
                ThrowError_036(journal.JournalHeader.Date);
            }

            // 動的クエリパラメータを作成
            ProgramInfo programInfo = CreateProgramInfo(journal);
            // The month index chosen here selects the Month1..12 counter column. A zero number
            // gets a freshly issued one. A manual-mode new record whose number differs from
            // defaultNumber writes that number into the counter instead. Otherwise the counter is
            // left alone.
            int month = Tool.GetContainMonth(masters.MonthRangeList, journal.JournalHeader.Date);

            // 伝票番号採番
            if (journal.JournalHeader.Number == 0)
            {
                // 番号がなければ新たに発行し、既存の番号を自動付番カウンタへ反映
                journal.JournalHeader.Number = this.GetJournalNumber(programInfo, masters, securityScope, month);
            }
            else if (isNewRecord && masters.Comp.JournalNumberMode == JournalNumberMode.Manually
                     && journal.JournalHeader.Number != defaultNumber)
            {
                // 手動モードで新規登録時、既定と異なる伝票番号が入力されている場合は自動付番カウンタを更新
                this.UpdateJournalNumber(programInfo, masters, securityScope, month, journal.JournalHeader.Number);
            }

            //#3795入力者部門IDをセットする
            journal.JournalHeader.InputUserBuId = masters.InputUser.BuId;

            // Runs only after the number and InputUserBuId are final, so the validation sees the
            // values that will be stored.
            Validate_CreateCore(journal, masters, jsessionId);

            // ヘッダの変更
            journal.JournalHeader.DateClass = Tool.GetDateClass(journal.JournalHeader.Date, journal.JournalHeader.JournalClass);
            // NotUse makes the journal Registered and Approval makes it Temporary. Any other
            // approval mode keeps the incoming state.
            if (masters.Comp.JournalApprovalMode == JournalApprovalMode.NotUse)
            {
                journal.JournalHeader.State = JournalState.Registered;
            }
            else if (masters.Comp.JournalApprovalMode == JournalApprovalMode.Approval)
            {
                journal.JournalHeader.State = JournalState.Temporary;
            }
            // 計上日
            if (isNewRecord)
            {
                // Only new records get today's date as the processing date; a re-registered
                // journal keeps the date it came with.
                journal.JournalHeader.AccProcessDate = IntDate.Today;
            }

            // One timestamp is taken, so the header carries a single input time.
            DateTime inputDateTime = DateTime.Now;
            journal.JournalHeader.InputDateTime = inputDateTime; // 入力日時
            journal.JournalHeader.InputAreaUserId = masters.InputUser.Id;
            journal.JournalHeader.HsId = 0;

            // 明細の設定と日繰残の作成
            List<DateZan> beDateZanList = new List<DateZan>();
            // Lines copy the header's number, date class and state, so this loop must run after
            // the header changes above.
            journal.JournalDataList.ForEach(data =>
            {
                data.Number = journal.JournalHeader.Number;
                data.DateClass = journal.JournalHeader.DateClass;
                data.State = journal.JournalHeader.State;

                //部門処理
                AutoSettingBu(masters, data);

                // Sets the counter-side department, which is cleared for special offset lines.
                AutoSettingMatchBu(masters, data, journal);

                // 消費税勘定科目の設定
                TaxClass taxClass = masters.TaxClassList.Find(t => t.Id == data.TaxClassId);
                // The tax account is zero when there is no tax class, no target attribute or no
                // tax amount. Otherwise it is the suspense-payment or suspense-receipt account
                // whose link number matches the attribute. If neither matches, TaxKmkId keeps its
                // incoming value.
                if (taxClass == null || taxClass.TargetKmkAttributeId == 0 || data.TaxMoney == 0)
                {
                    data.TaxKmkId = 0;
                }
                else if (masters.KaribaraiKmk.KmkAttributeLinkNumber == taxClass.TargetKmkAttributeId)
                {
                    data.TaxKmkId = masters.KaribaraiKmk.Id;
                }
                else if (masters.KariukeKmk.KmkAttributeLinkNumber == taxClass.TargetKmkAttributeId)
                {
                    data.TaxKmkId = masters.KariukeKmk.Id;
                }
                // Same selection for the counter-side tax class and amount, filling MatchTaxKmkId.
                TaxClass matchTaxClass = masters.TaxClassList.Find(t => t.Id == data.MatchTaxClassId);
                if (matchTaxClass == null || matchTaxClass.TargetKmkAttributeId == 0 || data.MatchTaxMoney == 0)
                {
                    data.MatchTaxKmkId = 0;
                }
                else if (masters.KaribaraiKmk.KmkAttributeLinkNumber == matchTaxClass.TargetKmkAttributeId)
                {
                    data.MatchTaxKmkId = masters.KaribaraiKmk.Id;
                }
                else if (masters.KariukeKmk.KmkAttributeLinkNumber == matchTaxClass.TargetKmkAttributeId)
                {
                    data.MatchTaxKmkId = masters.KariukeKmk.Id;
                }
                // Gross amount of the line, e.g. Money 1000 and TaxMoney 100 give 1100.
                data.NonVanishMoney = data.Money + data.TaxMoney;
                data.BankTransferState = BankTransferState.Calc;

                // 承認を使用しない場合のみDateZanテーブルを操作する
                if (masters.Comp.JournalApprovalMode == JournalApprovalMode.NotUse)
                {
                    // 登録済み伝票でなければ処理しない
                    if (journal.JournalHeader.State != JournalState.Registered)
                    {
                        // Returning here leaves only this line's lambda, so the remaining lines
                        // are still processed.
                        return;
                    }
                    // 科目入力の場合のみ、日繰残を作成
                    if (data.KmkId > 0)
                    {
                        // Only lines that carry an account produce a main daily-balance row.
                        beDateZanList.Add(this.CreateDateZanEntity(journal.JournalHeader, data, true));
                    }
                    // 消費税科目入力されている場合
                    if (data.KmkId > 0 && masters.KmkDict.ContainsKey(data.TaxKmkId))
                    {
                        // A tax daily-balance row is built only when the line has an account and
                        // its tax account exists in KmkDict. It is kept only if it moves a nonzero
                        // debit or credit amount.
                        DateZan taxDateZan = this.CreateTaxDateZanEntity(journal.JournalHeader, data, true);
                        if (taxDateZan.DrMoney != 0 || taxDateZan.CrMoney != 0)
                        {
                            beDateZanList.Add(taxDateZan);
                        }
                    }
                }
            });

            // 書き込むDateZanを作成
            List<DateZan> insertDateZanList = CreateInsertDateZans(beDateZanList);

            // マスタの最大値を取得
            List<MaxIdParameter> maxIdParameterList = new List<MaxIdParameter>();
            // IDs are reserved per table by count: the header always gets one, and lines and
            // remarks get one each. DateZan is requested only when rows exist, which is why its
            // key is read only under the same condition below.
            maxIdParameterList.Add(new MaxIdParameter { TableName = "JournalHeader", NewIdCount = 1 }); // 固定1
            maxIdParameterList.Add(new MaxIdParameter { TableName = "JournalData", NewIdCount = journal.JournalDataList.Count });
            maxIdParameterList.Add(new MaxIdParameter { TableName = "JournalRem", NewIdCount = journal.JournalRemList.Count });
            if (insertDateZanList.Count > 0)
            {
                maxIdParameterList.Add(new MaxIdParameter { TableName = "DateZan", NewIdCount = insertDateZanList.Count });
            }
            // The returned value for each table is treated as the last ID of its reserved block,
            // and the first ID is derived by counting back.
            Dictionary<string, int> maxIdDict = PcaServlet.Instance.GetNewMaxId(
                ExecuteTargetSpecify.Default,
                dataAreaName,
                dataAreaName,
                AppIdForCertDict[appId],
                maxIdParameterList);

            // MaxIDで処理
            int headerId = maxIdDict["JournalHeader"];
            int dataId = maxIdDict["JournalData"];
            int remId = maxIdDict["JournalRem"];
            // Stays 0 when there are no daily-balance rows, and InsertWrapper then skips them.
            int dateZanId = 0;

            // ヘッダIDの設定（元伝票IDは新規登録時のみ）
            journal.JournalHeader.Id = headerId;
            if (isNewRecord)
            {
                // A new journal is its own origin; re-registration keeps the OrgId it already had.
                journal.JournalHeader.OrgId = journal.JournalHeader.Id;
            }

            // First ID of the line block, e.g. a returned 105 with 3 lines gives 103, 104 and 105.
            dataId = dataId - journal.JournalDataList.Count + 1;
            journal.JournalDataList.ForEach(data =>
            {
                data.Id = dataId++;
                data.JournalHeaderId = journal.JournalHeader.Id;
            });
            // Remarks are numbered the same way from their own reserved block.
            remId = remId - journal.JournalRemList.Count + 1;
            journal.JournalRemList.ForEach(rem =>
            {
                rem.Id = remId++;
                rem.JournalHeaderId = journal.JournalHeader.Id;
            });
            if (insertDateZanList.Count > 0)
            {
                dateZanId = maxIdDict["DateZan"];
            }

            // 書込み処理
            this.InsertWrapper(jsessionId, journal, masters, insertDateZanList, dateZanId);

            // 運用記録
            if (isNewRecord)
            {
                // Only new records get an Insert entry in the operation log.
                this.InsertOpLog(journal, dataAreaName, masters.InputUser.UserId, OperationLogType.Insert, jsessionId, appId);
            }

            // The same instance is returned, now carrying its number, IDs and derived fields.
            return journal;
        }

        /// <summary>
        /// 部門自動設定
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="data"></param>
        /// <remarks>科目がある場合のみチェック</remarks>
        private static void AutoSettingBu(JournalMasterData masters, JournalData data)
        {
            // A line without an account keeps its BuId in every mode. A nonzero KmkId is expected
            // to be a key of KmkDict.
            Kmk kmk = null;
            if (data.KmkId != 0)
            {
                kmk = masters.KmkDict[data.KmkId];
            }

            // AllKmk fills only a blank department. PLKmk keeps an entered department only on PL
            // accounts and otherwise sets the common department. NotUse always sets the common
            // department.
            if (masters.Comp.BuManageMode == BuManageMode.AllKmk)
            {
                //install互換
                //部門コードが空白の場合、共通部門コードを設定する。
                //全科目部門管理の設定の場合のみ。
                if (data.BuId == 0 && kmk != null)
                {
                    data.BuId = masters.CommonBu.Id;
                }
            }
            else if (masters.Comp.BuManageMode == BuManageMode.PLKmk)
            {
                // 科目ありで部門が入力された
                if (data.BuId != 0)
                {
                    // An entered department on a non-PL account is replaced by the common
                    // department.
                    if (kmk != null && !kmk.IsGroupType(KmkAttributeGroupType.PL科目))
                    {
                        // PL科目ではないので、「共通」に設定
                        data.BuId = masters.CommonBu.Id;
                    }

                }
                else
                {
                    // 科目ありで部門が入力されていない
                    if (kmk != null)
                    {
                        // 部門なしなので、「共通」に設定
                        data.BuId = masters.CommonBu.Id;
                    }
                }
            }
            else if (masters.Comp.BuManageMode == BuManageMode.NotUse)
            {
                //部門を使用しない場合、科目が入力されている行については
                //部門を共通部門とする
                if (kmk != null)
                {
                    // With departments unused, any line with an account is booked to the common
                    // department.
                    data.BuId = masters.CommonBu.Id;
                }
            }
        }

        /// <summary>
        /// 相手側部門の自動設定
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="data"></param>
        /// <param name="journal">特殊処理の場合は、除外して値をクリアする</param>
        /// <remarks>科目がある場合のみチェック</remarks>
        private static void AutoSettingMatchBu(JournalMasterData masters, JournalData data, Journal journal)
        {
            // #3714 【プレ対応】特殊処理は対象外とする #2754 自動相殺の場合の特殊処理も含める
            if (journal.IsSpecialShokuchi(data.JournalHeaderId, data.DrCrMode, data.LineNumber))
            {
                // Special offset lines get no counter-side department and skip the mode rules. The
                // check uses data.JournalHeaderId as it stands before CreateCore assigns new IDs.
                data.MatchBuId = 0;
                return;
            }

            Kmk kmk = null;
            if (data.MatchKmkId != 0)
            {
                // The counter-side account is looked up the same way as the main account in
                // AutoSettingBu.
                kmk = masters.KmkDict[data.MatchKmkId];
            }

            // Applies the same three department modes as AutoSettingBu, but to MatchBuId and
            // MatchKmkId.
            if (masters.Comp.BuManageMode == BuManageMode.AllKmk)
            {
                //install互換
                //部門コードが空白の場合、共通部門コードを設定する。
                //全科目部門管理の設定の場合のみ。
                if (data.MatchBuId == 0 && kmk != null)
                {
                    data.MatchBuId = masters.CommonBu.Id;
                }

            }
            else if (masters.Comp.BuManageMode == BuManageMode.PLKmk)
            {
                // 科目ありで部門が入力された
                if (data.MatchBuId != 0)
                {
                    if (kmk != null && !kmk.IsGroupType(KmkAttributeGroupType.PL科目))
                    {
                        // PL科目ではないので、「共通」に設定
                        data.MatchBuId = masters.CommonBu.Id;
                    }

                }
                else
                {
                    // 科目ありで部門が入力されていない
                    if (kmk != null)
                    {
                        // 部門なしなので、「共通」に設定
                        data.MatchBuId = masters.CommonBu.Id;
                    }
                }

            }
            else if (masters.Comp.BuManageMode == BuManageMode.NotUse)
            {
                //部門を使用しない場合、科目が入力されている行については
                //部門を共通部門とする
                if (kmk != null)
                {
                    data.MatchBuId = masters.CommonBu.Id;
                }
            }
        }

        /// <summary>
        /// 同期ロックを行い他のユーザーとの伝票番号の重複をさける #501
        /// </summary>
        /// <param name="jSessionId"></param>
        /// <param name="unitId"></param>
        private void SyncLock(string jSessionId, string unitId)
        {
            // Selects the shared lock row with FOR UPDATE and returns if it exists; otherwise it
            // inserts the row. When two sessions insert at once, the unique violation (23505)
            // becomes a message asking the user to wait and retry.
            try
            {
                // ロック確認用に対象のレコードが無ければ作る
                string querySelectHojo =
                    " SELECT UnitId, Name, UpdateTime " +
                    " FROM Common_Unit_SyncLock " +
                    " WHERE Name = '{0}' " +
                    " FOR UPDATE ";
                querySelectHojo = string.Format(querySelectHojo, LockName_Journal);
                // A null collection means no lock row exists yet.
                RecordCollection recordCollection = PcaServlet.Instance.Select(ExecuteTargetSpecify.SDO, jSessionId, querySelectHojo, null, null);
                if (recordCollection != null)
                {
                    return;
                }

                string queryInsert = " INSERT INTO Common_Unit_SyncLock (UnitId, Name, UpdateTime) VALUES (@UnitId, @Name, @UpdateTime) ";

                ServletParameterCollection parameters = new ServletParameterCollection()
                {
                    new ServletParameter(JavaSqlTypes.NVARCHAR, "@UnitId", unitId),
                    new ServletParameter(JavaSqlTypes.NVARCHAR, "@Name", LockName_Journal),
                    new ServletParameter(JavaSqlTypes.TIMESTAMP, "@UpdateTime", DateTime.Now),
                };

                // ロック用レコードを登録
                using (ServletExecuter executer = PcaServlet.Instance.Execute(ExecuteTargetSpecify.SDO, jSessionId, queryInsert, parameters, null))
                {
                    // The first response line is parsed as an integer; a non-numeric line throws
                    // FormatException.
                    int resultRecordCount = int.Parse(StringTool.SubLines(executer.ResponseText, 0, 1)[0]);
                }
            }
            catch (PcaServletException svrExp)
            {
                //#3591 Unique制約違反エラーの場合はメッセージを出力
                if (svrExp.Error.SqlErrorCode == "23505")
                {
                    // #3591 プレ対応
                    throw new PcaException("他のユーザーが伝票を登録中です。\nしばらく待ってから、実行してください。");
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 仕訳の科目に補助が存在するかチェックする #317
        /// （出張旅費精算の伝票のみ対象）
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="jSessionId"></param>
        /// <returns></returns>
        private bool ExistsKmkCombinationHojo(Journal journal, string jSessionId)
        {
            // 旅費精算以外は、補助を見ない
            if (journal.JournalHeader.InputModuleName != ModuleNameExpenseReport_SDO)
            {
                // Only expense-report journals are checked; every other module reports no
                // sub-accounts.
                return false;
            }

            // Both account and counter-account IDs go into a set, so duplicates collapse. For
            // example, lines (10,20) and (10,0) give an IN list of 10, 20 and 0 in set order.
            HashSet<int> kmkIdList = new HashSet<int>();
            journal.JournalDataList.ForEach(data =>
            {
                kmkIdList.Add(data.KmkId);
                kmkIdList.Add(data.MatchKmkId);
            });

            StringBuilder query = new StringBuilder();
            query.AppendFormat(" SELECT KmkId , COUNT(*) AS Count FROM Hojo WHERE KmkId IN ({0}) GROUP BY KmkId  ", string.Join(",", kmkIdList.ToArray()));

            try
            {
                RecordCollection recordCollection = PcaServlet.Instance.Select(ExecuteTargetSpecify.SDO, jSessionId, query.ToString(), null, null);
                // Any returned group means at least one of these accounts has sub-accounts.
                if (recordCollection != null)
                {
                    // 補助が1件でも存在していたら先に進めない
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 伝票番号の重複チェック（管理コン重複チェック設定）
        /// </summary>
        /// <param name="journal"></param>
        /// <returns></returns>
        private bool ExistJournalNumber(Journal journal, JournalMasterData masters, string jSessionId)
        {
            // 重複チェック自体しない場合は、常にfalse
            if (masters.Comp.JournalNumberCheckMode == JournalNumberCheckMode.Allow)
            {
                // No duplicate check when duplicates are allowed or numbering is not used.
                return false;
            }
            if (masters.Comp.JournalNumberMode == JournalNumberMode.NotUse)
            {
                return false;
            }

            // Duplicates are searched within the accounting period that contains the journal's
            // month.
            int month = Tool.GetContainMonth(masters.MonthRangeList, journal.JournalHeader.Date);
            PeriodDate period = Tool.GetContainPeriod(masters.MonthRangeList, month);

            StringBuilder query = new StringBuilder();
            query.Append(" SELECT Id FROM JournalHeader WHERE ");
            // Only Registered or Temporary headers count as existing numbers.
            query.AppendFormat(" State IN ( {0} , {1} )", (short)JournalState.Registered, (short)JournalState.Temporary);
            query.AppendFormat(" AND Number = {0} ", journal.JournalHeader.Number);
            query.AppendFormat(" AND (Date BETWEEN {0} AND {1}) ", (int)period.DateFrom, (int)period.DateTo);
            // Only Sectorally numbering narrows the search to the input user's department.
            if (masters.Comp.JournalNumberMode == JournalNumberMode.Sectorally)
            {
                query.AppendFormat(" AND InputUserBuId = {0} ", journal.JournalHeader.InputUserBuId);
            }

            try
            {
                RecordCollection recordCollection = PcaServlet.Instance.Select(ExecuteTargetSpecify.SDO, jSessionId, query.ToString(), null, null);
                // A non-null result means a header with this number already exists in the period.
                if (recordCollection != null)
                {
                    // 1件でも存在していたら先に進めない
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 運用記録の書込み
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="dataAreaName"></param>
        /// <param name="inputUserId"></param>
        /// <param name="opLogType"></param>
        /// <param name="jSessionId"></param>
        /// <param name="appId"></param>
        private void InsertOpLog(Journal journal, string dataAreaName, string inputUserId, OperationLogType opLogType, string jSessionId, string appId)
        {
            OpLogEntry opLogEntry = new OpLogEntry();
            opLogEntry.DataAreaName = dataAreaName;
            opLogEntry.Level = OperationLogLevel.Normal;
            opLogEntry.ProgramName = journal.JournalHeader.InputModuleName;
            // Expense-report journals log as A210 and the other module as A250. Any other module
            // leaves ProgramId unset.
            if (opLogEntry.ProgramName == BCJournal.ModuleNameSuitou_SDO)
            {
                opLogEntry.ProgramId = BCJournal.A250;
            }
            else if (opLogEntry.ProgramName == BCJournal.ModuleNameExpenseReport_SDO)
            {
                opLogEntry.ProgramId = BCJournal.A210;
            }

            string summaryFormat = string.Empty;
            // Only Insert and Delete get a type and summary. Other types leave the format empty,
            // which gives an empty summary.
            if (opLogType == OperationLogType.Insert)
            {
                opLogEntry.Type = OperationLogType.Insert;
                summaryFormat = "伝票[{0} {1}]を作成";
            }
            else if (opLogType == OperationLogType.Delete)
            {
                opLogEntry.Type = OperationLogType.Delete;
                summaryFormat = "伝票[{0} {1}]を削除";
            }
            // The summary shows the journal date and then the number.
            opLogEntry.Summary = string.Format(summaryFormat, journal.JournalHeader.Date, journal.JournalHeader.Number);

            try
            {
                // The entry is sent under the certification app ID and unit ID registered for
                // appId.
                PcaServlet.Instance.InsertOpLogs(ExecuteTargetSpecify.SDO, jSessionId, AppIdForCertDict[appId], UnitIdDict[appId], inputUserId, new List<OpLogEntry>() { opLogEntry });
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Private メソッド

        /// <summary>
        /// 自動付番カウンタに収まっている現在の番号を取得し、採番
        /// </summary>
        private int GetJournalNumber(ProgramInfo programInfo, JournalMasterData masters, PcaSecurityScope securityScope, int month)
        {
            int number;
            try
            {
                // The JournalNumber record lock is keyed by the input user's department and held
                // until the using block disposes it, so reading and advancing the counter happen
                // under that lock.
                MultipleKey targetKey = new MultipleKey(masters.InputUser.BuId);
                using (PcaRecordLockScope lockScope = PcaRecordLockScope.Lock(securityScope, "JournalNumber", BCJournal.JournalNumberName, targetKey, programInfo, null, masters.InputUser.Id.ToString()))
                {
                    string targetMonthColumn = this.GetMonth(month); // Month1〜12
                    // The query advances the counter and then selects the new value in one
                    // request.
                    string query = this.CreateJournalNumberQuery(targetMonthColumn, masters);

                    RecordCollection recordCollection = null;
                    using (ServletExecuter executer = PcaServlet.Instance.Execute(ExecuteTargetSpecify.SDO, securityScope.JSessionId, query, null, null))
                    {
                        recordCollection = ExecuteCore(executer);
                    }

                    // A null result is treated as a missing counter row and reported as a
                    // numbering failure.
                    if (recordCollection == null)
                    {
                        // 自動付番カウンタが存在しない
                        throw new PcaException("伝票番号の取得に失敗しました。");
                    }
                    // The first record's month column holds the newly issued number.
                    number = (int)recordCollection[0][targetMonthColumn];
                }
            }
            catch (Exception)
            {
                throw;
            }

            return number;
        }

        /// <summary>
        /// 自動付番カウンタへの採番クエリを作成
        /// </summary>
        /// <param name="targetMonthColumn"></param>
        /// <param name="masters"></param>
        /// <returns></returns>
        private string CreateJournalNumberQuery(string targetMonthColumn, JournalMasterData masters)
        {
            string buQuery = string.Empty;
            // Sectoral modes target the input user's department row; every other mode targets the
            // row whose BuId is NULL.
            if (masters.Comp.JournalNumberMode == JournalNumberMode.Sectorally
                || masters.Comp.JournalNumberMode == JournalNumberMode.SectoralYearly)
            {
                buQuery = string.Format("= {0}", masters.InputUser.BuId);
            }
            else
            {
                buQuery = "IS NULL";
            }

            // 年度単位で付番する場合
            if (masters.Comp.JournalNumberMode == JournalNumberMode.Yearly
                || masters.Comp.JournalNumberMode == JournalNumberMode.SectoralYearly)
            {
                // #3251 全月の最大値＋１を付番対象月に設定し、99999を超えた場合は１に戻す
                StringBuilder unionQuery = new StringBuilder(
                    String.Format("UPDATE JournalNumber SET {0} = (SELECT MAX(jn.Month) FROM (", targetMonthColumn));
                string resetQuery = string.Format(
                    " UPDATE JournalNumber SET {0} = (CASE WHEN ({0} > 99999) THEN 1 ELSE {0} END) " +
                    " WHERE BuId {1};", targetMonthColumn, buQuery);
                StringBuilder updateQuery = new StringBuilder(" UPDATE JournalNumber SET");
                string selectMaxMonthNumberQuery = string.Format(" SELECT {0} FROM JournalNumber WHERE BuId {1};", targetMonthColumn, buQuery);

                // Builds one SELECT per month from Month1 to Month12. UNION ALL goes between them,
                // so none follows the twelfth.
                for (int i = 1; i < 13; i++)
                {
                    string month = this.GetMonth(i); // Month1〜12
                    unionQuery.Append(string.Format(" SELECT {0} as Month FROM JournalNumber WHERE BuId {1}", month, buQuery));
                    // Each assignment ends with a comma, and the UpdateTime assignment appended
                    // after the loop closes the list.
                    updateQuery.Append(string.Format(" {0} = {1},", month, targetMonthColumn));
                    if (i < 12)
                    {
                        unionQuery.Append(" UNION ALL");
                    }
                }
                // Closes the derived table and adds 1 to the maximum, e.g. a highest month value
                // of 41 gives 42.
                unionQuery.Append(string.Format(") as jn) + 1 WHERE BuId {0};", buQuery));
                // DateTime.Now is inserted as quoted text in the current culture's format.
                updateQuery.Append(string.Format(" UpdateTime = '{0}' WHERE BuId {1};", DateTime.Now, buQuery));

                return unionQuery.ToString() + resetQuery + updateQuery.ToString() + selectMaxMonthNumberQuery;
            }

            // 月別の付番：99999以上の場合は１に戻す
            return string.Format(
                "UPDATE JournalNumber SET {0} = (CASE WHEN (SELECT {0} FROM JournalNumber WHERE BuId {2}) "
                + ">= 99999 THEN 1 ELSE (SELECT {0} FROM JournalNumber WHERE BuId {2} ) + 1 END), "
                + "UpdateTime = '{1}' WHERE BuId {2} ; SELECT {0} FROM JournalNumber WHERE BuId {2}; ",
                targetMonthColumn, DateTime.Now, buQuery);
        }

        /// <summary>
        /// 連携キーを作成する
        /// </summary>
        /// <param name="journal"></param>
        /// <returns></returns>
        private ProgramInfo CreateProgramInfo(Journal journal)
        {
            ProgramInfo programInfo = null;

            // Modules other than the two known ones produce null, which is passed on to the record
            // lock unchanged.
            if (journal.JournalHeader.InputModuleName == ModuleNameSuitou_SDO)
            {
                programInfo = new ProgramInfo(BCJournal.A250, BCJournal.ModuleNameSuitou_SDO, "仕訳登録", true);
            }
            else if (journal.JournalHeader.InputModuleName == ModuleNameExpenseReport_SDO)
            {
                programInfo = new ProgramInfo(BCJournal.A210, BCJournal.ModuleNameExpenseReport_SDO, "仕訳登録", true);
            }
            return programInfo;
        }

        /// <summary>
        /// 自動付番カウンタの伝票番号を更新する
        /// </summary>
        private void UpdateJournalNumber(ProgramInfo programInfo, JournalMasterData masters, PcaSecurityScope securityScope, int month, int journalNumber)
        {
            try
            {
                // Takes the same department-keyed lock as GetJournalNumber, so a manual number and
                // an automatic issue cannot interleave.
                MultipleKey targetKey = new MultipleKey(masters.InputUser.BuId);
                using (PcaRecordLockScope lockScope = PcaRecordLockScope.Lock(securityScope, "JournalNumber", BCJournal.JournalNumberName, targetKey, programInfo, null, masters.InputUser.Id.ToString()))
                {
                    string targetMonthColumn = this.GetMonth(month); // Month1〜12
                    string query = this.GetUpdateJournalNumberQuery(masters, journalNumber, targetMonthColumn);

                    using (ServletExecuter executer = PcaServlet.Instance.Execute(ExecuteTargetSpecify.SDO, securityScope.JSessionId, query, null, null))
                    {
                        // The first response line is parsed as an integer; a non-numeric line
                        // throws FormatException.
                        int resultRecordCount = int.Parse(StringTool.SubLines(executer.ResponseText, 0, 1)[0]);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 自動付番カウンタの伝票番号を更新するクエリを取得する
        /// </summary>
        /// <param name="monthStr"> 更新したい月</param>
        private string GetUpdateJournalNumberQuery(JournalMasterData masters, int journalNumber, string monthStr)
        {
            // #1593 部門別付番の場合は入力者の部門のカウンタを更新する
            if (masters.Comp.JournalNumberMode == JournalNumberMode.Sectorally)
            {
                // Only Sectorally writes the department's row. Every other mode, including
                // SectoralYearly, writes the BuId IS NULL row, and only the single month column is
                // set.
                return string.Format("UPDATE JournalNumber SET {0} = {1} , UpdateTime = '{2}' WHERE BuId = {3} ; ",
                    monthStr, journalNumber, DateTime.Now, masters.InputUser.BuId);
            }
            return string.Format("UPDATE JournalNumber SET {0} = {1} , UpdateTime = '{2}' WHERE BuId IS NULL ; ",
                monthStr, journalNumber, DateTime.Now);
        }

        /// <summary>
        /// 伝票（ヘッダ・明細・摘要）、日繰残のInsertを同時に処理
        /// </summary>
        /// <param name="jSessionId"></param>
        /// <param name="journal"></param>
        /// <param name="masters"></param>
        /// <param name="dateZanList"></param>
        /// <param name="maxIdDateZan"></param>
        private void InsertWrapper(string jSessionId, Journal journal, JournalMasterData masters, List<DateZan> dateZanList, int maxIdDateZan)
        {

            // Header, line and remark statements are joined in that order, and their parameters
            // are added in the same order.
            QueryAndParameter qpHeader = this.QueryBuilder_JournalHeader(journal.JournalHeader);
            QueryAndParameter qpData = this.QueryBuilder_JournalData(journal.JournalDataList, masters);
            QueryAndParameter qpRem = this.QueryBuilder_JournalRem(journal.JournalRemList);

            // クエリ文の作成
            string query = qpHeader.Query + qpData.Query + qpRem.Query;

            // クエリパラメータの集合
            ServletParameterCollection parameters = new ServletParameterCollection();
            parameters.AddRange(qpHeader.Params.ToList());
            parameters.AddRange(qpData.Params.ToList());
            parameters.AddRange(qpRem.Params.ToList());

            // 日繰残のクエリ文
            if (dateZanList.Count > 0)
            {
                // First ID of the reserved DateZan block, e.g. a returned 50 with 4 rows gives 47
                // to 50.
                int dateZanId = maxIdDateZan - dateZanList.Count + 1;
                QueryAndParameter qpDateZan = this.QueryBuilder_DateZan(dateZanList, dateZanId);
                query += qpDateZan.Query;
                parameters.AddRange(qpDateZan.Params.ToList());
            }

            // All statements go out in one request, so the journal and its balances are sent
            // together.
            try
            {
                // サーバへ
                using (ServletExecuter executer = PcaServlet.Instance.Execute(ExecuteTargetSpecify.SDO, jSessionId, query, parameters, null))
                {
                    int resultRecordCount = int.Parse(StringTool.SubLines(executer.ResponseText, 0, 1)[0]);
                }
            }
            catch (PcaServletException serverException)
            {
                // Non-SQL errors and SQL errors other than 23503 are rethrown unchanged.
                if (serverException.Error.Error != ServletError.SqlException)
                {
                    throw;
                }
                if (serverException.Error.SqlErrorCode != "23503")
                {
                    throw;
                }

                // 外部キー制約違反メッセージを解析してエラーとする
                string cstreMsg = DBExceptionTool.PerseReferenceConstraintMessage(serverException.Error.SqlErrorMessage);
                // The foreign-key message is parsed and reported through
                // ThrowError_ReferenceConstraint.
                this.ThrowError_ReferenceConstraint(cstreMsg);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

    }
}
