/*
 * Defines a serializable tax class record, kept in private fields behind plain get/set properties,
 * whose Clone returns a copy of the whole record. It also defines a TaxClassCondition type that
 * carries a list of tax class Ids used as a search condition.
 */
using System;
using PCA.CloudLib;

namespace AccLib
{
    /// <summary>
    /// 課税区分クラス
    /// </summary>
    [Serializable]
    public class TaxClass : ICloneable
    {
        #region  メンバ変数の定義 
        private int m_Id;
        /// <summary>
        /// The string fields start as empty rather than null, so a new instance can be read without
        /// null checks until a caller assigns null.
        /// </summary>
        private string m_Code = String.Empty;
        private string m_Name = String.Empty;
        private string m_Caption = String.Empty;
        /// <summary>
        /// Rate, the integer Ids and the two flags keep their type defaults, 0 or false, until they
        /// are set.
        /// </summary>
        private decimal m_Rate;
        private int m_TargetKmkAttributeId;
        /// <summary>
        /// The start and end dates use IntDate, the same type that the AreaUser data access stores
        /// as plain integers.
        /// </summary>
        private PCA.CloudLib.IntDate m_StartDate;
        private PCA.CloudLib.IntDate m_EndDate;
        private int m_RevisedId;
        private bool m_DisplayMode;
        private RefGroupType m_RefGroupType;
        private bool m_ItemizedDisplayMode;
        /// <summary>
        /// If never set, UpdateTime stays at DateTime.MinValue.
        /// </summary>
        private DateTime m_UpdateTime;
        private int m_PriorId;
        #endregion
        #region 公開プロパティの定義
        /// <summary>
        /// ID
        /// </summary>
        public int Id
        {
            set { m_Id = value; }
            get { return m_Id; }
        }

        /// <summary>
        /// コード
        /// </summary>
        public string Code
        {
            set { m_Code = value; }
            get { return m_Code; }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            set { m_Name = value; }
            get { return m_Name; }
        }

        /// <summary>
        /// キャプション
        /// </summary>
        public string Caption
        {
            set { m_Caption = value; }
            get { return m_Caption; }
        }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal Rate
        {
            set { m_Rate = value; }
            get { return m_Rate; }
        }

        /// <summary>
        /// 対象属性ID
        /// </summary>
        public int TargetKmkAttributeId
        {
            set { m_TargetKmkAttributeId = value; }
            get { return m_TargetKmkAttributeId; }
        }

        /// <summary>
        /// 適用開始年月日
        /// </summary>
        public PCA.CloudLib.IntDate StartDate
        {
            set { m_StartDate = value; }
            get { return m_StartDate; }
        }

        /// <summary>
        /// 適用終了年月日
        /// </summary>
        public PCA.CloudLib.IntDate EndDate
        {
            set { m_EndDate = value; }
            get { return m_EndDate; }
        }

        /// <summary>
        /// 後継ID
        /// </summary>
        public int RevisedId
        {
            set { m_RevisedId = value; }
            get { return m_RevisedId; }
        }

        /// <summary>
        /// 表示モード
        /// </summary>
        public bool DisplayMode
        {
            set { m_DisplayMode = value; }
            get { return m_DisplayMode; }
        }

        /// <summary>
        /// 参照グループ種類
        /// </summary>
        public RefGroupType RefGroupType
        {
            set { m_RefGroupType = value; }
            get { return m_RefGroupType; }
        }

        /// <summary>
        /// 明細表示モード
        /// </summary>
        public bool ItemizedDisplayMode
        {
            set { m_ItemizedDisplayMode = value; }
            get { return m_ItemizedDisplayMode; }
        }

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime UpdateTime
        {
            set { m_UpdateTime = value; }
            get { return m_UpdateTime; }
        }

        /// <summary>
        /// 前ID
        /// </summary>
        public int PriorId
        {
            set { m_PriorId = value; }
            get { return m_PriorId; }
        }
        #endregion

        #region 公開メソッドの定義
        /// <summary>
        /// 指定したインスタンスのディープコピー(複製)を作成する。
        /// </summary>
        public object Clone()
        {
            // The copy is made by CloneBySerializer rather than by assigning members one by one.
            // The result is typed as object, so callers must cast it back to TaxClass.
            return this.CloneBySerializer();
        }
        #endregion

    }

    /// <summary>
    /// 課税区分検索条件クラス
    /// </summary>
    public class TaxClassCondition
    {
        /// <summary>
        /// 課税区分IDリスト
        /// </summary>
        public System.Collections.Generic.List<int> IdList { get; set; }
        /// <summary>
        /// The constructor does not create IdList, so the list stays null until a caller assigns
        /// one. Code reading the condition has to allow for that null.
        /// </summary>
        public TaxClassCondition()
        {
        }
    }
}
