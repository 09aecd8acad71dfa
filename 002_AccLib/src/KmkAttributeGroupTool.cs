/*
 * Maps account group types to 64-bit bit patterns and tests whether an attribute value belongs to
 * a group. The static constructor fills one table, for data pattern 1. GetGroupType looks a group
 * up in the table for the given pattern. IsGroupType then checks that every bit of that group's
 * pattern is set in the attribute value. Pattern numbers other than 1, and group types missing
 * from the table, both yield 0.
 */
using System.Collections.Generic;

namespace AccLib
{
    /// <summary>
    /// 科目グループクラスのユーティリティ
    /// </summary>
    public static class KmkAttributeGroupTool
    {
        //--------------------------------------
        // 
        // 初期値 
        //
        //--------------------------------------
        #region 初期値

        /// <summary>
        /// フィールド: グループの整数値リスト(データパターン：1)。
        /// </summary>
        private static Dictionary<KmkAttributeGroupType, long> s_Pattern1;

        /// <summary>
        /// グループの整数値を取得します。
        /// </summary>
        /// <param name="dataPattern">データパターン</param>
        /// <param name="kmkAttributeGroupType">科目グループ列挙</param>
        /// <returns></returns>
        public static long GetGroupType(int dataPattern, KmkAttributeGroupType kmkAttributeGroupType)
        {
            // 0 is returned whenever no table or no entry is found, and callers cannot tell that
            // apart from a group whose stored value is 0.
            long ret = 0;
            Dictionary<KmkAttributeGroupType, long> list = null;

            // パターン１
            if (dataPattern == 1)
            {
                // Only pattern 1 has a table; any other number leaves list null and the method
                // returns 0.
                list = s_Pattern1;
            }

            // 見つかったら値を格納
            if ((list != null) && (list.ContainsKey(kmkAttributeGroupType)))
            {
                ret = list[kmkAttributeGroupType];
            }


            return ret;
        }

