namespace AccLib
{
    /// <summary>
    /// 新印のモードenum
    /// </summary>
    public enum StampMode : short
    {
        /// <summary>0.印なし</summary>
        None,
        /// <summary>1.印１</summary>
        Stamp1,
        /// <summary>2.印２</summary>
        Stamp2,
        /// <summary>3.印３</summary>
        Stamp3,
        /// <summary>4.印４</summary>
        Stamp4,
        /// <summary>5.印５</summary>
        Stamp5,
        /// <summary>6.印６</summary>
        Stamp6,
        /// <summary>7.印７</summary>
        Stamp7,
        /// <summary>8.印８</summary>
        Stamp8,
        /// <summary>9.印９</summary>
        Stamp9,
        /// <summary>10.印１０</summary>
        Stamp10,
        /// <summary>11.印１１</summary>
        Stamp11,
        /// <summary>12.印１２</summary>
        Stamp12,
        /// <summary>13.完</summary>
        Finish,
        /// <summary>14.Off</summary>
        Off,
        /// <summary>15.入</summary>
        In,
        /// <summary>16.出</summary>
        Out,
        /// <summary>17.決</summary>
        Decision,
        /// <summary>18.仮</summary>
        Temp,
        /// <summary>19.印禀</summary>
        Approval,
        /// <summary>20.遅</summary>
        Wait,
        /// <summary>21.未</summary>
        Unproven,
    }
}
