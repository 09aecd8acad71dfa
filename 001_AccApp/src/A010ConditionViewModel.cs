/*
 * Edits a copy of the search condition in a modal page and reports back to the caller whether a
 * recalculation is needed. The constructor clones the caller's condition, and the three reference
 * commands each push a RefPage dialog whose selection handler writes the chosen item into that
 * clone. Complete compares the clone with the untouched original, pops the modal page, and raises
 * DemandReCalc with the clone only when a Kmk, Hojo or Bu id differs. Cancel just pops the page,
 * so the clone is dropped. All five commands share the IsNavigating flag, so only one navigation
 * runs at a time.
 */
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


namespace AccApp
{
    public class A010ConditionViewModel : ViewModelBase
    {
        /// <summary>
        /// DemandReCalc のデータ
        /// 再計算に入った際に渡すデータ。
        /// </summary>
        public class DemandReCalcEventArgs : EventArgs
        {
            /// <summary>
            /// The edited clone owned by the closing view model, handed to DemandReCalc subscribers
            /// so they can search again with it.
            /// </summary>
            public A010SearchCondition Condition { get; private set; }

            public DemandReCalcEventArgs(A010SearchCondition condition) : base()
            {
                Condition = condition;
            }
        }
        
        /// <summary>
        /// 画面を閉じる際、再計算が入る場合に発生させるイベント
        /// </summary>
        public event EventHandler<DemandReCalcEventArgs> DemandReCalc;

        // 変更前の表示条件
        A010SearchCondition _OriginalCondition;

        /// <summary>
        /// Commands are created before SearchCondition is assigned because the SearchCondition
        /// setter raises change notifications that bindings may evaluate. CompleteCommand and
        /// CancelCommand get CanExecute callbacks, while the reference commands rely only on the
        /// IsNavigating guard inside their handlers.
        /// </summary>
        public A010ConditionViewModel(A010MainViewModel mainViewModel, A010SearchCondition condition)
        {
            MainViewModel = mainViewModel;
            ShowMainKmkRefCommand = new Command(ExecuteShowMainKmkRef);
            ShowMainHojoRefCommand = new Command(ExecuteShowMainHojoRef);
            ShowMainBuRefCommand = new Command(ExecuteShowMainBuRef);
            CompleteCommand = new Command(ExecuteComplete, CanExecuteComplete);
            CancelCommand = new Command(ExecuteCancel, CanExecuteCancel);

            // 編集用に複製し、変更前の条件を保持する
            SearchCondition = Extentions.CloneBySerializer(condition) as A010SearchCondition;
            // The original is kept by reference and is never edited here. ExecuteComplete compares
            // the clone against it, and cancelling leaves the caller's object exactly as it was.
            _OriginalCondition = condition;
        }

        /// <summary>
        /// Set at the start of each command handler and cleared in its finally block. A second tap
        /// while a page push or pop is still awaited returns at once instead of opening another
        /// dialog.
        /// </summary>
        bool _IsNavigating;
        /// <summary>
        /// ナビゲートフラグ
        /// </summary>
        public bool IsNavigating
        {
            get
            {
                return _IsNavigating;
            }
            set
            {
                if (_IsNavigating == value)
                {
                    return;
                }

                // All five commands are re-queried so bound buttons refresh. Complete and Cancel
                // always report true, so their handlers still depend on the IsNavigating check to
                // block re-entry.
                _IsNavigating = value;
                ShowMainKmkRefCommand.ChangeCanExecute();
                ShowMainHojoRefCommand.ChangeCanExecute();
                ShowMainBuRefCommand.ChangeCanExecute();
                CancelCommand.ChangeCanExecute();
                CompleteCommand.ChangeCanExecute();
            }
        }
 
        /// <summary>
        /// Held weakly so this dialog does not keep the main view model alive. The getter returns
        /// null once the target has been collected.
        /// </summary>
        System.WeakReference _MainViewModel;
        public A010MainViewModel MainViewModel
        {
            get
            {
                if (_MainViewModel == null)
                {
                    return null;
                }
                return _MainViewModel.Target as A010MainViewModel;
            }
            set
            {
                _MainViewModel = new WeakReference(value);
            }
        }


