/*
 * Holds one 補助 master record: its own Id, the KmkId and HojoUnionId it belongs to, code, name and
 * kana, debit and credit tax class IDs, tax calculation and rounding modes, DrCfDirectId, address,
 * phone and fax fields, and an update time. Every property is a plain get/set over a private field
 * with no checks, so null strings or zero IDs are stored exactly as given. The class is marked
 * Serializable, and Clone copies it through the CloneBySerializer helper.
 */
using System;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 補助マスター
    /// </summary>
    [Serializable]
    public class Hojo : ICloneable
    {
        /// <summary>
        /// Every string field starts as string.Empty, so a newly built Hojo returns empty strings
        /// rather than null until a setter assigns null explicitly; the int fields start at 0 and
        /// m_UpdateTime at default(DateTime).
        /// </summary>
        private int m_Id;
        private string m_Code = string.Empty;
        private int m_KmkId;
        private int m_HojoUnionId;
        private string m_Name = string.Empty;
        private string m_Kana = string.Empty;
        private int m_DrTaxClassId;
        private int m_CrTaxClassId;
        /// <summary>
        /// Both tax enums start explicitly at NoneSpecified, so a new record reports no specified
        /// calculation or rounding mode until one is set.
        /// </summary>
        private TaxCalcMode m_TaxCalcMode = TaxCalcMode.NoneSpecified;
        private TaxRoundType m_TaxRoundMode = TaxRoundType.NoneSpecified;
        private int m_DrCfDirectId;
        private string m_Address1 = string.Empty;
        private string m_Address2 = string.Empty;
        private string m_Tel = string.Empty;
        private string m_Fax = string.Empty;
        private DateTime m_UpdateTime;

        /// <summary>
        /// マスターロック区分（クラウドサーバーで使用します）
        /// </summary>
        public MasterLockType MasterLockType { get; set; }


        /// <summary>
        /// 補助ID
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// 補助コード
        /// </summary>
        public string Code
        {
            // The setter stores the value unchanged; nothing here enforces uniqueness, length or
            // non-null.
            get { return m_Code; }
            set { m_Code = value; }
        }

        /// <summary>
        /// 科目ID
        /// </summary>
        public int KmkId
        {
            get { return m_KmkId; }
            set { m_KmkId = value; }
        }

        /// <summary>
        /// 統一補助ID
        /// </summary>
        public int HojoUnionId
        {
            get { return m_HojoUnionId; }
            set { m_HojoUnionId = value; }
        }

        /// <summary>
        /// 補助名称
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// 補助カナ
        /// </summary>
        public string Kana
        {
            get { return m_Kana; }
            set { m_Kana = value; }
        }

        /// <summary>
        /// 借方税区分ID
        /// </summary>
        public int DrTaxClassId
        {
            get { return m_DrTaxClassId; }
            set { m_DrTaxClassId = value; }
        }

        /// <summary>
        /// 貸方税区分ID
        /// </summary>
        public int CrTaxClassId
        {
            get { return m_CrTaxClassId; }
            set { m_CrTaxClassId = value; }
        }

        /// <summary>
        /// 補助消費税計算
        /// </summary>
        public TaxCalcMode TaxCalcMode
        {
            get { return m_TaxCalcMode; }
            set { m_TaxCalcMode = value; }
        }

        /// <summary>
        /// 補助消費税端数処理
        /// </summary>
        public TaxRoundType TaxRoundMode
        {
            get { return m_TaxRoundMode; }
            set { m_TaxRoundMode = value; }
        }

        /// <summary>
        /// 直接段数位置
        /// </summary>
        public int DrCfDirectId
        {
            get { return m_DrCfDirectId; }
            set { m_DrCfDirectId = value; }
        }

        /// <summary>
        /// 住所１
        /// </summary>
        public string Address1
        {
            get { return m_Address1; }
            set { m_Address1 = value; }
        }

        /// <summary>
        /// 住所２
        /// </summary>
        public string Address2
        {
            get { return m_Address2; }
            set { m_Address2 = value; }
        }

        /// <summary>
        /// 補助TEL
        /// </summary>
        public string Tel
        {
            get { return m_Tel; }
            set { m_Tel = value; }
        }

        /// <summary>
        /// 補助FAX
        /// </summary>
        public string Fax
        {
            get { return m_Fax; }
            set { m_Fax = value; }
        }

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime UpdateTime
        {
            // UpdateTime is held as given; nothing in this class sets it on its own.
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; }
        }

        /// <summary>
        /// Returns the CloneBySerializer result for this instance typed as object, so callers cast
        /// it back to Hojo to use its properties.
        /// </summary>
        public object Clone()
        {
            return this.CloneBySerializer();
        }
    }
}
