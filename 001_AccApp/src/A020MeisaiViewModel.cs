/*
 * Edits one lodging, daily-allowance or incidental expense line. A new body is created with the
 * given date; an existing one is replaced by its CloneBySerializer result. Amount and count are
 * entered through a numeric dialog pushed on the host page. Finish validates, then passes the body
 * to DoneAction; delete confirms, then passes it with the deleted flag set. IsNavigating, together
 * with the host page's open-dialog state, gates every command and the delete toolbar item.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 旅費明細 (宿泊費・日当・雑費) 入力画面のViewModelクラス。交通費は A020KotsuhiViewModel。
    /// 宿泊費・日当は単価 x 泊数・日数、雑費は金額を入力する。
    /// </summary>
    public class A020MeisaiViewModel : ViewModelBase
    {
        /// <summary>
        /// True during finish, cancel, delete or numeric input.
        /// </summary>
        bool _IsNavigating;

        /// <param name="body">編集する明細 (新規は null)</param>
        /// <param name="bodyType">明細の種別名 (LodgingCost, DailyAllowance, IncidentalCost)</param>
        /// <param name="date">新規の明細の日付</param>
        /// <param name="doneAction">明細入力画面を抜けるときのコールバック (明細, 削除したか)</param>
        public A020MeisaiViewModel(ExpenseReportBody body, string bodyType, IntDate date, Action<ExpenseReportBody, bool> doneAction)
        {
            FinishCommand = new Command(ExecuteFinish, CanExecute);
            CancelCommand = new Command(ExecuteCancel, CanExecute);
            // Delete is never available for a new line.
            DeleteCommand = new Command(ExecuteDelete, () => !IsNew && CanExecute());
            // Whole yen only, from -999999 to 9999999; the dialog title is 金額 for incidental lines
            // and 単価 otherwise.
            ShowInputMoneyCommand = new Command(() => ShowInputNum(IsIncidental ? "金額" : "単価", MoneyType, 0, 9999999, -999999), CanExecute);
            // One decimal place, from 0.1 to 99.9.
            ShowInputCountCommand = new Command(() => ShowInputNum(CountTitle, CountType, 1, 99.9m, 0.1m), CanExecute);

            // Decided before body is reassigned below.
            IsNew = body == null;
            if (IsNew)
            {
                body = DAExpenseReport.CreateBody(bodyType);
                body.GetDetail("Date").Value = date;
            }
            else
            {
                // Edits go to this clone; cancel pops without calling DoneAction.
                body = body.CloneBySerializer() as ExpenseReportBody;
            }

            EntityBody = body;
            DoneAction = doneAction;
        }

        public ExpenseReportBody EntityBody { get; private set; }

        public Action<ExpenseReportBody, bool> DoneAction { get; private set; }

        public bool IsNew { get; private set; }

        public bool IsNavigating
        {
            get { return _IsNavigating; }
            set
            {
                if (_IsNavigating == value) { return; }
                _IsNavigating = value;
                // Also updates the delete toolbar item, which is set directly on the page rather
                // than bound.
                ChangeAllCommandCanExecute();
                UpdateToolbarItem();
            }
        }

        /// <summary>
        /// 雑費 (金額を入力する明細) かどうか
        /// </summary>
        public bool IsIncidental { get { return EntityBody.BodyType == "IncidentalCost"; } }

        /// <summary>
        /// 宿泊費・日当 (単価 x 泊数・日数の明細) かどうか
        /// </summary>
        public bool HasCount { get { return !IsIncidental; } }

        public string Title { get { return new RyohiMeisaiViewModel(EntityBody).MeisaiType; } }

        public DateTime MeisaiDate
        {
            // The detail stores an IntDate; the property converts it to and from DateTime by
            // casts.
            get { return (DateTime)(IntDate)EntityBody.GetDetail("Date").Value; }
            set
            {
                var det = EntityBody.GetDetail("Date");
                if ((IntDate)det.Value == (IntDate)value) { return; }
                det.Value = (IntDate)value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 金額 (雑費) または単価 (宿泊費・日当)
        /// </summary>
        public string DisplayMoney { get { return string.Format("{0:#,0}円", EntityBody[MoneyType]); } }

        /// <summary>
        /// 泊数・日数
        /// </summary>
        public string DisplayCount { get { return HasCount ? string.Format("{0}{1}", EntityBody[CountType], EntityBody.BodyType == "LodgingCost" ? "泊" : "日") : string.Empty; } }

        public string CountTitle { get { return EntityBody.BodyType == "LodgingCost" ? "泊数" : "日数"; } }

        public string Remarks
        {
            // A null remark reads as an empty string.
            get { return (string)EntityBody["Remarks"] ?? string.Empty; }
            set
            {
                var det = EntityBody.GetDetail("Remarks");
                if ((string)det.Value == value) { return; }
                det.Value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Incidental lines keep their amount in "Money"; the others keep their unit price in
        /// "UnitPrice".
        /// </summary>
        string MoneyType { get { return IsIncidental ? "Money" : "UnitPrice"; } }

        /// <summary>
        /// Only LodgingCost uses NightCount; any other type maps to DayCount.
        /// </summary>
        string CountType { get { return EntityBody.BodyType == "LodgingCost" ? "NightCount" : "DayCount"; } }

        public Command FinishCommand { get; private set; }

        public Command CancelCommand { get; private set; }

        /// <summary>
        /// 明細を削除
        /// </summary>
        public Command DeleteCommand { get; private set; }

        /// <summary>
        /// 金額・単価入力画面の起動
        /// </summary>
        public Command ShowInputMoneyCommand { get; private set; }

        /// <summary>
        /// 泊数・日数入力画面の起動
        /// </summary>
        public Command ShowInputCountCommand { get; private set; }

        bool CanExecute()
        {
            var page = View as DialogHostPage;
            // A View that is not a DialogHostPage counts as having no dialog open.
            return !IsNavigating && (page == null || !page.IsOpened);
        }

        async void ExecuteFinish()
        {
            if (IsNavigating) { return; }

            Exception exception = null;
            try
            {
                IsNavigating = true;

                // Writing through the setter stores the trimmed text in the body.
                Remarks = Remarks.TrimEnd();

                //入力チェック
                string errMessage = string.Empty;
                // An empty date and the minimum date are both rejected. The date is checked before
                // the amount, so only the first error is shown.
                if ((IntDate)EntityBody["Date"] == IntDate.Empty || (IntDate)EntityBody["Date"] == IntDate.MinDate)
                {
                    errMessage = "日付を入力してください。";
                }
                else if (Convert.ToDecimal(EntityBody[MoneyType]) == 0)
                {
                    errMessage = IsIncidental ? "金額を入力してください。" : "単価を入力してください。";
                }

                if (!string.IsNullOrEmpty(errMessage))
                {
                    Tools.ShowToast(errMessage);
                    // Returning inside try still runs finally, so IsNavigating is reset.
                    return;
                }

                //明細を呼び出し元に反映 (金額を計算できない明細は例外)
                DoneAction?.Invoke(EntityBody, false);

                // With no Navigation, the callback still runs but the page stays.
                if (Navigation != null)
                {
                    await Navigation.PopAsync();
                }
            }
            catch (PcaException ex)
            {
                // Only PcaException is caught; its message is shown after IsNavigating is cleared.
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

        async void ExecuteCancel()
        {
            if (IsNavigating) { return; }

            try
            {
                IsNavigating = true;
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

        async void ExecuteDelete()
        {
            var page = View as Page;
            // Delete needs a Page to show the confirmation.
            if (page == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;
                // DoneAction runs with deleted = true only when 削除 is chosen; キャンセル leaves the
                // line and the page unchanged.
                if (await page.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル"))
                {
                    DoneAction?.Invoke(EntityBody, true);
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
        /// 計算式対応の数値入力画面を表示し、入力結果を明細の詳細に入れる
        /// </summary>
        async void ShowInputNum(string title, string detailType, int decimalDigit, decimal maxLimit, decimal minLimit)
        {
            var hostPage = View as DialogHostPage;
            // The dialog can only be pushed onto a DialogHostPage.
            if (hostPage == null || IsNavigating) { return; }

            try
            {
                IsNavigating = true;

                // The dialog starts from the detail's current value and may force-format toward
                // the minimum limit.
                var view = new InputNumView(new InputNumViewCondition
                {
                    InitNumString = EntityBody[detailType].ToString(),
                    DecimalDigit = decimalDigit,
                    MaxLimit = maxLimit,
                    MinLimit = minLimit,
                    AllowForceFormatMinLimit = true
                })
                {
                    Title = title
                };
                // One handler serves both amount and count, so it writes to the detail chosen when
                // the command ran and raises both display properties.
                view.CalcCompleted += (sender, e) =>
                {
                    EntityBody.GetDetail(detailType).Value = e.Result;
                    OnPropertyChanged(nameof(DisplayMoney));
                    OnPropertyChanged(nameof(DisplayCount));
                };

                // IsNavigating stays set until this await completes.
                await hostPage.PushDialogAsync(view);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Public so the page can refresh commands when its dialog state changes.
        /// </summary>
        public void ChangeAllCommandCanExecute()
        {
            FinishCommand.ChangeCanExecute();
            CancelCommand.ChangeCanExecute();
            DeleteCommand.ChangeCanExecute();
            ShowInputMoneyCommand.ChangeCanExecute();
            ShowInputCountCommand.ChangeCanExecute();
        }

        public void SubscribeMessage()
        {
            // Unsubscribing first keeps repeated calls to a single registration.
            UnsubscribeMessage();
            MessagingCenter.Subscribe<object>(this, "MenuUpdated", sender => UpdateToolbarItem());
        }

        public void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
        }

        void UpdateToolbarItem()
        {
            var page = View as Page;
            if (page == null) { return; }

            // Mirrors DeleteCommand's rule, without the dialog check.
            page.SetToolbarItemEnabled("明細を削除", !IsNew && !IsNavigating);
        }
    }
}