        A010SearchCondition _SearchCondition;
        public A010SearchCondition SearchCondition
        {
            get
            {
                if (_SearchCondition == null)
                {
                    _SearchCondition = new A010SearchCondition();
                }
                return _SearchCondition;
            }
            set
            {
                if (_SearchCondition == value)
                {
                    return;
                }
                // KmkName, HojoName and BuName are computed from the condition, so they are
                // re-announced whenever the whole condition object is replaced.
                _SearchCondition = value;
                OnPropertyChanged(nameof(SearchCondition));
                OnPropertyChanged(nameof(KmkName));
                OnPropertyChanged(nameof(HojoName));
                OnPropertyChanged(nameof(BuName));
            }
        }

        /// <summary>
        /// The null check never fires because the SearchCondition getter lazily creates an
        /// instance. With no selection, the text comes from a freshly constructed Kmk.
        /// </summary>
        public string KmkName
        {
            get
            {
                if (this.SearchCondition == null)
                {
                    return string.Empty;
                }
                return this.SearchCondition.MainKmk.Name;
            }
        }

        public string HojoName
        {
            get
            {
                if (this.SearchCondition == null)
                {
                    return string.Empty;
                }
                return this.SearchCondition.MainHojo.Name;
            }
        }

        public string BuName
        {
            get
            {
                if (this.SearchCondition == null)
                {
                    return string.Empty;
                }
                return this.SearchCondition.MainBu.Name;
            }
        }
 
        /// <summary>
        /// 主力補助の表示部の表示／非表示を取得します。
        /// </summary>
        public bool IsVisibleHojo
        {
            get
            {
                if (SearchCondition == null)
                {
                    return false;
                }
                // Id 0 is treated as "no Hojo selected". For example, after
                // RefKmkViewModel_ItemSelected finds no usable Hojo, the row is hidden.
                return SearchCondition.MainHojo.Id != 0;
            }
        }

        public bool IsVisibleBu
        {
            get
            {
                // Reads the company settings through the main view model's list view model. The Bu
                // row is shown only in the UserNamed management mode.
                var targetComp = MainViewModel.ListViewModel.Comp;
                if (targetComp == null)
                {
                    return false;
                }

                return (targetComp.BuManageMode == AccLib.BuManageMode.UserNamed);
            }
        }

