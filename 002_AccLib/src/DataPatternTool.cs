/*
 * Holds a fixed catalogue of data patterns, built once by the static constructor and handed out as
 * copies. The constructor registers a single pattern, number 1, with two labels, five initial-data
 * SQL script names and a longer note.
 */
using System.Collections.Generic;

namespace AccLib
{
    /// <summary>
    /// データパターンエンティティークラスのユーティリティ。
    /// </summary>
    public static class DataPatternTool
    {
        //--------------------------------------
        // 
        // 初期値 
        //
        //--------------------------------------
        #region 初期値

        /// <summary>
        /// フィールド: データパターン情報
        /// </summary>
        private static List<DataPattern> s_DataPatternList;

        /// <summary>
        /// プロパティ: データパターンのリスト。
        /// </summary>
        public static List<DataPattern> DataPatternList
        {
            get
            {
                // Returns a new list on each read, so callers can add or remove entries without
                // changing the shared catalogue held in s_DataPatternList.
                List<DataPattern> list = new List<DataPattern>();
                list.AddRange(s_DataPatternList);
                return list;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// static初期化
        /// </summary>
        static DataPatternTool()
        {
            List<DataPattern> patternList = new List<DataPattern>();

            patternList.Add(new DataPattern(
                1,
                "平成18年5月1日施行",
                "会社法対応",
                "TrialBalanceLayout.InitialData.sql",
                "FinancialStatementsLayout.InitialData.sql",
                "FinancialStatementsEdit.InitialData.sql",
                "FinancialStatementsNotes.InitialData.sql",
                "CashFlowLayout.InitialData.sql",
                "会社法が施行され、" +
                "平成18年5月1日以後に終了する事業年度より" +
                "計算書類の記載方法が変更されました。"));

            // Assigned once here and only read afterwards, so every later read of DataPatternList
            // copies the same one-entry list.
            s_DataPatternList = patternList;
        }
        #endregion
    }
}
