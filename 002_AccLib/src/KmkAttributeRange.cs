using System.Linq;

namespace AccLib
{
    /// <summary>
    /// 科目属性範囲クラス
    /// </summary>
    public static class KmkAttributeRange
    {
        /// <summary>現預金 from</summary>
        public const int Genyokin_From =　11110000;
        /// <summary>現預金 to</summary>
        public const int Genyokin_To = 11119999;

        /// <summary>貸借対照表 from</summary>
        public const int BS_From = 10000000;
        /// <summary>貸借対照表 to</summary>
        public const int BS_To = 19999999;
        
        /// <summary>損益計算書 from</summary>
        public const int PL_From = 20000000;
        /// <summary>損益計算書 to</summary>
        public const int PL_To = 39999999;

        /// <summary>売上 from</summary>
        public const int CR_From = 23000000;
        /// <summary>売上 to</summary>
        public const int CR_To = 26999999;

        /// <summary>利益剰余金変動計算書 from</summary>
        public const int Riekisyobun_From = 40000000;
        /// <summary>利益剰余金変動計算書 to</summary>
        public const int Riekisyobun_To = 49999999;
    }
}
