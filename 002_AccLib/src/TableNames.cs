using System;

namespace AccLib
{
    /// <summary>
    /// テーブルものnames
    /// </summary>
    public static class TableNames
    {
        /// <summary>AccAreaUser</summary>
        public const string AccAreaUser = "AccAreaUser";
        /// <summary>AllocationDestination</summary>
        public const string AllocationDestination = "AllocationDestination";
        /// <summary>AllocationPattern</summary>
        public const string AllocationPattern = "AllocationPattern";
        /// <summary>AllocationSource</summary>
        public const string AllocationSource = "AllocationSource";
        /// <summary>ApprovalCaption</summary>
        public const string ApprovalCaption = "ApprovalCaption";
        /// <summary>Auto</summary>
        public const string Auto = "Auto";
        /// <summary>AutoEntry</summary>
        public const string AutoEntry = "AutoEntry";
        /// <summary>Bank</summary>
        public const string Bank = "Bank";
        /// <summary>BankAccount</summary>
        public const string BankAccount = "BankAccount";
        /// <summary>BankAccountConnectionKmk</summary>
        public const string BankAccountConnectionKmk = "BankAccountConnectionKmk";
        /// <summary>BankBranch</summary>
        public const string BankBranch = "BankBranch";
        /// <summary>BankFeeGroup</summary>
        public const string BankFeeGroup = "BankFeeGroup";
        /// <summary>BankTransfer</summary>
        public const string BankTransfer = "BankTransfer";
        /// <summary>Bu</summary>
        public const string Bu = "Bu";
        /// <summary>Budget</summary>
        public const string Budget = "Budget";
        /// <summary>BuGroup</summary>
        public const string BuGroup = "BuGroup";
        /// <summary>BuGroupEntry</summary>
        public const string BuGroupEntry = "BuGroupEntry";
        /// <summary>BusinessAnalysisExpression</summary>
        public const string BusinessAnalysisExpression = "BusinessAnalysisExpression";
        /// <summary>BusinessAnalysisItem</summary>
        public const string BusinessAnalysisItem = "BusinessAnalysisItem";
        /// <summary>BusinessAnalysisItemEntry</summary>
        public const string BusinessAnalysisItemEntry = "BusinessAnalysisItemEntry";
        /// <summary>CashFlowEdit</summary>
        public const string CashFlowEdit = "CashFlowEdit";
        /// <summary>CashFlowHeader</summary>
        public const string CashFlowHeader = "CashFlowHeader";
        /// <summary>CashFlowItem</summary>
        public const string CashFlowItem = "CashFlowItem";
        /// <summary>CashFlowLayout</summary>
        public const string CashFlowLayout = "CashFlowLayout";
        /// <summary>Common_App_AreaUser</summary>
        public const string Common_App_AreaUser = "Common_App_AreaUser";
        /// <summary>Common_App_Cache</summary>
        public const string Common_App_Cache = "Common_App_Cache";
        /// <summary>Common_App_DataFixHistory</summary>
        public const string Common_App_DataFixHistory = "Common_App_DataFixHistory";
        /// <summary>Common_App_ProgramLevel</summary>
        public const string Common_App_ProgramLevel = "Common_App_ProgramLevel";
        /// <summary>Common_App_ProgramLevelPerm</summary>
        public const string Common_App_ProgramLevelPerm = "Common_App_ProgramLevelPerm";
        /// <summary>Common_App_UserProfile</summary>
        public const string Common_App_UserProfile = "Common_App_UserProfile";
        /// <summary>Common_Unit_ExclusiveRecord</summary>
        public const string Common_Unit_ExclusiveRecord = "Common_Unit_ExclusiveRecord";
        /// <summary>Common_Unit_MaxId</summary>
        public const string Common_Unit_MaxId = "Common_Unit_MaxId";
        /// <summary>Common_Unit_OpLog</summary>
        public const string Common_Unit_OpLog = "Common_Unit_OpLog";
        /// <summary>Common_Unit_OpLogDetail</summary>
        public const string Common_Unit_OpLogDetail = "Common_Unit_OpLogDetail";
        /// <summary>Common_Unit_SyncLocal</summary>
        public const string Common_Unit_SyncLocal = "Common_Unit_SyncLocal";
        /// <summary>Common_Unit_SyncLocalLog</summary>
        public const string Common_Unit_SyncLocalLog = "Common_Unit_SyncLocalLog";
        /// <summary>Common_Unit_SyncLock</summary>
        public const string Common_Unit_SyncLock = "Common_Unit_SyncLock";
        /// <summary>Comp</summary>
        public const string Comp = "Comp";
        /// <summary>DateZan</summary>
        public const string DateZan = "DateZan";
        /// <summary>EBBankSetting</summary>
        public const string EBBankSetting = "EBBankSetting";
        /// <summary>EBJournalSetting</summary>
        public const string EBJournalSetting = "EBJournalSetting";
        /// <summary>EDoc_UploadDataArea</summary>
        public const string EDoc_UploadDataArea = "EDoc_UploadDataArea";
        /// <summary>EDoc_UploadSetting</summary>
        public const string EDoc_UploadSetting = "EDoc_UploadSetting";
        /// <summary>EDocLink</summary>
        public const string EDocLink = "EDocLink";
        /// <summary>FeeClass</summary>
        public const string FeeClass = "FeeClass";
        /// <summary>FileReceivePattern</summary>
        public const string FileReceivePattern = "FileReceivePattern";
        /// <summary>FileReceivePatternEntry</summary>
        public const string FileReceivePatternEntry = "FileReceivePatternEntry";
        /// <summary>FinancialStatementsEdit</summary>
        public const string FinancialStatementsEdit = "FinancialStatementsEdit";
        /// <summary>FinancialStatementsHeader</summary>
        public const string FinancialStatementsHeader = "FinancialStatementsHeader";
        /// <summary>FinancialStatementsLayout</summary>
        public const string FinancialStatementsLayout = "FinancialStatementsLayout";
        /// <summary>FinancialStatementsNotes</summary>
        public const string FinancialStatementsNotes = "FinancialStatementsNotes";
        /// <summary>FinancialStatementsRetroaction</summary>
        public const string FinancialStatementsRetroaction = "FinancialStatementsRetroaction";
        /// <summary>FinancingEdit</summary>
        public const string FinancingEdit = "FinancingEdit";
        /// <summary>FinancingHeader</summary>
        public const string FinancingHeader = "FinancingHeader";
        /// <summary>FinancingItem</summary>
        public const string FinancingItem = "FinancingItem";
        /// <summary>FinancingLayout</summary>
        public const string FinancingLayout = "FinancingLayout";
        /// <summary>Hojo</summary>
        public const string Hojo = "Hojo";
        /// <summary>HojoUnion</summary>
        public const string HojoUnion = "HojoUnion";
        /// <summary>Hs</summary>
        public const string Hs = "Hs";
        /// <summary>HsJournalHeaderLinkInfo</summary>
        public const string HsJournalHeaderLinkInfo = "HsJournalHeaderLinkInfo";
        /// <summary>JournalAllocation</summary>
        public const string JournalAllocation = "JournalAllocation";
        /// <summary>JournalData</summary>
        public const string JournalData = "JournalData";
        /// <summary>JournalErrorMessage</summary>
        public const string JournalErrorMessage = "JournalErrorMessage";
        /// <summary>JournalErrorMessageEntry</summary>
        public const string JournalErrorMessageEntry = "JournalErrorMessageEntry";
        /// <summary>JournalHeader</summary>
        public const string JournalHeader = "JournalHeader";
        /// <summary>JournalNumber</summary>
        public const string JournalNumber = "JournalNumber";
        /// <summary>JournalPay</summary>
        public const string JournalPay = "JournalPay";
        /// <summary>JournalRem</summary>
        public const string JournalRem = "JournalRem";
        /// <summary>Kmk</summary>
        public const string Kmk = "Kmk";
        /// <summary>KmkAttribute</summary>
        public const string KmkAttribute = "KmkAttribute";
        /// <summary>KmkAttributeGroup</summary>
        public const string KmkAttributeGroup = "KmkAttributeGroup";
        /// <summary>Label</summary>
        public const string Label = "Label";
        /// <summary>ListCondition</summary>
        public const string ListCondition = "ListCondition";
        /// <summary>ListConditionEntry</summary>
        public const string ListConditionEntry = "ListConditionEntry";
        /// <summary>ManageClassName</summary>
        public const string ManageClassName = "ManageClassName";
        /// <summary>Masterロック</summary>
        public const string MasterLock = "MasterLock";
        /// <summary>MasterLog</summary>
        public const string MasterLog = "MasterLog";
        /// <summary>MonthRange</summary>
        public const string MonthRange = "MonthRange";
        /// <summary>PastCompTerm</summary>
        public const string PastCompTerm = "PastCompTerm";
        /// <summary>PastMonthRange</summary>
        public const string PastMonthRange = "PastMonthRange";
        /// <summary>PastZan</summary>
        public const string PastZan = "PastZan";
        /// <summary>Progress</summary>
        public const string Progress = "Progress";
        /// <summary>Rem</summary>
        public const string Rem = "Rem";
        /// <summary>RemEntry</summary>
        public const string RemEntry = "RemEntry";
        /// <summary>Reserve</summary>
        public const string Reserve = "Reserve";
        /// <summary>ReserveEntry</summary>
        public const string ReserveEntry = "ReserveEntry";
        /// <summary>ReserveKmkHojo</summary>
        public const string ReserveKmkHojo = "ReserveKmkHojo";
        /// <summary>ReserveUser</summary>
        public const string ReserveUser = "ReserveUser";
        /// <summary>TaxClass</summary>
        public const string TaxClass = "TaxClass";
        /// <summary>TaxInfo</summary>
        public const string TaxInfo = "TaxInfo";
        /// <summary>TitleSet</summary>
        public const string TitleSet = "TitleSet";
        /// <summary>TrialBalanceEdit</summary>
        public const string TrialBalanceEdit = "TrialBalanceEdit";
        /// <summary>TrialBalanceHeader</summary>
        public const string TrialBalanceHeader = "TrialBalanceHeader";
        /// <summary>TrialBalanceLayout</summary>
        public const string TrialBalanceLayout = "TrialBalanceLayout";
        /// <summary>TsConnectionItem</summary>
        public const string TsConnectionItem = "TsConnectionItem";
        /// <summary>TsConnectionItemEntry</summary>
        public const string TsConnectionItemEntry = "TsConnectionItemEntry";
        /// <summary>ValuationOut</summary>
        public const string ValuationOut = "ValuationOut";
    }
}
