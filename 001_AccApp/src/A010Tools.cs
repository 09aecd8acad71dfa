/*
 * Static helpers for the A010 screen: fixed display strings, labels that depend on the mode,
 * formatting of money and tax modes, a lookup of Kmk type, and two routines that act on local
 * data. CreateSearchText builds one tab-joined string per journal entry for searching in memory.
 * ClearLocalCache empties the local SQLite tables inside one nested scope and commits.
 */
using AccLib;
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AccApp
{
    public static class A010Tools
    {

        /// <summary>
        /// One shared instance that LoadProfile assigns when the saved Bu id is "0". Every
        /// condition restored that way refers to this same object.
        /// </summary>
        public static readonly Bu NoneSelectBu = new Bu()
        {
            Name = "指定なし"
        };


        public const string LockEntryString = "******";
        public const string LockEntryMoneyString = "***,***";

        public const string OverFlowMoneyString = "###########";
        public const string OverFlowTaxString = "##########";
        public const string OverFlowZanString = "###########";


        /// <summary>
        /// Only the Genkin and Yokin modes are supported. Any other value throws ArgumentException,
        /// and GetRightText does the same.
        /// </summary>
        public static string GetLeftText(A010Mode mode)
        {
            switch (mode)
            {
                case A010Mode.Genkin:
                    return "入金";
                case A010Mode.Yokin:
                    return "引出";
                default:
                    throw new ArgumentException("未対応の A010Mode が指定されました。");
            }
        }

        public static string GetRightText(A010Mode mode)
        {
            switch (mode)
            {
                case A010Mode.Genkin:
                    return "出金";
                case A010Mode.Yokin:
                    return "預入";
                default:
                    throw new ArgumentException("未対応の A010Mode が指定されました。");
            }
        }



        /// <summary>
        /// "#,0" adds group separators and drops decimals, rounding under the current culture. For
        /// example, 1234567.6 gives "1,234,568 円", and an empty unit gives "1,234,568" with no
        /// trailing space.
        /// </summary>
        public static string CreateMoneyString(this decimal money, string unit = "円")
        {
            if (string.IsNullOrEmpty(unit))
            {
                return string.Format("{0:#,0}", money);
            }
            return string.Format("{0:#,0} {1}", money, unit);
        }

        /// <summary>
        /// Unlisted TaxCalcMode values produce an empty string instead of throwing.
        /// </summary>
        public static string ConvertToString(this TaxCalcMode taxCalcMode)
        {
            switch (taxCalcMode)
            {
                case TaxCalcMode.Include:
                    return "内税";
                case TaxCalcMode.Separate:
                    return "外税";
                case TaxCalcMode.NonTax:
                    return "税なし";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// PL科目かどうか
        /// </summary>
        /// <param name="parentScope"></param>
        /// <param name="systemUserId"></param>
        /// <param name="kmkId"></param>
        /// <returns></returns>
        public static bool IsPLkmk(SqliteScope parentScope, string systemUserId, int kmkId)
        {
            // Runs in a scope nested under the caller's scope. A Kmk id that does not exist
            // returns false.
            using (var sqlScope = new SqliteScope(parentScope))
            {
                var kmk = new DAKmk().Select(sqlScope, systemUserId, string.Format("AND Id = {0}", kmkId)).FirstOrDefault();
                if (kmk == null) return false;

                // Revenue and Expense are combined into one flag value before being passed to
                // IsGroupType.
                return kmk.IsGroupType(KmkAttributeGroupType.Revenue | KmkAttributeGroupType.Expense);
            }
        }

        /// <summary>
        /// A010 のグリッド用データをオンメモリの内部検索のために文字列に変換する
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="isShowKmk"></param>
        /// <returns></returns>
        public static string CreateSearchText(JournalBookEntry entry, bool isShowKmk = false)
        {
            var allString = new List<string>();

            allString.Add(entry.Number.ToString());
            allString.Add(entry.Money.ToString());
            // The raw decimal and the grouped form are both added, so a search for "1000" or for
            // "1,000" matches the same amount.
            allString.Add(CreateMoneyString(entry.Money, string.Empty));
            allString.Add(entry.ZanMoney.ToString());
            allString.Add(CreateMoneyString(entry.ZanMoney, string.Empty));
            allString.Add(entry.MatchTaxMoney.ToString());
            allString.Add(CreateMoneyString(entry.MatchTaxMoney, string.Empty));
            allString.Add(entry.Summary);
            // The day name in parentheses comes from the current culture, so the searchable text
            // follows the device language.
            allString.Add(entry.Date.ToString("yyyy/MM/dd(ddd)"));
            allString.Add(entry.MainBuName);

            // Entries not yet stored in the cloud get a marker, so searching for that marker lists
            // them. Entries already in the cloud add an empty field.
            var unsent = entry.ExistCloud ? string.Empty : "(未転送)";
            allString.Add(unsent);

            // Matched Kmk, Hojo, tax class and Bu names become searchable only when the list is
            // showing them.
            if (isShowKmk)
            {
                allString.Add(entry.MatchKmkName);
                allString.Add(entry.MatchHojoName);
                allString.Add(entry.MatchTaxClassName);
                allString.Add(entry.MatchBuName);
            }

            // A tab separates the fields, so a search term matches across two fields only if it
            // contains a tab.
            return string.Join("\t", allString);
        }

        /// <summary>
        /// 帳簿訂正アウト時、ローカルキャッシュを全削除する
        /// </summary>
        /// <param name="parent"></param>
        public static void ClearLocalCache(SqliteScope parent)
        {
            // Every delete shares one nested scope, and a single commit at the end applies them
            // together.
            using (var scope = new SqliteScope(parent))
            {
                // 下層のテーブルから順に削除する
                new DAAreaUser().Delete(scope, 0);
                new DAMasterLock().Delete(scope, 0);
                new DAFinancingItem().Delete(scope, 0);
                new DAMonthRange().Delete(scope, 0);
                new DASyncChanges().Delete(scope);         // 同期情報も削除
                new DABu().Delete(scope, 0);
                new DAKmkAttribute().Delete(scope, 0);
                new DARem().Delete(scope, 0);
                new DARemEntry().Delete(scope, 0);
                // Journal book entries are deleted twice, once with each value of the third
                // argument.
                new DAJournalBookEntry().Delete(scope, 0, true);
                new DAJournalBookEntry().Delete(scope, 0, false);
                new DAAuto().Delete(scope, 0);
                new DAAutoEntry().Delete(scope, 0);
                new DAComp().Delete(scope, 0);
                new DATaxClass().Delete(scope, 0);
                new DACashFlowItem().Delete(scope, 0);
                new DAKmk().Delete(scope, 0);
                new DAHojo().Delete(scope, 0);
                
                // Commits the nested scope only if needed. Changes are applied only when this line
                // is reached, because an exception from any delete skips it.
                scope.CommitIfNeed();
            }
        }
    }
}
