/*
 * Drives the suspense-payment input screen by exposing the fields of one ExpenseReportHeader as
 * bindable properties. The header is either passed in or created here as a temporary record in the
 * permanent SQLite database. Saving builds a deep copy with one body row (CreateEntity), validates
 * it and writes it through DAExpenseReport (SaveEntity), then reports the result to the caller
 * through UpdateAction; "save and apply" additionally asks A020ServerAccessManager to create a
 * journal from the saved header. Every command checks IsBusy and IsNavigating, and both setters
 * re-query all commands, so one guarded action at a time runs. _IsNeedPhotoUpdate is raised
 * whenever receipt photos are added, deleted or pruned, and it decides whether PhotoUpdateAction
 * fires when the screen is left. Most actions do nothing until View holds an
 * A020KaribaraikinInputPage or a DialogHostPage.
 */
namespace AccApp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AccLib;
    using TORMETO.CloudLib;
    using SharedUI;
    using Xamarin.Forms;

    /// <summary>
    /// 仮払入力画面のビューモデルクラス。
    /// </summary>
    public class A020KaribaraikinInputViewModel : ViewModelBase
    {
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
        /// 会社情報の実体。
        /// </summary>
        private Comp _Comp;

        /// <summary>
        /// 経費精算ヘッダ情報の実体。
        /// </summary>
        private ExpenseReportHeader _Entity;

        /// <summary>
        /// ビジー（別の処理の実行中）かどうか。
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="entity">経費精算ヘッダ情報。</param>
        /// <param name="updateAction">一覧とサマリ表示の更新アクション。</param>
        /// <param name="photoUpdateAction">写真一覧の更新アクション。</param>
        public A020KaribaraikinInputViewModel(ExpenseReportHeader entity, Action<ExpenseReportHeader, bool> updateAction, Action photoUpdateAction)
            : base()
        {
            // 各コマンドを初期化する。
            this.CameraCommand = new Command(this.ExecuteCamera, this.CanExecuteCamera);
            // Every command must exist before IsNavigating or IsBusy is first assigned, because
            // both setters call ChangeAllCommandCanExecute, which calls ChangeCanExecute on all
            // seven commands.
            this.ExecuteApplyCommand = new Command(this.ExecuteExecuteApply, this.CanExecuteExecuteApply);
            this.SaveCommand = new Command(this.ExecuteSave, this.CanExecuteSave);
            this.CancelCommand = new Command(this.ExecuteCancel, this.CanExecuteCancel);
            this.ShowBusinessRefCommand = new Command(this.ExecuteShowBusinessRef, this.CanExecuteShowBusinessRef);
            this.ShowBusinessToRefCommand = new Command(this.ExecuteShowBusinessToRef, this.CanExecuteShowBusinessToRef);
            this.ShowInputMoneyCommand = new Command(this.ExecuteShowInputMoney, this.CanExecuteShowInputMoney);

            // A null entity means a new input. A temporary header is inserted and committed first,
            // so Entity has a database Id that the image queries, PhotoTools and the later update
            // all key on.
            if (entity == null)
            {
                // パラメータが NULL だったなら新規入力なので、テンポラリレコードを作る。
                ExpenseReportHeader result;
                using (SqliteScope sqliteScope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    DAExpenseReport da = new DAExpenseReport();
                    // The same "SuspensePayments" type string is used later as the BodyType of the
                    // single body row and as the type passed to CalcTotalMoney.
                    result = da.InsertTemporary(sqliteScope, "SuspensePayments");
                    // The commit runs inside the using block so that the inserted row is committed
                    // before the write scope is disposed.
                    sqliteScope.CommitIfNeed();
                }

                // 日付は入力当日をデフォルト値として設定し、会計年度の日付範囲外だった場合は会計年度開始日をデフォルト値として設定する。
                DateTime dt = DateTime.Now;
                // Reading Comp here triggers its lazy database load. When no company row exists,
                // today's date is kept without any range check.
                if (this.Comp != null)
                {
                    // Both sides compare as IntDate. For example, when today falls after
                    // Comp.EndDate, the default becomes Comp.StartDate and not EndDate, so the
                    // date still lies inside the range the date picker allows.
                    if ((IntDate)Extentions.ToInt(dt) < this.Comp.StartDate || this.Comp.EndDate < (IntDate)Extentions.ToInt(dt))
                    {
                        dt = (DateTime)this.Comp.StartDate;
                    }
                }

                result.Date = (IntDate)dt;
                // FromDate and EndDate always default to today and are not clamped to the company
                // date range; only Date is.
                result.FromDate = (IntDate)DateTime.Now;
                result.EndDate = (IntDate)DateTime.Now;

                entity = result;
            }

            // The Entity setter is private and only runs here, so PhotoTools, which is built
            // lazily from Entity's ids, keeps matching the header it was created for.
            this.Entity = entity;
            // Either action may be null, for example when the single-argument constructor passes
            // no PhotoUpdateAction; every call site checks for null before invoking.
            this.UpdateAction = updateAction;
            this.PhotoUpdateAction = photoUpdateAction;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="updateAction">一覧とサマリ表示の更新アクション。</param>
        public A020KaribaraikinInputViewModel(Action<ExpenseReportHeader, bool> updateAction)
            : this(null, updateAction, null)
        {
        }

        /// <summary>
        /// 写真に関するツール類のプロパティ。
        /// </summary>
        public A020PhotoTools PhotoTools
        {
            get
            {
                // Created on first use from the current Entity's UniqueId and Id, then reused for
                // the lifetime of this view model.
                if (this._PhotoTools == null)
                {
                    this._PhotoTools = new A020PhotoTools(this.Entity.UniqueId, this.Entity.Id);
                }

                return this._PhotoTools;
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
                // Returning on an unchanged value avoids a redundant PropertyChanged event and a
                // needless refresh of every command.
                if (this._IsNavigating == value)
                {
                    return;
                }

                this._IsNavigating = value;
                this.OnPropertyChanged(nameof(this.IsNavigating));
                // Each CanExecute method reads IsNavigating, so the refresh greys out the buttons
                // while a navigation or dialog action is running and re-enables them afterwards.
                this.ChangeAllCommandCanExecute();
            }
        }

        /// <summary>
        /// 一覧とサマリ表示の更新アクションのプロパティ。
        /// </summary>
        public Action<ExpenseReportHeader, bool> UpdateAction { get; private set; }

        /// <summary>
        /// 写真一覧の更新アクションのプロパティ。
        /// </summary>
        public Action PhotoUpdateAction { get; private set; }

        /// <summary>
        /// 会社情報のプロパティ。
        /// </summary>
        public Comp Comp
        {
            get
            {
                // The company row is read lazily through the default read scope, unlike the
                // expense-report queries, which pass the permanent database file info.
                // SingleOrDefault yields null when no row exists, and a null result is retried on
                // the next access.
                if (this._Comp == null)
                {
                    using (SqliteScope sqliteScope = SqliteScope.NewForRead())
                    {
                        DAComp da = new DAComp();

                        this._Comp = da.Select(sqliteScope).SingleOrDefault();
                    }
                }

                return this._Comp;
            }
        }

        /// <summary>
        /// 経費精算ヘッダ情報のプロパティ。
        /// </summary>
        public ExpenseReportHeader Entity
        {
            get
            {
                return this._Entity;
            }

            private set
            {
                if (this._Entity == value)
                {
                    return;
                }

                this._Entity = value;
            }
        }

        /// <summary>
        /// 仮払発生日のプロパティ。
        /// </summary>
        public DateTime ReportDate
        {
            get
            {
                // The value is stored as IntDate and converted to DateTime on every read.
                return (DateTime)this.Entity.Date;
            }

            set
            {
                // The comparison is made in IntDate form, so a DateTime that converts to the same
                // IntDate raises no notification.
                if (this.Entity.Date == (IntDate)value)
                {
                    return;
                }

                this.Entity.Date = (IntDate)value;
                this.OnPropertyChanged(nameof(this.ReportDate));
            }
        }

        /// <summary>
        /// 仮払発生日のカレンダー表示で入力可能な最小値のプロパティ。
        /// </summary>
        public DateTime ReportMinimumDate
        {
            get
            {
                // 会社情報が取れなかったのなら、とりあえず現在日付。
                if (this.Comp == null)
                {
                    // ReportMaximumDate falls back the same way, so without company data the
                    // picker's minimum and maximum both come from IntDate.UtcNow.
                    return (DateTime)IntDate.UtcNow;
                }

                // Together with ReportMaximumDate, this confines the picker to Comp.StartDate
                // through Comp.EndDate, the same range the constructor uses to choose the default
                // date.
                return (DateTime)this.Comp.StartDate;
            }
        }

        /// <summary>
        /// 仮払発生日のカレンダー表示で入力可能な最大値のプロパティ。
        /// </summary>
        public DateTime ReportMaximumDate
        {
            get
            {
                // 会社情報が取れなかったのなら、とりあえず現在日付。
                if (this.Comp == null)
                {
                    return (DateTime)IntDate.UtcNow;
                }

                return (DateTime)this.Comp.EndDate;
            }
        }

        /// <summary>
        /// カレンダー表示で使用する日付フォーマットのプロパティ。
        /// </summary>
        public string DateFormat
        {
            get
            {
                // CreateEntity formats DateText and FromDateText with this same pattern, so the
                // stored text matches what the picker displays.
                return "yyyy/MM/dd (ddd)";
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
                // As in the other text setters, the value is written straight into Entity, and
                // notification is raised only when it actually changes.
                if (this.Entity.Business == value)
                {
                    return;
                }

                this.Entity.Business = value;
                this.OnPropertyChanged(nameof(this.Business));
            }
        }

        /// <summary>
        /// 用件先のプロパティ。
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
        /// 日付範囲（自）（至）入力欄のカレンダー表示で入力可能な最小値のプロパティ。
        /// </summary>
        public DateTime FromToMinimumDate
        {
            get
            {
                // These fixed picker bounds apply to FromDate and EndDate and, unlike ReportDate's
                // bounds, do not depend on Comp.
                return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// 日付範囲（自）（至）入力欄のカレンダー表示で入力可能な最大値のプロパティ。
        /// </summary>
        public DateTime FromToMaximumDate
        {
            get
            {
                return new DateTime(2087, 12, 31);
            }
        }

        /// <summary>
        /// 日付範囲（自）のプロパティ。
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                return (DateTime)this.Entity.FromDate;
            }

            set
            {
                if (this.Entity.FromDate == (IntDate)value)
                {
                    return;
                }

                // The value is converted once and reused, both for the assignment and for the
                // order check below.
                IntDate date = (IntDate)value;

                this.Entity.FromDate = date;
                this.OnPropertyChanged(nameof(this.FromDate));

                // The range is kept ordered by moving EndDate forward. For example, with EndDate
                // on the 5th, setting FromDate to the 10th also sets EndDate to the 10th and
                // raises change notifications for both properties.
                if (this.Entity.EndDate < date)
                {
                    this.Entity.EndDate = date;
                    this.OnPropertyChanged(nameof(this.EndDate));
                }
            }
        }

        /// <summary>
        /// 日付範囲（至）のプロパティ。
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return (DateTime)this.Entity.EndDate;
            }

            set
            {
                if (this.Entity.EndDate == (IntDate)value)
                {
                    return;
                }

                IntDate date = (IntDate)value;

                this.Entity.EndDate = (IntDate)value;
                this.OnPropertyChanged(nameof(this.EndDate));

                // This mirrors the FromDate setter: setting EndDate to a day before FromDate pulls
                // FromDate back to that same day, so FromDate never ends up later than EndDate.
                if (date < this.Entity.FromDate)
                {
                    this.Entity.FromDate = date;
                    this.OnPropertyChanged(nameof(this.FromDate));
                }
            }
        }

        /// <summary>
        /// 仮払金額（表示用書式変換済み）のプロパティ。
        /// </summary>
        public string TotalMoney
        {
            get
            {
                // The "#,0" format adds group separators and no decimals. For example, 1234567
                // shows as "1,234,567円" and -5000 as "-5,000円". The property has no setter, and
                // viewMoney_CalcCompleted raises its change notification.
                return string.Format("{0:#,0}円", this.Entity.TotalMoney);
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
                // Besides refreshing every command, busy state also turns the page's image-add
                // toolbar item off and back on through UpdateToolbarItem.
                this.ChangeAllCommandCanExecute();
                this.UpdateToolbarItem();
            }
        }

        /// <summary>
        /// カメラ、カメラロールから登録を処理するコマンドのプロパティ。
        /// </summary>
        public Command CameraCommand { get; private set; }

        /// <summary>
        /// 「カメラ、カメラロールから登録」の処理を実行する。
        /// </summary>
        private async void ExecuteCamera()
        {
            // The concrete page is required because it supplies the action sheet, the alert and
            // the thumbnail layout used below.
            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
            if (contentPage == null)
            {
                return;
            }

            // This re-entrancy guard stops a second run while another guarded action is in
            // progress, independent of the command's CanExecute.
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                // The flag is set inside the outer try so that the finally block clears it on
                // every exit path, including exceptions.
                this.IsNavigating = true;

                // カメラボタン
                TormetoException takenException = null;
                // Only TormetoException is caught here. It is kept in takenException so the alert
                // can be awaited after this try block; any other exception escapes this async void
                // method.
                try
                {
                    // 「カメラから追加」と「ライブラリから追加」を表示
                    string[] commands = new string[]
                    {
                        "カメラから追加",
                        "ライブラリから追加",
                    };

                    // カメラからの追加ができない環境（シミュレータ等）の場合は、「ライブラリから追加」のみ表示する。
                    if (!this.PhotoTools.IsCameraSupport())
                    {
                        commands = new string[]
                        {
                            "ライブラリから追加",
                        };
                    }

                    ExpenseReportImage image = null;
                    // The chosen button's text comes back as a string. "キャンセル" or any other value
                    // falls to the default case, and image then stays null.
                    string selectedCameraItem = await contentPage.DisplayActionSheetExt(string.Empty, "キャンセル", null, commands);
                    switch (selectedCameraItem)
                    {
                        case "カメラから追加":
                            // Popups are closed only on iOS, before the camera or photo library
                            // opens.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // カメラを起動する前にすべてのポップアップを閉じておく
                                SharedExtentions.CancelAllPopups();
                            }

                            image = await this.PhotoTools.TakePicture();

                            break;
                        case "ライブラリから追加":
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // カメラロールを起動する前にすべてのポップアップを閉じておく
                                SharedExtentions.CancelAllPopups();
                            }

                            image = await this.PhotoTools.SelectFromPicture();

                            break;
                        default:
                            // ほぼ無いが、キャンセルされた。
                            break;
                    }

                    // The layout is looked up even when no image was chosen, but it is used only
                    // inside the image != null branch.
                    A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");

                    // 画像登録処理
                    if (image != null)
                    {
                        // The header is re-read with its images so that the in-memory ImageCount
                        // and ImageList match the database after the new photo was added.
                        using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                        {
                            // 登録済みの写真情報を DB から読み直す。
                            ExpenseReportHeader entity = new DAExpenseReport().SelectWrapper(sqliteScope, true, "AND Id = @Id", new { Id = this.Entity.Id }).SingleOrDefault();
                            this.Entity.ImageCount = entity.ImageCount;
                            // Clearing and refilling the list keeps the same ImageList instance
                            // and replaces only its contents.
                            this.Entity.ImageList.Clear();
                            this.Entity.ImageList.AddRange(entity.ImageList);
                        }

                        // Each thumbnail carries the action that opens the photo page for its own
                        // image; see CreateShowPhotoPageAction.
                        A020ThumbnailInfo info = new A020ThumbnailInfo(
                            image.ImageName,
                            this.CreateShowPhotoPageAction(image));

                        if (thumbnailLayout != null)
                        {
                            // サムネイルを表示する。
                            await thumbnailLayout.AddPhotoImages(new A020ThumbnailInfo[] { info }, CancellationToken.None);

                            // スクロールイベントを起動する
                            A020ScrollView scrollView = contentPage.FindByName<A020ScrollView>(nameof(A020ScrollView));
                            if (scrollView != null)
                            {
                                scrollView.FireDemandScrollToEnd();
                            }

                            // 登録済み写真のサムネイルキャッシュのキャッシュスケジュールを更新する
                            this.RefreshImageCash();
                        }

                        // The flag is raised only when an image was actually added. Save, Cancel,
                        // Apply and the BackPreview message read it to decide whether
                        // PhotoUpdateAction runs.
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
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteCamera()
        {
            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
            if (contentPage == null)
            {
                return false;
            }

            // Besides busy and navigation state, the camera command is also disabled while
            // contentPage.IsOpened is true.
            if (this.IsBusy || this.IsNavigating || contentPage.IsOpened)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「保存して申請」コマンドのプロパティ。
        /// </summary>
        public Command ExecuteApplyCommand { get; private set; }

        /// <summary>
        /// 「保存して申請」の処理を実行する。
        /// </summary>
        private async void ExecuteExecuteApply()
        {
            if (this.IsNavigating)
            {
                return;
            }

            Exception exception = null;

            try
            {
                this.IsNavigating = true;

                // 保存ボタンを押した時と同様の保存処理を実行する。
                ExpenseReportHeader savedEntity;
                // Failures in CreateEntity or SaveEntity that are TormetoBusinessException are
                // shown as a toast and end the command. The outer finally still resets both flags.
                try
                {
                    // 入力された項目からエンティティを生成。
                    ExpenseReportHeader entity = this.CreateEntity();

                    // エンティティを DB 保存する。
                    savedEntity = this.SaveEntity(entity);
                    // A null result means SaveEntity already showed a required-field toast or
                    // received no entity, so nothing is sent to the server.
                    if (savedEntity == null)
                    {
                        return;
                    }

                    // Copying the saved State back into Entity keeps ExecuteCancel's Temporary
                    // check accurate if the screen stays open after the server step.
                    this.Entity.State = savedEntity.State;
                }
                catch (TormetoBusinessException ex)
                {
                    Tools.ShowToast(ex.Message);
                    return;
                }
                
                // IsBusy is raised only after the local save succeeds. It disables every command
                // and the image-add toolbar item during the server calls.
                this.IsBusy = true;

                // 基本データ取得完了時のイベントを登録する。
                A020ServerAccessManager.Instance.CompletedGetMaster += this.GetMasterCompleted;

                // 仕訳作成の前処理をサーバへ要求する。
                await A020ServerAccessManager.Instance.PreCreateJournal();

                // Journal creation receives the header returned by SaveEntity, not the on-screen
                // Entity, together with the settings loaded here.
                ExpenseReportSetting entitySetting = A020SettingViewModel.LoadSettings();

                // サーバへ問い合わせて仕訳を作成する。
                ExpenseReportHeader resultEntity = await A020ServerAccessManager.Instance.CreateJournal(savedEntity, entitySetting);
                // When the server returns null, the screen stays open even though the local save
                // has already been committed; the finally block still clears the flags.
                if (resultEntity != null)
                {
                    if (this.UpdateAction != null)
                    {
                        // The second argument is false here, just as in ExecuteSave.
                        this.UpdateAction(resultEntity, false);
                    }

                    if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
                    {
                        this.PhotoUpdateAction();
                    }

                    if (this.Navigation != null)
                    {
                        // The modal is closed only after the caller's list and photo actions have
                        // run.
                        await this.Navigation.PopModalAsync();
                    }
                }

                // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
                TaskCanceller.Cancel("A020KaribaraikinInputThumbnail");
            }
            catch (TormetoException exceptionTemp)
            {
                exception = exceptionTemp;
            }
            catch (Exception)
            {
                // Exceptions other than TormetoException are rethrown unchanged, after the finally
                // block has unsubscribed the handler and cleared both flags.
                throw;
            }
            finally
            {
                // GetMasterCompleted is subscribed once per run and removed here on every path,
                // including the early return after a failed local save.
                A020ServerAccessManager.Instance.CompletedGetMaster -= this.GetMasterCompleted;

                // IsBusy is cleared before IsNavigating. Each setter refreshes the commands, and
                // the alert below appears only after both flags are false.
                this.IsBusy = false;
                this.IsNavigating = false;
            }

            if (exception != null)
            {
                Page page = this.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        /// <summary>
        /// 「保存して申請」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteExecuteApply()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「保存」コマンドのプロパティ。
        /// </summary>
        public Command SaveCommand { get; private set; }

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

            try
            {
                this.IsNavigating = true;

                // 入力された項目からエンティティを生成。
                ExpenseReportHeader entity = this.CreateEntity();

                // エンティティを DB 保存する。
                ExpenseReportHeader savedEntity = this.SaveEntity(entity);
                // A null result means validation already showed a toast, so the screen stays open
                // for correction.
                if (savedEntity == null)
                {
                    return;
                }
                
                // Order matters here: the caller is notified, pending thumbnail loading is
                // cancelled, and only then is the modal popped.
                if (this.UpdateAction != null)
                {
                    this.UpdateAction(savedEntity, false);
                }

                if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
                {
                    this.PhotoUpdateAction();
                }

                // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
                TaskCanceller.Cancel("A020KaribaraikinInputThumbnail");

                if (this.Navigation != null)
                {
                    await this.Navigation.PopModalAsync();
                }
            }
            catch (TormetoBusinessException ex)
            {
                // Business errors are shown as a toast and the screen stays open. Other
                // TormetoException types are held in exception and shown as an alert after the
                // flags are cleared.
                Tools.ShowToast(ex.Message);
            }
            catch (TormetoException exceptionTemp)
            {
                exception = exceptionTemp;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.IsNavigating = false;
            }

            if (exception != null)
            {
                Page page = this.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        /// <summary>
        /// 「保存」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteSave()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「キャンセル」コマンドのプロパティ。
        /// </summary>
        public Command CancelCommand { get; private set; }

        /// <summary>
        /// 「キャンセル」の処理を実行する。
        /// </summary>
        private async void ExecuteCancel()
        {
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                // Photo files are deleted only for a header still in the Temporary state, which
                // covers a new input that has never been saved. The header and image rows are not
                // removed in this method.
                if (this.Entity.State == ExpenseReportState.Temporary)
                {
                    // 一時レコードの経費精算に紐づく写真を削除
                    List<ExpenseReportImage> imageList = new List<ExpenseReportImage>();
                    using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {
                        DAExpenseReport da = new DAExpenseReport();
                        // The image rows are read through the permanent database file, and each
                        // row's ImageName is then passed to DeletePhotoImage.
                        imageList = da.SelectImage(sqliteScope, "AND ExpenseReportId = @Id", new { Id = this.Entity.Id });
                    }

                    foreach (ExpenseReportImage image in imageList)
                    {
                        A020PhotoTools.DeletePhotoImage(image.ImageName);
                    }
                }

                // Cancelling still triggers the photo update when photos changed during the
                // session, because files and rows may already have been added or pruned.
                if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
                {
                    this.PhotoUpdateAction();
                }

                // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
                TaskCanceller.Cancel("A020KaribaraikinInputThumbnail");

                if (this.Navigation != null)
                {
                    await this.Navigation.PopModalAsync();
                }
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// 「キャンセル」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteCancel()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「用件参照」コマンドのプロパティ。
        /// </summary>
        public Command ShowBusinessRefCommand { get; private set; }

        /// <summary>
        /// 「用件参照」の処理を実行する。
        /// </summary>
        private async void ExecuteShowBusinessRef()
        {
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                // The reference dialog needs a DialogHostPage. Returning inside the try still lets
                // the finally block clear IsNavigating.
                DialogHostPage dialogHost = this.View as DialogHostPage;
                if (dialogHost == null)
                {
                    return;
                }

                RefPage view = new RefPage();
                A020RefBusinessViewModel viewModel = new A020RefBusinessViewModel
                {
                    View = view,
                };
                // The handler removes itself on the first selection, so one dialog applies at most
                // one choice, and opening the dialog again adds only a new subscription.
                viewModel.ItemSelected += this.RefBusinessViewModel_ItemSelected;
                view.BindingContext = viewModel;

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
        /// 用件が参照で選択された時のイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信元オブジェクト。</param>
        /// <param name="e">イベント引数。</param>
        private void RefBusinessViewModel_ItemSelected(
            object sender,
            RefItemSelectedEventArgs<ExpenseReportHeader> e)
        {
            (sender as A020RefBusinessViewModel).ItemSelected -= this.RefBusinessViewModel_ItemSelected;
            // Writing to Entity and raising the notification directly bypasses the Business
            // setter's equality check, so the notification fires even when the value is unchanged.
            this.Entity.Business = e.Entity.Business;
            this.OnPropertyChanged(nameof(this.Business));
        }

        /// <summary>
        /// 「用件参照」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteShowBusinessRef()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「用件先参照」コマンドのプロパティ。
        /// </summary>
        public Command ShowBusinessToRefCommand { get; private set; }

        /// <summary>
        /// 「用件先参照」の処理を実行する。
        /// </summary>
        private async void ExecuteShowBusinessToRef()
        {
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                DialogHostPage dialogHost = this.View as DialogHostPage;
                if (dialogHost == null)
                {
                    return;
                }

                RefPage view = new RefPage();
                A020RefBusinessToViewModel viewModel = new A020RefBusinessToViewModel
                {
                    View = view,
                };
                // The same one-shot subscription pattern is used here as for the Business
                // reference, but the handler writes to BusinessTo.
                viewModel.ItemSelected += this.RefBusinessToViewModel_ItemSelected;
                view.BindingContext = viewModel;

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
        /// 用件先が参照で選択された時のイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信元オブジェクト。</param>
        /// <param name="e">イベント引数。</param>
        private void RefBusinessToViewModel_ItemSelected(
            object sender,
            RefItemSelectedEventArgs<ExpenseReportHeader> e)
        {
            (sender as A020RefBusinessToViewModel).ItemSelected -= this.RefBusinessToViewModel_ItemSelected;
            // Only BusinessTo is copied from the selected header; every other field of the
            // selection is ignored.
            this.Entity.BusinessTo = e.Entity.BusinessTo;
            this.OnPropertyChanged(nameof(this.BusinessTo));
        }

        /// <summary>
        /// 「用件先参照」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteShowBusinessToRef()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「仮払金額入力」コマンドのプロパティ。
        /// </summary>
        public Command ShowInputMoneyCommand { get; private set; }

        /// <summary>
        /// 「仮払金額入力」の処理を実行する。
        /// </summary>
        private async void ExecuteShowInputMoney()
        {
            if (this.IsNavigating)
            {
                return;
            }

            try
            {
                this.IsNavigating = true;

                // 計算式対応の金額入力画面の表示。
                InputNumView viewMoney = new InputNumView(new InputNumViewCondition
                {
                    InitNumString = this.Entity.TotalMoney.ToString(),
                    MaxLimit = 99999999,
                    MinLimit = -9999999,
                    AllowForceFormatMinLimit = true
                })
                {
                    // The calculator starts from the current total as text and is limited to the
                    // range -9999999 through 99999999.
                    Title = "仮払金額"
                };

                // The handler is attached before the page check. When View is not the input page,
                // the method returns without showing the dialog.
                viewMoney.CalcCompleted += this.viewMoney_CalcCompleted;

                A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
                if (contentPage == null)
                {
                    return;
                }

                // The entered amount does not come back through this await; it arrives later
                // through CalcCompleted.
                await contentPage.PushDialogAsync(viewMoney);
            }
            finally
            {
                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// 金額入力画面の入力が完了した時のイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信元オブジェクト。</param>
        /// <param name="e">イベント引数。</param>
        private void viewMoney_CalcCompleted(object sender, InputNumViewResultEventArgs e)
        {
            // A result of 0 is accepted here but is rejected by SaveEntity's required-amount
            // check.
            this.Entity.TotalMoney = e.Result;
            this.OnPropertyChanged(nameof(this.TotalMoney));
        }

        /// <summary>
        /// 「仮払金額入力」の実行可否を返す。
        /// </summary>
        /// <returns>コマンドが実行可能なら true.</returns>
        private bool CanExecuteShowInputMoney()
        {
            // 画面処理中は押せないように。
            if (this.IsBusy || this.IsNavigating)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 画面の入力内容から経費精算ヘッダのインスタンスを生成する。
        /// </summary>
        /// <returns>経費精算ヘッダのインスタンスを返す。</returns>
        private ExpenseReportHeader CreateEntity()
        {
            // Trimming goes through the property setters, so the screen also shows the trimmed
            // text, and trailing spaces never reach the saved copy or the empty-text check in
            // SaveEntity.
            this.Business = this.Business.TrimEnd();
            this.BusinessTo = this.BusinessTo.TrimEnd();
            this.Memo = this.Memo.TrimEnd();

            // ここだけはディープコピーとしたい。
            ExpenseReportHeader result = this.Entity.CloneBySerializer() as ExpenseReportHeader;
            // The serializer clone decouples the saved header from Entity, so the conversions and
            // BodyList changes below leave the on-screen data as entered. A clone that is not an
            // ExpenseReportHeader raises a plain Exception.
            if (result == null)
            {
                throw new Exception("CreateEntity");
            }

            // Each date is read from Entity, converted with ToLocalTime and stored on the copy.
            // The text fields are formatted from Entity's unconverted values, and EndDate gets no
            // text field here.
            try
            {
                // UTC で入れてるものをローカルに変換。
                result.Date = (IntDate)((DateTime)this.Entity.Date).ToLocalTime();
                result.DateText = this.Entity.Date.ToString("yyyy/MM/dd (ddd)");

                result.FromDate = (IntDate)((DateTime)this.Entity.FromDate).ToLocalTime();
                result.FromDateText = this.Entity.FromDate.ToString("yyyy/MM/dd (ddd)");
                result.EndDate = (IntDate)((DateTime)this.Entity.EndDate).ToLocalTime();

                // 状態を未申請にする。
                result.State = ExpenseReportState.NotApplied;

                // Any existing body rows are discarded. A suspense payment is saved with exactly
                // one body row holding the entered amount as OrderNumber 1.
                result.BodyList.Clear();

                ExpenseReportBody body = new ExpenseReportBody
                {
                    ExpenseReportId = result.Id,
                    BodyType = "SuspensePayments",
                    Value = this.Entity.TotalMoney,
                    OrderNumber = 1
                };

                result.BodyList.Add(body);
                // TotalMoney is recomputed from the single body row rather than copied from
                // Entity, so it always matches what is saved.
                result.TotalMoney = DAExpenseReport.CalcTotalMoney("SuspensePayments", result.BodyList, null);

                return result;
            }
            catch (AccBusinessException)
            {
                // AccBusinessException is rethrown as is; the catch changes nothing about how it
                // propagates.
                throw;
            }
        }

        /// <summary>
        /// 経費精算ヘッダのインスタンスをデータベースに保存する。
        /// </summary>
        /// <param name="entity">経費精算ヘッダのインスタンス。</param>
        /// <returns>データベースに保存した後の経費精算ヘッダのインスタンス。</returns>
        private ExpenseReportHeader SaveEntity(ExpenseReportHeader entity)
        {
            if (entity == null)
            {
                return null;
            }

            // 必須入力チェック
            string validateMessage = string.Empty;
            // The checks stop at the first failure. For example, an empty Business with a zero
            // amount shows only the Business message. A negative amount is not zero, so it passes.
            if (string.IsNullOrEmpty(entity.Business))
            {
                validateMessage = "用件を入力してください。";
            }
            else if (entity.TotalMoney == 0)
            {
                validateMessage = "仮払金額を入力してください。";
            }
            
            if (!string.IsNullOrEmpty(validateMessage))
            {
                Tools.ShowToast(validateMessage);
                // Returning null is the signal the callers use to keep the screen open without
                // saving anything.
                return null;
            }

            // 入力チェック
            entity.Validate(true);

            try
            {
                ExpenseReportHeader result = null;
                Comp comp = null;
                AreaUser user = null;

                // データベースを更新する。
                using (SqliteScope sqliteScopeRead = SqliteScope.NewForRead())
                {
                    DAComp da = new DAComp();
                    // Company and user rows are read in separate read scopes before the write
                    // scope opens. Either can be null when its table is empty, and both are passed
                    // to UpdateWrapper.
                    comp = da.Select(sqliteScopeRead).SingleOrDefault();
                }

                using (SqliteScope sqliteScopeRead = SqliteScope.NewForRead())
                {
                    // 担当者情報
                    DAAreaUser da = new DAAreaUser();
                    user = da.Select(sqliteScopeRead).SingleOrDefault();
                }

                using (SqliteScope sqliteScopeWrite = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    DAExpenseReport da = new DAExpenseReport();
                    // The header returned by UpdateWrapper, not the input copy, is what callers
                    // pass to UpdateAction and to journal creation.
                    result = da.UpdateWrapper(sqliteScopeWrite, entity, comp, user, false);
                    // Committing before the scope is disposed makes the update visible to the next
                    // readers.
                    sqliteScopeWrite.CommitIfNeed();
                }

                return result;
            }
            catch (Exception)
            {
                // This rethrow changes nothing: exceptions reach the command handlers, which show
                // business errors as toasts and other TormetoException types as alerts.
                throw;
            }
        }

        /// <summary>
        /// 基本データ取得完了時のハンドラ。
        /// </summary>
        /// <param name="sender">送信元オブジェクト。</param>
        /// <param name="e">イベント引数。</param>
        private void GetMasterCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// すべてのコマンドの実行可否変更を通知する。
        /// </summary>
        public void ChangeAllCommandCanExecute()
        {
            // ChangeCanExecute raises CanExecuteChanged on each command, so every bound button
            // re-queries its CanExecute method against the current IsBusy and IsNavigating.
            this.ExecuteApplyCommand.ChangeCanExecute();
            this.SaveCommand.ChangeCanExecute();
            this.CancelCommand.ChangeCanExecute();
            this.ShowBusinessRefCommand.ChangeCanExecute();
            this.ShowBusinessToRefCommand.ChangeCanExecute();
            this.ShowInputMoneyCommand.ChangeCanExecute();
            this.CameraCommand.ChangeCanExecute();
        }

        /// <summary>
        /// 領収書写真のサムネイル一覧を初期化します。
        /// </summary>
        public async void InitializeThumbnailLayout()
        {
            List<A020ThumbnailInfo> thumbnailList = new List<A020ThumbnailInfo>();

            // A write scope is used because image rows whose files are missing are deleted during
            // the scan.
            using (SqliteScope sqliteScope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                // The loop only reads ImageList; the reload that replaces its contents runs after
                // the loop has finished.
                foreach (ExpenseReportImage image in this.Entity.ImageList)
                {
                    // A row whose file no longer exists is deleted and gets no thumbnail. The
                    // deletion raises _IsNeedPhotoUpdate so the caller's photo list is refreshed
                    // later.
                    if (!File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName, false)))
                    {
                        new DAExpenseReport().DeleteImage(sqliteScope, image);
                        this._IsNeedPhotoUpdate = true;
                        continue;
                    }

                    A020ThumbnailInfo info = new A020ThumbnailInfo(
                        image.ImageName,
                        this.CreateShowPhotoPageAction(image));

                    thumbnailList.Add(info);
                }

                if (this._IsNeedPhotoUpdate)
                {
                    // The header is reloaded in the same write scope, so the in-memory image list
                    // reflects the deletions before they are committed.
                    ExpenseReportHeader entity = new DAExpenseReport().SelectWrapper(sqliteScope, true, "AND Id = @Id", new { Id = this.Entity.Id }).SingleOrDefault();
                    this.Entity.ImageCount = entity.ImageCount;
                    this.Entity.ImageList.Clear();
                    this.Entity.ImageList.AddRange(entity.ImageList);
                }

                // Row deletions are committed even when the page or layout turns out to be
                // unavailable below.
                sqliteScope.CommitIfNeed();
            }

            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
            if (contentPage == null)
            {
                return;
            }

            A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (thumbnailLayout != null)
            {
                // Existing children are cleared first, so calling this again rebuilds the
                // thumbnails instead of duplicating them.
                thumbnailLayout.Children.Clear();
                // The token source is registered with TaskCanceller under the same key that Save,
                // Cancel, Apply and the BackPreview message use to stop loading when the screen is
                // left.
                CancellationTokenSource photoCancelTokenSource = new CancellationTokenSource();
                Task addThumbnailTask = thumbnailLayout.AddPhotoImages(thumbnailList, photoCancelTokenSource.Token);
                if (addThumbnailTask != null)
                {
                    // サムネイル追加タスクをキャンセルできるように登録
                    TaskCanceller.Set("A020KaribaraikinInputThumbnail", addThumbnailTask, photoCancelTokenSource);
                    // The cache schedule is refreshed only after every thumbnail has been added.
                    await addThumbnailTask;
                }
            }

            // This call also runs when no thumbnail layout was found; RefreshImageCash then finds
            // no layout and does nothing.
            this.RefreshImageCash();
        }

        /// <summary>
        /// 登録済み写真のサムネイルキャッシュのキャッシュスケジュールを更新します。
        /// </summary>
        public void RefreshImageCash()
        {
            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
            if (contentPage == null)
            {
                return;
            }

            A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            A020ScrollView scrollView = contentPage.FindByName<A020ScrollView>(nameof(A020ScrollView));
            if (thumbnailLayout != null && scrollView != null)
            {
                // The visible area, the scroll offset and the layout's Y position inside the
                // scroll view tell the layout which thumbnails to cache.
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
            // The lambda captures the given image, and taps are ignored while another guarded
            // action is navigating.
            return async () =>
            {
                if (this.IsNavigating)
                {
                    return;
                }

                try
                {
                    this.IsNavigating = true;

                    INavigation navigation = this.Navigation;
                    if (navigation != null)
                    {
                        A020PhotoPage view = new A020PhotoPage();
                        // The callback runs with the deleted image's entity. It re-reads the
                        // header's images, marks the photo list as changed, and removes that
                        // thumbnail by ImageName before refreshing the cache.
                        A020PhotoViewModel viewModel = new A020PhotoViewModel(image, this.Entity.Id, imageEntity =>
                        {
                            using (SqliteScope sqliteScope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                            {
                                // 登録済みの写真情報を DB から読み直す。
                                ExpenseReportHeader entity = new DAExpenseReport().SelectWrapper(sqliteScope, true, "AND Id = @Id", new { Id = this.Entity.Id }).SingleOrDefault();
                                this.Entity.ImageCount = entity.ImageCount;
                                this.Entity.ImageList.Clear();
                                this.Entity.ImageList.AddRange(entity.ImageList);
                            }

                            this._IsNeedPhotoUpdate = true;

                            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
                            if (contentPage == null)
                            {
                                return;
                            }

                            A020ThumbnailLayout thumbnailLayout = contentPage.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                            if (thumbnailLayout != null)
                            {
                                thumbnailLayout.DeletePhotoImage(imageEntity.ImageName);
                                this.RefreshImageCash();
                            }
                        })
                        {
                            View = view,
                        };
                        view.BindingContext = viewModel;

                        // IsNavigating is cleared once the push completes, not when the photo page
                        // is closed.
                        await navigation.PushModalAsync(new NavigationPage(view));
                    }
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
            // Unsubscribing first means repeated calls never register a message handler twice.
            this.UnsubscribeMessage();

            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender =>
            {
                // A menu update reapplies the image-add item's enabled state from IsBusy.
                this.UpdateToolbarItem();
            });

            // On back navigation, the photo update and the thumbnail cancellation from the Cancel
            // path are repeated, without deleting photos or popping the modal.
            MessagingCenter.Subscribe<BackPreviewNotify>(this, "BackPreview", notify =>
            {
                // 写真一覧の更新が必要なら更新アクションを起動
                if (this.PhotoUpdateAction != null && this._IsNeedPhotoUpdate)
                {
                    this.PhotoUpdateAction();
                }

                // 既にスケジュールされているタスク(サムネイル追加タスク)をキャンセル
                TaskCanceller.Cancel("A020KaribaraikinInputThumbnail");
            });
        }

        /// <summary>
        /// ツールバーを変更する。
        /// </summary>
        private void UpdateToolbarItem()
        {
            // This runs from the IsBusy setter and from the MenuUpdated message, so the image-add
            // item follows busy state after menu changes as well.
            A020KaribaraikinInputPage contentPage = this.View as A020KaribaraikinInputPage;
            if (contentPage == null)
            {
                return;
            }

            // ビジー中は画像の追加を無効にする
            contentPage.SetToolbarItemEnabled("画像を追加", !this.IsBusy);
        }

        /// <summary>
        /// 端末から発信されるメッセージの購読を解除する。
        /// </summary>
        public void UnsubscribeMessage()
        {
            // Both message keys subscribed in SubscribeMessage are removed for this instance.
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
            MessagingCenter.Unsubscribe<BackPreviewNotify>(this, "BackPreview");
        }
    }
}
