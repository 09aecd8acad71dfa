/*
 * Supplies one row of a reference list. Each row knows its index and parent, and fetches its
 * entity from the parent by that index on first read. Text and Detail are empty here and meant to
 * be overridden. Setting Entity also notifies them so the row's labels refresh.
 */
namespace SharedUI
{
    /// <summary>
    /// 参照画面の 1 行の ViewModel。エンティティは親の参照 ViewModel から行番号で取り出します。
    /// </summary>
    public class RefCellViewModel<T> : ViewModelBase, IRefCellViewModel
        where T : class
    {
        private T m_Entity;

        /// <summary>
        /// RefCellViewModel のインスタンスを初期化します。
        /// </summary>
        /// <param name="index">行番号。</param>
        /// <param name="parentViewModel">参照画面の ViewModel。</param>
        public RefCellViewModel(int index, IRefViewModel parentViewModel)
        {
            this.Index = index;
            this.ParentViewModel = parentViewModel;
        }

        public int Index { get; private set; }

        public IRefViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// 行のエンティティを取得または設定します。未設定なら親から取り出します。
        /// </summary>
        public virtual T Entity
        {
            get
            {
                // A null result, for example when the parent's entity is not a T, is not cached,
                // so the next read asks the parent again.
                if (this.m_Entity == null)
                {
                    this.m_Entity = this.ParentViewModel.GetEntity(this.Index) as T;
                }
                return this.m_Entity;
            }
            set
            {
                // This is a reference comparison, so assigning the same object raises no
                // notifications.
                if (this.m_Entity == value)
                {
                    return;
                }
                this.m_Entity = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.Text));
                this.OnPropertyChanged(nameof(this.Detail));
            }
        }

        /// <summary>
        /// 行の主な文字列を取得します。
        /// </summary>
        public virtual string Text
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 行の補足の文字列を取得します。
        /// </summary>
        public virtual string Detail
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 表示の直前に、親からエンティティを取り出して設定します。
        /// </summary>
        public void DemandSetEntity()
        {
            // Unlike the getter, this always asks the parent and goes through the setter, so a
            // changed entity at that index raises the notifications.
            this.Entity = this.ParentViewModel.GetEntity(this.Index) as T;
        }
    }

    /// <summary>
    /// CommonRefCell (Text と Detail の 2 行) で表示する参照行の ViewModel。
    /// </summary>
    public class CommonRefCellViewModel<T> : RefCellViewModel<T>
        where T : class
    {
        public CommonRefCellViewModel(int index, IRefViewModel parentViewModel)
            : base(index, parentViewModel)
        {
        }
    }
}
