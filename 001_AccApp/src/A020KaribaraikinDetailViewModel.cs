/*
 * Backs a Xamarin.Forms detail page for one ExpenseReportHeader. It exposes formatted read-only
 * values from Entity, four commands (edit or withdraw, add image, extra menu, delete) and the
 * thumbnail strip of attached images. Two flags are shared by every command: IsNavigating is held
 * while a dialog, picker or page push is in progress, and IsBusy is held during server calls.
 * Changing either flag re-queries all command CanExecute states. Changes flow back to the caller
 * through MainListUpdateAction and MainPhotoUpdateAction, and image data is always reloaded from
 * the permanent SQLite database rather than patched locally. Most actions do nothing unless View
 * is an A020KaribaraikinDetailPage, and each Subscribe call here has a matching Unsubscribe that
 * the page is expected to call.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// View, Navigation and OnPropertyChanged used throughout are not declared here and come from
    /// ViewModelBase.
    /// </summary>
    public class A020KaribaraikinDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// True when this page was opened from the ShutchoRyohi detail page. ExecuteEtc then hides
        /// the create/show entry, and ShowShutchoRyohiPage pops back instead of pushing another
        /// page.
        /// </summary>
        bool _ShowFromShutchoRyohiPage = false;
        A020PhotoTools _PhotoTools;
        bool _IsNavigating = false;

        /// <summary>
        /// _Comp and _AreaUser are filled on first access by their getters; if the query finds no
        /// row the field stays null and the query is repeated on the next access.
        /// </summary>
        Comp _Comp;
        AreaUser _AreaUser;

        /// <summary>
        /// Wires the four commands, assigns Entity, which raises the display properties, and
        /// derives AlreadyCreated from the link id. For example, RefExpenseReportHeaderId 0 gives
        /// false, and any other value gives true. The entity must be non-null, since the
        /// constructor reads it straight away.
        /// </summary>
        public A020KaribaraikinDetailViewModel(ExpenseReportHeader entity
            , Action<ExpenseReportHeader, bool> mainListUpdateAction
            , Action<ExpenseReportHeader> mainPhotoUpdateAction
            , bool showFromShutchoRyohiPage = false)
        {
            _ShowFromShutchoRyohiPage = showFromShutchoRyohiPage;

            this.MainListUpdateAction = mainListUpdateAction;
            this.MainPhotoUpdateAction = mainPhotoUpdateAction;

            // A command's CanExecute delegate is re-evaluated only when ChangeAllCommandCanExecute
            // calls ChangeCanExecute; it does not track the flags by itself.
            this.EditCommand = new Command(() => { this.ExecuteEdit(); }, () => this.CanExecuteEdit());
            this.CameraCommand = new Command(() => { this.ExecuteCamera(); }, () => this.CanExecuteCamera());
            this.EtcCommand = new Command(() => { this.ExecuteEtc(); }, () => this.CanExecuteEtc());
            this.DeleteCommand = new Command(() => { this.ExecuteDelete(); }, () => this.CanExecuteDelete());
            this.Entity = entity;

            if (Entity.RefExpenseReportHeaderId != 0)
            {
                AlreadyCreated = true;
            }
            else
            {
                AlreadyCreated = false;
            }
        }

        public A020PhotoTools PhotoTools
        {
            get
            {
                // Created once, from the UniqueId and Id of whatever Entity is current at first
                // access; assigning a new Entity later does not rebuild it.
                if (_PhotoTools == null)
                {
                    _PhotoTools = new A020PhotoTools(Entity.UniqueId, Entity.Id);
                }

                return _PhotoTools;
            }
        }

        /// <summary>
        /// カメラ/ギャラリー表示やファイル削除の処理中を表すフラグ
        /// </summary>
        public bool IsNavigating
        {
            get { return _IsNavigating; }
            set
            {
                // Setting the same value returns early, so command states are not re-queried
                // without a change.
                if (_IsNavigating == value)
                {
                    return;
                }
                _IsNavigating = value;
                // Re-queries every command so that all buttons disable while any picker, dialog or
                // navigation is running and enable again in each caller's finally block.
                ChangeAllCommandCanExecute();
            }
        }

        /// <summary>
        /// Called with a report and a deleted flag so the caller's list can refresh or drop the
        /// row. May be null, and each call in this class checks for that.
        /// </summary>
        public Action<ExpenseReportHeader, bool> MainListUpdateAction { get; private set; }
        /// <summary>
        /// Called with Entity after its ImageCount and ImageList have been reloaded from the
        /// database.
        /// </summary>
        public Action<ExpenseReportHeader> MainPhotoUpdateAction { get; private set; }

        public Comp Comp
        {
            get
            {
                if (_Comp == null)
                {
                    // SingleOrDefault expects at most one company row and returns null when there
                    // is none.
                    using (SqliteScope s = SqliteScope.NewForRead(null))
                    {
                        _Comp = new DAComp().Select(s, null, null).SingleOrDefault();
                    }
                }
                return _Comp;
            }
        }

        public AreaUser AreaUser
        {
            get
            {
                if (_AreaUser == null)
                {
                    using (SqliteScope s = SqliteScope.NewForRead(null))
                    {
                        // FirstOrDefault takes the first row when several exist.
                        _AreaUser = new DAAreaUser().Select(s, null, null).FirstOrDefault();
                    }
                }
                return _AreaUser;
            }
        }

        ExpenseReportHeader _Entity;
        public ExpenseReportHeader Entity
        {
            get { return _Entity; }
            set
            {
                // Assigning the same instance does nothing, so no change notifications are raised.
                if (_Entity == value)
                {
                    return;
                }
                // Raises every display property that is read from Entity. A new Entity-derived
                // property must be added to this list or its binding will not refresh. The toolbar
                // text and icon are not raised here; callers use UpdateToolbarItem for those.
                _Entity = value;
                OnPropertyChanged("ReportDate");
                OnPropertyChanged("Business");
                OnPropertyChanged("BusinessTo");
                OnPropertyChanged("DisplayFromDate");
                OnPropertyChanged("DisplayEndDate");
                OnPropertyChanged("Memo");
                OnPropertyChanged("TotalMoney");
                OnPropertyChanged("DenpyoNo");
                OnPropertyChanged("DenpyoLabelVisible");
                OnPropertyChanged("DisplayState");
                OnPropertyChanged("AlreadyCreated");
                OnPropertyChanged("SourceRibbon");
            }
        }
        /// <summary>
        /// "ddd" adds the abbreviated weekday name of the current culture after the date.
        /// </summary>
        public string ReportDate { get { return Entity.Date.ToString("yyyy/MM/dd (ddd)"); } }
        public string Business { get { return Entity.Business; } }
        public string BusinessTo { get { return Entity.BusinessTo; } }
        public string DisplayState { get { return A020Tools.GetExpenseReportStateText(this.State); } }

        public ExpenseReportState State { get { return Entity.State; } }
        public string DisplayFromDate { get { return Entity.FromDate.ToString("yyyy/MM/dd (ddd)"); } }
        public string DisplayEndDate { get { return Entity.EndDate.ToString("yyyy/MM/dd (ddd)"); } }
        public string Memo { get { return Entity.Memo; } }
        /// <summary>
        /// "#,0" groups thousands with no decimals, so 1234567 is shown as "1,234,567" followed by
        /// the currency suffix.
        /// </summary>
        public string TotalMoney { get { return string.Format("{0:#,0}円", Entity.TotalMoney); } }
        /// <summary>
        /// The alignment 5 right-pads the number to width five, so Number 42 becomes three spaces
        /// and then "42".
        /// </summary>
        public string DenpyoNo { get { return $"伝票番号 {Entity.Number, 5}"; } }
        public bool DenpyoLabelVisible
        {
            get
            {
                // Only Applying or Approved reports can show the number, and only when a Comp row
                // exists and its JournalNumberMode is not Hidden. A NotApply report always returns
                // false.
                if ((State == ExpenseReportState.Applying) || (State == ExpenseReportState.Approved))
                {
                    if (Comp != null)
                    {
                        if (Comp.JournalNumberMode != JournalNumberMode.Hidden)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        public ImageSource SourceRibbon { get { return A020Tools.GetStateRibbon(this.State); } }

        /// <summary>
        /// True while a linked TravelingExpenses report exists. It is set in the constructor and by
        /// the save callback in CreateShutchoRyohiPage, and cleared when ShowShutchoRyohiPage's
        /// callback reports that the linked report was deleted.
        /// </summary>
        bool _AlreadyCreated = false;
        public bool AlreadyCreated
        {
            get { return _AlreadyCreated; }
            set
            {
                if (_AlreadyCreated == value)
                {
                    return;
                }
                _AlreadyCreated = value;
                OnPropertyChanged("AlreadyCreated");
            }
        }

        bool _IsBusy = false;
        /// <summary>
        /// Held during server calls. Each change re-queries the commands and re-applies toolbar
        /// enablement through UpdateToolbarItem.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (_IsBusy == value)
                {
                    return;
                }
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
                ChangeAllCommandCanExecute();
                UpdateToolbarItem();
            }
        }

        public string ToolbarItemEditText
        {
            get
            {
                string text = string.Empty;
                // NotApply gives the edit label, and Applying or Approved give the withdraw label;
                // any other state leaves the empty string.
                switch (State)
                {
                    case ExpenseReportState.NotApply:
                        text = "編集";
                        break;

                    case ExpenseReportState.Applying:
                    case ExpenseReportState.Approved:
                        text = "申請取り消し";
                        break;
                }
                return text;

            }
        }

        public ImageSource ToolbarItemEditIcon
        {
            get
            {
                ImageSource imageSource = null;
                // Mirrors ToolbarItemEditText with the matching icon; any other state returns
                // null.
                switch (State)
                {
                    case ExpenseReportState.NotApply:
                        imageSource = ImageSource.FromFile("ic_action_edit.png");
                        break;

                    case ExpenseReportState.Applying:
                    case ExpenseReportState.Approved:
                        imageSource = ImageSource.FromFile("ic_action_undo.png");
                        break;
                }
                return imageSource;
            }
        }

        #region 編集コマンド
        public Command EditCommand { get; private set; }
        /// <summary>
        /// In NotApply it opens the input page on a copy of the entity. In Applying it asks for
        /// confirmation and withdraws the report on the server. Approved does nothing here and is
        /// already blocked by CanExecuteEdit.
        /// </summary>
        async void ExecuteEdit()
        {
            // A second tap while a dialog or push is pending returns before the flag is taken.
            if (IsNavigating)
            { return; }

            try
            {
                IsNavigating = true;
                PcaException exept = null;

                A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
                // This return is inside the try, so the finally below still clears IsNavigating.
                if (view == null) { return; }

                switch (this.State)
                {
                    case ExpenseReportState.NotApply:
                        // The input page edits a serialized copy, so cancelling it leaves Entity
                        // untouched; Entity is replaced only when the save callback delivers
                        // savedEntity.
                        ExpenseReportHeader entity = (ExpenseReportHeader)this.Entity.CloneBySerializer();
                        if (entity == null) { throw new Exception("エンティティがnullです。"); }

                        var inputView = new A020KaribaraikinInputPage();
                        var viewModel = new A020KaribaraikinInputViewModel(
                            entity
                            , (savedEntity, deleted) =>
                            {
                                // Replacing Entity raises every display property. The command and
                                // toolbar refresh follows because the state may have changed on
                                // save.
                                this.Entity = savedEntity;
                                this.ChangeAllCommandCanExecute();
                                UpdateToolbarItem();

                                if (this.MainListUpdateAction != null)
                                {
                                    this.MainListUpdateAction(savedEntity, deleted);
                                }
                            }
                            , () =>
                            {
                                // Runs when the input page changes images. ImageCount and
                                // ImageList are copied into the existing Entity from the stored
                                // row, and the same list instance is kept by clearing and
                                // refilling it.
                                using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                                {
                                    ExpenseReportHeader reValue = new DAExpenseReport().SelectWrapper(s
                                        , true
                                        , "AND Id = @Id"
                                        , new { Id = Entity.Id }).SingleOrDefault();

                                    Entity.ImageCount = reValue.ImageCount;
                                    Entity.ImageList.Clear();
                                    Entity.ImageList.AddRange(reValue.ImageList);
                                }

                                // The thumbnails on this page are rebuilt before the main list is
                                // told about the new image set.
                                InitializeThumbnailLayout();
                                MainPhotoUpdateAction(Entity);
                            })
                        { View = inputView };

                        inputView.BindingContext = viewModel;

                        // The input page's thumbnail layout is populated before the page is pushed
                        // modally inside its own NavigationPage.
                        viewModel.InitializeThumbnailLayout();
                        await view.Navigation.PushModalAsync(new NavigationPage(inputView));
                        break;

                    case ExpenseReportState.Applying:
                        // Declining the confirmation returns, and the outer finally clears
                        // IsNavigating.
                        var answer = await view.DisplayAlertExt(string.Empty, "申請を取り消しますか？", "申請を取り消し", "キャンセル");
                        if (answer == false)
                        {
                            return;
                        }

                        try
                        {
                            IsBusy = true;
                            // Withdrawal is refused while a TravelingExpenses report still links
                            // to this entity.
                            if (ValidateWithdrawEntity() == false)
                            {
                                Tools.ShowToast("出張旅費精算から参照されています。");
                                return;
                            }

                            // The server returns the resulting state. Entity itself is not
                            // replaced, so the state-dependent properties and the toolbar are
                            // refreshed by hand.
                            var exeState = await A020ServerAccessManager.Instance.WithdrawJournal(this.Entity);
                            Entity.State = exeState;
                            OnPropertyChanged("DisplayState");
                            OnPropertyChanged("SourceRibbon");
                            OnPropertyChanged("DenpyoLabelVisible");
                            OnPropertyChanged("DenpyoNo");
                            UpdateToolbarItem();

                            if (this.MainListUpdateAction != null)
                            {
                                this.MainListUpdateAction(this.Entity, false);
                            }
                        }
                        catch (PcaException ex)
                        {
                            // A PcaException is kept and shown only after the finally has cleared
                            // IsBusy, so the alert appears with the commands re-enabled. Other
                            // exception types are not caught here.
                            exept = ex;
                        }
                        finally
                        {
                            IsBusy = false;
                        }

                        if (exept != null)
                        {
                            await view.DisplayAlertExt(string.Empty, exept.Message, "OK");
                        }
                        break;
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteEdit()
        {
            // Approved reports cannot be edited or withdrawn, so the command stays disabled in
            // that state even when idle.
            if (this.IsBusy || IsNavigating || (State == ExpenseReportState.Approved))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region カメラコマンド
        public Command CameraCommand { get; private set; }
        /// <summary>
        /// Offers camera or library. When a new image is stored, it reloads the entity's image
        /// data, appends one thumbnail, scrolls to it and notifies the main photo list.
        /// </summary>
        async void ExecuteCamera()
        {
            A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
            if (view == null) { return; }

            if (IsNavigating)
            { return; }

            try
            {
                IsNavigating = true;
                PcaException exept = null;
                try
                {
                    var buttonList = new[] { "カメラから追加", "ライブラリから追加" };
                    // Devices without camera support get only the library option.
                    if (PhotoTools.IsCameraSupport() == false)
                    {
                        buttonList = new[] { "ライブラリから追加" };
                    }

                    ExpenseReportImage image = null;

                    // The returned text is matched against the button labels. Cancel or dismissal
                    // matches no case, so image stays null and nothing is reloaded.
                    var selectText = await view.DisplayActionSheetExt(string.Empty, "キャンセル", null, buttonList);

                    switch (selectText)
                    {
                        case "カメラから追加":
                            {
                                // On iOS, any open popups are cancelled before the picker is
                                // shown.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    SharedExtentions.CancelAllPopups();
                                }
                                image = await PhotoTools.TakePicture();
                            }
                            break;
                        case "ライブラリから追加":
                            {
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    SharedExtentions.CancelAllPopups();
                                }
                                image = await PhotoTools.SelectFromPicture();
                            }
                            break;

                    }


                    var layout = view.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                    // The image counts are reloaded from the database instead of adding one
                    // locally, so ImageCount matches the stored rows.
                    if (image != null)
                    {
                        using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                        {
                            ExpenseReportHeader reValue = new DAExpenseReport().SelectWrapper(s
                                , true
                                , "AND Id = @Id"
                                , new { Id = Entity.Id }).SingleOrDefault();

                            Entity.ImageCount = reValue.ImageCount;
                            Entity.ImageList.Clear();
                            Entity.ImageList.AddRange(reValue.ImageList);
                        }

                        // Only the new thumbnail is appended rather than rebuilding the strip;
                        // tapping it runs the action from CreateShowPhotoPageAction.
                        var newImage = new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image));

                        if (layout != null)
                        {
                            await layout.AddPhotoImages(new[] { newImage }, CancellationToken.None);

                            var scrlView = view.FindByName<A020ScrollView>("A020ScrollView");
                            if (scrlView != null)
                            {
                                // The view scrolls to the end so the appended thumbnail is
                                // visible, and the image cache is then refreshed for the new
                                // scroll position.
                                scrlView.FireDemandScrollToEnd();
                            }

                            RefreshImageCash();
                        }

                        MainPhotoUpdateAction(Entity);
                    }
                }
                catch (PcaException ex)
                {
                    exept = ex;
                }

                if (exept != null)
                {
                    await view.DisplayAlertExt(string.Empty, exept.Message, "OK");
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteCamera()
        {
            if (this.IsBusy || IsNavigating)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region その他メニューコマンド
        public Command EtcCommand { get; private set; }
        /// <summary>
        /// Shows a menu whose first entry reads create or show depending on AlreadyCreated. When
        /// opened from the ShutchoRyohi page only the PDF mail entry is offered, and no cancel
        /// button is passed.
        /// </summary>
        async void ExecuteEtc()
        {
            A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
            if (view == null) { return; }

            if (IsNavigating)
            { return; }

            try
            {
                IsNavigating = true;
                var shutchoRowhiTitle = "出張旅費精算を作成";
                if (this.AlreadyCreated == true)
                {
                    //既に作成済みの場合は、メニューの名前を「表示」に変更する。
                    shutchoRowhiTitle = "出張旅費精算を表示";
                }

                var buttonList = new[] { shutchoRowhiTitle, "申請書PDFをメール送信" };
                if (_ShowFromShutchoRyohiPage == true)
                {
                    buttonList = new[] {  "申請書PDFをメール送信" };
                }

                var selectText = await view.DisplayActionSheetExt(string.Empty
                   , null
                   , null
                   , buttonList);

                // Cases compare against the label strings, so any label change above must be made
                // here too.
                switch (selectText)
                {
                    case "出張旅費精算を作成":
                        // CreateShutchoRyohiPage and ShowShutchoRyohiPage are async void and not
                        // awaited, so the finally below clears IsNavigating as soon as they reach
                        // their first await.
                        this.CreateShutchoRyohiPage();
                        break;
                    case "出張旅費精算を表示":
                        this.ShowShutchoRyohiPage();
                        break;
                    case "申請書PDFをメール送信":
                        {
                            // Reading AreaUser and Comp here triggers their lazy database load on
                            // first use.
                            A020PdfTools.SendEmail(this.Entity, null, this.AreaUser, this.Comp, view);
                        }
                        break;
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteEtc()
        {
            if (this.IsBusy || IsNavigating)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 削除コマンド
        public Command DeleteCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation and then hands off to DeleteEntity, which sets IsBusy itself.
        /// Because DeleteEntity is async void, IsNavigating is released once it first yields.
        /// </summary>
        async void ExecuteDelete()
        {
            A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
            if (view == null) { return; }

            if (IsNavigating)
            { return; }

            try
            {
                IsNavigating = true;
                var answer = await view.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル");
                if (answer == false)
                {
                    return;
                }

                this.DeleteEntity();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteDelete()
        {
            if (this.IsBusy || IsNavigating)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Called whenever IsBusy, IsNavigating or a saved Entity changes, so each button reflects
        /// the current flags and state.
        /// </summary>
        private void ChangeAllCommandCanExecute()
        {
            this.CameraCommand.ChangeCanExecute();
            this.EditCommand.ChangeCanExecute();
            this.EtcCommand.ChangeCanExecute();
            this.DeleteCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Counts TravelingExpenses headers whose Id is the ExpenseReportId of a body row with
        /// BodyType SuspensePaymentsId and Value equal to this entity's Id. That is the link
        /// written by CreateShutchoRyohiPage. It returns false when at least one such header
        /// exists, which blocks withdraw and delete.
        /// </summary>
        private bool ValidateWithdrawEntity()
        {
            int resultCount = 0;
            using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                resultCount = new DAExpenseReport().SelectCount(s
                    , "AND ExpenseReportType=@ReportType AND Id=(SELECT ExpenseReportId FROM ExpenseReportBody WHERE BodyType = @BodyType AND Value = @Value)"
                    , new
                    {
                        ReportType = "TravelingExpenses"
                        ,
                        BodyType = "SuspensePaymentsId"
                        ,
                        Value = Entity.Id
                    });
            }

            if (0 < resultCount)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new TravelingExpenses report from this one and opens its input page modally. A
        /// NotApply report is refused with a toast before anything is inserted.
        /// </summary>
        private async void CreateShutchoRyohiPage()
        {

            if (this.Entity.State == ExpenseReportState.NotApply)
            {
                Tools.ShowToast("事前に申請を行ってください。");
                return;
            }


            Page thisView = this.View as Page;
            if (thisView == null) { return; }

            A020ShutchoRyohiInputPage shutchoRyohiInputView = new A020ShutchoRyohiInputPage();
            ExpenseReportHeader shutchoRyohiInputEntity = null;
            // The temporary header is inserted and committed before the page opens, so it already
            // has an Id for the body link below.
            using (SqliteScope s = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                //出張旅費テーブルを作成
                shutchoRyohiInputEntity = new DAExpenseReport().InsertTemporary(s, "TravelingExpenses");
                s.CommitIfNeed();
            }


            // The date starts as today in UTC. If it falls before Comp.StartDate or after
            // Comp.EndDate, StartDate is used instead, and without a Comp row today is kept.
            IntDate date = IntDate.UtcNow;
            if (this.Comp != null)
            {
                if (date < this.Comp.StartDate || this.Comp.EndDate < date)
                {
                    //本日が適用開始日から末日の間であれば、当日日付を設定する
                    date = this.Comp.StartDate;
                }
            }
            shutchoRyohiInputEntity.Date = date;
            shutchoRyohiInputEntity.DateText = shutchoRyohiInputEntity.Date.ToString("yyyy/MM/dd (ddd)");
            shutchoRyohiInputEntity.Business = this.Entity.Business;
            shutchoRyohiInputEntity.BusinessTo = this.Entity.BusinessTo;
            shutchoRyohiInputEntity.FromDate = this.Entity.FromDate;
            shutchoRyohiInputEntity.EndDate = this.Entity.EndDate;
            shutchoRyohiInputEntity.ExpenseReportType = "TravelingExpenses";
            shutchoRyohiInputEntity.Memo = this.Entity.Memo;

            // This body row is the link back to this entity that ValidateWithdrawEntity and
            // ShowShutchoRyohiPage query for.
            ExpenseReportBody shutchoRyohiInputBody = new ExpenseReportBody()
            {
                ExpenseReportId = shutchoRyohiInputEntity.Id
                ,
                BodyType = "SuspensePaymentsId"
                ,
                Value = this.Entity.Id
                ,
                OrderNumber = 1
            };
            shutchoRyohiInputEntity.BodyList.Add(shutchoRyohiInputBody);

            A020ShutchoRyohiInputViewModel shutchoRyohiInputViewModel = new A020ShutchoRyohiInputViewModel(
                shutchoRyohiInputEntity
                , (savedEntity, deleted) =>
                {
                //新規の出張旅費精算テーブルを保存したら入力画面で保存/保存新規ボタンは無効に制御
                this.AlreadyCreated = true;
                //登録された出張旅費精算の伝票番号に更新する
                this.Entity.RefExpenseReportHeaderId = savedEntity.Id;

                    // Both the new report and this one are sent to the main list, because this
                    // entity's RefExpenseReportHeaderId has just changed.
                    if (this.MainListUpdateAction != null)
                    {
                        this.MainListUpdateAction(savedEntity, false);
                        this.MainListUpdateAction(this.Entity, false);
                    }
                }
                , null)
            { View = shutchoRyohiInputView };

            // After the input page closes, the top page of this view model's navigation stack is
            // popped, but only if a report was saved; cancelling without a save leaves the stack
            // as it is.
            shutchoRyohiInputViewModel.CloseCompletedAction = new Action(async () =>
            {
                if (this.AlreadyCreated == false)
                {
                    return;
                }
                if (base.Navigation != null)
                {
                    await base.Navigation.PopAsync();
                }
            });

            shutchoRyohiInputView.BindingContext = shutchoRyohiInputViewModel;

            await thisView.Navigation.PushModalAsync(new NavigationPage(shutchoRyohiInputView));

        }

        /// <summary>
        /// Deletes this report on the server, then its photo files, then leaves the page. An
        /// approved report raises A020ApprovedException on the first erase. The user may then
        /// confirm a second erase with the flag true, and declining leaves result false so nothing
        /// local is removed.
        /// </summary>
        private async void DeleteEntity()
        {
            Exception exception = null;
            bool result = false;

            try
            {
                // This check runs before IsBusy is set, so the toast path leaves the buttons
                // enabled. The finally still runs and sets IsBusy false.
                if (ValidateWithdrawEntity() == false)
                {
                    Tools.ShowToast("出張旅費精算から参照されています。");
                    return;
                }

                this.IsBusy = true;

                List<ExpenseReportImage> reportImages = new List<ExpenseReportImage>();
                using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    // The image rows are read before the erase, and their files are deleted only
                    // after it reports success.
                    reportImages = new DAExpenseReport().SelectImage(s, "AND ExpenseReportId = @Id", new { Id = Entity.Id });
                }

                bool approved = false;
                try
                {
                    result = await A020ServerAccessManager.Instance.EraseJournal(this.Entity, false);
                }
                catch (A020ApprovedException)
                {
                    approved = true;
                }

                if (approved)
                {
                    //サーバー仕訳は更新できないが、
                    //アプリ側の項目は削除できるようにする
                    A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
                    // This return is inside the try, so the finally still clears IsBusy.
                    if (view == null) { return; }
                    var answer = await view.DisplayAlertExt("削除", "承認済みのためサーバーの仕訳は変更されません。\nよろしいですか？", "削除", "キャンセル");
                    if (answer == true)
                    {
                        result = await A020ServerAccessManager.Instance.EraseJournal(this.Entity, true);
                    }
                }

                if (result == true)
                {
                    foreach (var image in reportImages)
                    {
                        A020PhotoTools.DeletePhotoImage(image.ImageName);
                    }

                    // The main list is told that the entry was deleted only when there is a
                    // navigation stack to pop from.
                    if (base.Navigation != null)
                    {
                        if (this.MainListUpdateAction != null)
                        {
                            this.MainListUpdateAction(this.Entity, true);
                        }
                        await base.Navigation.PopAsync();
                    }
                }
            }
            catch (PcaException ex)
            {
                // A PcaException is shown after IsBusy is cleared, while any other exception is
                // rethrown unchanged.
                exception = ex;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.IsBusy = false;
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
        /// 出張旅費精算一覧に遷移
        /// </summary>
        private async void ShowShutchoRyohiPage()
        {
            // When this page was itself opened from the ShutchoRyohi page, popping returns to that
            // page instead of stacking a second copy of it.
            if (base.Navigation != null)
            {
                if (_ShowFromShutchoRyohiPage)
                {
                    await base.Navigation.PopAsync();
                }
                else
                {
                    ExpenseReportHeader shutchoRyohiHeaderEntity = null;
                    using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {

                        // Uses the same SuspensePaymentsId link query as ValidateWithdrawEntity.
                        // If no linked report is found the method returns without navigating.
                        string whereText = " AND ExpenseReportType = @ReportType " +
                             "AND Id = (SELECT ExpenseReportId FROM ExpenseReportBody WHERE BodyType = @BodyType AND Value = @Value) ";

                        shutchoRyohiHeaderEntity = new DAExpenseReport().SelectWrapper(s, true, whereText
                            , new
                            {
                                ReportType = "TravelingExpenses"
                                ,
                                BodyType = "SuspensePaymentsId"
                                ,
                                Value = Entity.Id
                            }).SingleOrDefault();
                    }

                    if (shutchoRyohiHeaderEntity == null) { return; }

                    // Wraps MainListUpdateAction for the linked page. When the linked report is
                    // deleted, this entity's link id and AlreadyCreated are cleared and this
                    // entity is refreshed in the main list, and then the original update is
                    // forwarded in every case.
                    Action<ExpenseReportHeader, bool> listUpdateAction = (updateEntity, deleted) =>
                    {
                        if (deleted)
                        {
                            this.Entity.RefExpenseReportHeaderId = 0;
                            this.AlreadyCreated = false;
                            OnPropertyChanged("AlreadyCreated");

                            if (this.MainListUpdateAction != null)
                            {
                                this.MainListUpdateAction(this.Entity, false);
                            }
                        }

                        if (this.MainListUpdateAction != null)
                        {
                            this.MainListUpdateAction(updateEntity, deleted);
                        }
                    };

                    var view = new A020ShutchoRyohiDetailPage();
                    var viewModel = new A020ShutchoRyohiDetailViewModel(shutchoRyohiHeaderEntity
                        , listUpdateAction
                        , this.MainPhotoUpdateAction
                        , true)
                    { View = view };

                    view.BindingContext = viewModel;
                    viewModel.InitializeThumbnailLayout();

                    // Unlike the input pages, the linked detail page is pushed non-modally onto
                    // this page's stack.
                    await base.Navigation.PushAsync(view);
                }
            }
        }

        /// <summary>
        /// Returns the tap action for one thumbnail, with its image captured. The action is ignored
        /// while IsNavigating is held, and IsNavigating is released when PushModalAsync completes,
        /// not when the photo page closes.
        /// </summary>
        private Action CreateShowPhotoPageAction(ExpenseReportImage image)
        {
            return new Action(async () =>
            {
                if (this.IsNavigating == true)
                {
                    return;
                }

                try
                {
                    this.IsNavigating = true;

                    var nv = this.Navigation;
                    if (nv != null)
                    {
                        var view = new A020PhotoPage();
                        var viewModel = new A020PhotoViewModel(image, this.Entity.Id
                            , (imageEntity) =>
                            {
                                // Runs after the photo page deletes an image. The entity's image
                                // data is reloaded from the database, the main photo list is
                                // notified, and only that thumbnail is removed from the strip.
                                using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                                {
                                    ExpenseReportHeader reValue = new DAExpenseReport().SelectWrapper(s
                                        , true
                                        , "AND Id = @Id", new { Id = Entity.Id }).SingleOrDefault();

                                    Entity.ImageCount = reValue.ImageCount;
                                    Entity.ImageList.Clear();
                                    Entity.ImageList.AddRange(reValue.ImageList);
                                }

                                MainPhotoUpdateAction(Entity);

                                var viewExt = this.View as A020KaribaraikinDetailPage;
                                if (viewExt == null) { return; }
                                var layout = viewExt.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                                if (layout != null)
                                {
                                    layout.DeletePhotoImage(imageEntity.ImageName);
                                    this.RefreshImageCash();
                                }
                            }) { View = view };

                        view.BindingContext = viewModel;

                        await nv.PushModalAsync(new NavigationPage(view));
                    }
                }
                finally
                {
                    this.IsNavigating = false;
                }
            });
        }

        /// <summary>
        /// 添付画像のサムネを表示するレイアウトの初期化処理
        /// </summary>
        public async void InitializeThumbnailLayout()
        {
            var actList = new List<A020ThumbnailInfo>();

            using (SqliteScope s = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                var isDeleted = false;
                foreach (var image in Entity.ImageList)
                {
                    var fullPath = A020PhotoTools.GetImageFullPath(image.ImageName, false);
                    if (File.Exists(fullPath) == false)
                    {
                        new DAExpenseReport().DeleteImage(s, image);
                        isDeleted = true;
                        continue;
                    }

                    var info = new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image));
                    actList.Add(info);
                }


                // The reload happens after the loop, so Entity.ImageList is not changed while it
                // is being enumerated.
                if (isDeleted == true)
                {
                    ExpenseReportHeader reValue = new DAExpenseReport().SelectWrapper(s
                        , true
                        , "AND Id = @Id"
                        , new { Id = Entity.Id }).SingleOrDefault();

                    Entity.ImageCount = reValue.ImageCount;
                    Entity.ImageList.Clear();
                    Entity.ImageList.AddRange(reValue.ImageList);
                }

                // The commit is reached whether or not any row was deleted.
                s.CommitIfNeed();
            }

            var thisView = this.View as A020KaribaraikinDetailPage;
            if (thisView == null) { return; }

            var layout = thisView.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (layout != null)
            {
                // Existing children are cleared so repeated calls do not duplicate thumbnails.
                layout.Children.Clear();

                var cancelSource = new CancellationTokenSource();
                var task = layout.AddPhotoImages(actList, cancelSource.Token);
                if (task != null)
                {
                    // The key matches the one cancelled in SubscribeBackMessage, so leaving the
                    // page stops thumbnail loading.
                    TaskCanceller.Set("A020KaribaraikinDetailThumbnail", task, cancelSource);
                    await task;
                }
            }

            RefreshImageCash();
        }

        /// <summary>
        /// Passes the scroll view's bounds, vertical offset and the layout's Y position to the
        /// layout's cache refresh. Nothing happens unless both named elements are found.
        /// </summary>
        public void RefreshImageCash()
        {
            A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
            if (view == null) { return; }

            var layout = view.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            var scrollView = view.FindByName<A020ScrollView>("A020ScrollView");
            if (layout != null)
            {
                if (scrollView != null)
                {
                    layout.RefreshImageCash(scrollView.Bounds, scrollView.ScrollY, scrollView.ThumbnailLayoutPositionY);
                }
            }
        }

        /// <summary>
        /// MenuUpdatedメッセージを購読する
        /// </summary>
        public void SubscribeMessage()
        {
            // Unsubscribing first keeps repeated calls from registering the handler twice.
            this.UnsubscribeMessage();

            MessagingCenter.Subscribe<object>(this, "MenuUpdated", (sender) =>
            {
                // Passing false re-applies enablement without re-raising the edit text and icon.
                UpdateToolbarItem(false);
            });
        }

        /// <summary>
        /// ツールバーのメニュー状態を更新する
        /// </summary>
        /// <param name="updateIconResource">trueでアイコン画像とタイトルを更新する</param>
        public void UpdateToolbarItem(bool updateIconResource = true)
        {
            // Items are addressed by their display labels, which must match the page's toolbar
            // items. Approved always disables withdrawal. Every other listed item follows IsBusy,
            // and a state outside the three cases leaves the edit item untouched.
            A020KaribaraikinDetailPage view = this.View as A020KaribaraikinDetailPage;
            if (view == null) { return; }

            if (updateIconResource)
            {
                OnPropertyChanged("ToolbarItemEditText");
                OnPropertyChanged("ToolbarItemEditIcon");
            }

            switch (State)
            {
                case ExpenseReportState.NotApply:
                    view.SetToolbarItemEnabled("編集", !this.IsBusy);
                    break;

                case ExpenseReportState.Applying:
                    view.SetToolbarItemEnabled("申請取り消し", !this.IsBusy);
                    break;
                case ExpenseReportState.Approved:
                    view.SetToolbarItemEnabled("申請取り消し", false);
                    break;
            }

            view.SetToolbarItemEnabled("削除", !this.IsBusy);
            view.SetToolbarItemEnabled("画像を追加", !this.IsBusy);
            view.SetToolbarItemEnabled("その他", !this.IsBusy);
        }

        /// <summary>
        /// MenuUpdatedメッセージの購読を解除する
        /// </summary>
        public void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
        }

        /// <summary>
        /// BackPreviewメッセージを購読する
        /// </summary>
        public void SubscribeBackMessage()
        {
            this.UnsubscribeBackMessage();

            MessagingCenter.Subscribe<BackPreviewNotify>(this, "BackPreview", (notify) =>
            {
                // Back navigation is blocked while busy or navigating. The thumbnail load is
                // cancelled in either case, even when the back press itself is cancelled.
                if (this.IsBusy || this.IsNavigating)
                {
                    notify.Cancel();
                }
                TaskCanceller.Cancel("A020KaribaraikinDetailThumbnail");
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
}
