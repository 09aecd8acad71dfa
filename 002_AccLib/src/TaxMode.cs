namespace AccLib
{
    /// <summary>
    /// 税モードenum
    /// </summary>
    public enum TaxMode : short
    {
        /// <summary>0：免</summary>
        Exempt,
        /// <summary>1：簡</summary>
        Simple,
        /// <summary>2：本則</summary>
        Itemize,
        /// <summary>3：2割比例</summary>
        Proportional,
    }
}
