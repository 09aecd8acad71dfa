/*
 * Validates journal data before it is created and raises coded business errors.
 * Validate_Create_Internal checks an InputSlip: its header and lines, the line count, the money
 * ranges and the presence of the three required Kmk entries in the masters. Validate_CreateCore
 * then checks a built Journal: duplicate number, input user, the Kmk/Hojo combination, each line
 * through ValidateJournalData, and the debit/credit balance. ValidateUpdateTimeMasters runs one
 * UNION ALL query and compares each master's UpdateTime with the cached copy in JournalMasterData.
 * The ThrowError_* helpers always throw. ThrowError_CreateFromExpenseReport and
 * ThrowError_ReferenceConstraint convert errors raised elsewhere into these codes and messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using PCA.CloudLib;

namespace AccLib
{
    public partial class BCJournal
    {

        /// <summary>
        /// Rethrows a create-time AccBusinessException using application (申請) wording instead of
        /// registration wording. The original code is kept, and the original exception becomes the
        /// inner exception. Codes with no case, such as 002, 003, 015, 023, 030 to 035 and 217,
        /// fall to the default branch, which rethrows the original exception unchanged. Every path
        /// throws, so this method never returns.
        /// </summary>
        private void ThrowError_CreateFromExpenseReport(AccBusinessException accEx)
        {
            // The code is captured before the switch so that the replacement exception carries the
            // same code the caller tested for.
            string errorCode = accEx.ErrorCode;
            string message = null;

            switch (accEx.ErrorCode)
            {
                case "001":
                    message = string.Format("指定した申請データの内容に誤りがあります。");
                    break;
                case "004":
                    message = string.Format("金額が指定されていない申請内容が含まれています。");
                    break;
                case "005":
                    message = string.Format("入力可能な金額桁数を超えています。");
                    break;
                case "007":
                    // Code 007 keeps the original text and only swaps the verb. For example,
                    // "勘定科目が最新でないため登録できません。" becomes "勘定科目が最新でないため申請できません。".
                    message = accEx.Message.Replace("登録", "申請");
                    break;
                case "008":
                    message = string.Format("申請日に会計期間外の日付が指定されています。");
                    break;
                case "011":
                    message = string.Format("勘定科目が指定されていません。");
                    break;
                case "012":
                    message = string.Format("部門が指定されていません。");
                    break;
                case "013":
                    message = string.Format("税区分が指定されていません。");
                    break;
                case "016":
                    message = string.Format("貸借金額が一致していません。");
                    break;
                case "018":
                    // Both ThrowError_018_1 and ThrowError_018_2 end with "以前の仕訳は登録できません。". This
                    // replacement turns that into "以前の申請はできません。", and the lock date stays in the
                    // text.
                    message = accEx.Message.Replace("仕訳は登録", "申請は");
                    break;
                case "020":
                    message = string.Format("登録権限のない勘定科目を指定されているため、申請できません。");
                    break;
                case "021":
                    message = string.Format("登録権限のない部門を指定されているため、申請できません。");
                    break;
                // Codes 019 and 022 put runtime values (the slip number or the Kmk code and name)
                // into their text, so the text is reused and only 登録 is swapped.
                case "019":
                case "022":
                    message = accEx.Message.Replace("登録", "申請");
                    break;
                // Codes 024 to 026 and 027 to 029 are the own side and the match side of the same
                // lookup failure. Each pair is mapped to identical text, so only the code still
                // shows which side failed.
                case "024":
                    message = string.Format("指定された自分科目が存在しないため、転送できません。");
                    break;
                case "025":
                    message = string.Format("指定された自分補助が存在しないため、転送できません。");
                    break;
                case "026":
                    message = string.Format("指定された自分部門が存在しないため、転送できません。");
                    break;
                case "027":
                    message = string.Format("指定された自分科目が存在しないため、転送できません。");
                    break;
                case "028":
                    message = string.Format("指定された自分補助が存在しないため、転送できません。");
                    break;
                case "029":
                    message = string.Format("指定された自分部門が存在しないため、転送できません。");
                    break;
                case "036":
                    message = string.Format("申請日に許可されていない日付が指定されているため、申請できません。");
                    break;
                // Unmapped codes propagate as-is, and the method throws the exception it received
                // rather than a new one.
                default:
                    throw accEx;
            }

            // Reached only by the mapped cases, each of which sets message.
            throw new AccBusinessException(message, errorCode, accEx);
        }

        #region 登録入力チェック
        /// <summary>
        /// Checks an InputSlip in a fixed order, and each failure throws at once: slip validity
        /// (001), no lines (002), too many lines (003), a line with no amount (004), an amount out
        /// of range (005) and, last, a missing required Kmk in masters (006). Because of this
        /// order, a slip with both too many lines and a zero-amount line reports only 003.
        /// </summary>
        private void Validate_Create_Internal(InputSlip inputSlip, JournalMasterData masters)
        {
            //伝票ヘッダと伝票明細のチェック
            if (!inputSlip.Validate(false))
            {
                // Code 001 is also the first case remapped by ThrowError_CreateFromExpenseReport.
                this.ThrowError_001_2();
            }

            if (inputSlip.DataList.Count == 0)
            {
                // 伝票 '{0} {1}' に伝票明細を指定してください。
                this.ThrowError_002(inputSlip);
            }

            //明細数のチェック チェック対象が伝票登録の場合と他では数が異なるため
            int maxMeisaiCount = GetMaxMeisaiCount(inputSlip.Header.InputModuleName);
            // The limit depends on the input module (see GetMaxMeisaiCount), so a slip from
            // ModuleNameSuitou_SDO with two lines already fails here.
            if (inputSlip.DataList.Count > maxMeisaiCount)
            {
                //伝票 '{0} {1}' の伝票明細が{2}件を超えているため、登録できません。
                this.ThrowError_003(inputSlip, maxMeisaiCount);
            }

            //金額のチェック
            int errorRow = 0;
            // errorRow and errorItem are captured by the Exists predicate below. After Exists
            // stops, they hold the 1-based position of the line that failed and the label of the
            // field that was out of range.
            string errorItem = string.Empty;
            // Exists visits the lines in order and stops at the first true. A line with both
            // DrMoney and CrMoney at 0 throws 004 from inside the predicate, so later lines are
            // never examined.
            if (inputSlip.DataList.Exists(inputSlipData =>
            {
                // The row is counted before any check, so the first line reports row 1.
                errorRow++;
                //金額が指定されていない仕訳が存在した場合はエラー
                if (inputSlipData.DrMoney == 0 && inputSlipData.CrMoney == 0)
                {
                    //伝票 '{0} {1}' の{2}行目に金額を指定してください。
                    this.ThrowError_004(inputSlip, errorRow);
                }
                // Bounds are inclusive: DrMoney and CrMoney may range from -9999999999 to
                // 99999999999. For example, a DrMoney of 100000000000 on the third line stops
                // Exists with errorRow 3 and errorItem 借方金額, which produces error 005.
                if (inputSlipData.DrMoney < -9999999999 || 99999999999 < inputSlipData.DrMoney)
                {
                    errorItem = "借方金額";
                    return true;
                }
                if (inputSlipData.CrMoney < -9999999999 || 99999999999 < inputSlipData.CrMoney)
                {
                    errorItem = "貸方金額";
                    return true;
                }
                // The tax amounts have one digit fewer than the amounts: -999999999 to 9999999999.
                // The fields are checked in a fixed order, so when several are out of range only
                // the first one (debit amount, credit amount, debit tax, credit tax, debit
                // auto-calculated tax, credit auto-calculated tax) is named.
                if (inputSlipData.DrTaxMoney < -999999999 || 9999999999 < inputSlipData.DrTaxMoney)
                {
                    errorItem = "借方消費税額";
                    return true;
                }
                if (inputSlipData.CrTaxMoney < -999999999 || 9999999999 < inputSlipData.CrTaxMoney)
                {
                    errorItem = "貸方消費税額";
                    return true;
                }
                if (inputSlipData.DrTaxOrgMoney < -999999999 || 9999999999 < inputSlipData.DrTaxOrgMoney)
                {
                    errorItem = "借方自動計算消費税額";
                    return true;
                }
                if (inputSlipData.CrTaxOrgMoney < -999999999 || 9999999999 < inputSlipData.CrTaxOrgMoney)
                {
                    errorItem = "貸方自動計算消費税額";
                    return true;
                }

                // The line passes, and Exists moves to the next one. If every line passes, no
                // error is raised.
                return false;
            }))
            {
                // 伝票 '{0} {1}' の{2}行目の{3}は、入力可能な金額桁数を超えています。
                this.ThrowError_005(inputSlip, errorRow, errorItem);
            }

            //T道J向けに消費税等科目チェック
            string errItem = this.ValidateNeedKmk(masters);
            // A non-empty result is the label of the first missing master entry, and it appears in
            // the 006 message.
            if (!string.IsNullOrEmpty(errItem))
            {
                this.ThrowError_006(errItem);
            }
        }

        /// <summary>
        /// Lines from ModuleNameSuitou_SDO are limited to one. Every other module uses the
        /// Meisai999 constant.
        /// </summary>
        private int GetMaxMeisaiCount(string inputModuleName)
        {
            if (inputModuleName == BCJournal.ModuleNameSuitou_SDO)
            {
                return 1;
            }
            else
            {
                return Meisai999;
            }
        }
        
        /// <summary>
        /// Returns the label of the first of KaribaraiKmk, KariukeKmk and ShokuchiKmk that is null,
        /// checked in that order. It returns an empty string when all three are present.
        /// ValidateUpdateTimeMasters reads the Id of all three, so a null here must be reported
        /// before that method runs.
        /// </summary>
        private string ValidateNeedKmk(JournalMasterData masters)
        {
            if (masters.KaribaraiKmk == null)
            {
                return "仮払消費税等";
            }

            if (masters.KariukeKmk == null)
            {
                return "仮受消費税等";
            }

            if (masters.ShokuchiKmk == null)
            {
                return "諸口";
            }

            return string.Empty;
        }
        #endregion

        #region エラー情報作成・スロー
        //指定した伝票に誤りがあります。
        private void ThrowError_001_2()
        {
            // The same code, 001, is remapped by ThrowError_CreateFromExpenseReport to a message
            // about application data.
            string message = string.Format("指定した伝票に誤りがあります。");
            string errorCode = "001";
            throw new AccBusinessException(message, errorCode);
        }

        // 伝票 '{0} {1}' に伝票明細を指定してください。
        private void ThrowError_002(InputSlip inputSlip)
        {
            // エラー。
            string message = string.Format("伝票 '{0} {1}' に伝票明細を指定してください。", inputSlip.Header.Date, inputSlip.Header.Number);
            string errorCode = "002";
            throw new AccBusinessException(message, errorCode);
        }
        //伝票 '{0} {1}' の伝票明細が{2}件を超えているため、登録できません。
        private void ThrowError_003(InputSlip inputSlip, int count)
        {
            // エラー。
            string message = string.Format("伝票 '{0} {1}' の伝票明細が{2}件を超えているため、登録できません。", inputSlip.Header.Date, inputSlip.Header.Number, count);
            string errorCode = "003";
            throw new AccBusinessException(message, errorCode);
        }

        // 伝票 '{0} {1}' の{2}行目に金額を指定してください。
        private void ThrowError_004(InputSlip inputSlip, int errorRow)
        {
            // エラー。
            string message = string.Format("伝票 '{0} {1}' の{2}行目に金額を指定してください。", inputSlip.Header.Date, inputSlip.Header.Number, errorRow);
            string errorCode = "004";
            throw new AccBusinessException(message, errorCode);
        }
        // 伝票 '{0} {1}' の{2}行目の{3}は、入力可能な金額桁数を超えています。
        private void ThrowError_005(InputSlip inputSlip, int errorRow, string errorItem)
        {
            // エラー。
            string message = string.Format("伝票 '{0} {1}' の{2}行目の{3}は、入力可能な金額桁数を超えています。", inputSlip.Header.Date, inputSlip.Header.Number, errorRow, errorItem);
            string errorCode = "005";
            throw new AccBusinessException(message, errorCode);
        }

        //勘定科目属性 '{0}' を持つ勘定科目属性が存在しません。
        private void ThrowError_006(string errItem)
        {
            // エラー。
            string errorCode = "006";
            // errItem is the label returned by ValidateNeedKmk, for example 仮受消費税等.
            throw new AccBusinessException(string.Format("勘定科目属性 '{0}' を持つ勘定科目属性が存在しません。", errItem), errorCode);
        }
        #endregion

        #region ロジック
        /// <summary>
        /// Validate_CreateCoreのロジック処理
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="masters"></param>
        /// <param name="jSessionId"></param>
        private void Validate_CreateCore(Journal journal, JournalMasterData masters, string jSessionId)
        {
            //伝票番号が既に使用されているかチェック
            if (this.ExistJournalNumber(journal, masters, jSessionId))
            {
                //指定した伝票番号は既に使用しているため、登録できません。
                ThrowError_019(journal.JournalHeader.Number);
            }

            //入力者ユーザを取得
            if (masters.InputUser == null)
            {
                //指定された領域ユーザーが存在しません。
                ThrowError_031();
            }

            //補助科目が存在する勘定科目をチェック
            if (this.ExistsKmkCombinationHojo(journal, jSessionId))
            {
                //最新情報に更新し、設定画面を確認してください。
                ThrowError_217();
            }

            //貸借区分毎に金額の集計を行い金額の整合性をチェック
            decimal drTotal = 0;
            // Each side's total is the sum of Money plus TaxMoney over its lines. For example, a
            // debit line of 1000 + 100 and a credit line of 1100 + 0 give 1100 on both sides and
            // pass.
            decimal crTotal = 0;
            // ValidateJournalData runs for every line before it is added to a total, so a
            // line-level error (011 to 030) is raised before an imbalance (016) can be. A line
            // whose DrCrMode is neither Dr nor Cr is validated but counted in neither total.
            journal.JournalDataList.ForEach(data =>
            {
                //仕訳明細のチェック
                this.ValidateJournalData(journal, masters, data);
                if (data.DrCrMode == DrCrMode.Dr)
                {
                    drTotal += data.Money + data.TaxMoney;
                }
                else if (data.DrCrMode == DrCrMode.Cr)
                {
                    crTotal += data.Money + data.TaxMoney;
                }
            });


            // Exact decimal comparison is used, so totals of 1100 and 1100.01 fail.
            if (drTotal != crTotal)
            {
                // 借方金額と貸方金額が一致していません。
                this.ThrowError_016(journal);
            }
        }
        
        #endregion
            #region 更新日付チェック
        /// <summary>
        /// 更新日の整合性のチェック
        /// </summary>
        /// <param name="masters"></param>
        private void ValidateUpdateTimeMasters(JournalMasterData masters, string jSessionId, string appId)
        {
            #region 検索して取得
            // Builds the distinct Kmk and Hojo ids whose UpdateTime will be read back, so that
            // every cached master the journal uses is compared against the database in a single
            // query.
            List<int> kmkIds = new List<int>();
            // The three tax-related Kmk entries are added on top of KmkDict keys and are
            // dereferenced without a null check, so they must be non-null here (compare
            // ValidateNeedKmk). Duplicates with KmkDict keys are removed by Distinct later.
            kmkIds.AddRange(masters.KmkDict.Keys.ToList());
            //消費税等科目を追加
            kmkIds.Add(masters.KariukeKmk.Id);
            kmkIds.Add(masters.KaribaraiKmk.Id);
            kmkIds.Add(masters.ShokuchiKmk.Id);

            List<int> hojoIds = new List<int>();
            hojoIds.AddRange(masters.HojoIdCombinationList.Select(h => h.Id));

            //マスターを纏めて取得するために英数記号により文字列に結合し最終的には英数記号を属性とした IN句にする
            string kmkIdsCWhere = string.Format(" Id IN ({0}) ", string.Join(",", kmkIds.Distinct().ToArray()));
            // The ids are integers joined with commas, for example " Id IN (10,20,30) ". The Kmk
            // list always holds at least the three ids added above, so its IN list is never empty.
            // The Hojo list can be empty, which is why its SELECT is added only when there are
            // ids.
            string hojoIdsCWhere = string.Format(" Id IN ({0}) ", string.Join(",", hojoIds.Distinct().ToArray()));

            #region SDODataVersion
            //会社基本情報に取得するカラムが異なるので外だしする
            string yearsOpeningKingakuColumn = string.Empty;
            // Every branch of the UNION ALL must return four columns. When Comp.DataVersion
            // compares at or above "2.1", the real SDODataVersion column is selected; otherwise a
            // NULL placeholder keeps the column count equal.
            if (PcaBaseFrameworkVersion.Compare(masters.Comp.DataVersion, "2.1") >= 0)
            {
                yearsOpeningKingakuColumn = " , SDODataVersion ";
            }
            else
            {
                yearsOpeningKingakuColumn = ", NULL AS SDODataVersion ";
            }
            #endregion

            //科目・部門・補助科目の結果セットを纏めて取得する
            StringBuilder sql = new StringBuilder();

            //会社基本情報
            sql.AppendFormat(" SELECT '{0}' AS MasterName, Id, UpdateTime {1} FROM {0} ", "Comp", yearsOpeningKingakuColumn);

            // The Comp SELECT has no WHERE, so every Comp row is returned. The AreaUser SELECT is
            // limited to the input user by the @AreaUserId parameter.
            sql.Append(" UNION ALL ");
            //領域ユーザー情報
            sql.AppendFormat(" SELECT '{0}' AS MasterName, Id, UpdateTime, NULL AS SDODataVersion FROM {0} WHERE Id = @AreaUserId ", "Common_App_AreaUser");

            sql.Append(" UNION ALL ");
            //勘定科目情報
            sql.AppendFormat(" SELECT '{0}' AS MasterName, Id, UpdateTime, NULL AS SDODataVersion FROM {0} WHERE {1} ", "Kmk", kmkIdsCWhere);

            // Skipping this branch when there are no Hojo ids avoids an empty "IN ()" list. The
            // expected row count below then adds zero for Hojo.
            if (hojoIds.Count > 0)
            {
                sql.Append(" UNION ALL ");
                //補助科目情報
                sql.AppendFormat(" SELECT '{0}' AS MasterName, Id, UpdateTime, NULL AS SDODataVersion FROM {0} WHERE {1} ", "Hojo", hojoIdsCWhere);
            }
            #endregion

            #region 一時的に使用する変数で定義した分のパラメータをセット
            // Only @AreaUserId is passed as a parameter, and it requires masters.InputUser to be
            // non-null; Validate_CreateCore raises 031 when it is null.
            ServletParameterCollection ret = new ServletParameterCollection() { };

            ret.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@AreaUserId", masters.InputUser.Id));
            #endregion

            #region Servlet実行
            RecordCollection result;
            // The executer is disposed by the using block once ExecuteCore has produced the record
            // collection.
            using (ServletExecuter executer = PcaServlet.Instance.Execute(ExecuteTargetSpecify.SqlExecuteService, jSessionId, sql.ToString(), ret))
            {
                result = ExecuteCore(executer);
            }
            #endregion

            #region チェック
            // A null result is treated as a hard failure before any row is read.
            if (result == null)
            {
                throw new PcaBusinessException("結果セットが取得できなかった。");
            }

            List<UpdateTimeEntity> dbDates = new List<UpdateTimeEntity>();
            foreach (var item in result)
            {
                UpdateTimeEntity entity = new UpdateTimeEntity();

                // Each row is converted into an UpdateTimeEntity keyed by MasterName and Id, so
                // the comparison loop below can find the matching cached master.
                entity.Id = (int)item["Id"];

                entity.MasterName = (string)item["MasterName"];
                entity.UpdateTime = (DateTime)item["UpdateTime"];
                #region SDODataVersion
                if (entity.MasterName == "Comp")
                {
                    // The Comp row also carries SDODataVersion, which is checked against the
                    // cached Comp.DataVersion for appId as the rows are read, before the count
                    // check.
                    BCComp.CheckSDODataVersion((string)item["SDODataVersion", string.Empty, false], masters.Comp.DataVersion, appId);
                }
                #endregion

                dbDates.Add(entity);
            }

            //取得したレコード件数
            int DbCount = 1 + 1 + kmkIds.Distinct().Count() + hojoIds.Distinct().Count();

            // The expected count is 1 Comp row + 1 AreaUser row + distinct Kmk ids + distinct Hojo
            // ids. For example, KmkDict keys {10, 20} plus tax Kmk ids 30, 40 and 10 give 4 Kmk
            // ids; with one Hojo id the total is 1 + 1 + 4 + 1 = 7. A master row that has been
            // deleted, or a Comp table with more than one row, makes the counts differ.
            if (dbDates.Count != DbCount)
            {
                //更新日付の取得件数に間違いがあります。
                throw new PcaException("更新日付時間の取得件数に間違いがあります。");
            }

            // Each row is compared with its cached counterpart. The first master whose UpdateTime
            // differs throws 007 and names the master type, so later rows are not checked.
            dbDates.ForEach(entity =>
            {
                if (entity.MasterName == "Comp")
                {
                    this.ValidateUpdateTimeCore(entity.UpdateTime, masters.Comp.UpdateTime, "会社基本情報");//会社基本情報
                }
                else if (entity.MasterName == "Common_App_AreaUser")
                {
                    this.ValidateUpdateTimeCore(entity.UpdateTime, masters.InputUser.UpdateTime, "領域ユーザー");//領域ユーザー情報
                }
                else if (entity.MasterName == "Kmk")
                {
                    // The row Id is looked up with the KmkDict indexer.
                    Kmk kmk = masters.KmkDict[entity.Id];
                    //勘定科目情報
                    this.ValidateUpdateTimeCore(entity.UpdateTime, kmk.UpdateTime, "勘定科目");
                }
                else if (entity.MasterName == "Hojo")
                {
                    //補助科目情報
                    HojoIdCombination hojo = masters.HojoIdCombinationList.Single(h => h.Id == entity.Id);
                    // Single requires exactly one cached Hojo entry with this Id.
                    this.ValidateUpdateTimeCore(entity.UpdateTime, hojo.UpdateTime, "補助科目");
                }
                else
                {
                    //想定外のテーブルデータを取得。
                    throw new PcaException("想定外のテーブルデータを取得しています。");
                }
            });
            #endregion
        }

        /// <summary>
        /// 2つのDatetimeが誤差1秒未満かをチェック
        /// </summary>
        /// <param name="serverTime">サーバー時間</param>
        /// <param name="localTime">ローカル時間</param>
        /// <param name="errorItemName">エラー時に表示するアイテム名="勘定科目"</param>
        private void ValidateUpdateTimeCore(DateTime serverTime, DateTime localTime, string errorItemName)
        {
            // serverTime is the database value and localTime the cached one. Any difference
            // outside IsEqualsWithinMargin raises 007 with errorItemName in the message.
            if (!serverTime.IsEqualsWithinMargin(localTime))
            {
                this.ThrowError_007(errorItemName);
            }
        }
        #endregion


        /// <summary>
        /// Returns true only for ModuleNameSuitou_SDO journals whose first two lines both use a tax
        /// class with a non-zero Rate; ThrowError_014 describes that case. Lines [0] and [1] are
        /// read as the debit line and the credit line, so such a journal needs at least two lines
        /// and tax classes present in TaxClassList.
        /// </summary>
        private bool ContainsDrCrTaxRate(Journal journal, JournalMasterData masters)
        {
            //チェック対象が出納帳入力(スマートデバイスオプション)出ない場合はチェックをしない
            //伝票登録ではこのチェックは不要
            if (journal.JournalHeader.InputModuleName != BCJournal.ModuleNameSuitou_SDO)
            {
                return false;
            }

            // Indexing assumes the debit line comes first and the credit line second.
            JournalData drData = journal.JournalDataList[0];
            JournalData crData = journal.JournalDataList[1];

            TaxClass drTax = masters.TaxClassList.Find(t => t.Id == drData.TaxClassId);
            TaxClass crTax = masters.TaxClassList.Find(t => t.Id == crData.TaxClassId);

            // One rate of zero is enough to return false. For example, rates 10 and 0 pass, while
            // 10 and 8 return true.
            if (drTax.Rate != 0 && crTax.Rate != 0)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// An approval user id of 0 means not set. The method returns true as soon as any of the
        /// four slots is non-zero.
        /// </summary>
        private bool InputApprovalUser(JournalHeader header)
        {
            return header.ApprovalAreaUserId1 != 0 ||
                header.ApprovalAreaUserId2 != 0 ||
                header.ApprovalAreaUserId3 != 0 ||
                header.ApprovalAreaUserId4 != 0;
        }

        #region 仕訳明細チェック

        /// <summary>
        /// 仕訳明細チェック
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="masters"></param>
        /// <param name="data"></param>
        private void ValidateJournalData(Journal journal, JournalMasterData masters, JournalData data)
        {
            #region 科目、部門、補助科目、税区分の未設定チェック
            // The not-set checks run in the order Kmk (011), Bu (012), tax (013). A line missing
            // both Kmk and Bu therefore reports only 011.
            if (this.IsKmkNotSettingData(data))
            {
                this.ThrowError_011(journal, data);
            }
            if (this.IsBuNotSettingData(journal, data))
            {
                this.ThrowError_012(journal, data);
            }
            if (this.IsTaxNotSettingData(journal, data))
            {
                this.ThrowError_013(journal, data);
            }
            #endregion

            // A line with TaxCalcMode.No must carry TaxMoney of exactly 0.
            if (data.TaxCalcMode == TaxCalcMode.No && data.TaxMoney != 0)
            {
                this.ThrowError_015();
            }

            // The inclusive range is -99999999999 to 999999999999, one digit wider than the
            // InputSlip amount range checked in Validate_Create_Internal.
            if (data.NonVanishMoney < -99999999999 || 999999999999 < data.NonVanishMoney)
            {
                this.ThrowError_017();
            }

            #region 借方貸方の科目、部門、補助科目、税区分チェック
            // The line's own ids are checked with the line's side and its Match ids with the
            // opposite side. On a debit line, a missing own Kmk raises 024 and a missing match Kmk
            // raises 027; on a credit line the codes are swapped. Tax classes are checked without
            // regard to side.
            if (data.DrCrMode == DrCrMode.Dr)
            {
                this.ValidateKmk(masters, data.KmkId, DrCrMode.Dr);
                this.ValidateKmk(masters, data.MatchKmkId, DrCrMode.Cr);

                this.ValidateBu(masters, data.BuId, DrCrMode.Dr);
                this.ValidateBu(masters, data.MatchBuId, DrCrMode.Cr);

                this.ValidateHojo(masters, data, data.HojoId, data.KmkId, DrCrMode.Dr);
                this.ValidateHojo(masters, data, data.MatchHojoId, data.MatchKmkId, DrCrMode.Cr);

                this.ValidateTaxClass(masters, data.TaxClassId);
                this.ValidateTaxClass(masters, data.MatchTaxClassId);
            }
            else if (data.DrCrMode == DrCrMode.Cr)
            {
                this.ValidateKmk(masters, data.KmkId, DrCrMode.Cr);
                this.ValidateKmk(masters, data.MatchKmkId, DrCrMode.Dr);

                this.ValidateBu(masters, data.BuId, DrCrMode.Cr);
                this.ValidateBu(masters, data.MatchBuId, DrCrMode.Dr);

                this.ValidateHojo(masters, data, data.HojoId, data.KmkId, DrCrMode.Cr);
                this.ValidateHojo(masters, data, data.MatchHojoId, data.MatchKmkId, DrCrMode.Dr);

                this.ValidateTaxClass(masters, data.TaxClassId);
                this.ValidateTaxClass(masters, data.MatchTaxClassId);
            }
            #endregion
        }
        /// <summary>
        /// 仕訳明細の科目系の項目をチェックする
        /// </summary>
        /// <param name="data"></param>
        private bool IsKmkNotSettingData(JournalData data)
        {
            // A Bu or Hojo id with no Kmk on the same side counts as Kmk not set. For example,
            // KmkId 0 with BuId 3 returns true.
            if ((data.KmkId == 0 && (data.HojoId != 0 || data.BuId != 0))
                || (data.MatchKmkId == 0 && (data.MatchHojoId != 0 || data.MatchBuId != 0)))
            {
                return true;
            }

            // Any money or tax on the line requires the own Kmk. For example, Money 500 with KmkId
            // 0 returns true.
            if (data.Money != 0 || data.TaxMoney != 0)
            {
                if (data.KmkId == 0)
                {
                    return true;
                }
            }

            // Match-side tax requires the match Kmk.
            if (data.MatchTaxMoney != 0 && data.MatchKmkId == 0)
            {
                return true;
            }

            // 諸口は相手科目があるかの判定
            if ((data.KmkId == 0 && data.MatchKmkId != 0)
                 || (data.KmkId != 0 && data.MatchKmkId == 0))
            {
                // Kmk and MatchKmkId must be both set or both zero. For example, KmkId 5 with
                // MatchKmkId 0 returns true, while 0 and 0 with no money reaches false.
                return true;
            }
            return false;
        }
        /// <summary>
        /// 過渡期で要求からいただいたチェック
        /// 部門のチェック
        /// </summary>
        /// <param name="journal"></param>
        /// <param name="data"></param>
        private bool IsBuNotSettingData(Journal journal, JournalData data)
        {
            // 諸口で相手科目がある仕訳は特別処理のため例外とする
            if (data.KmkId != 0 && data.BuId == 0)
            {
                // A set Kmk always requires a Bu on the same side.
                return true;
            }
            // A set match Kmk requires MatchBuId unless the journal reports this line (by header
            // id, side and line number) as a special Shokuchi line.
            if (data.MatchKmkId != 0
                && data.MatchBuId == 0
                && !journal.IsSpecialShokuchi(data.JournalHeaderId, data.DrCrMode, data.LineNumber))
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Same shape as IsBuNotSettingData, applied to the tax class. The own side always needs
        /// TaxClassId when KmkId is set, and the match side is exempt only for special Shokuchi
        /// lines.
        /// </summary>
        private bool IsTaxNotSettingData(Journal journal, JournalData data)
        {
            if (data.KmkId != 0 && data.TaxClassId == 0)
            {
                return true;
            }
            if (data.MatchKmkId != 0
                && data.MatchTaxClassId == 0
                && !journal.IsSpecialShokuchi(data.JournalHeaderId, data.DrCrMode, data.LineNumber))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region 各項目の存在チェック処理

        /// <summary>
        /// 勘定科目の整合性チェック
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="kmkId"></param>
        private void ValidateKmk(JournalMasterData masters, int kmkId, DrCrMode drcr)
        {
            //勘定科目が未設定は妥当とする
            if (kmkId == 0)
            {
                // Zero means not set. Whether it is allowed is decided earlier by
                // IsKmkNotSettingData, so here it simply passes.
                return;
            }

            Kmk kmk;
            // A missing id throws 024 for the debit side or 027 for the credit side.
            if (!masters.KmkDict.TryGetValue(kmkId, out kmk))
            {
                //'{0} は存在しません。
                if (drcr == DrCrMode.Dr)
                {
                    this.ThrowError_024();
                }
                else if (drcr == DrCrMode.Cr)
                {
                    this.ThrowError_027();
                }

            }

            // Kmk entries with a MasterLockType other than Free cannot be posted (020). A Kmk that
            // is found and not locked must also have UseMode set, or 022 names its Code and Name.
            if (kmk.MasterLockType != MasterLockType.Free)
            {
                this.ThrowError_020();
            }
            if (!kmk.UseMode)
            {
                this.ThrowError_022(kmk);
            }
        }

        /// <summary>
        /// 部門の整合性チェック
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="buId"></param>
        private void ValidateBu(JournalMasterData masters, int buId, DrCrMode drcr)
        {
            //部門が未設定は妥当とする
            if (buId == 0)
            {
                return;
            }

            Bu bu;
            // A missing id throws 026 for the debit side or 029 for the credit side. A Bu that is
            // found must have MasterLockType Free, or 021 is raised.
            if (!masters.BuDict.TryGetValue(buId, out bu))
            {
                //'{0} は存在しません。
                if (drcr == DrCrMode.Dr)
                {
                    this.ThrowError_026();
                }
                else if (drcr == DrCrMode.Cr)
                {
                    this.ThrowError_029();
                }
            }

            // Unlike ValidateKmk, no usage flag is checked for Bu.
            if (bu.MasterLockType != MasterLockType.Free)
            {
                this.ThrowError_021();
            }
        }

        /// <summary>
        /// Checks that a Hojo id exists in HojoIdCombinationList and belongs to the Kmk given for
        /// the same side. A missing id throws 025 for the debit side or 028 for the credit side.
        /// </summary>
        private void ValidateHojo(JournalMasterData masters, JournalData data, int hojoId, int kmkId, DrCrMode drcr)
        {
            //補助科目が未設定場合は妥当とする
            if (hojoId == 0)
            {
                return;
            }

            // Find returns the first entry with this Id, or null when there is none.
            HojoIdCombination hojo = masters.HojoIdCombinationList.Find(h => h.Id == hojoId);

            if (hojo == null)
            {
                //'{0} は存在しません。
                if (drcr == DrCrMode.Dr)
                {
                    this.ThrowError_025();
                }
                else if (drcr == DrCrMode.Cr)
                {
                    this.ThrowError_028();
                }
            }

            // The combination must match. For example, Hojo 7 recorded under Kmk 10, used on a
            // line whose Kmk is 11, raises 023.
            if (hojo.KmkId != kmkId)
            {
                this.ThrowError_023();
            }
        }

        /// <summary>
        /// Only checks existence in TaxClassList and raises 030 for an unknown id. Zero passes here
        /// because IsTaxNotSettingData already decides when a tax class is required.
        /// </summary>
        private void ValidateTaxClass(JournalMasterData masters, int taxId)
        {
            //税区分が未設定場合は妥当とする
            if (taxId == 0)
            {
                return;
            }
            if (!masters.TaxClassList.Exists(t => t.Id == taxId))
            {
                //指定された値が存在しない
                this.ThrowError_030();
            }

        }
        #endregion

        #region 参照渡整合性制約の対処
        /// <summary>
        /// Maps a foreign-key constraint name from a failed write to a business error code. The
        /// comparison ignores case under the current culture. The own and match columns share one
        /// code, and each matching branch throws, so the first match ends the method.
        /// </summary>
        private void ThrowError_ReferenceConstraint(string constraintName)
        {
            // Both tax-class columns map to 030, the same code ValidateTaxClass raises.
            if ("FK_JournalData_TaxClassId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase)
                  || "FK_JournalData_MatchTaxClassId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない
                this.ThrowError_030();
            }
            if ("FK_JournalHeader_InputAreaUserId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない
                this.ThrowError_031();
            }
            if ("FK_JournalData_TaxKmkId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase)
                || "FK_JournalData_MatchTaxKmkId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない。税区分対応消費税科目
                this.ThrowError_032();
            }
            if ("FK_JournalData_KmkId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase)
                || "FK_JournalData_MatchKmkId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない。科目
                this.ThrowError_033();
            }
            if ("FK_JournalData_HojoId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase)
                || "FK_JournalData_MatchHojoId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない。補助科目
                this.ThrowError_034();
            }
            if ("FK_JournalData_BuId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase)
                || "FK_JournalData_MatchBuId".Equals(constraintName, StringComparison.CurrentCultureIgnoreCase))
            {
                //指定された値が存在しない。部門
                this.ThrowError_035();
            }

            // Any constraint name not listed above ends up here, so the method never returns
            // normally.
            throw new PcaException("想定外の参照整合性制約エラーです。");
        }
        #endregion
        #region エラー情報作成・スロー

        // 更新日付が最新でない
        private void ThrowError_007(string errorItemName)
        {
            // errorItemName, for example 勘定科目, comes from ValidateUpdateTimeMasters. The text
            // contains 登録, which ThrowError_CreateFromExpenseReport replaces with 申請.
            string errorCode = "007";
            throw new AccBusinessException(string.Format("{0}が最新でないため登録できません。{1}最新の状態に更新後に再度実行してください。", errorItemName, Environment.NewLine), errorCode);
        }

        //伝票 '{0} {1}' は 会計期間外の日付が指定されています。
        private void ThrowError_008(Journal journal)
        {
            // エラー。
            string message = string.Format("伝票 '{0} {1}' は 会計期間外の日付が指定されています。", journal.JournalHeader.Date, journal.JournalHeader.Number);
            // Code 008 is remapped by ThrowError_CreateFromExpenseReport to a fixed message that
            // drops the slip date and number.
            string errorCode = "008";
            throw new AccBusinessException(message, errorCode);
        }
        //登録時に削除ユーザーIDを指定できません
        private void ThrowError_009()
        {
            string message = string.Format("登録時に削除ユーザーIDを指定できません。");
            string errorCode = "009";
            throw new AccBusinessException(message, errorCode);
        }
        //登録時に承認ユーザーIDを指定できません
        private void ThrowError_010()
        {
            string message = string.Format("登録時に承認ユーザーIDを指定できません。");
            string errorCode = "010";
            throw new AccBusinessException(message, errorCode);
        }
        //伝票 '{0} {1}' の{2}行目に [勘定科目] を指定してください。
        private void ThrowError_011(Journal journal, JournalData kmkNotSettingData)
        {
            // LineNumber comes from the JournalData itself rather than from its position in the
            // list.
            string message = string.Format("伝票 '{0} {1}' の{2}行目に [勘定科目] を指定してください。", journal.JournalHeader.Date, journal.JournalHeader.Number, kmkNotSettingData.LineNumber);
            string errorCode = "011";
            throw new AccBusinessException(message, errorCode);
        }
        //伝票 '{0} {1}' の{2}行目に [部門] を指定してください。
        private void ThrowError_012(Journal journal, JournalData buNotSettingData)
        {
            string message = string.Format("伝票 '{0} {1}' の{2}行目に [部門] を指定してください。", journal.JournalHeader.Date, journal.JournalHeader.Number, buNotSettingData.LineNumber);
            string errorCode = "012";
            throw new AccBusinessException(message, errorCode);
        }
        private void ThrowError_013(Journal journal, JournalData taxNotSettingData)
        {
            string message = string.Format("伝票 '{0} {1}' の{2}行目に [税区分] を指定してください。", journal.JournalHeader.Date, journal.JournalHeader.Number, taxNotSettingData.LineNumber);
            string errorCode = "013";
            throw new AccBusinessException(message, errorCode);
        }
        private void ThrowError_014()
        {
            // This is the error for the case ContainsDrCrTaxRate detects.
            string message = string.Format("出納帳入力からの登録では、貸借両方に税率が0でない税区分を指定できません。");
            string errorCode = "014";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳明細の税計算モードに [税計算しない] が設定されています。消費税額は指定できません。
        private void ThrowError_015()
        {
            string message = string.Format("仕訳明細の税計算モードに [税計算しない] が設定されています。{0}消費税額は指定できません。", Environment.NewLine);
            string errorCode = "015";
            throw new AccBusinessException(message, errorCode);
        }
        //伝票 '{0} {1}' は貸借金額が一致していません。
        private void ThrowError_016(Journal journal)
        {
            string message = string.Format("伝票 '{0} {1}' は貸借金額が一致していません。", journal.JournalHeader.Date, journal.JournalHeader.Number);
            string errorCode = "016";
            throw new AccBusinessException(message, errorCode);
        }
        // 登録可能な金額の上限値を超えています。
        private void ThrowError_017()
        {
            string message = string.Format("登録可能な金額の上限値を超えているため登録できません。");
            string errorCode = "017";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳締切日 '{0}' 以前の仕訳は登録できません。

        private void ThrowError_018_1(JournalMasterData masters)
        {
            // This variant shows only the lock date.
            string message = string.Format("仕訳締切日 '{0}' 以前の仕訳は登録できません。", masters.Comp.JournalLockDate);
            string errorCode = "018";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳締切日付が設定されています。{仕訳締切日付の次行} '{0} {1}' 以前の仕訳は登録できません。
        private void ThrowError_018_2(JournalMasterData masters)
        {
            // This variant adds the lock journal class after a line break. Placeholder {1} is the
            // newline and {2} the class text. Both variants use code 018, so
            // ThrowError_CreateFromExpenseReport treats them alike.
            string message = string.Format("仕訳締切日付が設定されています。{1}'{0} {2}' 以前の仕訳は登録できません。"
                , masters.Comp.JournalLockDate, Environment.NewLine, masters.Comp.JournalLockJournalClass.ToStringExLongText()
                );
            string errorCode = "018";
            throw new AccBusinessException(message, errorCode);
        }
        // 重複伝票番号は [許可しない] に設定されています。{重複伝票番号の次行}伝票番号 '{0}' は既に使用されているため、登録できません。
        private void ThrowError_019(int number)
        {
            // number is the slip number found by ExistJournalNumber in Validate_CreateCore.
            string message = string.Format("重複伝票番号は [許可しない] に設定されています。{1}伝票番号 '{0}' は既に使用されているため、登録できません。", number, Environment.NewLine);
            string errorCode = "019";
            throw new AccBusinessException(message, errorCode);
        }
        //登録権限のない勘定科目を指定されているため、登録できません。
        private void ThrowError_020()
        {
            string message = string.Format("伝票に登録権限のない勘定科目を指定されているため、登録できません。");

            string errorCode = "020";
            throw new AccBusinessException(message, errorCode);
        }
        //登録権限のない部門を指定されているため、登録できません。
        private void ThrowError_021()
        {
            string message = string.Format("伝票に登録権限のない部門を指定されているため、登録できません。");

            string errorCode = "021";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳で指定された勘定科目 '{0} {1}' の使用区分は [使用しない] に設定されているため、登録できません。
        private void ThrowError_022(Kmk kmk)
        {
            string message = string.Format("仕訳で指定された勘定科目 '{0} {1}' の使用区分は [使用しない] に設定されているため、登録できません。", kmk.Code, kmk.Name);

            string errorCode = "022";
            throw new AccBusinessException(message, errorCode);
        }
        //勘定科目と補助科目の組み合わせが不正なため、登録できません
        private void ThrowError_023()
        {
            string message = string.Format("勘定科目と補助科目の組み合わせが不正なため、登録できません");

            string errorCode = "023";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳に指定された勘定科目は存在しないため、登録できません。
        private void ThrowError_024()
        {
            string message = string.Format("仕訳に指定された勘定科目は存在しないため、登録できません。");

            string errorCode = "024";
            throw new AccBusinessException(message, errorCode);
        }
        // 仕訳に指定された補助科目は存在しないため、登録できません。
        private void ThrowError_025()
        {
            string message = string.Format("仕訳に指定された補助科目は存在しないため、登録できません。");

            string errorCode = "025";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳に指定された部門は存在しないため、登録できません。
        private void ThrowError_026()
        {
            string message = string.Format("仕訳に指定された部門は存在しないため、登録できません。");

            string errorCode = "026";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳に指定された相手勘定科目は存在しないため、登録できません。
        private void ThrowError_027()
        {
            // The text is the same as 024, so only the code marks the credit side.
            string message = string.Format("仕訳に指定された勘定科目は存在しないため、登録できません。");

            string errorCode = "027";
            throw new AccBusinessException(message, errorCode);
        }
        // 仕訳に指定された相手補助科目は存在しないため、登録できません。
        private void ThrowError_028()
        {
            string message = string.Format("仕訳に指定された補助科目は存在しないため、登録できません。");

            string errorCode = "028";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳に指定された相手部門は存在しないため、登録できません。
        private void ThrowError_029()
        {
            string message = string.Format("仕訳に指定された部門は存在しないため、登録できません。");

            string errorCode = "029";
            throw new AccBusinessException(message, errorCode);
        }
        //仕訳に指定された税区分は存在しないため、登録できません。
        private void ThrowError_030()
        {
            string message = string.Format("仕訳に指定された税区分は存在しないため、登録できません。");

            string errorCode = "030";
            throw new AccBusinessException(message, errorCode);
        }
        //指定された領域ユーザーが存在しません。
        private void ThrowError_031()
        {
            string message = string.Format("指定された領域ユーザーが存在しません。{0}ログオン可能な領域か確認してください。", Environment.NewLine);
            string errorCode = "031";
            throw new AccBusinessException(message, errorCode);
        }
        // カスタムメッセージ 指定された税区分対応消費税科目 は存在しません
        private void ThrowError_032()
        {
            string message = string.Format("税区分対応消費税科目が存在しません。");
            string errorCode = "032";
            throw new AccBusinessException(message, errorCode);
        }
        // カスタムメッセージ 指定された科目 は存在しません
        private void ThrowError_033()
        {
            // Codes 033 to 035 come from foreign-key failures via ThrowError_ReferenceConstraint,
            // not from the ValidateKmk/ValidateBu/ValidateHojo lookups, and are not remapped for
            // applications.
            string message = string.Format("仕訳に指定された勘定科目は存在しないため、登録できません。");
            string errorCode = "033";
            throw new AccBusinessException(message, errorCode);
        }
        // カスタムメッセージ 指定された補助科目 は存在しません
        private void ThrowError_034()
        {
            string message = string.Format("仕訳に指定された補助科目は存在しないため、登録できません。");
            string errorCode = "034";
            throw new AccBusinessException(message, errorCode);
        }
        // カスタムメッセージ 指定された部門 は存在しません
        private void ThrowError_035()
        {
            string message = string.Format("仕訳に指定された部門は存在しないため、登録できません。");
            string errorCode = "035";
            throw new AccBusinessException(message, errorCode);
        }

        //設定されている勘定科目に補助科目が存在します。補助科目が存在する勘定科目は使用できません。最新情報に更新し、設定画面を確認してください。
        private void ThrowError_217()
        {
            // The {0} placeholder is used twice, so the message has two line breaks.
            string message = string.Format("設定されている勘定科目に補助科目が存在します。{0}補助科目が存在する勘定科目は使用できません。{0}最新情報に更新し、設定画面を確認してください。", Environment.NewLine);
            string errorCode = "217";
            throw new AccBusinessException(message, errorCode);
        }
        /// <summary>
        /// The date is shown with IntDate's own string form.
        /// </summary>
        private void ThrowError_036(IntDate journalDate)
        {
            // エラー。
            string message = string.Format("伝票日付 '{0}' の入力は許可されていないため、登録できません。", journalDate);
            string errorCode = "036";
            throw new AccBusinessException(message, errorCode);
        }
        #endregion
    }
}