        /// <summary>
        /// 対象のグループ属性かどうかを判定します。
        /// </summary>
        /// <param name="groupType">属性値</param>
        /// <param name="pattern">データパターン</param>
        /// <param name="kmkAttributeGroupType">科目グループ列挙</param>
        /// <returns></returns>
        internal static bool IsGroupType(long groupType, int pattern, KmkAttributeGroupType kmkAttributeGroupType)
        {
            // A group matches when all of its bits are present in groupType, not only when the
            // values are equal. Example with small numbers: group 6 (binary 0110) and groupType 14
            // (1110) give 14 & 6 = 6, so true; groupType 10 (1010) gives 10 & 6 = 2, so false.
            long group = KmkAttributeGroupTool.GetGroupType(pattern, kmkAttributeGroupType);

            // 目的のグループが含まれていたら真を返す
            if ((groupType & group) == group)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// static初期化
        /// </summary>
        static KmkAttributeGroupTool()
        {
            // Runs once, before the first use of the class. Dictionary.Add throws on a repeated
            // key, so each enum member may be listed only once. A duplicate would make this
            // constructor fail, and every later use of the class would throw
            // TypeInitializationException.
            Dictionary<KmkAttributeGroupType, long> pattern1 = new Dictionary<KmkAttributeGroupType, long>();

            // Balance Sheet ------------------
            pattern1.Add(KmkAttributeGroupType.BS科目, 4503599627370496L);
            // Because IsGroupType tests bit containment, an attribute value that holds all bits of
            // several entries counts as belonging to each of them. Changing any value here changes
            // which groups every groupType passed to IsGroupType falls into.
            pattern1.Add(KmkAttributeGroupType.資産, 4504699138998272L);
            pattern1.Add(KmkAttributeGroupType.流動資産, 4504699407433728L);
            pattern1.Add(KmkAttributeGroupType.現預金, 4504699407499264L);
            pattern1.Add(KmkAttributeGroupType.現金, 4504699407499280L);
            pattern1.Add(KmkAttributeGroupType.預金, 4504699407499296L);
            pattern1.Add(KmkAttributeGroupType.売上債権, 4504699407564800L);
            pattern1.Add(KmkAttributeGroupType.売上債権_貸倒引当金, 4504699407564816L);
            pattern1.Add(KmkAttributeGroupType.当座資産, 4504699407695872L);
            pattern1.Add(KmkAttributeGroupType.棚卸資産, 4504699407958016L);
            pattern1.Add(KmkAttributeGroupType.その他流動資産, 4504699408482304L);
            pattern1.Add(KmkAttributeGroupType.その他流動資産_貸倒引当金, 4504699408482320L);
            pattern1.Add(KmkAttributeGroupType.固定資産, 4504699675869184L);
            pattern1.Add(KmkAttributeGroupType.有形固定資産, 4504699675934720L);
            pattern1.Add(KmkAttributeGroupType.有形固定資産_減価償却累計額, 4504699675934736L);
            pattern1.Add(KmkAttributeGroupType.有形固定資産_減損損失累計額, 4504699675934752L);
            pattern1.Add(KmkAttributeGroupType.無形固定資産, 4504699676000256L);
            pattern1.Add(KmkAttributeGroupType.無形固定資産_償却累計額, 4504699676000272L);
            pattern1.Add(KmkAttributeGroupType.無形固定資産_減損損失累計額, 4504699676000288L);
            pattern1.Add(KmkAttributeGroupType.投資その他の資産, 4504699676131328L);
            pattern1.Add(KmkAttributeGroupType.投資その他の資産_貸倒引当金, 4504699676131344L);
            pattern1.Add(KmkAttributeGroupType.繰延資産, 4504700212740096L);
            pattern1.Add(KmkAttributeGroupType.負債, 4505798650626048L);
            pattern1.Add(KmkAttributeGroupType.流動負債, 4505798919061504L);
            pattern1.Add(KmkAttributeGroupType.仕入債務, 4505798919127040L);
            pattern1.Add(KmkAttributeGroupType.その他流動負債, 4505798919192576L);
            pattern1.Add(KmkAttributeGroupType.固定負債, 4505799187496960L);
            pattern1.Add(KmkAttributeGroupType.引当金, 4505799724367872L);
            pattern1.Add(KmkAttributeGroupType.純資産, 4507997673881600L);
            pattern1.Add(KmkAttributeGroupType.株主資本, 4507997942317056L);
            pattern1.Add(KmkAttributeGroupType.資本金, 4507997942382592L);
            pattern1.Add(KmkAttributeGroupType.新株式申込証拠金, 4507997942448128L);
            pattern1.Add(KmkAttributeGroupType.資本剰余金, 4507997942579200L);
            pattern1.Add(KmkAttributeGroupType.資本準備金, 4507997942579216L);
            pattern1.Add(KmkAttributeGroupType.その他資本剰余金, 4507997942579232L);
            pattern1.Add(KmkAttributeGroupType.利益剰余金, 4507997942841344L);
            pattern1.Add(KmkAttributeGroupType.利益準備金, 4507997942841360L);
            pattern1.Add(KmkAttributeGroupType.その他利益剰余金, 4507997942841376L);
            pattern1.Add(KmkAttributeGroupType.繰越利益剰余金, 4507997942841408L);
            pattern1.Add(KmkAttributeGroupType.自己株式, 4507997943365632L);
            pattern1.Add(KmkAttributeGroupType.自己株式申込証拠金, 4507997944414208L);
            pattern1.Add(KmkAttributeGroupType.評価換算差額等, 4507998210752512L);
            pattern1.Add(KmkAttributeGroupType.その他有価証券評価差額金, 4507998210818048L);
            pattern1.Add(KmkAttributeGroupType.繰延ヘッジ損益, 4507998210883584L);
            pattern1.Add(KmkAttributeGroupType.土地再評価差額金, 4507998211014656L);
            pattern1.Add(KmkAttributeGroupType.新株予約権, 4507998747623424L);
            pattern1.Add(KmkAttributeGroupType.BS_その他, 4512395720392704L);
            pattern1.Add(KmkAttributeGroupType.本支店, 4512395988828160L);
            pattern1.Add(KmkAttributeGroupType.対照勘定, 4512396257263616L);
            pattern1.Add(KmkAttributeGroupType.見返勘定, 4512396257329152L);
            pattern1.Add(KmkAttributeGroupType.偶発債務勘定, 4512396257394688L);
            pattern1.Add(KmkAttributeGroupType.諸口, 4512396794134528L);

            // P/L ---------------------------
            pattern1.Add(KmkAttributeGroupType.PL科目, 9007199254740992L);
            // The P/L entries follow the same containment rule as the balance-sheet entries above.
            // Any value added or edited must stay consistent with the groupType values callers
            // pass to IsGroupType, since membership is worked out from bits at run time.
            pattern1.Add(KmkAttributeGroupType.売上高, 9008298766368768L);
            pattern1.Add(KmkAttributeGroupType.売上原価, 9009398277996544L);
            pattern1.Add(KmkAttributeGroupType.商品売上原価, 9009398546432000L);
            pattern1.Add(KmkAttributeGroupType.期首商品売上原価, 9009398546497536L);
            pattern1.Add(KmkAttributeGroupType.期中商品売上原価, 9009398546563072L);
            pattern1.Add(KmkAttributeGroupType.期末商品売上原価, 9009398546694144L);
            pattern1.Add(KmkAttributeGroupType.製品売上原価, 9009398814867456L);
            pattern1.Add(KmkAttributeGroupType.期首製品売上原価, 9009398814932992L);
            pattern1.Add(KmkAttributeGroupType.期中製品売上原価, 9009398815391744L);
            pattern1.Add(KmkAttributeGroupType.当期製品製造原価, 9009398814998528L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_材料費, 9009398814998544L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_材料費_期首, 9009398814998545L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_材料費_期中, 9009398814998546L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_材料費_期末, 9009398814998548L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_労務費, 9009398814998560L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_外注費, 9009398814998592L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_経費, 9009398814998656L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_棚卸資産, 9009398814998784L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_棚卸資産_期首, 9009398814998785L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_棚卸資産_期中, 9009398814998786L);
            pattern1.Add(KmkAttributeGroupType.当期製造原価_棚卸資産_期末, 9009398814998788L);
            pattern1.Add(KmkAttributeGroupType.期末製品売上原価, 9009398815129600L);
            pattern1.Add(KmkAttributeGroupType.完成工事原価, 9009399351738368L);
            pattern1.Add(KmkAttributeGroupType.販売費および一般管理費, 9011597301252096L);
            pattern1.Add(KmkAttributeGroupType.営業外収益, 9015995347763200L);
            pattern1.Add(KmkAttributeGroupType.営業外費用, 9024791440785408L);
            pattern1.Add(KmkAttributeGroupType.特別利益, 9042383626829824L);
            pattern1.Add(KmkAttributeGroupType.特別損失, 9077567998918656L);
            pattern1.Add(KmkAttributeGroupType.法人税等, 9147936743096320L);
            pattern1.Add(KmkAttributeGroupType.中間配当, 9288674231451648L);

            // その他 -------------------------
            pattern1.Add(KmkAttributeGroupType.使用不可, 18014398509481984L);

            // Assigned only after every entry is added. No code here changes the table afterwards,
            // and GetGroupType only reads it.
            s_Pattern1 = pattern1;
        }
        #endregion
    }
}
