/*
 * Plain holder for one combination row: an Id, a KmkId, a HojoUnionId and an update time, with no
 * behaviour, no validation and no cloning support.
 */
using System;

namespace AccLib
{
    /// <summary>
    /// 補助コンビネーションのID一覧を表すCLRオブジェクトです。
    /// </summary>
    public class HojoIdCombination
    {
        /// <summary>
        /// All four fields start at their defaults, 0 and default(DateTime), and the setters store
        /// values unchanged.
        /// </summary>
        private int m_Id;
        private int m_KmkId;
        private int m_HojoUnionId;
        private DateTime m_UpdateTime;

        /// <summary>
        /// 配列のインデックス
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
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
        /// 更新日時
        /// </summary>
        public DateTime UpdateTime
        {
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; }
        }
    }
}
