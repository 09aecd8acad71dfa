/*
 * Cell view models for the reference lists of the travel expense screens. Each one turns the
 * entity of one list row into the text the cell shows. A cell with no entity shows an empty
 * string.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;

namespace AccApp
{
    /// <summary>
    /// 用件参照セル用のViewModelクラス
    /// </summary>
    public class RefBusinessCellViewModel : CommonRefCellViewModel<ExpenseReportHeader>
    {
        public RefBusinessCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public override string Text
        {
            get { return Entity == null ? string.Empty : Entity.Business; }
        }
    }

    /// <summary>
    /// 用務地参照セル用のViewModelクラス
    /// </summary>
    public class RefBusinessToCellViewModel : CommonRefCellViewModel<ExpenseReportHeader>
    {
        public RefBusinessToCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public override string Text
        {
            get { return Entity == null ? string.Empty : Entity.BusinessTo; }
        }
    }

    /// <summary>
    /// 出発地・目的地・経由地参照セル用のViewModelクラス
    /// </summary>
    public class RefPlaceCellViewModel : CommonRefCellViewModel<ExpenseReportBodyDetail>
    {
        public RefPlaceCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        public override string Text
        {
            // Value is cast straight to string. The place types that A020RefPlaceViewModel queries
            // must therefore store text in Value.
            get { return Entity == null ? string.Empty : (string)Entity.Value; }
        }
    }

    /// <summary>
    /// 仮払金参照セル用のViewModelクラス (1行目は「仮払金なし」の空欄)
    /// </summary>
    public class KaribaraikinRefCellViewModel : RefCellViewModel<ExpenseReportHeader>
    {
        public KaribaraikinRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }

        /// <summary>
        /// 用件
        /// </summary>
        public override string Text
        {
            // An entity with Id 0 marks the blank "no suspense payment" row, so it shows nothing
            // even though it is not null.
            get { return Entity == null || Entity.Id == 0 ? string.Empty : Entity.Business; }
        }

        /// <summary>
        /// 実施日と仮払金額
        /// </summary>
        public override string Detail
        {
            // The detail is the start date, two spaces, then the amount with thousands separators.
            // For example, TotalMoney 50000 ends in "50,000円".
            get { return Entity == null || Entity.Id == 0 ? string.Empty : string.Format("{0}  {1:#,0}円", Entity.FromDate.ToString("yyyy/MM/dd (ddd)"), Entity.TotalMoney); }
        }
    }
}
