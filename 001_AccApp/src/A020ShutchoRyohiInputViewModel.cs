/*
 * Backs the travel-expense settlement input screen by editing one ExpenseReportHeader in place.
 * Its BodyList holds exactly one SuspensePaymentsId row, whose Value is the id of a referenced
 * advance-payment report (0 for none), followed by the expense detail rows. The constructor
 * creates a temporary record when none is given and loads the referenced advance. Detail edits go
 * out to child pages and come back through MeisaiDone, and RefreshMeisaiList then rebuilds the
 * list and recomputes the total. Save and apply deep-copy the entity in CreateEntity and write it
 * in SaveEntity. Apply then asks the server to create a journal, and CloseAsync runs the caller's
 * callbacks, cancels the registered thumbnail task and pops the modal. The IsNavigating and IsBusy
 * flags are the shared guards: every command's CanExecute reads them, and their setters make all
 * commands re-query.
 */
namespace AccApp
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AccLib;
    using TORMETO.CloudLib;
    using SharedUI;
    using Xamarin.Forms;

    /// <summary>
    /// 出張旅費精算入力画面のビューモデルクラス。
    /// </summary>
    public class A020ShutchoRyohiInputViewModel : ViewModelBase
    {
        /// <summary>
        /// サムネイル追加タスクのキャンセル用のキー。
        /// </summary>
        private const string ThumbnailTaskKey = "A020ShutchoRyohiInputThumbnail";

        /// <summary>
        /// 写真一覧の更新が必要かどうか。
        /// </summary>
        private bool _IsNeedPhotoUpdate;

        /// <summary>
        /// 写真に関するツール類。
        /// </summary>
        private A020PhotoTools _PhotoTools;

        /// <summary>
        /// 画面遷移中かどうか。
        /// </summary>
        private bool _IsNavigating;

        /// <summary>
        /// ビジー（別の処理の実行中）かどうか。
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// 会社情報の実体。
        /// </summary>
        private Comp _Comp;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="entity">経費精算ヘッダ情報 (新規入力は null)。</param>
        /// <param name="updateAction">一覧とサマリ表示の更新アクション。</param>
        /// <param name="photoUpdateAction">写真一覧の更新アクション。</param>
        public A020ShutchoRyohiInputViewModel(ExpenseReportHeader entity, Action<ExpenseReportHeader, bool> updateAction, Action photoUpdateAction)
            : base()
        {
            // Commands are built before Entity is assigned. This is fine because the lambdas only
            // read this.Entity when they run, not when they are created.
            this.CameraCommand = new Command(this.ExecuteCamera, this.CanExecuteCamera);
            this.ExecuteApplyCommand = new Command(this.ExecuteExecuteApply, this.CanExecuteCommand);
            this.SaveCommand = new Command(this.ExecuteSave, this.CanExecuteCommand);
            this.CancelCommand = new Command(this.ExecuteCancel, this.CanExecuteCommand);
            this.ShowBusinessRefCommand = new Command(() => this.ShowRef(new A020RefBusinessViewModel(), e => this.Business = e.Business), this.CanExecuteCommand);
            this.ShowBusinessToRefCommand = new Command(() => this.ShowRef(new A020RefBusinessToViewModel(), e => this.BusinessTo = e.BusinessTo), this.CanExecuteCommand);
            // The lambda builds a new reference view model on each execution, so each ShowRef call
            // gets a fresh ItemSelected subscriber and handlers never pile up.
            this.ShowKaribaraikinRefCommand = new Command(() => this.ShowRef(new A020RefKaribaraikinViewModel(this.Entity.Id), this.SelectKaribaraikin), this.CanExecuteCommand);
            this.AddMeisaiCommand = new Command(this.ExecuteAddMeisai, this.CanExecuteCommand);

            // For a new input, a record is inserted right away so it has an Id and UniqueId that
            // the photo tools and detail rows can refer to.
            if (entity == null)
            {
                // パラメータが NULL だったなら新規入力なので、テンポラリレコードを作る。
                using (SqliteScope sqliteScope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    // The insert is committed at once, so the temporary record exists in the
                    // permanent DB even if the screen is later cancelled.
                    entity = new DAExpenseReport().InsertTemporary(sqliteScope, "TravelingExpenses");
                    sqliteScope.CommitIfNeed();
                }

                // 日付は入力当日をデフォルト値として設定し、会計年度の日付範囲外だった場合は会計年度開始日をデフォルト値として設定する。
                IntDate date = IntDate.UtcNow;
                // Comp can be null because it comes from SingleOrDefault, and then today's date is
                // kept. If today falls before StartDate or after EndDate of the fiscal year, the
                // report date falls back to StartDate.
                if (this.Comp != null && (date < this.Comp.StartDate || this.Comp.EndDate < date))
                {
                    date = this.Comp.StartDate;
                }

                // Only the report date is clamped to the fiscal year; the trip range dates are
                // always set to today.
                entity.Date = date;
                entity.FromDate = IntDate.UtcNow;
                entity.EndDate = IntDate.UtcNow;

                // 仮払金の参照 (0 は仮払金なし)。
                entity.BodyList.Add(new ExpenseReportBody { ExpenseReportId = entity.Id, BodyType = "SuspensePaymentsId", Value = 0, OrderNumber = 1 });
            }

            // From here on Entity is never null, which PhotoTools, SuspensePaymentsIdBody and the
            // date properties all depend on.
            this.Entity = entity;
            this.UpdateAction = updateAction;
            this.PhotoUpdateAction = photoUpdateAction;

            // SuspensePaymentsIdBody uses Single, so an existing entity passed in must already
            // carry exactly one SuspensePaymentsId row; zero or more than one throws
            // InvalidOperationException.
            int refId = (int)this.SuspensePaymentsIdBody.Value;
            if (refId != 0)
            {
                using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    // SingleOrDefault leaves RefEntity null if the referenced report is missing,
                    // and the screen then shows the no-advance text with an amount of 0.
                    this.RefEntity = new DAExpenseReport().SelectHeader(sqliteScope, "AND Id = @Id", new { Id = refId }).SingleOrDefault();
                }
            }

            // This fills MeisaiList and computes TotalMoney before the view binds. A calculation
            // error surfaces from the constructor as a PcaBusinessException.
            this.RefreshMeisaiList();
        }

        /// <summary>
        /// 写真に関するツール類のプロパティ。
        /// </summary>
        public A020PhotoTools PhotoTools
        {
            get
            {
                // The photo tools are created lazily on first read and then reused. They are bound
                // to the Entity's UniqueId and Id, which never change after construction.
                if (this._PhotoTools == null)
                {
                    this._PhotoTools = new A020PhotoTools(this.Entity.UniqueId, this.Entity.Id);
                }

                return this._PhotoTools;
            }
        }

        /// <summary>
        /// 経費精算ヘッダ情報のプロパティ。
        /// </summary>
        public ExpenseReportHeader Entity { get; private set; }

        /// <summary>
        /// 参照先の仮払金申請 (仮払金なしは null) のプロパティ。
        /// </summary>
        public ExpenseReportHeader RefEntity { get; private set; }

        /// <summary>
        /// 一覧とサマリ表示の更新アクションのプロパティ。
        /// </summary>
        public Action<ExpenseReportHeader, bool> UpdateAction { get; private set; }

        /// <summary>
        /// 写真一覧の更新アクションのプロパティ。
        /// </summary>
        public Action PhotoUpdateAction { get; private set; }

        /// <summary>
        /// 画面を閉じた後に呼ぶアクションのプロパティ。
        /// </summary>
        public Action CloseCompletedAction { get; set; }

        /// <summary>
        /// 会社情報のプロパティ。
        /// </summary>
        public Comp Comp
        {
            get
            {
                // The company row is cached once it is found. If the query returns no row, _Comp
                // stays null and every later read queries again. The scope is opened with no
                // arguments, unlike the permanent-DB scopes used elsewhere in this class.
                if (this._Comp == null)
                {
                    using (SqliteScope sqliteScope = SqliteScope.NewForRead())
                    {
                        this._Comp = new DAComp().Select(sqliteScope).SingleOrDefault();
                    }
                }

                return this._Comp;
            }
        }

        /// <summary>
        /// 画面遷移中かどうかのプロパティ。
        /// </summary>
        public bool IsNavigating
        {
            get
            {
                return this._IsNavigating;
            }

            set
            {
                // Skipping unchanged values avoids redundant notifications and needless
                // re-evaluation of every command.
                if (this._IsNavigating == value)
                {
                    return;
                }

                this._IsNavigating = value;
                this.OnPropertyChanged(nameof(this.IsNavigating));
                // CanExecuteCommand reads IsNavigating, so all bound commands must be told to
                // re-query whenever it flips.
                this.ChangeAllCommandCanExecute();
            }
        }

        /// <summary>
        /// ビジー（別処理の実行中）かどうかのプロパティ。
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this._IsBusy;
            }

            set
            {
                if (this._IsBusy == value)
                {
                    return;
                }

                this._IsBusy = value;
                this.OnPropertyChanged(nameof(this.IsBusy));
                // IsBusy also drives the image-add toolbar item, which has no command of its own,
                // so it is updated by hand here.
                this.ChangeAllCommandCanExecute();
                this.UpdateToolbarItem();
            }
        }

        /// <summary>
        /// 申請日のプロパティ。
        /// </summary>
        public DateTime ReportDate
        {
            get { return (DateTime)this.Entity.Date; }
            // SetDate picks up "ReportDate" through CallerMemberName, so the notification names
            // this property without passing it explicitly.
            set { this.SetDate(value, d => this.Entity.Date = d, this.Entity.Date); }
        }

        /// <summary>
        /// カレンダー表示で使用する日付フォーマットのプロパティ。
        /// </summary>
        public string DateFormat
        {
            // "ddd" adds the current culture's abbreviated weekday. The same format is used to
            // build DateText and FromDateText when saving.
            get { return "yyyy/MM/dd (ddd)"; }
        }

        /// <summary>
        /// 日付範囲（自）のプロパティ。（至）より後なら（至）も合わせる。
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return (DateTime)this.Entity.FromDate;
            }

            set
            {
                // If the new start date is after the stored end date, the end date is moved to
                // match. The EndDate setter then finds EndDate equal to FromDate, fails its own
                // check and does not call back here, so the recursion stops after one step.
                this.SetDate(value, d => this.Entity.FromDate = d, this.Entity.FromDate);
                if (this.Entity.EndDate < this.Entity.FromDate)
                {
                    this.EndDate = value;
                }
            }
        }

        /// <summary>
        /// 日付範囲（至）のプロパティ。（自）より前なら（自）も合わせる。
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return (DateTime)this.Entity.EndDate;
            }

            set
            {
                this.SetDate(value, d => this.Entity.EndDate = d, this.Entity.EndDate);
                // This mirrors FromDate. Setting an end earlier than the start pulls the start
                // back to the same day, and that setter's check then finds the range valid and
                // stops.
                if (this.Entity.EndDate < this.Entity.FromDate)
                {
                    this.FromDate = value;
                }
            }
        }

        /// <summary>
        /// 用件のプロパティ。
        /// </summary>
        public string Business
        {
            get
            {
                return this.Entity.Business;
            }

            set
            {
                // Each text setter writes straight into Entity, so the entity always holds the
                // current screen values without a separate copy step.
                if (this.Entity.Business == value)
                {
                    return;
                }

                this.Entity.Business = value;
                this.OnPropertyChanged(nameof(this.Business));
            }
        }

        /// <summary>
        /// 用務地のプロパティ。
        /// </summary>
        public string BusinessTo
        {
            get
            {
                return this.Entity.BusinessTo;
            }

            set
            {
                if (this.Entity.BusinessTo == value)
                {
                    return;
                }

                this.Entity.BusinessTo = value;
                this.OnPropertyChanged(nameof(this.BusinessTo));
            }
        }

        /// <summary>
        /// メモのプロパティ。
        /// </summary>
        public string Memo
        {
            get
            {
                return this.Entity.Memo;
            }

            set
            {
                if (this.Entity.Memo == value)
                {
                    return;
                }

                this.Entity.Memo = value;
                this.OnPropertyChanged(nameof(this.Memo));
            }
        }

        /// <summary>
        /// 参照先の仮払金申請（表示用）のプロパティ。
        /// </summary>
        public string Karibaraikin
        {
            // Shows the referenced advance as its Business text with its start date in DateFormat,
            // or the fixed none text when no advance is linked.
            get { return this.RefEntity == null ? "なし" : string.Format("{0} ({1})", this.RefEntity.Business, this.RefEntity.FromDate.ToString(this.DateFormat)); }
        }

        /// <summary>
        /// 仮払金額（表示用書式変換済み）のプロパティ。
        /// </summary>
        public string KaribaraikinMoney
        {
            // "#,0" groups thousands and drops decimals, so 12345 becomes "12,345円" under a
            // culture that uses a comma separator. When no advance is linked, it shows 0円.
            get { return string.Format("{0:#,0}円", this.RefEntity == null ? 0 : this.RefEntity.TotalMoney); }
        }

        /// <summary>
        /// 旅費合計（表示用書式変換済み）のプロパティ。
        /// </summary>
        public string RyohiTotalMoney
        {
            // Only detail rows are summed. The SuspensePaymentsId row's Value holds a report id,
            // not money, so including it would add that id to the total.
            get { return string.Format("{0:#,0}円", this.MeisaiBodies.Sum(b => (decimal)b.Value)); }
        }

        /// <summary>
        /// 差引過不足額（仮払金額 - 旅費合計、表示用書式変換済み）のプロパティ。
        /// </summary>
        public string TotalMoney
        {
            // This property only formats a stored value. The value itself is computed by
            // RefreshMeisaiList, which also raises the change notification for it.
            get { return string.Format("{0:#,0}円", this.Entity.TotalMoney); }
        }

        /// <summary>
        /// 旅費明細の一覧のプロパティ。
        /// </summary>
        public ObservableCollection<RyohiMeisaiViewModel> MeisaiList { get; } = new ObservableCollection<RyohiMeisaiViewModel>();

        /// <summary>
        /// カメラ、カメラロールから登録を処理するコマンドのプロパティ。
        /// </summary>
        public Command CameraCommand { get; private set; }

        /// <summary>
        /// 「保存して申請」コマンドのプロパティ。
        /// </summary>
        public Command ExecuteApplyCommand { get; private set; }

        /// <summary>
        /// 「保存」コマンドのプロパティ。
        /// </summary>
        public Command SaveCommand { get; private set; }

        /// <summary>
        /// 「キャンセル」コマンドのプロパティ。
        /// </summary>
        public Command CancelCommand { get; private set; }

        /// <summary>
        /// 「用件参照」コマンドのプロパティ。
        /// </summary>
        public Command ShowBusinessRefCommand { get; private set; }

        /// <summary>
        /// 「用務地参照」コマンドのプロパティ。
        /// </summary>
        public Command ShowBusinessToRefCommand { get; private set; }

        /// <summary>
        /// 「仮払金参照」コマンドのプロパティ。
        /// </summary>
        public Command ShowKaribaraikinRefCommand { get; private set; }

        /// <summary>
        /// 「明細を追加」コマンドのプロパティ。
        /// </summary>
        public Command AddMeisaiCommand { get; private set; }

        /// <summary>
        /// 仮払金の参照 (SuspensePaymentsId) の経費申請内容。
        /// </summary>
        private ExpenseReportBody SuspensePaymentsIdBody
        {
            // Single makes a missing or duplicated SuspensePaymentsId row throw instead of
            // silently picking one.
            get { return this.Entity.BodyList.Single(b => b.BodyType == "SuspensePaymentsId"); }
        }

        /// <summary>
        /// 旅費明細 (交通費・宿泊費・日当・雑費) の経費申請内容。
        /// </summary>
        private IEnumerable<ExpenseReportBody> MeisaiBodies
        {
            // Every row other than the advance reference counts as a detail row, whatever its
            // BodyType.
            get { return this.Entity.BodyList.Where(b => b.BodyType != "SuspensePaymentsId"); }
        }

        /// <summary>
        /// 日付を設定して変更を通知する。
        /// </summary>
        private void SetDate(DateTime value, Action<IntDate> set, IntDate current, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The incoming DateTime is compared after conversion to IntDate, so a value equal to
            // the stored one raises no notification.
            if (current == (IntDate)value)
            {
                return;
            }

            set((IntDate)value);
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// 旅費明細の一覧と合計を作り直す。
        /// </summary>
        private void RefreshMeisaiList()
        {
            // The list is rebuilt from scratch rather than patched. Each row view model gets
            // EditMeisai as its callback, so an edit always reaches the current BodyList entry.
            this.MeisaiList.Clear();
            foreach (ExpenseReportBody body in this.MeisaiBodies)
            {
                this.MeisaiList.Add(new RyohiMeisaiViewModel(body, this.EditMeisai));
            }

            try
            {
                // The total is computed from the full BodyList together with the referenced
                // advance. The library's AccBusinessException is rethrown with the same message as
                // PcaBusinessException, so callers only deal with the app-layer type.
                this.Entity.TotalMoney = DAExpenseReport.CalcTotalMoney("TravelingExpenses", this.Entity.BodyList, this.RefEntity);
            }
            catch (AccBusinessException ex)
            {
                throw new PcaBusinessException(ex.Message);
            }

            // These display properties have no setters, so they must be notified by hand after any
            // change to the rows or the reference.
            this.OnPropertyChanged(nameof(this.Karibaraikin));
            this.OnPropertyChanged(nameof(this.KaribaraikinMoney));
            this.OnPropertyChanged(nameof(this.RyohiTotalMoney));
            this.OnPropertyChanged(nameof(this.TotalMoney));
        }

        /// <summary>
        /// 仮払金が参照で選択された時の処理。
        /// </summary>
        private void SelectKaribaraikin(ExpenseReportHeader header)
        {
            // The advance is linked by writing its Id into the reference row's Value. An Id of 0
            // means none, as in the constructor, so choosing an entry with Id 0 clears RefEntity
            // and the screen shows the none text with 0円.
            this.SuspensePaymentsIdBody.Value = header.Id;
            this.RefEntity = header.Id == 0 ? null : header;
            this.RefreshMeisaiList();
        }

        /// <summary>
        /// 「明細を追加」の処理を実行する。明細の種類を選んで明細入力画面を開く。
        /// </summary>
        private async void ExecuteAddMeisai()
        {
            // The action sheet needs a Page to display on; without one, or while navigating,
            // nothing happens.
            Page page = this.View as Page;
            if (page == null || this.IsNavigating)
            {
                return;
            }

            // The two arrays are parallel, so an index maps a label to its body type. For example,
            // picking the second label gives index 1 and opens a "LodgingCost" row. Cancel or
            // dismissal yields a value not in types, IndexOf returns -1, and nothing opens.
            string[] types = new string[] { "交通費", "宿泊費", "日当", "雑費" };
            string[] bodyTypes = new string[] { "TransportationCost", "LodgingCost", "DailyAllowance", "IncidentalCost" };
            string selected = await page.DisplayActionSheetExt(string.Empty, "キャンセル", null, types);
            int index = Array.IndexOf(types, selected);
            if (index >= 0)
            {
                // A null original tells ShowMeisaiPage and MeisaiDone that this is a new row to
                // append.
                this.ShowMeisaiPage(null, bodyTypes[index]);
            }
        }

        /// <summary>
        /// 旅費明細の編集ボタンが押された時の処理。
        /// </summary>
        private void EditMeisai(ExpenseReportBody body)
        {
            // This row callback does not go through a Command, so it applies the same CanExecute
            // condition itself before opening the page.
            if (!this.CanExecuteCommand())
            {
                return;
            }

            this.ShowMeisaiPage(body, body.BodyType);
        }

        /// <summary>
        /// 明細入力画面 (交通費は A020KotsuhiPage、ほかは A020MeisaiPage) を開く。
        /// </summary>
        /// <param name="original">編集する明細 (新規は null)。</param>
        /// <param name="bodyType">明細の種別名。</param>
        private async void ShowMeisaiPage(ExpenseReportBody original, string bodyType)
        {
            // This re-checks IsNavigating because it is reached from both the add path and the
            // edit path.
            if (this.IsNavigating || this.Navigation == null)
            {
                return;
            }

            try
            {
                // The guard covers only the push itself. The finally clears it once PushAsync
                // completes, not when the child page later closes.
                this.IsNavigating = true;

                // The closure captures original, so MeisaiDone can find the row being edited in
                // BodyList when the child page reports back.
                Action<ExpenseReportBody, bool> doneAction = (body, deleted) => this.MeisaiDone(original, body, deleted);
                // Transportation rows use their own page and view model; every other type shares
                // the generic detail page. Both receive the trip start date and the same
                // completion callback.
                if (bodyType == "TransportationCost")
                {
                    A020KotsuhiPage view = new A020KotsuhiPage();
                    view.BindingContext = new A020KotsuhiViewModel(original, this.Entity.FromDate, doneAction) { View = view };
                    await this.Navigation.PushAsync(view);
                }
                else
                {
                    A020MeisaiPage view = new A020MeisaiPage();
                    view.BindingContext = new A020MeisaiViewModel(original, bodyType, this.Entity.FromDate, doneAction) { View = view };
                    await this.Navigation.PushAsync(view);
                }
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// 明細入力画面が完了した時の処理。明細の金額を計算して (計算できない明細は例外) 一覧に反映する。
        /// </summary>
        /// <param name="original">編集前の明細 (新規は null)。</param>
        /// <param name="body">入力された明細。</param>
        /// <param name="deleted">削除されたなら true。</param>
        private void MeisaiDone(ExpenseReportBody original, ExpenseReportBody body, bool deleted)
        {
            // -1 marks a new row. For an edit, this is the position of the original row in
            // BodyList.
            int index = original == null ? -1 : this.Entity.BodyList.IndexOf(original);
            if (deleted)
            {
                this.Entity.BodyList.RemoveAt(index);
            }
            else
            {
                // The row amount is always recomputed from its details before it is stored, so a
                // Value set by the child page is overwritten.
                body.Value = DAExpenseReport.CalcBodyMoney(body.BodyType, body.DetailList);
                if (index < 0)
                {
                    // New rows go to the end, after the reference row that was added first.
                    // Replacing in place keeps the order that CreateEntity turns into OrderNumber.
                    this.Entity.BodyList.Add(body);
                }
                else
                {
                    this.Entity.BodyList[index] = body;
                }
            }

            // Rebuilding updates the list, the travel total and the net total in one place after
            // every add, edit or delete.
            this.RefreshMeisaiList();
        }

        /// <summary>
        /// 参照画面を開く。
        /// </summary>
        private async void ShowRef<T>(RefViewModelBase<T, int> viewModel, Action<T> selected)
            where T : class, new()
        {
            // T is the entity type listed by the reference dialog; the selected callback maps the
            // chosen entity onto this screen.
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                // Reference lists open as dialogs, so a DialogHostPage is required. The early
                // return still runs the finally that clears IsNavigating.
                DialogHostPage dialogHost = this.View as DialogHostPage;
                if (dialogHost == null)
                {
                    return;
                }

                RefPage view = new RefPage();
                viewModel.View = view;
                viewModel.ItemSelected += (sender, e) => selected(e.Entity);
                view.BindingContext = viewModel;

                // IsNavigating is cleared as soon as the dialog is pushed. While the dialog stays
                // open, CanExecuteCommand keeps commands blocked through page.IsOpened instead.
                await dialogHost.PushDialogAsync(view);

                // ビューは画面のコントロールを初期化してから初期化処理。
                viewModel.Initialize();
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// 「カメラ、カメラロールから登録」の処理を実行する。
        /// </summary>
        private async void ExecuteCamera()
        {
            // Camera needs this exact page type because it looks up the thumbnail layout and the
            // scroll view by name.
            A020ShutchoRyohiInputPage contentPage = this.View as A020ShutchoRyohiInputPage;
            if (contentPage == null || this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                // The alert is awaited before the outer finally runs, so IsNavigating stays true
                // and other commands remain blocked until the user dismisses it.
                TormetoException takenException = null;
                try
                {
                    // 「カメラから追加」と「ライブラリから追加」を表示 (カメラが使えない環境では「ライブラリから追加」のみ)
                    string[] commands = this.PhotoTools.IsCameraSupport()
                        ? new string[] { "カメラから追加", "ライブラリから追加" }
                        : new string[] { "ライブラリから追加" };

                    ExpenseReportImage image = null;
                    // Cancel or any other result matches no case and leaves image null, so nothing
                    // is added.
                    switch (await contentPage.DisplayActionSheetExt(string.Empty, "キャンセル", null, commands))
                    {
                        case "カメラから追加":
                            image = await this.PhotoTools.TakePicture();
                            break;
                        case "ライブラリから追加":
                            image = await this.PhotoTools.SelectFromPicture();
                            break;
                    }

                    // A non-null image means a photo was stored, so the image list is reloaded
                    // before its thumbnail is shown.
                    if (image != null)
                    {
                        // 登録済みの写真情報を DB から読み直す。
                        this.ReloadImageList();

                        A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                        if (thumbnailLayout != null)
                        {
                            // The single new thumbnail is added with CancellationToken.None and is
                            // not registered with TaskCanceller, unlike the bulk load in
                            // InitializeThumbnailLayout.
                            await thumbnailLayout.AddPhotoImages(new A020ThumbnailInfo[] { new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image)) }, CancellationToken.None);

                            A020ScrollView scrollView = contentPage.FindByName<A020ScrollView>(nameof(A020ScrollView));
                            if (scrollView != null)
                            {
                                scrollView.FireDemandScrollToEnd();
                            }

                            // The thumbnail cache schedule depends on layout size and scroll
                            // position, so it is refreshed after the layout grows.
                            this.RefreshImageCash();
                        }

                        // This flag makes CloseAsync and the BackPreview handler call
                        // PhotoUpdateAction so the caller's photo list is refreshed.
                        this._IsNeedPhotoUpdate = true;
                    }
                }
                catch (TormetoException exception)
                {
                    takenException = exception;
                }

                if (takenException != null)
                {
                    await contentPage.DisplayAlertExt(string.Empty, takenException.Message, "OK");
                }
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// 「カメラ、カメラロールから登録」の実行可否を返す。
        /// </summary>
        private bool CanExecuteCamera()
        {
            // Besides the common busy, navigating and open-dialog checks, the camera is only
            // enabled while the view is the input page.
            return this.View is A020ShutchoRyohiInputPage && this.CanExecuteCommand();
        }

        /// <summary>
        /// 「保存して申請」の処理を実行する。
        /// </summary>
        private async void ExecuteExecuteApply()
        {
            if (this.IsNavigating)
            {
                return;
            }

            // The outcome is recorded so the error message and CloseCompletedAction run only after
            // finally has cleared IsBusy and IsNavigating.
            Exception exception = null;
            bool closed = false;
            try
            {
                this.IsNavigating = true;

                // 保存ボタンを押した時と同様の保存処理を実行する。
                ExpenseReportHeader savedEntity;
                try
                {
                    // A null result means the required Business text was missing and a toast has
                    // already been shown. Returning here still runs the finally.
                    savedEntity = this.SaveEntity(this.CreateEntity());
                    if (savedEntity == null)
                    {
                        return;
                    }

                    // CreateEntity changes State only on its copy, so the saved State is copied
                    // back. A later Cancel then tests the saved state rather than the old
                    // Temporary one.
                    this.Entity.State = savedEntity.State;
                }
                catch (TormetoBusinessException ex)
                {
                    Tools.ShowToast(ex.Message);
                    return;
                }

                // IsBusy is set only for the server phase, which also disables the image-add
                // toolbar item while it runs.
                this.IsBusy = true;

                // 仕訳作成の前処理をサーバへ要求する。
                await A020ServerAccessManager.Instance.PreCreateJournal();

                // Settings are read after the pre-step and passed, together with the saved entity,
                // to the journal request.
                ExpenseReportSetting entitySetting = A020SettingViewModel.LoadSettings();

                // サーバへ問い合わせて仕訳を作成する。
                ExpenseReportHeader resultEntity = await A020ServerAccessManager.Instance.CreateJournal(savedEntity, entitySetting);
                // If the server returns no entity, the screen stays open, although the local save
                // above has already been committed.
                if (resultEntity != null)
                {
                    closed = await this.CloseAsync(resultEntity);
                }
            }
            catch (TormetoException exceptionTemp)
            {
                exception = exceptionTemp;
            }
            finally
            {
                // Both flags are cleared even when the server calls throw, so the screen never
                // stays locked.
                this.IsBusy = false;
                this.IsNavigating = false;
            }

            if (exception != null)
            {
                await ShowMessageAsync(exception.Message);
            }

            if (closed)
            {
                // This runs only after the modal has actually been popped and the guards reset.
                this.CloseCompletedAction?.Invoke();
            }
        }

        /// <summary>
        /// 「保存」の処理を実行する。
        /// </summary>
        private async void ExecuteSave()
        {
            if (this.IsNavigating)
            {
                return;
            }

            Exception exception = null;
            bool closed = false;
            try
            {
                this.IsNavigating = true;

                // A null result means required input was missing; a toast was shown and the screen
                // stays open.
                ExpenseReportHeader savedEntity = this.SaveEntity(this.CreateEntity());
                if (savedEntity != null)
                {
                    closed = await this.CloseAsync(savedEntity);
                }
            }
            catch (TormetoBusinessException ex)
            {
                Tools.ShowToast(ex.Message);
            }
            catch (TormetoException exceptionTemp)
            {
                exception = exceptionTemp;
            }
            finally
            {
                this.IsNavigating = false;
            }

            if (exception != null)
            {
                await ShowMessageAsync(exception.Message);
            }

            if (closed)
            {
                this.CloseCompletedAction?.Invoke();
            }
        }

        /// <summary>
        /// 「キャンセル」の処理を実行する。
        /// </summary>
        private async void ExecuteCancel()
        {
            if (this.IsNavigating)
            {
                return;
            }

            bool closed = false;
            try
            {
                this.IsNavigating = true;

                // A Temporary record was never saved from this screen, so the photo files attached
                // to it are deleted by name before leaving.
                if (this.Entity.State == ExpenseReportState.Temporary)
                {
                    // 一時レコードの経費精算に紐づく写真を削除
                    List<ExpenseReportImage> imageList;
                    using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {
                        imageList = new DAExpenseReport().SelectImage(sqliteScope, "AND ExpenseReportId = @Id", new { Id = this.Entity.Id });
                    }

                    foreach (ExpenseReportImage image in imageList)
                    {
                        A020PhotoTools.DeletePhotoImage(image.ImageName);
                    }
                }

                // Passing null skips UpdateAction, but PhotoUpdateAction still runs if photos
                // changed during this visit.
                closed = await this.CloseAsync(null);
            }
            finally
            {
                this.IsNavigating = false;
            }

            if (closed)
            {
                this.CloseCompletedAction?.Invoke();
            }
        }

        /// <summary>
        /// 更新アクションを呼んで画面を閉じる。
        /// </summary>
        /// <param name="savedEntity">保存した経費精算 (キャンセルは null)。</param>
        /// <returns>画面を閉じたなら true。</returns>
        private async Task<bool> CloseAsync(ExpenseReportHeader savedEntity)
        {
            // The caller's list and summary are updated with the entity as saved or as returned by
            // the server, not with the screen's working copy.
            if (savedEntity != null && this.UpdateAction != null)
            {
                this.UpdateAction(savedEntity, false);
            }

            if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
            {
                this.PhotoUpdateAction();
            }

            // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
            TaskCanceller.Cancel(ThumbnailTaskKey);

            // Without a Navigation, the callbacks have already run but the screen stays, and false
            // tells callers to skip CloseCompletedAction.
            if (this.Navigation == null)
            {
                return false;
            }

            // The input screen is shown modally, so it is closed with a modal pop.
            await this.Navigation.PopModalAsync();
            return true;
        }

        /// <summary>
        /// 画面処理中でなければコマンドを実行できる。
        /// </summary>
        private bool CanExecuteCommand()
        {
            // If the view is not a DialogHostPage, only the two flags matter. Otherwise any open
            // dialog also blocks every command.
            DialogHostPage page = this.View as DialogHostPage;
            return !this.IsBusy && !this.IsNavigating && (page == null || !page.IsOpened);
        }

        /// <summary>
        /// 画面の入力内容から経費精算ヘッダのインスタンスを生成する。
        /// </summary>
        /// <returns>経費精算ヘッダのインスタンスを返す。</returns>
        private ExpenseReportHeader CreateEntity()
        {
            // Trailing whitespace is trimmed through the setters, so the screen shows the trimmed
            // text too. Text made only of spaces becomes empty and then fails the Business check
            // in SaveEntity.
            this.Business = this.Business.TrimEnd();
            this.BusinessTo = this.BusinessTo.TrimEnd();
            this.Memo = this.Memo.TrimEnd();

            // ここだけはディープコピーとしたい。
            ExpenseReportHeader result = this.Entity.CloneBySerializer() as ExpenseReportHeader;
            if (result == null)
            {
                throw new Exception("CreateEntity");
            }

            // The display strings are stored with the record and formatted with the same
            // DateFormat used on screen.
            result.DateText = this.Entity.Date.ToString(this.DateFormat);
            result.FromDateText = this.Entity.FromDate.ToString(this.DateFormat);

            // 状態を未申請にする。
            result.State = ExpenseReportState.NotApplied;

            // Every row is stamped with the header Id and given a 1-based OrderNumber from its
            // current position, and its details are numbered the same way. For example, rows
            // reference, transport, allowance get 1, 2, 3; after deleting transport, the allowance
            // row gets 2.
            for (int i = 0; i < result.BodyList.Count; i++)
            {
                result.BodyList[i].ExpenseReportId = result.Id;
                result.BodyList[i].OrderNumber = i + 1;
                for (int j = 0; j < result.BodyList[i].DetailList.Count; j++)
                {
                    result.BodyList[i].DetailList[j].OrderNumber = j + 1;
                }
            }

            return result;
        }

        /// <summary>
        /// 経費精算ヘッダのインスタンスをデータベースに保存する。
        /// </summary>
        /// <param name="entity">経費精算ヘッダのインスタンス。</param>
        /// <returns>データベースに保存した後の経費精算ヘッダのインスタンス。</returns>
        private ExpenseReportHeader SaveEntity(ExpenseReportHeader entity)
        {
            // 必須入力チェック
            if (string.IsNullOrEmpty(entity.Business))
            {
                Tools.ShowToast("用件を入力してください。");
                return null;
            }

            // 入力チェック
            entity.Validate(true);

            Comp comp;
            AreaUser user;
            // Company and user are read in a short read scope that is disposed before the write
            // scope opens.
            using (SqliteScope sqliteScopeRead = SqliteScope.NewForRead())
            {
                comp = new DAComp().Select(sqliteScopeRead).SingleOrDefault();
                user = new DAAreaUser().Select(sqliteScopeRead).SingleOrDefault();
            }

            using (SqliteScope sqliteScopeWrite = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                ExpenseReportHeader result = new DAExpenseReport().UpdateWrapper(sqliteScopeWrite, entity, comp, user, false);
                // The commit happens before returning, so the saved header is only handed back
                // once the write is committed.
                sqliteScopeWrite.CommitIfNeed();
                return result;
            }
        }

        /// <summary>
        /// すべてのコマンドの実行可否変更を通知する。
        /// </summary>
        public void ChangeAllCommandCanExecute()
        {
            // Lists the same eight commands created in the constructor; a command left out here
            // would not re-evaluate when the guards change.
            this.ExecuteApplyCommand.ChangeCanExecute();
            this.SaveCommand.ChangeCanExecute();
            this.CancelCommand.ChangeCanExecute();
            this.ShowBusinessRefCommand.ChangeCanExecute();
            this.ShowBusinessToRefCommand.ChangeCanExecute();
            this.ShowKaribaraikinRefCommand.ChangeCanExecute();
            this.AddMeisaiCommand.ChangeCanExecute();
            this.CameraCommand.ChangeCanExecute();
        }

        /// <summary>
        /// 登録済みの写真情報を DB から読み直す。
        /// </summary>
        private void ReloadImageList()
        {
            using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                // The images are copied into the existing ImageList instance rather than replacing
                // it, so code holding that list sees the reloaded contents.
                ExpenseReportHeader entity = new DAExpenseReport().SelectWrapper(sqliteScope, true, "AND Id = @Id", new { Id = this.Entity.Id }).SingleOrDefault();
                this.Entity.ImageCount = entity.ImageCount;
                this.Entity.ImageList.Clear();
                this.Entity.ImageList.AddRange(entity.ImageList);
            }
        }

        /// <summary>
        /// 領収書写真のサムネイル一覧を初期化します。ファイルの無い写真は DB から削除します。
        /// </summary>
        public async void InitializeThumbnailLayout()
        {
            List<A020ThumbnailInfo> thumbnailList = new List<A020ThumbnailInfo>();

            // Photos whose files no longer exist are removed from the DB inside one write scope,
            // which is committed after the loop.
            using (SqliteScope sqliteScope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                foreach (ExpenseReportImage image in this.Entity.ImageList)
                {
                    if (!File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName, false)))
                    {
                        new DAExpenseReport().DeleteImage(sqliteScope, image);
                        // Deleting a stale row marks the photo list as changed so the reload below
                        // and the caller's refresh both run.
                        this._IsNeedPhotoUpdate = true;
                        continue;
                    }

                    thumbnailList.Add(new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image)));
                }

                sqliteScope.CommitIfNeed();
            }

            // The flag can also already be true from an earlier action, in which case the reload
            // runs as well.
            if (this._IsNeedPhotoUpdate)
            {
                this.ReloadImageList();
            }

            A020ShutchoRyohiInputPage contentPage = this.View as A020ShutchoRyohiInputPage;
            A020ThumbnailLayout thumbnailLayout = contentPage?.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (thumbnailLayout != null)
            {
                // Existing thumbnails are cleared first, so calling this again does not duplicate
                // them.
                thumbnailLayout.Children.Clear();
                CancellationTokenSource photoCancelTokenSource = new CancellationTokenSource();
                Task addThumbnailTask = thumbnailLayout.AddPhotoImages(thumbnailList, photoCancelTokenSource.Token);
                // AddPhotoImages may return null; only a real task is registered and awaited.
                if (addThumbnailTask != null)
                {
                    // サムネイル追加タスクをキャンセルできるように登録
                    TaskCanceller.Set(ThumbnailTaskKey, addThumbnailTask, photoCancelTokenSource);
                    await addThumbnailTask;
                }
            }

            // This runs after the thumbnails have been added, so the cache schedule sees the full
            // layout.
            this.RefreshImageCash();
        }

        /// <summary>
        /// 登録済み写真のサムネイルキャッシュのキャッシュスケジュールを更新します。
        /// </summary>
        public void RefreshImageCash()
        {
            A020ShutchoRyohiInputPage contentPage = this.View as A020ShutchoRyohiInputPage;
            if (contentPage == null)
            {
                return;
            }

            A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            A020ScrollView scrollView = contentPage.FindByName<A020ScrollView>(nameof(A020ScrollView));
            if (thumbnailLayout != null && scrollView != null)
            {
                // The layout gets the scroll view's bounds, its vertical offset and the layout's
                // own position inside it, from which it schedules the cache.
                thumbnailLayout.RefreshImageCash(scrollView.Bounds, scrollView.ScrollY, scrollView.ThumbnailLayoutPositionY);
            }
        }

        /// <summary>
        /// サムネイルの押下時に呼ばれるメソッドを生成する。
        /// </summary>
        /// <param name="image">経費精算に紐づく写真オブジェクト。</param>
        /// <returns>サムネイルの押下時に呼ばれるメソッド。</returns>
        private Action CreateShowPhotoPageAction(ExpenseReportImage image)
        {
            // The closure captures the image, so each thumbnail opens its own photo.
            return async () =>
            {
                if (this.IsNavigating || this.Navigation == null)
                {
                    return;
                }

                try
                {
                    this.IsNavigating = true;

                    A020PhotoPage view = new A020PhotoPage();
                    // When the photo page reports an image, the list is reloaded from the DB, the
                    // change flag is set and that image's thumbnail is removed by name.
                    view.BindingContext = new A020PhotoViewModel(image, this.Entity.Id, imageEntity =>
                    {
                        this.ReloadImageList();
                        this._IsNeedPhotoUpdate = true;

                        A020ThumbnailLayout thumbnailLayout = (this.View as A020ShutchoRyohiInputPage)?.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                        if (thumbnailLayout != null)
                        {
                            thumbnailLayout.DeletePhotoImage(imageEntity.ImageName);
                            this.RefreshImageCash();
                        }
                    })
                    {
                        View = view,
                    };

                    // The photo page is wrapped in a NavigationPage so the modal has its own
                    // navigation bar. The guard is cleared once the push completes.
                    await this.Navigation.PushModalAsync(new NavigationPage(view));
                }
                finally
                {
                    this.IsNavigating = false;
                }
            };
        }

        /// <summary>
        /// 端末から発信されるメッセージの購読を開始する。
        /// </summary>
        public void SubscribeMessage()
        {
            // Unsubscribing first keeps repeated calls from registering the handlers twice.
            this.UnsubscribeMessage();

            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender =>
            {
                // A MenuUpdated message re-applies the IsBusy-based enabled state of the image-add
                // toolbar item.
                this.UpdateToolbarItem();
            });

            // This does the same photo refresh and thumbnail-task cancel as CloseAsync, without
            // calling UpdateAction or popping the modal.
            MessagingCenter.Subscribe<BackPreviewNotify>(this, "BackPreview", notify =>
            {
                // 写真一覧の更新が必要なら更新アクションを起動
                if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
                {
                    this.PhotoUpdateAction();
                }

                // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
                TaskCanceller.Cancel(ThumbnailTaskKey);
            });
        }

        /// <summary>
        /// 端末から発信されるメッセージの購読を解除する。
        /// </summary>
        public void UnsubscribeMessage()
        {
            // The type arguments and message names must match those used in SubscribeMessage, or
            // the handlers stay registered.
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
            MessagingCenter.Unsubscribe<BackPreviewNotify>(this, "BackPreview");
        }

        /// <summary>
        /// ツールバーを変更する。
        /// </summary>
        private void UpdateToolbarItem()
        {
            // The toolbar lives on the input page, so nothing happens when another view is
            // attached.
            A020ShutchoRyohiInputPage contentPage = this.View as A020ShutchoRyohiInputPage;
            if (contentPage == null)
            {
                return;
            }

            // ビジー中は画像の追加を無効にする
            contentPage.SetToolbarItemEnabled("画像を追加", !this.IsBusy);
        }
    }
}
