using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// Plain search condition with no checks of its own. Nothing here makes FromDate precede ToDate
    /// or requires the ids to be set.
    /// </summary>
    public class JournalBookIdCondition
    {
        /// <summary>
        /// 科目Id
        /// </summary>
        public int KmkId { get; set; }
        /// <summary>
        /// 補助Id
        /// </summary>
        public int HojoId { get; set; }
        /// <summary>
        /// 部門Id
        /// </summary>
        public int BuId { get; set; }
        /// <summary>
        /// 開始日付
        /// </summary>
        public IntDate FromDate { get; set; }
        /// <summary>
        /// 終了日付
        /// </summary>
        public IntDate ToDate { get; set; }
        /// <summary>
        /// デモ版日付制限用(主検索用に必要)
        /// </summary>
        public int DemoMode_Month { get; set; }
    }
}
