using System.Collections.Generic;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 仕訳更新する上で必要なデータを保持するクラス
    /// </summary>
    class JournalMasterData
    {
        /// <summary>
        /// Computed from Comp.DataVersion on every read. It is true when the version compares at or
        /// above "1.8" (for example "1.8" itself) and false below that. Reading it before Comp is
        /// set throws PcaException instead of returning false. The other members are plain holders
        /// that start null.
        /// </summary>
        public bool UseDrCrMatchNumber
        {
            get
            {
                if (this.Comp == null)
                {
                    throw new PcaException("データバージョンを確認しようとしましたが、Compが取得できていません。");
                }
                else if (PcaBaseFrameworkVersion.Compare(this.Comp.DataVersion, "1.8") >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }


            }
        }

        /// <summary>
        /// データエリア情報
        /// </summary>
        public DataAreaInfo DataAreaInfo { get; set; }

        /// <summary>
        /// 会社テーブル
        /// </summary>
        public Comp Comp { get; set; }

        /// <summary>
        /// 期首操作データ
        /// </summary>
        public List<MonthRange> MonthRangeList { get; set; }

        /// <summary>
        /// 入力ユーザー
        /// </summary>
        public AreaUser InputUser { get; set; }

        /// <summary>
        /// 借り払金科目
        /// </summary>
        public Kmk KaribaraiKmk { get; set; }

        /// <summary>
        /// 借受金科目
        /// </summary>
        public Kmk KariukeKmk { get; set; }

        /// <summary>
        /// 諸口科目
        /// </summary>
        public Kmk ShokuchiKmk { get; set; }

        /// <summary>
        /// 共通部門
        /// </summary>
        public Bu CommonBu { get; set; }

        /// <summary>
        /// 科目辞書
        /// </summary>
        public Dictionary<int, Kmk> KmkDict { get; set; }

        /// <summary>
        /// 部門辞書
        /// </summary>
        public Dictionary<int, Bu> BuDict { get; set; }

        /// <summary>
        /// 補助コンビネーションのID一覧
        /// </summary>
        public List<HojoIdCombination> HojoIdCombinationList { get; set; }

        /// <summary>
        /// 税区分リスト
        /// </summary>
        public List<TaxClass> TaxClassList { get; set; }

        /// <summary>
        /// CF資金繰表リスト
        /// </summary>
        public List<FundTradeKmk> CFFundTradeKmkList { get; set; }

        /// <summary>
        /// FN資金繰サマリーリスト
        /// </summary>
        public List<int> FNFundTradeKmkList { get; set; }
    }
}
