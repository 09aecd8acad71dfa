namespace AccLib
{
    /// <summary>
    /// 貸借区分enum
    /// </summary>
    public enum LRType : short
    {
        /// <summary>借方(左)</summary>
        Left,
        /// <summary>貸方(右)</summary>
        Right,
    }
}
