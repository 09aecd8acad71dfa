/*
 * Backs the entry screen for one transportation-cost line of an expense report. It either edits
 * the copy of an existing ExpenseReportBody returned by CloneBySerializer, or lazily builds a new
 * one. Each detail (date, from, to, via, amount, remarks) is exposed as a bindable property that
 * finds its ExpenseReportBodyDetail by ExpenseDetailType. Place and amount values come back from
 * dialogs pushed onto a DialogHostPage, through handlers that write into the detail and raise a
 * change notification. Every command is guarded by the shared IsNavigating flag. Finish validates
 * and passes the body to DoneAction with false; Delete confirms and passes it with true; both then
 * pop the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccLib;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// Details are always looked up by their type string, and most lookups use Single(), so a body
    /// holding zero or several details of one type throws InvalidOperationException as soon as that
    /// property is read.
    /// </summary>
    public class A020KotsuhiViewModel : ViewModelBase
    {
        /// <summary>
        /// Busy flag shared by every command: while it is true a second tap returns early and every
        /// CanExecute reports false.
        /// </summary>
        bool _IsNavigating = false;
        /// <summary>
        /// Stays null for a new line until EntityBody is first read; for an existing line it is set
        /// in the constructor to the object returned by CloneBySerializer, so edits go to that
        /// object rather than to the body the caller passed in.
        /// </summary>
        AccLib.ExpenseReportBody _EntityBody = null;

        public A020KotsuhiViewModel(AccLib.ExpenseReportBody body, IntDate date, Action<AccLib.ExpenseReportBody, bool> doneAction)
        {
            // Commands are created before anything else so ChangeAllCommandCanExecute and the
            // ChangeCanExecute call at the end never meet a null command.
            FinishCommand = new Command(ExecuteFinish, CanExecuteFinish);
            CancelCommand = new Command(ExecuteCancel, CanExecuteCancel);
            ShowRefPlaceFromCommand = new Command(ExecuteShowRefPlaceFromCommand, CanExecuteShowRefPlaceFrom);
            ShowRefPlaceToCommand = new Command(ExecuteShowRefPlaceToCommand, CanExecuteShowRefPlaceTo);
            ShowRefPlaceThroughCommand = new Command(ExecuteShowRefPlaceThroughCommand, CanExecuteShowRefPlaceThrough);
            ShuffleCommand = new Command(ExecuteShuffle, CanExecuteShuffle);
            DeleteCommand = new Command(ExecuteDelete, CanExecuteDelete);
            ShowInputMoneyCommand = new Command(ExecuteShowInputMoney, CanExecuteShowInputMoney);

            // A null body marks a new line: _EntityBody is left null and the EntityBody getter
            // builds the default details later.
            if (body == null)
            {
                //新規
                IsNew = true;
            }
            else
            {
                //更新
                IsNew = false;

                //明細のクローンを作る
                _EntityBody = body.CloneBySerializer() as ExpenseReportBody;
            }

            //明細選択のカレンダーの初期表示日
            InitDate = date;

            //明細入力画面を抜けるときのコールバック
            DoneAction = doneAction;

            // Re-queries delete availability now that IsNew is known; CanExecuteDelete returns
            // false for a new line and also whenever View is not an A020KotsuhiPage.
            DeleteCommand.ChangeCanExecute();
        }

        #region フィールド

        /// <summary>
        /// Assigning the current value does nothing; a real change notifies, re-runs CanExecute on
        /// all eight commands and refreshes the delete toolbar item, so buttons stay disabled for
        /// the whole time a command is running.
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

                _IsNavigating = value;
                OnPropertyChanged();

                //全ボタンCanExecute変更イベントの発行
                ChangeAllCommandCanExecute();

                //ツールバーボタンの表示を変更
                UpdateToolbarItem();
            }
        }

        /// <summary>
        /// 明細選択のカレンダーの初期表示日
        /// </summary>
        public IntDate InitDate
        {
            get;
            private set;
        }

        /// <summary>
        /// 明細入力画面を抜けるときのコールバック
        /// </summary>
        public Action<AccLib.ExpenseReportBody, bool> DoneAction
        {
            // Receives the working body and a flag that is false from ExecuteFinish and true from
            // ExecuteDelete; when it is null both commands still pop the page.
            get;
            private set;
        }

        /// <summary>
        /// 明細の新規作成かどうか
        /// </summary>
        public bool IsNew
        {
            get;
            private set;
        }

        /// <summary>
        /// 経費明細
        /// </summary>
        public AccLib.ExpenseReportBody EntityBody
        {
            get
            {
                // Built on first read for a new line: six details ordered 1 to 6, with Date preset
                // to InitDate, Money to 0M and the rest null. InitDate must already be assigned
                // when this runs, which holds because the constructor reads nothing from
                // EntityBody before setting it.
                if (_EntityBody == null)
                {
                    //新規の明細の初期値を作る
                    _EntityBody = new ExpenseReportBody();
                    _EntityBody.BodyType = "TransportationCost";
                    var list = new List<ExpenseReportBodyDetail>()
                    {
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "Date"         , Value = InitDate    , OrderNumber = 1 },
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "PlaceFrom"                         , OrderNumber = 2 },
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "PlaceTo"                           , OrderNumber = 3 },
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "PlaceThrough"                      , OrderNumber = 4 },
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "Money"        , Value = 0M          , OrderNumber = 5 },
                        new ExpenseReportBodyDetail() { ExpenseDetailType = "Remarks"                           , OrderNumber = 6 }
                    };

                    _EntityBody.DetailList.AddRange(list);
                }

                return _EntityBody;
            }
        }

        /// <summary>
        /// Fixed date bounds exposed to the view; both are constants and do not depend on the
        /// stored detail.
        /// </summary>
        public DateTime MinimumDate
        {
            get
            {
                return new DateTime(1900, 1, 1);
            }
        }

        public DateTime MaximumDate
        {
            get
            {
                return new DateTime(2087, 12, 31);
            }
        }

        /// <summary>
        /// Converts between the view's DateTime and the IntDate stored in the Date detail. With no
        /// stored value the getter falls back to IntDate.UtcNow without writing it back, so the
        /// detail stays null until a date is assigned.
        /// </summary>
        public DateTime MeisaiDate
        {
            get
            {
                //明細から日付の探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Date").Single();
                if (det.Value == null)
                {
                    return (DateTime)IntDate.UtcNow;
                }
                else
                {
                    return (DateTime)(IntDate)(det.Value);
                }
            }
            // The value is stored as an IntDate, not as the DateTime received, and the
            // notification fires only when the converted date differs from the stored one.
            set
            {
                //明細から日付の探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Date").Single();
                if ((IntDate)(det.Value) == (IntDate)value)
                {
                    return;
                }
                //明細の日付を変更する
                det.Value = (IntDate)value;

                //プロパティ変更通知
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Four-digit year, month and day followed by the weekday abbreviation in parentheses; the
        /// weekday text follows the current culture.
        /// </summary>
        public string DateFormat
        {
            get
            {
                return "yyyy/MM/dd (ddd)";
            }
        }

        /// <summary>
        /// A null detail reads as an empty string, which lets ExecuteFinish call TrimEnd without a
        /// null check.
        /// </summary>
        public string PlaceFrom
        {
            get
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceFrom").Single();
                if (det.Value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return (string)(det.Value);
                }
            }
            set
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceFrom").Single();
                // A null detail compared with an empty string counts as a change, so assigning an
                // empty string to an unset place stores it and notifies.
                if ((string)(det.Value) == value)
                {
                    return;
                }
                //明細を変更する
                det.Value = value;

                //プロパティ変更通知
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same lookup, null handling and change check as PlaceFrom, over the PlaceTo detail.
        /// </summary>
        public string PlaceTo
        {
            get
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceTo").Single();
                if (det.Value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return (string)(det.Value);
                }
            }
            set
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceTo").Single();
                if ((string)(det.Value) == value)
                {
                    return;
                }
                //明細を変更する
                det.Value = value;

                //プロパティ変更通知
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern again for the PlaceThrough detail, which ExecuteFinish never requires.
        /// </summary>
        public string PlaceThrough
        {
            get
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceThrough").Single();
                if (det.Value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return (string)(det.Value);
                }
            }
            set
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceThrough").Single();
                if ((string)(det.Value) == value)
                {
                    return;
                }
                //明細を変更する
                det.Value = value;

                //プロパティ変更通知
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only: the amount changes only through the money dialog handler, which raises
        /// DisplayMoney. The format "#,0" groups thousands and drops decimals, so a stored 12345
        /// shows as 12,345円 under a comma-grouping culture, and the initial 0M of a new line shows
        /// as 0円.
        /// </summary>
        public string DisplayMoney
        {
            get
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Money").Single();
                if (det.Value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return String.Format("{0:#,0}円", det.Value);
                }
            }
        }

        /// <summary>
        /// Same pattern as the place properties; ExecuteFinish also trims trailing whitespace from
        /// the remarks but never requires them.
        /// </summary>
        public string Remarks
        {
            get
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Remarks").Single();
                if (det.Value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return (string)(det.Value);
                }
            }
            set
            {
                //明細から探索
                var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Remarks").Single();
                if ((string)(det.Value) == value)
                {
                    return;
                }
                //明細を変更する
                det.Value = value;

                //プロパティ変更通知
                OnPropertyChanged();
            }
        }

        #endregion

        #region 出発地入力画面の起動用コマンド

        public Command ShowRefPlaceFromCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets IsNavigating before checking the host, and the finally block clears it on every
        /// path, including the early return when View is not a DialogHostPage. The selection
        /// handler is attached before the dialog is pushed, and Initialize runs only after
        /// PushDialogAsync completes.
        /// </summary>
        async void ExecuteShowRefPlaceFromCommand()
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                var hostPage = View as DialogHostPage;
                if (hostPage == null)
                {
                    return;
                }

                var view = new RefPage();
                var viewModel = new A020RefPlaceViewModel("出発地") { View = view };

                //入力画面が発行した選択済み通知を捕まえて、明細に反映する
                viewModel.ItemSelected += RefPlaceFromViewModel_ItemSelected;

                view.BindingContext = viewModel;
                await hostPage.PushDialogAsync(view);
                viewModel.Initialize();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        //入力画面が発行した選択済み通知を捕まえて、明細に反映する
        private void RefPlaceFromViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<ExpenseReportBodyDetail> e)
        {
            // The handler removes itself from the sender on its first call, so each dialog updates
            // PlaceFrom at most once and the picker's view model stops referencing this one. Only
            // the selected detail's Value is copied, not the detail itself.
            var viewModel = sender as A020RefPlaceViewModel;
            viewModel.ItemSelected -= RefPlaceFromViewModel_ItemSelected;

            //明細から探索
            var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceFrom").SingleOrDefault();
            det.Value = e.Entity.Value;

            //プロパティ変更通知
            OnPropertyChanged("PlaceFrom");
        }

        /// <summary>
        /// Only the busy flag matters, so the picker can be opened for new and existing lines
        /// alike.
        /// </summary>
        bool CanExecuteShowRefPlaceFrom()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 目的地入力画面の起動用コマンド

        public Command ShowRefPlaceToCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same flow as the starting-point picker, but the picker is created with the destination
        /// label and its handler writes into PlaceTo.
        /// </summary>
        async void ExecuteShowRefPlaceToCommand()
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                var hostPage = View as DialogHostPage;
                if (hostPage == null)
                {
                    return;
                }

                var view = new RefPage();
                var viewModel = new A020RefPlaceViewModel("目的地") { View = view };

                //入力画面が発行した選択済み通知を捕まえて、明細に反映する
                viewModel.ItemSelected += RefPlaceToViewModel_ItemSelected;

                view.BindingContext = viewModel;
                await hostPage.PushDialogAsync(view);
                viewModel.Initialize();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        //入力画面が発行した選択済み通知を捕まえて、明細に反映する
        private void RefPlaceToViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<ExpenseReportBodyDetail> e)
        {
            // Detaches itself before copying the selected value, as the PlaceFrom handler does.
            var viewModel = sender as A020RefPlaceViewModel;
            viewModel.ItemSelected -= RefPlaceToViewModel_ItemSelected;

            //明細から探索
            var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceTo").SingleOrDefault();
            det.Value = e.Entity.Value;

            //プロパティ変更通知
            OnPropertyChanged("PlaceTo");
        }

        bool CanExecuteShowRefPlaceTo()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 経由地入力画面の起動用コマンド

        public Command ShowRefPlaceThroughCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same flow again, for the via-point label and the PlaceThrough detail.
        /// </summary>
        async void ExecuteShowRefPlaceThroughCommand()
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                var hostPage = View as DialogHostPage;
                if (hostPage == null)
                {
                    return;
                }

                var view = new RefPage();
                var viewModel = new A020RefPlaceViewModel("経由地") { View = view };

                //入力画面が発行した選択済み通知を捕まえて、明細に反映する
                viewModel.ItemSelected += RefPlaceThroughViewModel_ItemSelected;

                view.BindingContext = viewModel;
                await hostPage.PushDialogAsync(view);
                viewModel.Initialize();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        //入力画面が発行した選択済み通知を捕まえて、明細に反映する
        private void RefPlaceThroughViewModel_ItemSelected(object sender, RefItemSelectedEventArgs<ExpenseReportBodyDetail> e)
        {
            // Detaches itself, then copies the selection into PlaceThrough and notifies that
            // property.
            var viewModel = sender as A020RefPlaceViewModel;
            viewModel.ItemSelected -= RefPlaceThroughViewModel_ItemSelected;

            //明細から探索
            var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceThrough").SingleOrDefault();
            det.Value = e.Entity.Value;

            //プロパティ変更通知
            OnPropertyChanged("PlaceThrough");
        }

        bool CanExecuteShowRefPlaceThrough()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 出発地・目的地入れ替え用コマンド

        public Command ShuffleCommand { get; private set; }

        /// <summary>
        /// Swaps the raw values, nulls included. For example, From "A" and To null becomes From
        /// null, which reads as an empty string, and To "A". Both properties are notified because
        /// each binding reads only its own detail.
        /// </summary>
        void ExecuteShuffle()
        {
            //明細から探索し、出発地と目的地を入れ替える
            var detF = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceFrom").Single();
            var detT = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceTo").Single();
            var tempV = detF.Value;
            detF.Value = detT.Value;
            detT.Value = tempV;

            //プロパティ変更通知
            OnPropertyChanged("PlaceFrom");
            OnPropertyChanged("PlaceTo");
        }

        bool CanExecuteShuffle()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 確定用コマンド

        public Command FinishCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The early return after a failed check still passes through finally, so IsNavigating is
        /// cleared and the screen stays open for correction.
        /// </summary>
        async void ExecuteFinish()
        {
            string errMessage = string.Empty;

            if (IsNavigating)
            {
                return;
            }

            Exception exception = null;

            try
            {
                IsNavigating = true;

                //末尾の空白を削る
                this.PlaceFrom = this.PlaceFrom.TrimEnd();
                this.PlaceTo = this.PlaceTo.TrimEnd();
                this.PlaceThrough = this.PlaceThrough.TrimEnd();
                this.Remarks = this.Remarks.TrimEnd();

                //入力チェック
                var detD = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Date").Single();
                var detM = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Money").Single();
                // The date is checked first, so only one message is toasted. A date fails when
                // missing or equal to IntDate.Empty. An amount fails when missing or exactly zero
                // after Convert.ToDecimal, so a new line still holding 0M cannot be finished,
                // while negative amounts pass.
                if (detD.Value == null || (IntDate)(detD.Value) == PCA.CloudLib.IntDate.Empty)
                {
                    //明細から日付を探索
                    errMessage = "日付を入力してください。";
                }
                else if (detM.Value == null || Convert.ToDecimal(detM.Value) == 0)
                {
                    //明細から金額を探索
                    errMessage = "金額を入力してください。";
                }

                if (!string.IsNullOrEmpty(errMessage))
                {
                    Tools.ShowToast(errMessage);
                    return;
                }

                //明細を呼び出し元に反映
                if (DoneAction != null)
                {
                    // The second argument is false here and true in ExecuteDelete, which is what
                    // separates an entry from a deletion for the callback. The callback runs
                    // before the pop.
                    DoneAction(EntityBody, false);
                }

                //明細入力画面の終了
                if (Navigation != null)
                {
                    await Navigation.PopAsync();
                }
            }
            catch (PcaException ex)
            {
                // Only PcaException is kept for display; any other exception is rethrown after
                // finally clears the flag.
                exception = ex;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsNavigating = false;
            }

            // The alert comes after finally, so IsNavigating is already false while it is shown;
            // it is shown only when View is a Page.
            if (exception != null)
            {
                var page = View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }

        bool CanExecuteFinish()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 取消用コマンド

        public Command CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Pops without calling DoneAction, so edits made on this screen are not passed back
        /// through the callback.
        /// </summary>
        async void ExecuteCancel()
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                //明細入力画面の終了
                if (Navigation != null)
                {
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        bool CanExecuteCancel()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 明細削除用コマンド

        public Command DeleteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The page type is checked before the busy flag, so with any other View the command does
        /// nothing and leaves IsNavigating untouched. The callback and pop run only when the delete
        /// button is chosen; the cancel button just clears the flag.
        /// </summary>
        async void ExecuteDelete()
        {
            var page = View as A020KotsuhiPage;
            if (page == null)
            {
                return;
            }

            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                //明細削除前のメッセージ表示
                var yes = await page.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル");
                if (yes)
                {
                    //明細を削除し、呼び出し元に反映
                    if (DoneAction != null)
                    {
                        DoneAction(EntityBody, true);
                    }

                    //明細入力画面の終了
                    if (Navigation != null)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// The result depends on View and page.IsOpened, which raise no notification here, so it is
        /// refreshed only when ChangeCanExecute is called again, as the constructor and the
        /// IsNavigating setter do.
        /// </summary>
        bool CanExecuteDelete()
        {
            var page = View as A020KotsuhiPage;
            if (page == null)
            {
                return false;
            }

            if (IsNew || IsNavigating || page.IsOpened)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 金額入力画面の起動用コマンド

        public Command ShowInputMoneyCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Seeds the number dialog with the stored amount's ToString text, or an empty string when
        /// none is stored. Input is bounded by the MinLimit and MaxLimit passed in the condition.
        /// The handler is attached and the title set before the host check, so when View is not a
        /// DialogHostPage the view is built but never shown.
        /// </summary>
        async void ExecuteShowInputMoney()
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;

                //入力画面の作成
                string initNumber = string.Empty;

                //明細から金額を探索
                var detM = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Money").Single();
                if (detM.Value != null)
                {
                    //金額をInputNumViewへ渡すための文字列に変換
                    initNumber = detM.Value.ToString();
                }

                //入力画面の作成
                var viewNum = new InputNumView(new InputNumViewCondition()
                {
                    InitNumString = initNumber,
                    MaxLimit = 9999999,
                    MinLimit = -999999,
                    AllowForceFormatMinLimit = true
                });
                //入力画面が発行した計算終了イベントをキャッチする
                viewNum.CalcCompleted += viewMoney_CalcCompleted;
                //ダイアログ用タイトル表示
                viewNum.Title = "金額";

                //ホスト制御を作る
                //「DialogHostPage」でなければだめ
                var hostPage = View as DialogHostPage;
                if (hostPage == null)
                {
                    return;
                }

                //入力画面をダイアログ状態で呼び出す
                await hostPage.PushDialogAsync(viewNum);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        //入力画面が発行した計算終了イベントをキャッチする
        void viewMoney_CalcCompleted(object sender, InputNumViewResultEventArgs e)
        {
            //明細から金額を探索
            var det = EntityBody.DetailList.FindAll(i => i.ExpenseDetailType == "Money").Single();
            // Stores e.Result as the Money value and raises DisplayMoney, the only property that
            // reads it; unlike the place handlers, this one does not detach itself.
            det.Value = e.Result;

            //プロパティ変更通知
            OnPropertyChanged("DisplayMoney");
        }

        bool CanExecuteShowInputMoney()
        {
            if (IsNavigating)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 全ボタンCanExecute変更イベントの発行

        /// <summary>
        /// Called from the IsNavigating setter. Each CanExecute reads IsNavigating, and Delete also
        /// reads IsNew and the page, so all eight commands are re-queried together.
        /// </summary>
        public void ChangeAllCommandCanExecute()
        {
            FinishCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
            DeleteCommand.ChangeCanExecute();
            ShowInputMoneyCommand.ChangeCanExecute();
            ShowRefPlaceFromCommand.ChangeCanExecute();
            ShowRefPlaceThroughCommand.ChangeCanExecute();
            ShowRefPlaceToCommand.ChangeCanExecute();
            ShuffleCommand.ChangeCanExecute();
        }

        #endregion

        #region メッセージ購読（メニュー表示用）

        /// <summary>
        /// Unsubscribing first means repeated calls leave only one handler registered; any
        /// MenuUpdated message with an object sender then re-applies the delete toolbar state.
        /// </summary>
        public void SubscribeMessage()
        {
            //メッセージ購読の解除（二重購読回避）
            UnsubscribeMessage();

            //明細入力画面表示直後のツールバーメニューの初期化
            MessagingCenter.Subscribe<Object>(this, "MenuUpdated", sender =>
            {
                UpdateToolbarItem();
            });
        }

        /// <summary>
        /// Enables the delete toolbar item only for an existing line while nothing is running. It
        /// runs from the IsNavigating setter and on each MenuUpdated message, and does nothing when
        /// View is not an A020KotsuhiPage.
        /// </summary>
        void UpdateToolbarItem()
        {
            var page = View as A020KotsuhiPage;
            if (page == null)
            {
                return;
            }

            if (IsNew || IsNavigating)
            {
                //「明細を削除」を非表示にする
                page.SetToolbarItemEnabled("明細を削除", false);
            }
            else
            {
                //「明細を削除」を表示する
                page.SetToolbarItemEnabled("明細を削除", true);
            }
        }

        /// <summary>
        /// Removes this instance's MenuUpdated handler; SubscribeMessage also calls it before
        /// subscribing.
        /// </summary>
        public void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<Object>(this, "MenuUpdated");
        }
        #endregion
    }
}
