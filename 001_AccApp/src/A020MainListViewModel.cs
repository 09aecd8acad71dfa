/*
 * Drives the two-tab expense report list: Init makes sure the table exists, Reload fills the
 * suspense-payment and travel collections from local SQLite, and RefreshJournalState fetches the
 * latest journal state from the server on a background task, writes it back and reloads. Row
 * selection, new and setting all go through Navigate, which sets IsNavigating so commands and the
 * back button are blocked while a page is being pushed. Child pages receive UpdateList or a reload
 * lambda, so saves and deletes rebuild the list. Each Subscribe method unsubscribes first, so
 * repeated calls leave a single registration.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 出張旅費精算の一覧画面 (仮払金と出張・旅費の 2 つのタブ) のViewModelクラス
    /// </summary>
    public class A020MainListViewModel : ViewModelBase
    {
        /// <summary>
        /// True while Navigate awaits a page push.
        /// </summary>
        bool _IsNavigating;
        /// <summary>
        /// True while RefreshJournalState is talking to the server.
        /// </summary>
        bool _IsBusy;
        bool _IsShutchoRyohiTab;

        /// <summary>
        /// The tab commands have no CanExecute, so switching tabs still works while busy or
        /// navigating.
        /// </summary>
        public A020MainListViewModel()
        {
            NewCommand = new Command(ExecuteNew, CanExecute);
            SettingCommand = new Command(ExecuteSetting, CanExecute);
            ShowKaribaraikinTabCommand = new Command(() => IsShutchoRyohiTab = false);
            ShowShutchoRyohiTabCommand = new Command(() => IsShutchoRyohiTab = true);
        }

        /// <summary>
        /// 仮払金申請の一覧
        /// </summary>
        public ObservableCollection<A020MainListCellViewModel> KaribaraikinItems { get; } = new ObservableCollection<A020MainListCellViewModel>();

        /// <summary>
        /// 出張旅費精算の一覧
        /// </summary>
        public ObservableCollection<A020MainListCellViewModel> ShutchoRyohiItems { get; } = new ObservableCollection<A020MainListCellViewModel>();

        /// <summary>
        /// 出張・旅費のタブを表示中かどうか (false なら仮払金のタブ)
        /// </summary>
        public bool IsShutchoRyohiTab
        {
            get { return _IsShutchoRyohiTab; }
            set
            {
                // IsKaribaraikinTab is derived, so both names are raised on each real change.
                if (_IsShutchoRyohiTab == value) { return; }
                _IsShutchoRyohiTab = value;
                OnPropertyChanged(nameof(IsShutchoRyohiTab));
                OnPropertyChanged(nameof(IsKaribaraikinTab));
            }
        }

        /// <summary>
        /// Has no backing field; change notification comes from the IsShutchoRyohiTab setter.
        /// </summary>
        public bool IsKaribaraikinTab { get { return !IsShutchoRyohiTab; } }

        /// <summary>
        /// Raises no PropertyChanged; a change only refreshes command availability.
        /// </summary>
        public bool IsNavigating
        {
            get { return _IsNavigating; }
            set
            {
                if (_IsNavigating == value) { return; }
                _IsNavigating = value;
                ChangeAllCommandCanExecute();
            }
        }

        /// <summary>
        /// サーバーから申請状態を取得中かどうか
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                // The toolbar enabled state is set directly on the page, so a change must also
                // call UpdateToolbarItem.
                if (_IsBusy == value) { return; }
                _IsBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                ChangeAllCommandCanExecute();
                UpdateToolbarItem();
            }
        }

        /// <summary>
        /// 一覧で選んだ行 (選ぶと詳細画面を開く)
        /// </summary>
        public A020MainListCellViewModel SelectedItem
        {
            // The getter always returns null: raising PropertyChanged in the setter makes the list
            // read null back, so no row stays selected and tapping the same row again still fires.
            get { return null; }
            set
            {
                // Null arrives here when the selection is cleared, and is ignored.
                if (value == null) { return; }
                OnPropertyChanged(nameof(SelectedItem)); // 一覧の選択を外す
                ShowDetail(value.Entity);
            }
        }

        /// <summary>
        /// 新規作成 (表示中のタブの申請を作る)
        /// </summary>
        public Command NewCommand { get; private set; }

        /// <summary>
        /// 設定画面を開く
        /// </summary>
        public Command SettingCommand { get; private set; }

        public Command ShowKaribaraikinTabCommand { get; private set; }

        public Command ShowShutchoRyohiTabCommand { get; private set; }

        /// <summary>
        /// 一覧を読み込み、サーバーの申請状態 (承認) を反映する
        /// </summary>
        public void Init()
        {
            // The table is created before Reload reads from it.
            using (var scope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                new DAExpenseReport().CreateTableIfNeedWrapper(scope);
                scope.CommitIfNeed();
            }

            // Local data is shown first; RefreshJournalState is async void, so Init returns before
            // the server round trip ends.
            Reload();
            RefreshJournalState();
        }

        /// <summary>
        /// 端末の経費申請 (仮登録を除く) を申請日の新しい順に読み込む
        /// </summary>
        void Reload()
        {
            using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                // Temporary entries are excluded; rows on the same date are ordered by descending
                // Id.
                var list = new DAExpenseReport().SelectWrapper(scope, true, "AND State <> @Temporary ORDER BY Date DESC, Id DESC", new { Temporary = (int)ExpenseReportState.Temporary });

                // Both lists are rebuilt from scratch on every reload.
                KaribaraikinItems.Clear();
                ShutchoRyohiItems.Clear();
                foreach (var entity in list)
                {
                    // Only the type "SuspensePayments" goes to the first tab; any other value goes
                    // to the travel tab.
                    var items = entity.ExpenseReportType == "SuspensePayments" ? KaribaraikinItems : ShutchoRyohiItems;
                    items.Add(new A020MainListCellViewModel(entity));
                }
            }
        }

        /// <summary>
        /// 申請中・承認済みの経費申請について、サーバーの最新の仕訳 (承認、伝票番号) を端末に反映する
        /// </summary>
        async void RefreshJournalState()
        {
            // Demo mode never contacts the server.
            if (PcaAppContext.Instance.IsDemoMode) { return; }

            TormetoException exception = null;
            try
            {
                IsBusy = true;
                await Task.Run(() =>
                {
                    var context = PcaAppContext.Instance;
                    using (var scope = SqliteScope.NewForWrite(context.ContextByApp.PermanentDBFileInfo))
                    {
                        var da = new DAExpenseReport();
                        // Only pending or approved reports that already have a server journal
                        // (FirstJournalId not 0) are checked.
                        var combinations = da.SelectIdCombination(scope, "AND State IN (@Unapproved, @Approval) AND FirstJournalId <> 0",
                            new { Unapproved = (int)ExpenseReportState.Unapproved, Approval = (int)ExpenseReportState.Approval });
                        // Returning from the lambda skips the server login, but Reload below still
                        // runs.
                        if (combinations.Count == 0) { return; }

                        var account = context.Account;
                        // Server access runs under a security scope built from the current app's
                        // certificate id and the user's system credentials, with program A210
                        // registered.
                        var target = new PcaSecurityScopeTarget(BCJournal.AppIdForCertDict[account.CurrentAppId], account.SystemUserId, account.PlaneSystemUserPassword);
                        target.Programs.Add(new ProgramInfo(BCJournal.A210, BCJournal.ModuleNameExpenseReport_SDO, "表示できません。"));
                        List<JournalInformation> informations;
                        using (var security = PcaSecurityScope.Enter(context.DataAreaInfo.Name, target, true))
                        {
                            // One server call covers every FirstJournalId.
                            informations = new BCJournal().FindLatestJournalInformation(ExecuteTargetSpecify.SDO, security.JSessionId, combinations.Select(c => c.FirstJournalId).ToList());
                        }
                        // A combination with no matching server entry gets a null
                        // JournalInformation.
                        combinations.ForEach(c => c.JournalInformation = informations.FirstOrDefault(i => i.FirstJournalId == c.FirstJournalId));
                        da.UpdateForJournalInformation(scope, combinations);
                        scope.CommitIfNeed();
                    }
                });
                // Runs back on the calling context after the background write has committed.
                Reload();
            }
            catch (TormetoException ex)
            {
                // Only TormetoException is caught here; other exception types are not.
                exception = ex;
            }
            finally
            {
                // Cleared even on failure, which re-enables the commands and the toolbar.
                IsBusy = false;
            }

            // The message is shown after the finally block, so busy state is already cleared while
            // it is displayed.
            if (exception != null)
            {
                await ShowMessageAsync(exception.Message);
            }
        }

        /// <summary>
        /// 詳細・入力画面で保存・削除された時の一覧の更新
        /// </summary>
        void UpdateList(ExpenseReportHeader entity, bool deleted)
        {
            // Both arguments are ignored; the whole list is reloaded whichever entry changed.
            Reload();
        }

        /// <summary>
        /// Pushes the detail page for the entry's type onto the navigation stack, not modally. The
        /// thumbnail layout is initialized before the push.
        /// </summary>
        void ShowDetail(ExpenseReportHeader entity)
        {
            Navigate(async () =>
            {
                if (entity.ExpenseReportType == "SuspensePayments")
                {
                    var page = new A020KaribaraikinDetailPage();
                    var viewModel = new A020KaribaraikinDetailViewModel(entity, UpdateList, e => Reload()) { View = page };
                    page.BindingContext = viewModel;
                    viewModel.InitializeThumbnailLayout();
                    await Navigation.PushAsync(page);
                }
                else
                {
                    var page = new A020ShutchoRyohiDetailPage();
                    var viewModel = new A020ShutchoRyohiDetailViewModel(entity, UpdateList, e => Reload(), false) { View = page };
                    page.BindingContext = viewModel;
                    viewModel.InitializeThumbnailLayout();
                    await Navigation.PushAsync(page);
                }
            });
        }

        /// <summary>
        /// Opens the input page for the visible tab modally, wrapped in a NavigationPage. The
        /// travel input view model gets null for both the entry and its third callback.
        /// </summary>
        void ExecuteNew()
        {
            Navigate(async () =>
            {
                if (IsShutchoRyohiTab)
                {
                    var page = new A020ShutchoRyohiInputPage();
                    var viewModel = new A020ShutchoRyohiInputViewModel(null, UpdateList, null) { View = page };
                    page.BindingContext = viewModel;
                    viewModel.InitializeThumbnailLayout();
                    await Navigation.PushModalAsync(new NavigationPage(page));
                }
                else
                {
                    var page = new A020KaribaraikinInputPage();
                    var viewModel = new A020KaribaraikinInputViewModel(UpdateList) { View = page };
                    page.BindingContext = viewModel;
                    viewModel.InitializeThumbnailLayout();
                    await Navigation.PushModalAsync(new NavigationPage(page));
                }
            });
        }

        /// <summary>
        /// The setting page gets no callback, so returning from it does not reload the list.
        /// </summary>
        void ExecuteSetting()
        {
            Navigate(async () =>
            {
                var page = new A020SettingPage();
                page.BindingContext = new A020SettingViewModel { View = page };
                await Navigation.PushAsync(page);
            });
        }

        bool CanExecute()
        {
            return !IsNavigating && !IsBusy;
        }

        /// <summary>
        /// The tab commands have no condition, so only these two need refreshing.
        /// </summary>
        void ChangeAllCommandCanExecute()
        {
            NewCommand.ChangeCanExecute();
            SettingCommand.ChangeCanExecute();
        }

        /// <summary>
        /// 画面遷移する。遷移中は他のコマンドを受け付けない
        /// </summary>
        async void Navigate(Func<Task> navigation)
        {
            // Checked here as well as in CanExecute, because row selection reaches ShowDetail
            // without going through a command.
            if (IsNavigating || IsBusy) { return; }

            TormetoException exception = null;
            try
            {
                // Set before the await, so a second tap during the push is rejected.
                IsNavigating = true;
                await navigation();
            }
            catch (TormetoException ex)
            {
                exception = ex;
            }
            finally
            {
                IsNavigating = false;
            }

            if (exception != null)
            {
                await ShowMessageAsync(exception.Message);
            }
        }

        /// <summary>
        /// ツールバーを変更する
        /// </summary>
        public void UpdateToolbarItem()
        {
            // Does nothing until View is set to a Page.
            var page = View as Page;
            if (page == null) { return; }

            // Toolbar items are found by their display text, which must match the page's toolbar.
            page.SetToolbarItemEnabled("新規作成", !IsBusy);
            page.SetToolbarItemEnabled("設定", !IsBusy);
        }

        /// <summary>
        /// MenuUpdatedメッセージを購読する
        /// </summary>
        public void SubscribeMessage()
        {
            UnsubscribeMessage();
            // Whenever the menu is rebuilt, the enabled state is applied again to the new toolbar
            // items.
            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender => UpdateToolbarItem());
        }

        /// <summary>
        /// MenuUpdatedメッセージの購読を解除する
        /// </summary>
        public void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
        }

        /// <summary>
        /// BackPreviewメッセージを購読する (サーバーとのやりとり中は戻らない)
        /// </summary>
        public void SubscribeBackMessage()
        {
            UnsubscribeBackMessage();
            // Back navigation is cancelled while the server refresh or a page push is running.
            MessagingCenter.Subscribe<BackPreviewNotify>(this, "BackPreview", notify =>
            {
                if (IsBusy || IsNavigating)
                {
                    notify.Cancel();
                }
            });
        }

        /// <summary>
        /// BackPreviewメッセージの購読を解除する
        /// </summary>
        public void UnsubscribeBackMessage()
        {
            MessagingCenter.Unsubscribe<BackPreviewNotify>(this, "BackPreview");
        }
    }

    /// <summary>
    /// 出張旅費精算の一覧の 1 行 (A020KaribaraikinListCellDesign.xml / A020ShutchoRyohiListCellDesign.xml が描く値)
    /// </summary>
    public class A020MainListCellViewModel
    {
        /// <summary>
        /// Read-only projection of one ExpenseReportHeader for a list row.
        /// </summary>
        public A020MainListCellViewModel(ExpenseReportHeader entity)
        {
            Entity = entity;
        }

        public ExpenseReportHeader Entity { get; private set; }

        public string ReportDate { get { return Entity.Date.ToString("yyyy/MM/dd (ddd)"); } }
        public string Business { get { return Entity.Business; } }
        /// <summary>
        /// For example, 1234567 becomes "1,234,567円".
        /// </summary>
        public string TotalMoney { get { return string.Format("{0:#,0}円", Entity.TotalMoney); } }
        public string DisplayState { get { return A020Tools.GetExpenseReportStateText(Entity.State); } }
        public Color StateColor { get { return A020Tools.GetExpenseReportStateColor(Entity.State); } }
        public ImageSource SourceRibbon { get { return A020Tools.GetStateRibbon(Entity.State); } }
    }
}
