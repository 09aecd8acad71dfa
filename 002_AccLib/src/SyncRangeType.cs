namespace AccLib
{
    /// <summary>
    /// 同期範囲区分Enum
    /// </summary>
    public enum SyncRangeType : short
    {
        /// <summary>0.なし</summary>
        None,
        /// <summary>1.差分</summary>
        Difference,
        /// <summary>2.全件</summary>
        All,
        /// <summary>0.なし（別名）</summary>
        NA = None,
        /// <summary>0.なし（別名）</summary>
        NoSync = None,
    }
}
