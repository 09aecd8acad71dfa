using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 精算設定クラス
    /// </summary>
    public class ExpenseReportSetting
    {
        /// <summary>
        /// 部門ID
        /// </summary>
        public int BuId { get; set; }

        /// <summary>
        /// 現金科目ID
        /// </summary>
        public int CashKmkId { get; set; }

        /// <summary>
        /// 旅費交通費科目ID
        /// </summary>
        public int TransportationCostKmkId { get; set; }

        /// <summary>
        /// 宿泊料科目ID
        /// </summary>
        public int LodgingCostKmkId { get; set; }

        /// <summary>
        /// 日当科目ID
        /// </summary>
        public int DailyAllowanceKmkId { get; set; }

        /// <summary>
        /// 雑費科目ID
        /// </summary>
        public int IncidentalCostKmkId { get; set; }

        /// <summary>
        /// 仮払金科目ID
        /// </summary>
        public int SuspensePaymentsKmkId { get; set; }
    }
}
