/*
 * Turns either a JournalBookEntry or an ExpenseReportHeader into an InputSlip, registers it as a
 * journal through Create_Internal, and writes the new journal's number, ids and state back onto
 * the caller's object. Each public entry point follows the same order: build a
 * PcaSecurityScopeTarget from the account, open child SqliteScopes and a PcaSecurityScope, load
 * only the master rows it needs into a JournalMasterData, validate, convert, then create. That
 * JournalMasterData is shared by conversion, tax calculation and creation, so its loader must fill
 * every dictionary and list those later steps read. Create_Internal runs the write inside a
 * PcaServlet transaction keyed by the security scope's JSessionId, committing on success and
 * rolling back on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PCA.CloudLib;
using System.Data;

namespace AccLib
{
    public partial class BCJournal
    {
        private const int Meisai1 = 1;

        private const int Meisai999 = 999;

        public const string A210 = "A210";

        public const string A250 = "A250";

        public const string ModuleNameSuitou_SDO = "出納帳入力(スマートデバイスオプション)";

        public const string ModuleNameExpenseReport_SDO = "出張旅費精算(スマートデバイスオプション)";

        public const string LockName_Journal = "Journal";

        public const string JournalNumberName = "月別自動付番カウンタ";

        /// <summary>
        /// Maps account.CurrentAppId to the app id placed in the PcaSecurityScopeTarget. An app id
        /// not in this map makes the indexer throw KeyNotFoundException before any scope is opened.
        /// </summary>
        public static readonly Dictionary<string, string> AppIdForCertDict = new Dictionary<string, string> { { "Acc10", "Acc10SDO" } };

        public static readonly Dictionary<string, string> UnitIdDict = new Dictionary<string, string> { { "Acc10", "Acc10Unit" } };

        private const int FetchCount = 200;

        private static int s_DemoMaxHeaderId;

        private static int s_DemoMaxNumber;

        private static int s_DemoMaxDataId;

        private static int s_Month;

        /// <summary>
        /// Posts one JournalBookEntry as a one-line journal and returns the same entry object,
        /// updated in place with the created header's Number, Id and State, the line's debit and
        /// credit ids, and ExistCloud set to true. An AccBusinessException from creation is handed
        /// to ThrowError_CreateFromTyobo together with the entry.
        /// </summary>
        public JournalBookEntry CreateFromTyobo(SqliteScope parentScope, Account account, string dataAreaName, JournalBookEntry entry)
        {
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }
            if (entry == null)
            {
                throw new ArgumentNullException("journalBookEntry");
            }
            // The security target carries the mapped app id, the system user id and the plain
            // password taken from the account.
            PcaSecurityScopeTarget pcaSecurityScopeTarget = new PcaSecurityScopeTarget(AppIdForCertDict[account.CurrentAppId], account.SystemUserId, account.PlaneSystemUserPassword, null);
            pcaSecurityScopeTarget.Programs.Add(new ProgramInfo("A250", "出納帳入力(スマートデバイスオプション)", "転送できません。", true));
            using (SqliteScope sqliteScope = new SqliteScope(parentScope))
            {
                using (PcaSecurityScope pcaSecurityScope = PcaSecurityScope.Enter(dataAreaName, pcaSecurityScopeTarget, true))
                {
                    // Masters are loaded and the entry is validated against them before
                    // conversion, so an entry that refers to unknown rows fails before any
                    // transaction begins.
                    JournalMasterData masters = LoadMaster_CreateFromTyobo(sqliteScope, account.SystemUserId, entry);
                    Validate_CreateFromTyobo(entry, masters);
                    InputSlip item = Convert_FromJournalBookEntry_ToInputSlip(entry);
                    InputSlip inputSlip = null;
                    try
                    {
                        inputSlip = Create_Internal(sqliteScope, pcaSecurityScope, account, dataAreaName, item, masters);
                    }
                    catch (AccBusinessException ex)
                    {
                        ThrowError_CreateFromTyobo(ex, entry);
                    }
                    // The created slip has a single line, so DataList[0] holds both ids. The
                    // entry's main side decides which of them becomes MainDataId and which becomes
                    // MatchDataId.
                    entry.Number = inputSlip.Header.Number;
                    entry.JournalHeaderId = inputSlip.Header.Id;
                    entry.State = inputSlip.Header.State;
                    // Example: with a main side of Dr, MainDataId takes DrId and MatchDataId takes
                    // CrId. If the mode is neither Dr nor Cr, both ids keep their incoming values.
                    if (entry.MainDataDrCrMode == DrCrMode.Dr)
                    {
                        entry.MainDataId = inputSlip.DataList[0].DrId;
                        entry.MatchDataId = inputSlip.DataList[0].CrId;
                    }
                    else if (entry.MainDataDrCrMode == DrCrMode.Cr)
                    {
                        entry.MainDataId = inputSlip.DataList[0].CrId;
                        entry.MatchDataId = inputSlip.DataList[0].DrId;
                    }
                    // LocalId is overwritten with the id of the main side, so it follows whatever
                    // MainDataId ended up as.
                    entry.LocalId = entry.MainDataId;
                    entry.ExistCloud = true;
                    return entry;
                }
            }
        }

        /// <summary>
        /// Loads only the rows the entry refers to: the company row, the Kmk and Bu rows for the
        /// main and matching sides, the common Bu, and the Hojo id combinations. Unlike the
        /// expense-report loader, it sets no InputUser and no TaxClassList.
        /// </summary>
        private JournalMasterData LoadMaster_CreateFromTyobo(SqliteScope parentScope, string systemUserId, JournalBookEntry journalBookEntry)
        {
            // HashSets remove duplicates, so when the main and matching sides share an id, that id
            // appears once in the IN list.
            HashSet<int> kmkIdList = new HashSet<int>();
            HashSet<int> buIdList = new HashSet<int>();
            HashSet<int> hojoIdList = new HashSet<int>();
            kmkIdList.Add(journalBookEntry.MainKmkId);
            kmkIdList.Add(journalBookEntry.MatchKmkId);
            buIdList.Add(journalBookEntry.MainBuId);
            buIdList.Add(journalBookEntry.MatchBuId);
            hojoIdList.Add(journalBookEntry.MainHojoId);
            hojoIdList.Add(journalBookEntry.MatchHojoId);
            JournalMasterData journalMasterData = new JournalMasterData();
            journalMasterData.Comp = new DAComp().Select(parentScope)[0];
            // The integer ids are joined into a filter clause. Example: Kmk ids 5 and 7 produce "
            // AND Id IN (5,7) ", and the same id on both sides produces " AND Id IN (5) ".
            StringBuilder stringBuilder = new StringBuilder(string.Format(" AND Id IN ({0}) ", string.Join(",", kmkIdList.ToArray())));
            journalMasterData.KmkDict = new DAKmk().Select(parentScope, systemUserId, stringBuilder.ToString()).ToDictionary((Kmk k) => k.Id);
            stringBuilder = new StringBuilder(string.Format(" AND Id IN ({0}) ", string.Join(",", buIdList.ToArray())));
            journalMasterData.BuDict = new DABu().Select(parentScope, systemUserId, stringBuilder.ToString()).ToDictionary((Bu b) => b.Id);
            // The common Bu is the first row whose Deletable is 0. It is added to BuDict when
            // missing, because GetBuId can return its id in place of the requested one.
            journalMasterData.CommonBu = new DABu().Select(parentScope, systemUserId, " AND Deletable = 0 ")[0];
            if (!journalMasterData.BuDict.ContainsKey(journalMasterData.CommonBu.Id))
            {
                journalMasterData.BuDict.Add(journalMasterData.CommonBu.Id, journalMasterData.CommonBu);
            }
            stringBuilder = new StringBuilder(string.Format(" AND Id IN ({0}) ", string.Join(",", hojoIdList.ToArray())));
            // Unlike Kmk and Bu, the Hojo lookup takes no system user id.
            journalMasterData.HojoIdCombinationList = new DAHojo().SelectIdCombination(parentScope, stringBuilder.ToString(), null);
            return journalMasterData;
        }

        /// <summary>
        /// Builds a one-line InputSlip from the entry. The main side goes to the debit or the
        /// credit of that line according to MainDataDrCrMode, and the matching side goes to the
        /// other one.
        /// </summary>
        private InputSlip Convert_FromJournalBookEntry_ToInputSlip(JournalBookEntry journalBookEntry)
        {
            InputSlipHeader inputSlipHeader = new InputSlipHeader();
            inputSlipHeader.Id = journalBookEntry.JournalHeaderId;
            inputSlipHeader.Date = journalBookEntry.Date;
            inputSlipHeader.Number = journalBookEntry.Number;
            inputSlipHeader.InputAreaUserId = journalBookEntry.InputUserId;
            inputSlipHeader.JournalClass = JournalClass.Normal;
            inputSlipHeader.ManageClass = ManageClass.Financial;
            inputSlipHeader.InputProgramClass = InputProgramClass.Other;
            inputSlipHeader.InputMode = JournalInputMode.Other;
            inputSlipHeader.InputModuleName = "出納帳入力(スマートデバイスオプション)";
            InputSlipData slipData = new InputSlipData();
            slipData.Id = journalBookEntry.JournalHeaderId;
            slipData.Summary = journalBookEntry.Summary;
            // The slip always has exactly one line, numbered 1.
            slipData.LineNumber = 1;
            if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr)
            {
                slipData.DrId = journalBookEntry.MainDataId;
                slipData.CrId = journalBookEntry.MatchDataId;
                slipData.DrTaxCalcMode = journalBookEntry.MainTaxCalcMode;
                slipData.CrTaxCalcMode = journalBookEntry.MatchTaxCalcMode;
                slipData.DrBuId = journalBookEntry.MainBuId;
                slipData.CrBuId = journalBookEntry.MatchBuId;
                slipData.DrKmkId = journalBookEntry.MainKmkId;
                slipData.CrKmkId = journalBookEntry.MatchKmkId;
                slipData.DrHojoId = journalBookEntry.MainHojoId;
                slipData.CrHojoId = journalBookEntry.MatchHojoId;
                slipData.DrTaxClassId = journalBookEntry.MainTaxClassId;
                slipData.CrTaxClassId = journalBookEntry.MatchTaxClassId;
                slipData.DrMoney = journalBookEntry.Money;
                // The main side keeps the full Money. The matching side loses its own tax only
                // when its calc mode is In. Example: Money 1100 with MatchTaxMoney 100 and credit
                // mode In gives DrMoney 1100 and CrMoney 1000.
                if (slipData.CrTaxCalcMode == TaxCalcMode.In)
                {
                    slipData.CrMoney = journalBookEntry.Money - journalBookEntry.MatchTaxMoney;
                }
                else
                {
                    slipData.CrMoney = journalBookEntry.Money;
                }
                slipData.DrTaxMoney = journalBookEntry.MainTaxMoney;
                slipData.CrTaxMoney = journalBookEntry.MatchTaxMoney;
                slipData.DrTaxOrgMoney = journalBookEntry.MainTaxOrgMoney;
                slipData.CrTaxOrgMoney = journalBookEntry.MatchTaxOrgMoney;
            }
            else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr)
            {
                slipData.DrId = journalBookEntry.MatchDataId;
                slipData.CrId = journalBookEntry.MainDataId;
                slipData.DrTaxCalcMode = journalBookEntry.MatchTaxCalcMode;
                slipData.CrTaxCalcMode = journalBookEntry.MainTaxCalcMode;
                slipData.DrBuId = journalBookEntry.MatchBuId;
                slipData.CrBuId = journalBookEntry.MainBuId;
                slipData.DrKmkId = journalBookEntry.MatchKmkId;
                slipData.CrKmkId = journalBookEntry.MainKmkId;
                slipData.DrHojoId = journalBookEntry.MatchHojoId;
                slipData.CrHojoId = journalBookEntry.MainHojoId;
                slipData.DrTaxClassId = journalBookEntry.MatchTaxClassId;
                slipData.CrTaxClassId = journalBookEntry.MainTaxClassId;
                slipData.CrMoney = journalBookEntry.Money;
                // This mirrors the Dr case: the matching side is now the debit, so MatchTaxMoney
                // is subtracted from DrMoney when DrTaxCalcMode is In.
                if (slipData.DrTaxCalcMode == TaxCalcMode.In)
                {
                    slipData.DrMoney = journalBookEntry.Money - journalBookEntry.MatchTaxMoney;
                }
                else
                {
                    slipData.DrMoney = journalBookEntry.Money;
                }
                slipData.DrTaxMoney = journalBookEntry.MatchTaxMoney;
                slipData.CrTaxMoney = journalBookEntry.MainTaxMoney;
                slipData.DrTaxOrgMoney = journalBookEntry.MatchTaxOrgMoney;
                slipData.CrTaxOrgMoney = journalBookEntry.MainTaxOrgMoney;
            }
            InputSlip inputSlip = new InputSlip();
            inputSlip.LocalId = journalBookEntry.LocalId;
            inputSlip.Header = inputSlipHeader;
            // DefaultNumber and LocalId are carried over unchanged. Create_Internal later passes
            // DefaultNumber to CreateCore.
            inputSlip.DefaultNumber = journalBookEntry.DefaultNumber;
            inputSlip.DataList.Add(slipData);
            return inputSlip;
        }

        /// <summary>
        /// Posts an expense report as a journal and returns the same header, updated in place with
        /// the journal number, ids and update time, and with State set to Unapproved. Master rows
        /// are read through parentScopeMaster. Report rows, such as a linked suspense payment
        /// header, are read through parentScopeExpenseReport.
        /// </summary>
        public ExpenseReportHeader CreateFromExpenseReport(SqliteScope parentScopeMaster, SqliteScope parentScopeExpenseReport, Account account, string dataAreaName, ExpenseReportHeader header, ExpenseReportSetting setting)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }
            PcaSecurityScopeTarget pcaSecurityScopeTarget = new PcaSecurityScopeTarget(AppIdForCertDict[account.CurrentAppId], account.SystemUserId, account.PlaneSystemUserPassword, null);
            pcaSecurityScopeTarget.Programs.Add(new ProgramInfo("A210", "出張旅費精算(スマートデバイスオプション)", "申請できません。", true));
            // Two child scopes are opened, one for master data and one for expense report data,
            // and both stay open across validation, conversion and creation.
            using (SqliteScope sqliteScope = new SqliteScope(parentScopeMaster))
            {
                using (SqliteScope expenseReportScope = new SqliteScope(parentScopeExpenseReport))
                {
                    using (PcaSecurityScope pcaSecurityScope = PcaSecurityScope.Enter(dataAreaName, pcaSecurityScopeTarget, true))
                    {
                        // Order matters: the masters loaded here feed validation, then conversion,
                        // which reads TaxClassList and InputUser from them, then Create_Internal.
                        JournalMasterData masters = LoadMaster_CreateFromExpenseReport(sqliteScope, account.SystemUserId, setting);
                        Validate_CreateFromExpenseReport(expenseReportScope, header, setting, masters);
                        InputSlip item = Convert_FromExpenseReport_ToInputSlip(sqliteScope, expenseReportScope, masters, header, setting);
                        try
                        {
                            InputSlip inputSlip = Create_Internal(sqliteScope, pcaSecurityScope, account, dataAreaName, item, masters);
                            // On a new journal, FirstJournalId and JournalId both take the created
                            // header id. FirstJournalUpdateTime and JournalUpdateTime both take
                            // its update time.
                            header.Number = inputSlip.Header.Number;
                            header.FirstJournalId = inputSlip.Header.Id;
                            header.JournalId = inputSlip.Header.Id;
                            header.FirstJournalUpdateTime = inputSlip.Header.UpdateTime;
                            header.JournalUpdateTime = inputSlip.Header.UpdateTime;
                            header.State = ExpenseReportState.Unapproved;
                        }
                        catch (AccBusinessException ex)
                        {
                            ThrowError_CreateFromExpenseReport(ex);
                        }
                    }
                }
            }
            return header;
        }

        /// <summary>
        /// Loads the company row, every Kmk the setting can put on a line, the setting's Bu
        /// together with the common Bu, the input user, and all tax classes.
        /// SetTaxFromExpenseReport and GetDefaultTaxClassId read the tax classes from here.
        /// </summary>
        private JournalMasterData LoadMaster_CreateFromExpenseReport(SqliteScope parentScope, string systemUserId, ExpenseReportSetting expenseReportSetting)
        {
            JournalMasterData journalMasterData = new JournalMasterData();
            journalMasterData.Comp = new DAComp().Select(parentScope)[0];
            // All six Kmk ids named in the setting are loaded whichever report type is posted,
            // because conversion indexes KmkDict with these ids and would throw
            // KeyNotFoundException on a missing one.
            HashSet<int> kmkIdList = new HashSet<int>();
            kmkIdList.Add(expenseReportSetting.CashKmkId);
            kmkIdList.Add(expenseReportSetting.DailyAllowanceKmkId);
            kmkIdList.Add(expenseReportSetting.IncidentalCostKmkId);
            kmkIdList.Add(expenseReportSetting.LodgingCostKmkId);
            kmkIdList.Add(expenseReportSetting.SuspensePaymentsKmkId);
            kmkIdList.Add(expenseReportSetting.TransportationCostKmkId);
            StringBuilder stringBuilder = new StringBuilder(string.Format(" AND Id IN ({0}) ", string.Join(",", kmkIdList.ToArray())));
            journalMasterData.KmkDict = new DAKmk().Select(parentScope, systemUserId, stringBuilder.ToString()).ToDictionary((Kmk k) => k.Id);
            HashSet<int> buIdList = new HashSet<int>();
            buIdList.Add(expenseReportSetting.BuId);
            stringBuilder = new StringBuilder(string.Format(" AND Id IN ({0}) ", string.Join(",", buIdList.ToArray())));
            journalMasterData.BuDict = new DABu().Select(parentScope, systemUserId, stringBuilder.ToString(), null).ToDictionary((Bu b) => b.Id);
            // As with the entry loader, the common Bu is added to BuDict so that ids returned by
            // GetBuId can be resolved.
            journalMasterData.CommonBu = new DABu().Select(parentScope, systemUserId, " AND Deletable = 0 ")[0];
            if (!journalMasterData.BuDict.ContainsKey(journalMasterData.CommonBu.Id))
            {
                journalMasterData.BuDict.Add(journalMasterData.CommonBu.Id, journalMasterData.CommonBu);
            }
            journalMasterData.InputUser = GetUser(parentScope, systemUserId);
            journalMasterData.TaxClassList = new DATaxClass().Select(parentScope);
            return journalMasterData;
        }

        /// <summary>
        /// Chooses the Bu id for one side of a line from the company's BuManageMode. AllKmk keeps
        /// the requested id. PLKmk keeps it only for a Kmk in the PL科目 group and otherwise uses the
        /// common Bu. NoBuManage always uses the common Bu.
        /// </summary>
        private int GetBuId(int buId, JournalMasterData masters, Kmk targetKmk)
        {
            if (masters.Comp.BuManageMode == BuManageMode.AllKmk)
            {
                return buId;
            }
            if (masters.Comp.BuManageMode == BuManageMode.PLKmk)
            {
                if (targetKmk.IsGroupType(KmkAttributeGroupType.PL科目))
                {
                    return buId;
                }
                return masters.CommonBu.Id;
            }
            else
            {
                if (masters.Comp.BuManageMode == BuManageMode.NoBuManage)
                {
                    return masters.CommonBu.Id;
                }
                // Any other BuManageMode value throws ArgumentException, which stops the
                // conversion.
                throw new ArgumentException("想定外のBuManageMode");
            }
        }

        /// <summary>
        /// Builds the slip from a report. "SuspensePayments" gives one balanced line.
        /// "TravelingExpenses" gives a credit-only head line, one debit-only line per expense body,
        /// and possibly a closing cash line. Any other ExpenseReportType gives a slip with a header
        /// and no lines.
        /// </summary>
        private InputSlip Convert_FromExpenseReport_ToInputSlip(SqliteScope childScopeMaster, SqliteScope childExpenseReport, JournalMasterData masters, ExpenseReportHeader expenseReportHeader, ExpenseReportSetting expenseReportSetting)
        {
            InputSlip inputSlip = new InputSlip();
            inputSlip.Header.Date = expenseReportHeader.Date;
            inputSlip.Header.InputModuleName = "出張旅費精算(スマートデバイスオプション)";
            // A suspense payment is a single line: debit to the suspense payments Kmk and credit
            // to the cash Kmk, both for TotalMoney. Each side gets its own Bu and default tax
            // class from its Kmk.
            if (expenseReportHeader.ExpenseReportType == "SuspensePayments")
            {
                Kmk kmk = masters.KmkDict[expenseReportSetting.SuspensePaymentsKmkId];
                Kmk cashKmk = masters.KmkDict[expenseReportSetting.CashKmkId];
                InputSlipData inputSlipData = new InputSlipData();
                inputSlipData.DrKmkId = expenseReportSetting.SuspensePaymentsKmkId;
                inputSlipData.DrBuId = GetBuId(expenseReportSetting.BuId, masters, kmk);
                inputSlipData.DrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, kmk.DrTaxClassId, masters.TaxClassList);
                inputSlipData.DrMoney = expenseReportHeader.TotalMoney;
                inputSlipData.CrKmkId = expenseReportSetting.CashKmkId;
                inputSlipData.CrBuId = GetBuId(expenseReportSetting.BuId, masters, cashKmk);
                inputSlipData.CrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, cashKmk.CrTaxClassId, masters.TaxClassList);
                inputSlipData.CrMoney = expenseReportHeader.TotalMoney;
                inputSlipData.Summary = $"仮払金申請: 申請者 {masters.InputUser.NameCache}、用件 {expenseReportHeader.Business}、用務地 {expenseReportHeader.BusinessTo}、実施日 {expenseReportHeader.FromDate:MM/dd}～{expenseReportHeader.EndDate:MM/dd}、{expenseReportHeader.Memo}";
                SetTaxFromExpenseReport(inputSlipData, masters);
                inputSlip.DataList.Add(inputSlipData);
            }
            else if (expenseReportHeader.ExpenseReportType == "TravelingExpenses")
            {
                // The head line fills only the credit side. Its debit Kmk of 0 makes
                // SetTaxFromExpenseReport skip the debit tax.
                InputSlipData headData = new InputSlipData();
                headData.DrKmkId = 0;
                headData.DrBuId = 0;
                headData.DrTaxClassId = 0;
                headData.DrMoney = decimal.Zero;
                headData.DrTaxMoney = decimal.Zero;
                headData.Summary = $"出張旅費精算: 申請者 {masters.InputUser.NameCache}、用件 {expenseReportHeader.Business}、用務地 {expenseReportHeader.BusinessTo}、実施日 {expenseReportHeader.FromDate:MM/dd}～{expenseReportHeader.EndDate:MM/dd}、{expenseReportHeader.Memo}";
                // The header's "SuspensePaymentsId" field is read as an int, and 0 means no linked
                // suspense payment. The cast throws if the stored value is not a boxed int.
                int suspensePaymentsId = (int)expenseReportHeader["SuspensePaymentsId"].Value;
                if (suspensePaymentsId == 0)
                {
                    Kmk crKmk = masters.KmkDict[expenseReportSetting.CashKmkId];
                    headData.CrKmkId = expenseReportSetting.CashKmkId;
                    headData.CrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, crKmk.CrTaxClassId, masters.TaxClassList);
                    // With no suspense payment, cash is credited with TotalMoney negated. Example:
                    // a TotalMoney of -8000 gives a CrMoney of 8000.
                    headData.CrMoney = expenseReportHeader.TotalMoney * decimal.MinusOne;
                    headData.CrBuId = GetBuId(expenseReportSetting.BuId, masters, crKmk);
                }
                else
                {
                    Kmk crKmk = masters.KmkDict[expenseReportSetting.SuspensePaymentsKmkId];
                    // With a linked suspense payment, the credit clears that payment's own
                    // TotalMoney, read from the expense report scope, and not this report's total.
                    ExpenseReportHeader suspenseHeader = new DAExpenseReport().GetHeader(childExpenseReport, suspensePaymentsId);
                    headData.CrKmkId = expenseReportSetting.SuspensePaymentsKmkId;
                    headData.CrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, crKmk.CrTaxClassId, masters.TaxClassList);
                    headData.CrMoney = suspenseHeader.TotalMoney;
                    headData.CrBuId = GetBuId(expenseReportSetting.BuId, masters, crKmk);
                }
                SetTaxFromExpenseReport(headData, masters);
                inputSlip.DataList.Add(headData);
                // Each body becomes a debit-only line built by CreateBodyData, except bodies whose
                // BodyType is "SuspensePaymentsId".
                expenseReportHeader.BodyList.ForEach(delegate(ExpenseReportBody body)
                {
                    if (!(body.BodyType == "SuspensePaymentsId"))
                    {
                        InputSlipData bodyData = CreateBodyData(childScopeMaster, masters, expenseReportHeader, expenseReportSetting, body);
                        inputSlip.DataList.Add(bodyData);
                    }
                });
                // With a suspense payment, the report's TotalMoney decides the closing cash line.
                // Example: 2000 adds a debit to cash of 2000, -3000 adds a credit to cash of 3000,
                // and 0 adds no line.
                if (suspensePaymentsId != 0)
                {
                    Kmk cashKmk = masters.KmkDict[expenseReportSetting.CashKmkId];
                    if (expenseReportHeader.TotalMoney > decimal.Zero)
                    {
                        InputSlipData returnData = new InputSlipData();
                        returnData.DrKmkId = expenseReportSetting.CashKmkId;
                        returnData.DrBuId = GetBuId(expenseReportSetting.BuId, masters, cashKmk);
                        returnData.DrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, cashKmk.DrTaxClassId, masters.TaxClassList);
                        returnData.DrMoney = expenseReportHeader.TotalMoney;
                        returnData.CrKmkId = 0;
                        returnData.CrBuId = 0;
                        returnData.CrTaxClassId = 0;
                        returnData.CrMoney = decimal.Zero;
                        returnData.CrTaxMoney = decimal.Zero;
                        returnData.Summary = $"仮払金精算";
                        SetTaxFromExpenseReport(returnData, masters);
                        inputSlip.DataList.Add(returnData);
                    }
                    else if (expenseReportHeader.TotalMoney < decimal.Zero)
                    {
                        InputSlipData payData = new InputSlipData();
                        payData.DrKmkId = 0;
                        payData.DrBuId = 0;
                        payData.DrTaxClassId = 0;
                        payData.DrMoney = decimal.Zero;
                        payData.DrTaxMoney = decimal.Zero;
                        payData.CrKmkId = expenseReportSetting.CashKmkId;
                        payData.CrBuId = GetBuId(expenseReportSetting.BuId, masters, cashKmk);
                        payData.CrTaxClassId = GetDefaultTaxClassId(childScopeMaster, expenseReportHeader.Date, cashKmk.CrTaxClassId, masters.TaxClassList);
                        payData.CrMoney = expenseReportHeader.TotalMoney * decimal.MinusOne;
                        payData.Summary = $"仮払金精算";
                        SetTaxFromExpenseReport(payData, masters);
                        inputSlip.DataList.Add(payData);
                    }
                }
            }
            // Line numbers are given only after every line has been added, so they run 1..n in
            // insertion order. Example: a head line, two bodies and a return line are numbered 1
            // to 4.
            for (int i = 0; i < inputSlip.DataList.Count; i++)
            {
                inputSlip.DataList[i].LineNumber = i + 1;
            }
            return inputSlip;
        }

        /// <summary>
        /// Chooses the Kmk id and the summary format from BodyType for TransportationCost,
        /// IncidentalCost, DailyAllowance and LodgingCost. Any other BodyType returns null.
        /// </summary>
        private InputSlipData CreateBodyData(SqliteScope parentScope, JournalMasterData masters, ExpenseReportHeader header, ExpenseReportSetting setting, ExpenseReportBody body)
        {
            InputSlipData inputSlipData = null;
            if (body.BodyType == "TransportationCost")
            {
                inputSlipData = CreateTemplateBodyData(parentScope, masters, setting.TransportationCostKmkId, header, setting, body);
                // An empty PlaceThrough picks the from-to summary. A non-empty one inserts the via
                // place in parentheses between PlaceFrom and PlaceTo.
                if (string.IsNullOrEmpty(body["PlaceThrough"].ToString()))
                {
                    inputSlipData.Summary = $"{body["Date"]:MM/dd} 交通費: {body["PlaceFrom"]}～{body["PlaceTo"]}、{body["Remarks"]}";
                }
                else
                {
                    inputSlipData.Summary = $"{body["Date"]:MM/dd} 交通費: {body["PlaceFrom"]}～({body["PlaceThrough"]})～{body["PlaceTo"]}、{body["Remarks"]}";
                }
            }
            else if (body.BodyType == "IncidentalCost")
            {
                inputSlipData = CreateTemplateBodyData(parentScope, masters, setting.IncidentalCostKmkId, header, setting, body);
                inputSlipData.Summary = $"{body["Date"]:MM/dd} 雑費: {body["Remarks"]}";
            }
            else if (body.BodyType == "DailyAllowance")
            {
                inputSlipData = CreateTemplateBodyData(parentScope, masters, setting.DailyAllowanceKmkId, header, setting, body);
                inputSlipData.Summary = $"{body["Date"]:MM/dd} 日当: 単価{body["UnitPrice"]}円 × {body["DayCount"]}日分、{body["Remarks"]}";
            }
            else if (body.BodyType == "LodgingCost")
            {
                inputSlipData = CreateTemplateBodyData(parentScope, masters, setting.LodgingCostKmkId, header, setting, body);
                inputSlipData.Summary = $"{body["Date"]:MM/dd} 宿泊費: {body["NightCount"]}泊分、{body["Remarks"]}";
            }
            return inputSlipData;
        }

        /// <summary>
        /// Builds a debit-only line for one expense body. The body's Value is the gross debit
        /// amount, and Bu, tax class and tax come from the given Kmk and the setting.
        /// </summary>
        private InputSlipData CreateTemplateBodyData(SqliteScope parentScope, JournalMasterData masters, int kmkId, ExpenseReportHeader expenseReportHeader, ExpenseReportSetting expenseReportSetting, ExpenseReportBody expenseReportBody)
        {
            Kmk kmk = masters.KmkDict[kmkId];
            InputSlipData inputSlipData = new InputSlipData();
            inputSlipData.DrKmkId = kmkId;
            inputSlipData.DrTaxClassId = GetDefaultTaxClassId(parentScope, expenseReportHeader.Date, kmk.DrTaxClassId, masters.TaxClassList);
            // The credit Kmk of 0 makes SetTaxFromExpenseReport leave the credit side untouched.
            inputSlipData.CrKmkId = 0;
            inputSlipData.CrBuId = 0;
            inputSlipData.CrTaxClassId = 0;
            inputSlipData.CrMoney = decimal.Zero;
            inputSlipData.CrTaxMoney = decimal.Zero;
            inputSlipData.DrBuId = GetBuId(expenseReportSetting.BuId, masters, kmk);
            // The cast to decimal unboxes Value, so it throws if Value holds anything other than a
            // boxed decimal.
            inputSlipData.DrMoney = (decimal)expenseReportBody.Value;
            SetTaxFromExpenseReport(inputSlipData, masters);
            return inputSlipData;
        }

        /// <summary>
        /// Resolves the default tax class for the slip date from a Kmk's configured tax class id
        /// through DATaxClass, and returns only that class's Id.
        /// </summary>
        private int GetDefaultTaxClassId(SqliteScope parentScope, IntDate inputSlipDate, int taxClassId, List<TaxClass> taxClassList)
        {
            TaxClass taxClass = new DATaxClass().SelectDefaultTaxClass(parentScope, inputSlipDate, taxClassId, taxClassList);
            return taxClass.Id;
        }

        /// <summary>
        /// Fills tax fields for each side whose Kmk id is non-zero, using the company and Kmk
        /// defaults for calc mode and rounding. Sides with Kmk id 0, such as the blank side of
        /// head, body or closing lines, keep their zero values.
        /// </summary>
        private void SetTaxFromExpenseReport(InputSlipData data, JournalMasterData masters)
        {
            if (data.DrKmkId != 0)
            {
                // The tax class must be in masters.TaxClassList. Find returns null for a missing
                // id, and reading Rate from null throws.
                TaxClass drTaxClass = masters.TaxClassList.Find((TaxClass t) => t.Id == data.DrTaxClassId);
                Kmk drKmk = masters.KmkDict[data.DrKmkId];
                data.DrTaxCalcMode = GetDefaultTaxCalcMode(masters.Comp, drKmk);
                TaxRoundType drTaxRoundType = GetDefaultTaxRoundType(masters.Comp, drKmk);
                TaxCalcMode taxCalcMode = data.DrTaxCalcMode;
                // For an In mode, the tax is computed with mode Off. The side then keeps In as its
                // stored calc mode, and its money is reduced by that tax.
                if (taxCalcMode == TaxCalcMode.In)
                {
                    taxCalcMode = TaxCalcMode.Off;
                }
                data.DrTaxMoney = CalcTaxMoney(data.DrMoney, drTaxClass.Rate, taxCalcMode, drTaxRoundType);
                data.DrTaxOrgMoney = data.DrTaxMoney;
                if (data.DrTaxCalcMode == TaxCalcMode.In)
                {
                    // Example: if CalcTaxMoney yields 100 on a DrMoney of 1100, the debit ends at
                    // 1000, and DrTaxMoney and DrTaxOrgMoney both hold 100.
                    data.DrMoney -= data.DrTaxMoney;
                }
            }
            // The credit side follows the same steps as the debit side, using its own Kmk, tax
            // class and money.
            if (data.CrKmkId != 0)
            {
                TaxClass crTaxClass = masters.TaxClassList.Find((TaxClass t) => t.Id == data.CrTaxClassId);
                Kmk crKmk = masters.KmkDict[data.CrKmkId];
                data.CrTaxCalcMode = GetDefaultTaxCalcMode(masters.Comp, crKmk);
                TaxRoundType crTaxRoundType = GetDefaultTaxRoundType(masters.Comp, crKmk);
                TaxCalcMode taxCalcMode = data.CrTaxCalcMode;
                if (taxCalcMode == TaxCalcMode.In)
                {
                    taxCalcMode = TaxCalcMode.Off;
                }
                data.CrTaxMoney = CalcTaxMoney(data.CrMoney, crTaxClass.Rate, taxCalcMode, crTaxRoundType);
                data.CrTaxOrgMoney = data.CrTaxMoney;
                if (data.CrTaxCalcMode == TaxCalcMode.In)
                {
                    data.CrMoney -= data.CrTaxMoney;
                }
            }
        }

        /// <summary>
        /// Validates and converts an InputSlip into a Journal, creates it through CreateCore inside
        /// a PcaServlet transaction, and returns the created journal converted back to an
        /// InputSlip. The masters from the caller are completed by LoadMaster_Create_Internal
        /// before validation.
        /// </summary>
        internal InputSlip Create_Internal(SqliteScope parentScope, PcaSecurityScope securityScope, Account account, string dataAreaName, InputSlip inputSlip, JournalMasterData masters)
        {
            // In demo mode the call goes straight to Create_InternalDemoMode, before any of the
            // null checks below run.
            if (PcaServlet.Instance.IsDemoMode)
            {
                return Create_InternalDemoMode(parentScope, securityScope, account, dataAreaName, inputSlip, masters);
            }
            if (securityScope == null)
            {
                throw new ArgumentNullException("securityScope");
            }
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }
            if (inputSlip == null)
            {
                throw new ArgumentNullException("inputSlip");
            }
            using (SqliteScope sqliteScope = new SqliteScope(parentScope))
            {
                // Master loading, validation and conversion happen before the transaction starts,
                // so failures there need no rollback.
                LoadMaster_Create_Internal(sqliteScope, account.SystemUserId, dataAreaName, inputSlip, masters);
                Validate_Create_Internal(inputSlip, masters);
                Journal journal = Convert_FromInputSlip_ToJounal(inputSlip, masters);
                try
                {
                    // The transaction is keyed by the security scope's JSessionId, and the same id
                    // is passed to CreateCore so that the write joins this transaction.
                    PcaServlet.Instance.BeginTransaction(securityScope.JSessionId);
                    Journal createdJournal = CreateCore(journal, inputSlip.DefaultNumber, securityScope.JSessionId, dataAreaName, securityScope, masters, true, account.CurrentAppId);
                    InputSlip result = Convert_FromJounal_ToInputSlip(createdJournal);
                    // Commit follows the conversion back to an InputSlip, so a failure in that
                    // conversion also rolls the journal back.
                    PcaServlet.Instance.Commit(securityScope.JSessionId);
                    return result;
                }
                catch (Exception)
                {
                    // Any exception, an AccBusinessException included, rolls back and is rethrown,
                    // so the callers' catch blocks still receive it.
                    PcaServlet.Instance.Rollback(securityScope.JSessionId);
                    throw;
                }
            }
        }
    }
}