        /// <summary>
        /// 主力科目選択画面表示コマンド
        /// </summary>
        public Command ShowMainKmkRefCommand { get; private set; }
        /// <summary>
        /// Opens the Kmk reference dialog. The handler is subscribed and the binding context is set
        /// before the push, and Initialize runs only after the dialog is on screen.
        /// </summary>
        async void ExecuteShowMainKmkRef()
        {
            if (IsNavigating)
            {
                return;
            }

            PcaException exception = null;
            try
            {
                // Set before the View check so the finally block below clears it even on the early
                // return.
                IsNavigating = true;

                var page = this.View as A010ConditionPage;
                if (page == null)
                {
                    return;
                }

                // The true argument creates the reference view model in its hidden state.
                // Initialize, after the await, is what loads and shows the list.
                var refPage = new RefPage();
                // モデルを非表示で作成する
                var viewModel = new A010RefKmkViewModel(true)
                {
                    View = refPage
                };
                // アイテム選択をハンドルする
                viewModel.ItemSelected += RefKmkViewModel_ItemSelected;

                // モデルの生成と非表示の設定は不可分ですが
                // オブジェクト生成に非同期処理は含められないので
                // 生成と非表示設定を分けるしかありません。

                refPage.BindingContext = viewModel;
                // If this await throws a PcaException, Initialize is skipped and the error is
                // shown after IsNavigating has been reset.
                await page.PushDialogAsync(refPage);

                // 参照表示する
                viewModel.Initialize();

            }
            catch (PcaException e)
            {
                // Only PcaException is turned into an alert. Any other exception is rethrown from
                // this async void method to the synchronization context.
                exception = e;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Cleared before the alert is awaited, so the commands are usable again while the
                // message is on screen.
                IsNavigating = false;
            }
            if (exception != null)
            {
                // The alert is shown on the main view model's page rather than on this dialog's
                // page.
                var page = this.MainViewModel.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        /// <summary>
        /// 主力補助選択画面表示コマンド
        /// </summary>
        public Command ShowMainHojoRefCommand { get; private set; }
        /// <summary>
        /// Same flow as the Kmk reference, but the Hojo list is scoped by passing the currently
        /// selected MainKmk to the reference view model.
        /// </summary>
        async void ExecuteShowMainHojoRef()
        {
            PcaException exception = null;

            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                var page = this.View as A010ConditionPage;
                if (page == null)
                {
                    return;
                }

                var refPage = new RefPage();
                // モデルを非表示で作成する
                var viewModel = new A010RefHojoViewModel(this.SearchCondition.MainKmk, true)
                {
                    View = refPage
                };
                // アイテム選択をハンドルする
                viewModel.ItemSelected += RefHojoViewModel_ItemSelected;

                // モデルの生成と非表示の設定は不可分ですが
                // オブジェクト生成に非同期処理は含められないので
                // 生成と非表示設定を分けるしかありません。

                refPage.BindingContext = viewModel;
                await page.PushDialogAsync(refPage);

                // 参照表示する
                viewModel.Initialize();
            }
            catch (PcaException e)
            {
                exception = e;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsNavigating = false;
            }
            if (exception != null)
            {
                var page = this.MainViewModel.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        /// <summary>
        /// 主力部門選択画面表示コマンド
        /// </summary>
        public Command ShowMainBuRefCommand { get; private set; }
        /// <summary>
        /// Same flow as the Kmk reference. The Bu reference view model is built with two true
        /// flags, and its selection is routed to RefBuViewModel_ItemSelected.
        /// </summary>
        async void ExecuteShowMainBuRef()
        {
            PcaException exception = null;

            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                var page = this.View as A010ConditionPage;
                if (page == null)
                {
                    return;
                }

                var refPage = new RefPage();
                // モデルを非表示で作成する
                var viewModel = new A010RefBuViewModel(true, true)
                {
                    View = refPage
                };
                // アイテム選択をハンドルする
                viewModel.ItemSelected += RefBuViewModel_ItemSelected;

                // モデルの生成と非表示の設定は不可分ですが
                // オブジェクト生成に非同期処理は含められないので
                // 生成と非表示設定を分けるしかありません。

                refPage.BindingContext = viewModel;
                await page.PushDialogAsync(refPage);

                // 参照表示する
                viewModel.Initialize();
            }
            catch (PcaException e)
            {
                exception = e;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsNavigating = false;
            }
            if (exception != null)
            {
                var page = this.MainViewModel.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        /// <summary>
        /// 完了コマンド
        /// </summary>
        public Command CompleteCommand { get; private set; }
        private async void ExecuteComplete()
        {
            PcaException exception = null;
            if (IsNavigating)
            {
                return;
            }
            try
            {
                // Inside the try, the change test is taken before the modal page is popped, and
                // the event is raised only after the pop finishes. Subscribers therefore
                // recalculate once the dialog has closed, and an unchanged condition causes no
                // reload.
                IsNavigating = true;

                var page = this.View as A010ConditionPage;
                if (page == null)
                {
                    return;
                }

                // 条件が変更されているか
                var isChanged = this.SearchCondition.ConfirmChanged(this._OriginalCondition);

                // ページを閉じる。
                await page.Navigation.PopModalAsync();

                // 条件変更しているならば
                // データの再取得を行う
                if (isChanged)
                {
                    // 再計算イベントを発生させる
                    DemandReCalc?.Invoke(this, new DemandReCalcEventArgs(SearchCondition));
                }
            }
            catch (PcaException e)
            {
                exception = e;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsNavigating = false;
            }
            if (exception != null)
            {
                var page = this.MainViewModel.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }
        /// <summary>
        /// Always true. Completion is blocked during navigation only by the IsNavigating check
        /// inside ExecuteComplete.
        /// </summary>
        private bool CanExecuteComplete()
        {
            return true;
        }
        /// <summary>
        /// 中止コマンド
        /// </summary>
        public Command CancelCommand { get; private set; }
        /// <summary>
        /// Pops the page without raising DemandReCalc, so every edit made to the cloned condition
        /// is discarded.
        /// </summary>
        private async void ExecuteCancel()
        {
            PcaException exception = null;
            if (IsNavigating)
            {
                return;
            }
            try
            {
                IsNavigating = true;

                var page = this.View as A010ConditionPage;
                if (page == null)
                {
                    return;
                }

                await page.Navigation.PopModalAsync();
            }
            catch (PcaException e)
            {
                exception = e;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsNavigating = false;
            }
            if (exception != null)
            {
                var page = this.MainViewModel.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }
        private bool CanExecuteCancel()
        {
            return true;
        }

        /// <summary>
        /// 科目参照から項目が選択された際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefKmkViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<AccLib.Kmk> e)
        {
            var viewModel = sender as A010RefKmkViewModel;
            // Unsubscribes on the first selection so a reference dialog updates the condition at
            // most once and its view model does not keep a handler on this instance.
            viewModel.ItemSelected -= RefKmkViewModel_ItemSelected;

            // 条件の科目更新
            this.SearchCondition.UpdateMainKmk(e.Entity);

            // Whenever the Kmk changes, the Hojo is reset: it becomes the first usable Hojo of the
            // new Kmk, ordered by Code, or it is cleared if there is none.
            var hojoIdList = new List<int>();

            // One read scope serves both the id-list query and the single-row lookup that follows.
            using (var parent = SqliteScope.NewForRead())
            {
                // Restricted to the ids the current system user may use, with the extra SQL
                // fragment filtering on the new MainKmk.Id.
                hojoIdList = new AccLib.DAHojo().SelectCanUseIdList(parent, SharedUI.PcaAppContext.Instance.Account.SystemUserId,
                    "AND KmkId = @KmkId ORDER BY Code ASC;", new { KmkId = this.SearchCondition.MainKmk.Id });
                var existHojo = hojoIdList.Count > 0;

                // UpdateMainHojo(null) makes the MainHojo getter produce a fresh Hojo, and
                // IsVisibleHojo uses its Id to hide the row.
                if (!existHojo)
                {
                    this.SearchCondition.UpdateMainHojo(null);
                }

                if (existHojo)
                {
                    // 主力補助を 1 件検索
                    var daHojo = new AccLib.DAHojo();
                    // The first id is looked up again to get the full entity. The trailing First()
                    // throws if the select returns no row for that id.
                    var hojo = daHojo.Select(parent, SharedUI.PcaAppContext.Instance.Account.SystemUserId,
                        "AND Id = @HojoId", new { HojoId = hojoIdList.First() }).First();
                    this.SearchCondition.UpdateMainHojo(hojo);

                    OnPropertyChanged(nameof(this.HojoName));
                }
            }


            // KmkName and IsVisibleHojo are raised after the scope is disposed. HojoName is raised
            // above only in the branch that found a Hojo.
            OnPropertyChanged(nameof(this.KmkName));
            OnPropertyChanged(nameof(IsVisibleHojo));
        }

        /// <summary>
        /// 補助参照から項目が選択された際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefHojoViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<AccLib.Hojo> e)
        {
            var viewModel = sender as A010RefHojoViewModel;
            // Replaces only the Hojo. The Kmk and Bu in the edited condition stay as they were.
            viewModel.ItemSelected -= RefHojoViewModel_ItemSelected;

            // 条件の補助更新
            this.SearchCondition.UpdateMainHojo(e.Entity);

            OnPropertyChanged(nameof(this.HojoName));
        }

        /// <summary>
        /// 部門参照から項目が選択された際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefBuViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<AccLib.Bu> e)
        {
            var viewModel = sender as A010RefBuViewModel;
            // A Bu selection touches only MainBu and BuName, and never the Kmk or Hojo.
            viewModel.ItemSelected -= RefBuViewModel_ItemSelected;

            // 条件の部門更新
            this.SearchCondition.UpdateMainBu(e.Entity);

            OnPropertyChanged(nameof(this.BuName));
        }
    }
}
