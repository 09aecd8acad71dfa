/*
 * Holds one row of the DateZan table as plain data. Each column has three parts: a caption
 * constant, a private field and a property whose getter returns the field and whose setter stores
 * the value unchanged. A row carries a date, journal class codes, department, account, sub-account
 * and tax-class IDs, separate debit and credit amounts before tax, separate debit and credit tax
 * amounts, and an update time. The class does no calculation or validation itself. Clone is its
 * only method with logic, and it copies the whole row through CloudLib's CloneBySerializer.
 */
using System;

using TORMETO.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 日次発生データ
    /// </summary>
    [Serializable]
    public class DateZan : ICloneable
    {
        /// <summary>実テーブル名</summary>
        public const string PhysicalTableName = "DateZan";

        /// <summary>マスター名称</summary>
        public const string MasterName = "日次発生データ";

        /// <summary>列名(ID)</summary>
        public const string IdCaption = "ID";

        /// <summary>メンバー変数(ID)</summary>
        int m_Id;

        /// <summary>列名(日付)</summary>
        public const string DateCaption = "日付";

        /// <summary>メンバー変数(日付)</summary>
        IntDate m_Date;

        /// <summary>列名(仕訳区分)</summary>
        public const string JournalClassCaption = "仕訳区分";

        /// <summary>メンバー変数(仕訳区分)</summary>
        JournalClass m_JournalClass;

        /// <summary>列名(日付・仕訳区分)</summary>
        public const string DateClassCaption = "日付・仕訳区分";

        /// <summary>メンバー変数(日付・仕訳区分)</summary>
        int m_DateClass;

        /// <summary>列名(管理会計仕訳区分)</summary>
        public const string ManageClassCaption = "管理会計仕訳区分";

        /// <summary>メンバー変数(管理会計仕訳区分)</summary>
        ManageClass m_ManageClass;

        /// <summary>列名(部門ID)</summary>
        public const string BuIdCaption = "部門ID";

        /// <summary>メンバー変数(部門ID)</summary>
        int m_BuId;

        /// <summary>列名(科目ID)</summary>
        public const string KmkIdCaption = "科目ID";

        /// <summary>メンバー変数(科目ID)</summary>
        int m_KmkId;

        /// <summary>列名(補助ID)</summary>
        public const string HojoIdCaption = "補助ID";

        /// <summary>メンバー変数(補助ID)</summary>
        int m_HojoId;

        /// <summary>列名(税区分ID)</summary>
        public const string TaxClassIdCaption = "税区分ID";

        /// <summary>メンバー変数(税区分ID)</summary>
        int m_TaxClassId;

        /// <summary>列名(借方税抜金額)</summary>
        public const string DrMoneyCaption = "借方税抜金額";

        /// <summary>メンバー変数(借方税抜金額)</summary>
        decimal m_DrMoney;

        /// <summary>列名(貸方税抜金額)</summary>
        public const string CrMoneyCaption = "貸方税抜金額";

        /// <summary>メンバー変数(貸方税抜金額)</summary>
        decimal m_CrMoney;

        /// <summary>列名(借方消費税額)</summary>
        public const string DrTaxMoneyCaption = "借方消費税額";

        /// <summary>メンバー変数(借方消費税額)</summary>
        decimal m_DrTaxMoney;

        /// <summary>列名(貸方消費税額)</summary>
        public const string CrTaxMoneyCaption = "貸方消費税額";

        /// <summary>メンバー変数(貸方消費税額)</summary>
        decimal m_CrTaxMoney;

        /// <summary>列名(本社支社情報ID)</summary>
        public const string HsIdCaption = "本社支社情報ID";

        /// <summary>メンバー変数(本社支社情報ID)</summary>
        int m_HsId;

        /// <summary>列名(合算領域フラグ)</summary>
        public const string CombinationModeCaption = "合算領域フラグ";

        /// <summary>メンバー変数(合算領域フラグ)</summary>
        CombinationMode m_CombinationMode;

        /// <summary>列名(更新日付時間)</summary>
        public const string UpdateTimeCaption = "更新日付時間";

        /// <summary>メンバー変数(更新日付時間)</summary>
        DateTime m_UpdateTime;

        #region プロパティ
        /// <summary>
        /// ID取得設定
        /// </summary>
        /// <value>ID</value>
        public int Id
        {
            // The ID starts at 0 because int fields default to zero. The setter accepts any int,
            // including 0 and negatives, so an unassigned row cannot be told apart from one whose
            // ID really is 0.
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        /// <summary>
        /// 日付取得設定
        /// </summary>
        public IntDate Date
        {
            // IntDate is a CloudLib type, and this property passes it through as given. Nothing
            // here checks it against JournalClass or DateClass.
            get
            {
                return m_Date;
            }
            set
            {
                m_Date = value;
            }
        }

        /// <summary>
        /// 仕訳区分取得設定
        /// </summary>
        public JournalClass JournalClass
        {
            // Until it is assigned, the field holds the enum value 0, which may or may not be a
            // named JournalClass member.
            get
            {
                return m_JournalClass;
            }
            set
            {
                m_JournalClass = value;
            }
        }

        /// <summary>
        /// 日付・仕訳区分取得設定
        /// </summary>
        /// <value>日付・仕訳区分</value>
        public int DateClass
        {
            // DateClass is an independent int. Setting Date or JournalClass does not update it,
            // and nothing here derives it from them or checks it against them, so any code that
            // relies on the three agreeing has to set all three itself.
            get
            {
                return m_DateClass;
            }
            set
            {
                m_DateClass = value;
            }
        }

        /// <summary>
        /// 管理会計仕訳区分取得設定
        /// </summary>
        public ManageClass ManageClass
        {
            // ManageClass is stored separately from JournalClass. Like every enum field here, it
            // defaults to the value 0 until set.
            get
            {
                return m_ManageClass;
            }
            set
            {
                m_ManageClass = value;
            }
        }

        /// <summary>
        /// 部門ID取得設定
        /// </summary>
        /// <value>部門ID</value>
        public int BuId
        {
            // Department, account, sub-account and tax-class IDs are bare ints that default to 0.
            // No lookup or existence check happens when they are set.
            get
            {
                return m_BuId;
            }
            set
            {
                m_BuId = value;
            }
        }

        /// <summary>
        /// 科目ID取得設定
        /// </summary>
        /// <value>科目ID</value>
        public int KmkId
        {
            get
            {
                return m_KmkId;
            }
            set
            {
                m_KmkId = value;
            }
        }

        /// <summary>
        /// 補助ID取得設定
        /// </summary>
        /// <value>補助ID</value>
        public int HojoId
        {
            get
            {
                return m_HojoId;
            }
            set
            {
                m_HojoId = value;
            }
        }

        /// <summary>
        /// 税区分ID取得設定
        /// </summary>
        /// <value>税区分ID</value>
        public int TaxClassId
        {
            get
            {
                return m_TaxClassId;
            }
            set
            {
                m_TaxClassId = value;
            }
        }

        /// <summary>
        /// 借方税抜金額取得設定
        /// </summary>
        /// <value>借方税抜金額</value>
        public decimal DrMoney
        {
            // Debit and credit pre-tax amounts live in two decimal fields, both 0 by default.
            // Nothing here stops both being non-zero or either being negative. For example,
            // DrMoney 1000 with CrMoney 300 is stored as given, and any netting is left to
            // callers.
            get
            {
                return m_DrMoney;
            }
            set
            {
                m_DrMoney = value;
            }
        }

        /// <summary>
        /// 貸方税抜金額取得設定
        /// </summary>
        /// <value>貸方税抜金額</value>
        public decimal CrMoney
        {
            get
            {
                return m_CrMoney;
            }
            set
            {
                m_CrMoney = value;
            }
        }

        /// <summary>
        /// 借方消費税額取得設定
        /// </summary>
        /// <value>借方消費税額</value>
        public decimal DrTaxMoney
        {
            // The tax amounts are not computed from DrMoney or CrMoney. Setting DrMoney to 1000
            // leaves DrTaxMoney at whatever it held, 0 for a new instance.
            get
            {
                return m_DrTaxMoney;
            }
            set
            {
                m_DrTaxMoney = value;
            }
        }

        /// <summary>
        /// 貸方消費税額取得設定
        /// </summary>
        /// <value>貸方消費税額</value>
        public decimal CrTaxMoney
        {
            get
            {
                return m_CrTaxMoney;
            }
            set
            {
                m_CrTaxMoney = value;
            }
        }

        /// <summary>
        /// 本社支社情報ID取得設定
        /// </summary>
        /// <value>本社支社情報ID</value>
        public int HsId
        {
            get
            {
                return m_HsId;
            }
            set
            {
                m_HsId = value;
            }
        }

        /// <summary>
        /// 合算領域フラグ取得設定
        /// </summary>
        public CombinationMode CombinationMode
        {
            // CombinationMode is an enum value passed through unchanged and defaults to 0.
            get
            {
                return m_CombinationMode;
            }
            set
            {
                m_CombinationMode = value;
            }
        }

        /// <summary>
        /// 更新日付時間取得設定
        /// </summary>
        /// <value>更新日付時間</value>
        public DateTime UpdateTime
        {
            // UpdateTime is DateTime.MinValue until something assigns it. The setter does not
            // stamp the current time, so callers must set it themselves.
            get
            {
                return m_UpdateTime;
            }
            set
            {
                m_UpdateTime = value;
            }
        }

        #endregion

        #region クローン
        /// <summary>
        /// クローン
        /// </summary>
        /// <returns>DateZan</returns>
        /// <remarks>
        /// 値型、[DataContract]を圏外し子インスタンスは
        /// ICloneableインターフェイスの派生最終クラス名で生成の事
        /// </remarks>
        public object Clone()
        {
            // The whole object is handed to CloneBySerializer, and its result is returned through
            // an `as` cast. If that call returns something that is not a DateZan, Clone returns
            // null instead of throwing. The return type is object, as ICloneable requires, so
            // callers cast the result back to DateZan.
            return this.CloneBySerializer() as DateZan;
        }
        #endregion
    }
}
