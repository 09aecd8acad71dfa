namespace AccLib
{
    /// <summary>
    /// マイナス値の端数処理区分enum
    /// </summary>
    public enum MinusRoundBehavior
    {
        /// <summary>絶対値で丸める</summary>
        ByAbs,
        /// <summary>そのまま丸める</summary>
        ByNumber,
    }
}
