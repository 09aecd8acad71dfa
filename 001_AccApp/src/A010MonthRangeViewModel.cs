/*
 * Backs the month-range picker dialog, where the only user action is tapping a row. The
 * constructor wraps each MonthRange in a MonthRangeCellViewModel. Setting SelectedItem closes the
 * dialog through CloseCommand and then raises MonthRangeSelected with the chosen entity.
 * IsNavigating guards CloseCommand against overlapping pops. Row height and month column width are
 * measured once from the bold medium system font and then cached.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using SharedUI.Drawing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 月度の選択画面ダイアログの ViewModel
    /// </summary>
    public class A010MonthRangeViewModel : ViewModelBase
    {
        bool _IsNavigating;
        ObservableCollection<MonthRangeCellViewModel> _MonthRanges;
        /// <summary>
        /// Written by the list's selection binding. Its setter both closes the dialog and notifies
        /// listeners.
        /// </summary>
        MonthRangeCellViewModel _SelectedItem;
        double _RowHeight;
        
        public event EventHandler<MonthRangeSelectedEventArgs> MonthRangeSelected;

        /// <summary>
        /// 「月度の選択」画面の ViewModel の新しいインスタンスを生成します。
        /// </summary>
        /// <param name="monthRanges">選択肢となるすべての月度範囲</param>
        public A010MonthRangeViewModel(IEnumerable<MonthRange> monthRanges)
        {
            // CloseCommand has to exist before anything can set IsNavigating, because that setter
            // calls CloseCommand.ChangeCanExecute.
            this.CloseCommand = new Command(this.ExecuteClose, this.CanExecuteClose);


            // The lazy getter makes the collection on first access, so Clear here only makes sure
            // the list holds exactly the supplied ranges, in their given order.
            this.MonthRanges.Clear();
            foreach (var item in monthRanges)
            {
                this.MonthRanges.Add(new MonthRangeCellViewModel(item));
            }
        }


        /// <summary>
        /// ダイアログを閉じるコマンド
        /// </summary>
        public Command CloseCommand { get; private set; }

        /// <summary>
        /// Pops the dialog. A PcaException is kept and shown after IsNavigating is reset, and any
        /// other exception is rethrown.
        /// </summary>
        private async void ExecuteClose()
        {
            if (this.IsNavigating)
            {
                return;
            }

            PcaException exception = null;
            try
            {
                this.IsNavigating = true;

                // Closing works only when the bound view is a DialogContentView. Otherwise the
                // method returns, and the finally block clears IsNavigating.
                var dialog = this.View as DialogContentView;
                if (dialog == null)
                {
                    return;
                }

                await dialog.PopAsync();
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
                this.IsNavigating = false;
            }

            if (exception != null)
            {
                // The alert targets the same View cast to Page, so it appears only when the view
                // is a Page.
                var page = this.View as Page;
                if (page != null)
                {
                    await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
                }
            }
        }
        /// <summary>
        /// Unlike the condition dialog's commands, Close reports itself disabled during navigation,
        /// so bound controls grey out while the pop is awaited.
        /// </summary>
        private bool CanExecuteClose()
        {
            return (this.IsNavigating == false);
        }

        /// <summary>
        /// 画面のタイトルを取得します。
        /// </summary>
        public string Title
        {
            get
            {
                return "月度の選択";
            }
        }

        /// <summary>
        /// ナビゲート処理中かどうかを取得または設定します。
        /// このプロパティの値が変更されると、各コマンドの実行可否の変更も通知されます。
        /// </summary>
        public bool IsNavigating
        {
            get
            {
                return this._IsNavigating;
            }
            set
            {
                if (this._IsNavigating == value)
                {
                    return;
                }

                this._IsNavigating = value;
                // Only CloseCommand depends on this flag, so it is the only command re-queried.
                this.CloseCommand.ChangeCanExecute();


            }
        }

        /// <summary>
        /// 月度範囲の一覧（この画面では選択肢となる月度範囲）を取得します。
        /// </summary>
        public ObservableCollection<MonthRangeCellViewModel> MonthRanges
        {
            get
            {
                if (this._MonthRanges == null)
                {
                    this._MonthRanges = new ObservableCollection<MonthRangeCellViewModel>();
                }

                return this._MonthRanges;
            }
        }

        /// <summary>
        /// ユーザーが選択した項目の ViewModel を取得または設定します。
        /// </summary>
        public MonthRangeCellViewModel SelectedItem
        {
            get
            {
                return this._SelectedItem;
            }
            set
            {
                if (this._SelectedItem == value)
                {
                    return;
                }

                // The order matters: listeners are told about the new selection, then the close
                // begins, and the event fires afterwards. ExecuteClose is async void, so the event
                // can fire before the pop finishes.
                this._SelectedItem = value;
                this.OnPropertyChanged("SelectedItem");

                // 選択項目の変更に応じてここで画面を閉じます。
                this.CloseCommand.Execute(null);

                // 月度範囲を変更したことを通知します。
                if (MonthRangeSelected != null && this._SelectedItem != null)
                {
                    // A null selection still closes the dialog but raises no event, so subscribers
                    // only ever receive a real MonthRange.
                    MonthRangeSelected(this, new MonthRangeSelectedEventArgs(this._SelectedItem.Entity));
                }
            }
        }

        /// <summary>
        /// リスト行の高さを取得します。
        /// </summary>
        public double RowHeight
        {
            get
            {
                // 0 marks "not measured yet", so the font is measured once per view model.
                if (this._RowHeight == 0)
                {
                    var height = FontStyle.BoldSystemFontOfSize(TormetoNamedSize.Medium).MeasureString("W").Height;
                    // 16 and 4 are fixed padding around one text line. For example, a measured "W"
                    // height of 17 gives a row height of 37.
                    this._RowHeight = 16 + height + 4;
                }

                return this._RowHeight;
            }
        }

        #region イベント データ
        /// <summary>
        /// MonthRangeSelected イベントのために、月度範囲に関する情報を提供します。
        /// </summary>
        public class MonthRangeSelectedEventArgs : EventArgs
        {
            public MonthRangeSelectedEventArgs(MonthRange monthRange)
            {
                this.MonthRange = monthRange;
            }

            /// <summary>
            /// 選択された月度範囲オブジェクトを取得または設定します。
            /// </summary>
            public MonthRange MonthRange { get; set; }
        }
        #endregion
    }

    /// <summary>
    /// 月度範囲セルの ViewModel。
    /// </summary>
    public class MonthRangeCellViewModel : ViewModelBase
    {
        /// <summary>
        /// The cell shows only data derived from this entity and keeps no other state.
        /// </summary>
        MonthRange _Entity;
        double _MonthWidth;

        /// <summary> 月度範囲セルの ViewModel の新しいインスタンスを生成します。</summary>
        /// <param name="entity">対象の月度範囲オブジェクト。</param>
        public MonthRangeCellViewModel(MonthRange entity)
        {
            this.Entity = entity;
        }

        /// <summary>
        /// 対象の月度範囲オブジェクトを取得または設定します。
        /// </summary>
        public MonthRange Entity
        {
            get
            {
                return this._Entity;
            }
            set
            {
                if (this._Entity == value)
                {
                    return;
                }

                // Month and MonthRange are computed from Entity, so they are announced together
                // with it.
                this._Entity = value;
                this.OnPropertyChanged("Entity");
                this.OnPropertyChanged("Month");
                this.OnPropertyChanged("MonthRange");
            }
        }

        /// <summary>
        /// 月度の範囲の表示用文字列を返します。
        /// </summary>
        public string MonthRange
        {
            get
            {
                if (this.Entity == null)
                {
                    return string.Empty;
                }

                // Joins the two display dates with a wave dash. When no entity is set, both this
                // text and Month are empty strings.
                return string.Format("{0} 〜 {1}", this.Entity.FromDate.ToDisplayString(), this.Entity.ToDate.ToDisplayString());
            }
        }

        /// <summary>
        /// 月度の表示用文字列を返します。
        /// </summary>
        public string Month
        {
            get
            {
                if (this.Entity == null)
                {
                    return string.Empty;
                }

                // For example, Entity.Month 4 produces "4月度".
                return string.Format("{0}月度", this.Entity.Month);
            }
        }

        /// <summary>
        /// 月度の表示幅を取得します。
        /// </summary>
        public double MonthWidth
        {
            get
            {
                if (this._MonthWidth == 0)
                {
                    // Measures a two-character placeholder plus the suffix so every month label up
                    // to two digits fits one fixed column. The width is cached the same way as
                    // RowHeight.
                    this._MonthWidth = FontStyle.BoldSystemFontOfSize(TormetoNamedSize.Medium).MeasureString("WW月度").Width;
                }

                return this._MonthWidth;
            }
        }
    }
}
