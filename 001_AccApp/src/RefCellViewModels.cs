/*
 * Reference-cell view models for the Kmk, Hojo and Bu lists. Each exposes its entity's Name as
 * Text and Code as Detail and returns empty strings while no entity is set.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 科目参照セル用のViewModelクラス
    /// </summary>
    public class KmkRefCellViewModel : CommonRefCellViewModel<Kmk>
    {
        /// <summary>
        /// Index and parent view model are handed to the base class unchanged.
        /// </summary>
        public KmkRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        /* Override properties */
        #region Text, Detail
        public override string Text
        {
            // An empty string rather than null is returned before the entity is set.
            get { return Entity == null ? string.Empty : Entity.Name; }
        }
        public override string Detail
        {
            // Code is shown as the secondary line.
            get { return Entity == null ? string.Empty : Entity.Code; }
        }
        #endregion
    }

    /// <summary>
    /// 補助参照セル用のViewModelクラス
    /// </summary>
    public class HojoRefCellViewModel : CommonRefCellViewModel<Hojo>
    {
        public HojoRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        /* Override properties */
        #region Text, Detail
        public override string Text
        {
            // Same null handling as the subject cell.
            get { return Entity == null ? string.Empty : Entity.Name; }
        }
        public override string Detail
        {
            // Code again fills the secondary line.
            get { return Entity == null ? string.Empty : Entity.Code; }
        }
        #endregion
    }

    /// <summary>
    /// 部門参照セル用のViewModelクラス
    /// </summary>
    public class BuRefCellViewModel : CommonRefCellViewModel<Bu>
    {
        public BuRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        /* Override properties */
        #region Text, Detail
        public override string Text
        {
            // Same null handling as the other two cells.
            get { return Entity == null ? string.Empty : Entity.Name; }
        }
        public override string Detail
        {
            // Code is shown as the secondary line here too.
            get { return Entity == null ? string.Empty : Entity.Code; }
        }
        #endregion
    }
}
