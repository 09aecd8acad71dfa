/*
 * Shows one travel expense report and runs its edit, withdraw, add photo, menu and delete actions.
 * Setting Entity looks up the linked suspense payment report, rebuilds the expense rows and raises
 * change notifications for the bound display properties. Every action sets IsNavigating, and
 * server calls also set IsBusy. Both flags feed CanExecute and the toolbar, so one action runs at
 * a time. Changes are reported to the caller through MainListUpdateAction and
 * MainPhotoUpdateAction. The page calls the subscribe methods on appearing and the unsubscribe
 * methods on disappearing.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 出張旅費精算の詳細画面のViewModelクラス (A020KaribaraikinDetailViewModel と同じ作り)
    /// </summary>
    public class A020ShutchoRyohiDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// When true, the Etc menu leaves out the entry that opens the suspense payment detail.
        /// ShowKaribaraikinPage passes true as the last argument to the detail view model it
        /// creates.
        /// </summary>
        bool _ShowFromKaribaraikinPage = false;
        A020PhotoTools _PhotoTools;
        bool _IsNavigating = false;
        bool _IsBusy = false;
        ExpenseReportHeader _Entity;

        Comp _Comp;
        AreaUser _AreaUser;

        public A020ShutchoRyohiDetailViewModel(ExpenseReportHeader entity
            , Action<ExpenseReportHeader, bool> mainListUpdateAction
            , Action<ExpenseReportHeader> mainPhotoUpdateAction
            , bool showFromKaribaraikinPage = false)
        {
            _ShowFromKaribaraikinPage = showFromKaribaraikinPage;

            this.MainListUpdateAction = mainListUpdateAction;
            this.MainPhotoUpdateAction = mainPhotoUpdateAction;

            this.EditCommand = new Command(() => { this.ExecuteEdit(); }, () => this.CanExecuteEdit());
            this.CameraCommand = new Command(() => { this.ExecuteCamera(); }, () => this.CanExecute());
            this.EtcCommand = new Command(() => { this.ExecuteEtc(); }, () => this.CanExecute());
            this.DeleteCommand = new Command(() => { this.ExecuteDelete(); }, () => this.CanExecute());
            this.Entity = entity;
        }

        /// <summary>
        /// The instance is created on first access from the Entity's UniqueId and Id at that
        /// moment. Assigning a new Entity later keeps the same instance.
        /// </summary>
        public A020PhotoTools PhotoTools
        {
            get
            {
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
                if (_IsNavigating == value)
                {
                    return;
                }
                _IsNavigating = value;
                ChangeAllCommandCanExecute();
            }
        }

        /// <summary>
        /// Unlike IsNavigating, this flag also raises its own change notification and updates the
        /// toolbar items.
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

        public Action<ExpenseReportHeader, bool> MainListUpdateAction { get; private set; }
        public Action<ExpenseReportHeader> MainPhotoUpdateAction { get; private set; }

        /// <summary>
        /// The company row is read once from the default DB and kept. If no row was found, the null
        /// result triggers another query on the next read.
        /// </summary>
        public Comp Comp
        {
            get
            {
                if (_Comp == null)
                {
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
                        _AreaUser = new DAAreaUser().Select(s, null, null).FirstOrDefault();
                    }
                }
                return _AreaUser;
            }
        }

        public ExpenseReportHeader Entity
        {
            get { return _Entity; }
            set
            {
                if (_Entity == value)
                {
                    return;
                }
                _Entity = value;

                // 参照先の仮払金申請
                RefEntity = null;
                // Single requires exactly one SuspensePaymentsId row in BodyList. Its value 0
                // means no suspense payment, which leaves RefEntity null. Any other value, such as
                // 5, loads report 5. If that report is not found, RefEntity also stays null.
                var refId = (int)Entity.BodyList.Single(b => b.BodyType == "SuspensePaymentsId").Value;
                if (refId != 0)
                {
                    using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                    {
                        RefEntity = new DAExpenseReport().SelectWrapper(s, true, "AND Id = @Id", new { Id = refId }).SingleOrDefault();
                    }
                }

                // The reference row is left out, so MeisaiList and RyohiTotalMoney cover only the
                // actual expense rows.
                MeisaiList = Entity.BodyList.Where(b => b.BodyType != "SuspensePaymentsId").Select(b => new RyohiMeisaiViewModel(b)).ToList();

                // These are the bound properties that read Entity or RefEntity. The toolbar text
                // and icon are raised separately by UpdateToolbarItem.
                foreach (var name in new[] { "ReportDate", "Business", "BusinessTo", "DisplayFromDate", "DisplayEndDate", "Memo", "Karibaraikin", "KaribaraikinMoney",
                    "RyohiTotalMoney", "TotalMoney", "MeisaiList", "DenpyoNo", "DenpyoLabelVisible", "DisplayState", "SourceRibbon" })
                {
                    OnPropertyChanged(name);
                }
            }
        }

        /// <summary>
        /// 参照先の仮払金申請 (仮払金なしは null)
        /// </summary>
        public ExpenseReportHeader RefEntity { get; private set; }

        public List<RyohiMeisaiViewModel> MeisaiList { get; private set; }

        public string ReportDate { get { return Entity.Date.ToString("yyyy/MM/dd (ddd)"); } }
        public string Business { get { return Entity.Business; } }
        public string BusinessTo { get { return Entity.BusinessTo; } }
        public string DisplayState { get { return A020Tools.GetExpenseReportStateText(this.State); } }

        public ExpenseReportState State { get { return Entity.State; } }
        public string DisplayFromDate { get { return Entity.FromDate.ToString("yyyy/MM/dd (ddd)"); } }
        public string DisplayEndDate { get { return Entity.EndDate.ToString("yyyy/MM/dd (ddd)"); } }
        public string Memo { get { return Entity.Memo; } }
        /// <summary>
        /// Without a suspense payment the text is "なし" and KaribaraikinMoney shows "0円".
        /// </summary>
        public string Karibaraikin { get { return RefEntity == null ? "なし" : string.Format("{0} ({1})", RefEntity.Business, RefEntity.FromDate.ToString("yyyy/MM/dd (ddd)")); } }
        public string KaribaraikinMoney { get { return string.Format("{0:#,0}円", RefEntity == null ? 0 : RefEntity.TotalMoney); } }
        /// <summary>
        /// Each row's Value is cast to decimal. For example, rows of 1200 and 3400 give "4,600円".
        /// </summary>
        public string RyohiTotalMoney { get { return string.Format("{0:#,0}円", MeisaiList.Sum(m => (decimal)m.Entity.Value)); } }
        public string TotalMoney { get { return string.Format("{0:#,0}円", Entity.TotalMoney); } }
        /// <summary>
        /// The number is right-aligned in five characters. For example, Number 42 renders as "伝票番号
        /// 42".
        /// </summary>
        public string DenpyoNo { get { return $"伝票番号 {Entity.Number,5}"; } }
        public bool DenpyoLabelVisible
        {
            get
            {
                // The slip number is shown only for applying or approved reports, once the company
                // row has loaded and its numbering mode is not Hidden.
                return (State == ExpenseReportState.Applying || State == ExpenseReportState.Approved)
                    && Comp != null && Comp.JournalNumberMode != JournalNumberMode.Hidden;
            }
        }
        public ImageSource SourceRibbon { get { return A020Tools.GetStateRibbon(this.State); } }

        public string ToolbarItemEditText
        {
            // The same toolbar item edits a NotApply report and withdraws the application in any
            // other state.
            get { return State == ExpenseReportState.NotApply ? "編集" : "申請取り消し"; }
        }

        public ImageSource ToolbarItemEditIcon
        {
            get { return ImageSource.FromFile(State == ExpenseReportState.NotApply ? "ic_action_edit.png" : "ic_action_undo.png"); }
        }

        #region 編集コマンド
        public Command EditCommand { get; private set; }
        async void ExecuteEdit()
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;
                if (this.State == ExpenseReportState.NotApply)
                {
                    // The input page edits a serialized copy. The displayed Entity changes only
                    // when the save callback assigns the saved report.
                    ExpenseReportHeader entity = (ExpenseReportHeader)this.Entity.CloneBySerializer();

                    var inputView = new A020ShutchoRyohiInputPage();
                    var viewModel = new A020ShutchoRyohiInputViewModel(
                        entity
                        , (savedEntity, deleted) =>
                        {
                            // Assigning Entity raises the display notifications again. The
                            // commands and toolbar are refreshed here because the state may have
                            // changed.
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
                            // After photos change on the input page, the image list is reloaded
                            // from the DB and the thumbnails are rebuilt before the main list is
                            // told.
                            ReloadImageList();
                            InitializeThumbnailLayout();
                            MainPhotoUpdateAction(Entity);
                        })
                    { View = inputView };

                    inputView.BindingContext = viewModel;

                    viewModel.InitializeThumbnailLayout();
                    await view.Navigation.PushModalAsync(new NavigationPage(inputView));
                    // The return still runs the outer finally, so IsNavigating is cleared once the
                    // modal push has completed.
                    return;
                }

                // 申請中なら申請取り消し
                if (await view.DisplayAlertExt(string.Empty, "申請を取り消しますか？", "申請を取り消し", "キャンセル") == false)
                {
                    return;
                }

                PcaException exept = null;
                try
                {
                    IsBusy = true;

                    // Only State changes on the same Entity object, so the setter does not run.
                    // The notifications that depend on state are therefore raised one by one.
                    Entity.State = await A020ServerAccessManager.Instance.WithdrawJournal(this.Entity);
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
                    // The error is kept and shown after IsBusy is reset in the finally block, so
                    // the toolbar is re-enabled before the alert.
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
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteEdit()
        {
            // Approved reports can be neither edited nor withdrawn.
            return CanExecute() && State != ExpenseReportState.Approved;
        }
        #endregion

        #region カメラコマンド
        public Command CameraCommand { get; private set; }
        async void ExecuteCamera()
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;
                PcaException exept = null;
                try
                {
                    // "カメラから追加" is offered only when a camera is available. Cancelling or any
                    // other result leaves image null and changes nothing.
                    var buttonList = PhotoTools.IsCameraSupport() ? new[] { "カメラから追加", "ライブラリから追加" } : new[] { "ライブラリから追加" };

                    ExpenseReportImage image = null;
                    switch (await view.DisplayActionSheetExt(string.Empty, "キャンセル", null, buttonList))
                    {
                        case "カメラから追加":
                            image = await PhotoTools.TakePicture();
                            break;
                        case "ライブラリから追加":
                            image = await PhotoTools.SelectFromPicture();
                            break;
                    }

                    if (image != null)
                    {
                        // The DB image list is reloaded first, so Entity.ImageList includes the
                        // new photo before the thumbnail and callback use it.
                        ReloadImageList();

                        var layout = view.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                        if (layout != null)
                        {
                            // Only the new photo is appended rather than rebuilding the layout.
                            // Its tap action opens that photo's page.
                            await layout.AddPhotoImages(new[] { new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image)) }, CancellationToken.None);

                            var scrlView = view.FindByName<A020ScrollView>("A020ScrollView");
                            if (scrlView != null)
                            {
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
        #endregion

        #region その他メニューコマンド
        public Command EtcCommand { get; private set; }
        async void ExecuteEtc()
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;

                var buttonList = new[] { "仮払金申請を表示", "申請書PDFをメール送信" };
                // The suspense payment entry is dropped when this page was opened from a suspense
                // payment page or when there is no linked report.
                if (_ShowFromKaribaraikinPage || RefEntity == null)
                {
                    buttonList = new[] { "申請書PDFをメール送信" };
                }

                switch (await view.DisplayActionSheetExt(string.Empty, null, null, buttonList))
                {
                    case "仮払金申請を表示":
                        await ShowKaribaraikinPage();
                        break;
                    case "申請書PDFをメール送信":
                        A020PdfTools.SendEmail(this.Entity, this.RefEntity, this.AreaUser, this.Comp, view);
                        break;
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// 参照先の仮払金申請の詳細画面に遷移
        /// </summary>
        async System.Threading.Tasks.Task ShowKaribaraikinPage()
        {
            var view = new A020KaribaraikinDetailPage();
            // The same list and photo callbacks are passed on, so changes made on that page reach
            // the main list too.
            var viewModel = new A020KaribaraikinDetailViewModel(RefEntity, this.MainListUpdateAction, this.MainPhotoUpdateAction, true) { View = view };
            view.BindingContext = viewModel;
            viewModel.InitializeThumbnailLayout();

            // This is a normal push, not a modal one, so back navigation returns here.
            await base.Navigation.PushAsync(view);
        }
        #endregion

        #region 削除コマンド
        public Command DeleteCommand { get; private set; }
        async void ExecuteDelete()
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;
                if (await view.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル"))
                {
                    await DeleteEntity(view);
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        async System.Threading.Tasks.Task DeleteEntity(Page view)
        {
            Exception exception = null;
            try
            {
                this.IsBusy = true;

                List<ExpenseReportImage> reportImages;
                using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    // The image names are collected before the report is deleted and used
                    // afterwards to remove the photo files.
                    reportImages = new DAExpenseReport().SelectImage(s, "AND ExpenseReportId = @Id", new { Id = Entity.Id });
                }

                bool result = false;
                try
                {
                    result = await A020ServerAccessManager.Instance.EraseJournal(this.Entity, false);
                }
                catch (A020ApprovedException)
                {
                    //サーバー仕訳は更新できないが、アプリ側の項目は削除できるようにする
                    if (await view.DisplayAlertExt("削除", "承認済みのためサーバーの仕訳は変更されません。\nよろしいですか？", "削除", "キャンセル"))
                    {
                        // The user accepted a local-only delete. If they cancel, result stays
                        // false and nothing is deleted or popped.
                        result = await A020ServerAccessManager.Instance.EraseJournal(this.Entity, true);
                    }
                }

                if (result)
                {
                    foreach (var image in reportImages)
                    {
                        // Photo files are removed only after the report deletion succeeded.
                        A020PhotoTools.DeletePhotoImage(image.ImageName);
                    }

                    if (this.MainListUpdateAction != null)
                    {
                        this.MainListUpdateAction(this.Entity, true);
                    }

                    // The detail page is popped only after the main list has been told about the
                    // deletion.
                    if (base.Navigation != null)
                    {
                        await base.Navigation.PopAsync();
                    }
                }
            }
            catch (PcaException ex)
            {
                exception = ex;
            }
            finally
            {
                this.IsBusy = false;
            }

            if (exception != null)
            {
                await view.DisplayAlertExt(string.Empty, exception.Message, "OK");
            }
        }
        #endregion

        bool CanExecute()
        {
            return !this.IsBusy && !IsNavigating;
        }

        private void ChangeAllCommandCanExecute()
        {
            this.CameraCommand.ChangeCanExecute();
            this.EditCommand.ChangeCanExecute();
            this.EtcCommand.ChangeCanExecute();
            this.DeleteCommand.ChangeCanExecute();
        }

        /// <summary>
        /// 登録済みの写真情報を DB から読み直す
        /// </summary>
        void ReloadImageList()
        {
            using (SqliteScope s = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                ExpenseReportHeader reValue = new DAExpenseReport().SelectWrapper(s, true, "AND Id = @Id", new { Id = Entity.Id }).SingleOrDefault();

                // The image count and list are copied into the existing Entity instead of
                // assigning a new Entity, so the setter's lookup and notifications do not run
                // again.
                Entity.ImageCount = reValue.ImageCount;
                Entity.ImageList.Clear();
                Entity.ImageList.AddRange(reValue.ImageList);
            }
        }

        private Action CreateShowPhotoPageAction(ExpenseReportImage image)
        {
            // The returned action checks IsNavigating itself, because taps on thumbnails do not go
            // through a Command.
            return new Action(async () =>
            {
                var nv = this.Navigation;
                if (this.IsNavigating || nv == null)
                {
                    return;
                }

                try
                {
                    this.IsNavigating = true;

                    var view = new A020PhotoPage();
                    view.BindingContext = new A020PhotoViewModel(image, this.Entity.Id
                        , (imageEntity) =>
                        {
                            // This callback runs when the photo page deletes the image. It reloads
                            // the list, tells the main list and removes just that thumbnail.
                            ReloadImageList();
                            MainPhotoUpdateAction(Entity);

                            var layout = (this.View as A020ShutchoRyohiDetailPage)?.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
                            if (layout != null)
                            {
                                layout.DeletePhotoImage(imageEntity.ImageName);
                                this.RefreshImageCash();
                            }
                        }) { View = view };

                    await nv.PushModalAsync(new NavigationPage(view));
                }
                finally
                {
                    this.IsNavigating = false;
                }
            });
        }

        /// <summary>
        /// 添付画像のサムネを表示するレイアウトの初期化処理 (ファイルの無い画像は DB から削除する)
        /// </summary>
        public async void InitializeThumbnailLayout()
        {
            var actList = new List<A020ThumbnailInfo>();
            var isDeleted = false;

            // One write scope covers the whole loop. Rows whose photo file is missing are deleted
            // from the DB, skipped for display and committed together afterwards.
            using (SqliteScope s = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
            {
                foreach (var image in Entity.ImageList)
                {
                    if (File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName, false)) == false)
                    {
                        new DAExpenseReport().DeleteImage(s, image);
                        isDeleted = true;
                        continue;
                    }

                    actList.Add(new A020ThumbnailInfo(image.ImageName, this.CreateShowPhotoPageAction(image)));
                }

                s.CommitIfNeed();
            }

            if (isDeleted)
            {
                // Because rows were deleted, Entity.ImageList is reloaded so it matches the DB.
                ReloadImageList();
            }

            var layout = (this.View as A020ShutchoRyohiDetailPage)?.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            if (layout != null)
            {
                layout.Children.Clear();

                var cancelSource = new CancellationTokenSource();
                var task = layout.AddPhotoImages(actList, cancelSource.Token);
                if (task != null)
                {
                    // The loading task is registered under this key so the BackPreview handler can
                    // cancel it when the user leaves.
                    TaskCanceller.Set("A020ShutchoRyohiDetailThumbnail", task, cancelSource);
                    await task;
                }
            }

            RefreshImageCash();
        }

        public void RefreshImageCash()
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null) { return; }

            var layout = view.FindByName<A020ThumbnailLayout>("ThumbnailLayout");
            var scrollView = view.FindByName<A020ScrollView>("A020ScrollView");
            if (layout != null && scrollView != null)
            {
                // The thumbnail layout gets the scroll view's bounds, scroll offset and layout
                // position to decide which images to keep cached.
                layout.RefreshImageCash(scrollView.Bounds, scrollView.ScrollY, scrollView.ThumbnailLayoutPositionY);
            }
        }

        /// <summary>
        /// MenuUpdatedメッセージを購読する
        /// </summary>
        public void SubscribeMessage()
        {
            // Unsubscribing first keeps repeated OnAppearing calls from registering the handler
            // twice.
            this.UnsubscribeMessage();

            MessagingCenter.Subscribe<object>(this, "MenuUpdated", (sender) =>
            {
                // A menu update only re-applies the enabled states. The text and icon are left as
                // they are.
                UpdateToolbarItem(false);
            });
        }

        /// <summary>
        /// ツールバーのメニュー状態を更新する
        /// </summary>
        /// <param name="updateIconResource">trueでアイコン画像とタイトルを更新する</param>
        public void UpdateToolbarItem(bool updateIconResource = true)
        {
            A020ShutchoRyohiDetailPage view = this.View as A020ShutchoRyohiDetailPage;
            if (view == null) { return; }

            if (updateIconResource)
            {
                // The text is raised first because the edit item is found by its current text,
                // "編集" or "申請取り消し".
                OnPropertyChanged("ToolbarItemEditText");
                OnPropertyChanged("ToolbarItemEditIcon");
            }

            // The edit/withdraw item is disabled for approved reports as well as while busy. The
            // other three items depend only on IsBusy.
            view.SetToolbarItemEnabled(ToolbarItemEditText, !this.IsBusy && State != ExpenseReportState.Approved);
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
                if (this.IsBusy || this.IsNavigating)
                {
                    // Going back is blocked while an action is running. Pending thumbnail loading
                    // is cancelled in every case.
                    notify.Cancel();
                }
                TaskCanceller.Cancel("A020ShutchoRyohiDetailThumbnail");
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
