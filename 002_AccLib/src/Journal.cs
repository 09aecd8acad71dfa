/*
 * Groups one journal header with its detail lines, remark list and a list of 諸口 lines needing
 * special handling, and answers whether a given line is in that special list. The constructor
 * fills all four properties with new empty objects, so a fresh Journal has no null lists.
 */
using System.Collections.Generic;

namespace AccLib
{
    class Journal
    {
        /// <summary>
        /// 仕訳ヘッダ
        /// </summary>
        public JournalHeader JournalHeader { get; set; }

        /// <summary>
        /// 仕訳明細リスト
        /// </summary>
        public List<JournalData> JournalDataList { get; set; }

        /// <summary>
        /// 摘要リスト
        /// </summary>
        public List<JournalRem> JournalRemList { get; set; }

        /// <summary>
        /// 特殊処理の必要がある諸口リスト
        /// </summary>
        public List<JournalData> SpecialShokuchiList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Journal()
        {
            this.JournalHeader = new JournalHeader();
            this.JournalDataList = new List<JournalData>();
            this.JournalRemList = new List<JournalRem>();
            this.SpecialShokuchiList = new List<JournalData>();
        }

        /// <summary>
        /// 特殊処理の必要がある諸口か
        /// </summary>
        /// <param name="journalHeaderId">伝票ヘッダId</param>
        /// <param name="drcr">貸借区分</param>
        /// <param name="lineNumber">行番号</param>
        /// <returns></returns>
        public bool IsSpecialShokuchi(int journalHeaderId, DrCrMode drcr, int lineNumber)
        {
            // A line matches only when JournalHeaderId, DrCrMode and LineNumber all equal the
            // arguments; Find scans in order and yields null when nothing matches, which gives
            // false, and duplicate entries make no difference.
            if (this.SpecialShokuchiList.Find((target) => target.JournalHeaderId == journalHeaderId
                                        && target.DrCrMode == drcr
                                        && target.LineNumber == lineNumber) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
