namespace AccLib
{
    /// <summary>
    /// Main* properties describe the searched side and Match* the counterpart side. Nothing
    /// initialises them, so any of them may be null.
    /// </summary>
    public class JournalBookMasterInformation
    {
        /// <summary>
        /// 主検索データ情報
        /// </summary>
        public Kmk MainKmk { get; set; }
        /// <summary>
        /// 主検索補助データ情報
        /// </summary>
        public Hojo MainHojo { get; set; }
        /// <summary>
        /// 主検索税区分データ情報
        /// </summary>
        public TaxClass MainTaxClass { get; set; }
        /// <summary>
        /// 相手検索科目データ情報
        /// </summary>
        public Kmk MatchKmk { get; set; }
        /// <summary>
        /// 相手検索補助データ情報
        /// </summary>
        public Hojo MatchHojo { get; set; }
        /// <summary>
        /// 相手検索税区分データ情報
        /// </summary>
        public TaxClass MatchTaxClass { get; set; }
    }
}
