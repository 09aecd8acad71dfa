namespace AccLib
{
    /// <summary>
    /// 管理区分enum
    /// </summary>
    public enum ManageClass : short
    {
        /// <summary>0.科目</summary>
        Financial,
        /// <summary>1.管１</summary>
        Manage1,
        /// <summary>2.管２</summary>
        Manage2,
        /// <summary>3.管３</summary>
        Manage3,
        /// <summary>4.管４</summary>
        Manage4,
        /// <summary>5.管５</summary>
        Manage5,
        /// <summary>6.管６</summary>
        Manage6,
        /// <summary>7.管７</summary>
        Manage7,
        /// <summary>8.管８</summary>
        Manage8,
        /// <summary>9.管９</summary>
        Manage9,
        /// <summary>10.管１０</summary>
        Manage10,
    }
}
