namespace AccLib
{
    /// <summary>
    /// 参照先グループ区分enum
    /// </summary>
    public enum RefGroupType : short
    {
        /// <summary>0.非課税／区分なし</summary>
        NoTax,
        /// <summary>1.課仕</summary>
        Purchase,
        /// <summary>2.返品</summary>
        PurchaseReturns,
        /// <summary>3.課売</summary>
        Sales,
        /// <summary>4.返品</summary>
        SalesReturns,
        /// <summary>5.貸倒</summary>
        BadDebt,
        /// <summary>6.課仕・返品</summary>
        PurchaseAndReturns,
    }
}
