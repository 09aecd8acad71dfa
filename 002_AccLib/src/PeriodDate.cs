/*
 * Holds a period as two IntDate values, a start and an end, each read and written on its own
 * through its property. Nothing here enforces their order or requires either to be set.
 */
using PCA.CloudLib;
namespace AccLib
{
    /// <summary>
    /// 期間日付クラス
    /// </summary>
    public class PeriodDate
    {
        #region フィールド宣言

        private IntDate _dateFrom;  // 開始日
        private IntDate _dateTo;    // 終了日

        #endregion

        #region プロパティ

        /// <summary>
        /// 開始日
        /// </summary>
        public IntDate DateFrom
        {
            get { return this._dateFrom; }
            set { this._dateFrom = value; }
        }

        /// <summary>
        /// 終了日
        /// </summary>
        public IntDate DateTo
        {
            get { return this._dateTo; }
            set { this._dateTo = value; }
        }

        #endregion
    }
}
