/*
 * View model for one travel-expense body row. BodyType strings choose the row label and colour,
 * while the date, remarks and summary text are read from the body's DetailList by
 * ExpenseDetailType and the amount is formatted as yen. The edit command passes the entity to an
 * action supplied by the caller, and the static CreateRyohiMeisaiRem builds the summary text and
 * can also be called without a view model.
 */
using System;
using System.Linq;
using System.Text;
using SharedUI;
using AccLib;
using SharedUI.Drawing;
using PCA.CloudLib;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 旅費明細一行分のViewModelクラス
    /// </summary>
    public class RyohiMeisaiViewModel : ViewModelBase
    {
        /// <summary>
        /// editAction is optional; without it the edit command does nothing.
        /// </summary>
        public RyohiMeisaiViewModel(AccLib.ExpenseReportBody entity, Action<AccLib.ExpenseReportBody> editAction = null)
        {
            Entity = entity;
            EditAction = editAction;

            // 編集ボタン押下時コマンド
            EditMeisaiCommand = new Command(ExecuteEditMeisai);
            
        }

        /// <summary>
        /// 編集ボタン押下時処理
        /// </summary>
        public Action<ExpenseReportBody> EditAction { get; private set; }

        /// <summary>
        /// 編集中の旅費精算書ボディー
        /// </summary>
        private AccLib.ExpenseReportBody _Entity;

        /// <summary>
        /// Set only from the constructor and raises no change notification, so bound properties are
        /// read once per view model.
        /// </summary>
        public AccLib.ExpenseReportBody Entity
        {
            get { return _Entity; }
            private set
            {
                // Assigning the same reference again is ignored.
                if (_Entity == value) return;
                _Entity = value;
            }
        }

        /// <summary>
        /// 明細分類
        /// </summary>
        public string MeisaiType
        {
            get
            {
                // Any BodyType outside the four listed gives an empty label.
                string type = string.Empty;
                switch (Entity.BodyType)
                {
                    case "TransportationCost":
                        type = "交通費";
                        break;
                    case "LodgingCost":
                        type = "宿泊費";
                        break;
                    case "DailyAllowance":
                        type = "日当";
                        break;
                    case "IncidentalCost":
                        type = "雑費";
                        break;
                }

                return type;
            }
        }

        /// <summary>
        /// 明細分類色
        /// </summary>
        public Color MeisaiTypeColor
        {
            get
            {
                // Unlisted body types keep white.
                Color col = Color.White;
                switch (Entity.BodyType)
                {
                    case "TransportationCost":
                        col = Color.FromHex("#136eab");
                        break;
                    case "LodgingCost":
                        col = Color.FromHex("#ca4684");
                        break;
                    case "DailyAllowance":
                        col = Color.FromHex("#d59533");
                        break;
                    case "IncidentalCost":
                        col = Color.FromHex("#93b447");
                        break;
                }

                return col;
            }
        }

        /// <summary>
        /// 摘用
        /// </summary>
        public string Rem
        {
            get
            {
                return CreateRyohiMeisaiRem(Entity);
            }
        }

        /// <summary>
        /// 日付
        /// </summary>
        public string MeisaiDate
        {
            get
            {
                // SingleOrDefault throws if more than one Date detail exists; a null Value gives a
                // single space, not an empty string.
                var date = Entity.DetailList.FindAll(i => i.ExpenseDetailType == "Date").SingleOrDefault();
                if (date.Value == null)
                {
                    return " ";
                }

                // The value must be an IntDate, formatted with the "MM/dd (ddd)" pattern.
                return ((IntDate)date.Value).ToString("MM/dd (ddd)");
            }
        }

        /// <summary>
        /// 備考
        /// </summary>
        public string Remarks
        {
            get
            {
                // Same single-entry lookup as MeisaiDate, but for the Remarks detail.
                var date = Entity.DetailList.FindAll(i => i.ExpenseDetailType == "Remarks").SingleOrDefault();
                if (date.Value == null)
                {
                    return " ";
                }

                // The value must be a string, or the cast throws.
                return (string)date.Value;
            }
        }

        /// <summary>
        /// 金額
        /// </summary>
        public string Money
        {
            get
            {
                var value = Entity.Value;
                if (value == null)
                {
                    return " ";
                }

                // Thousands-grouped with no decimals and a yen suffix, e.g. 12345 becomes
                // "12,345円".
                return string.Format("{0:#,0}円", value);
            }
        }


        public double MeisaiTypeWidth
        {
            get
            {
                // Width of "WWWW" in the small system font, measured again on every read.
                return FontStyle.SystemFontOfSize(TormetoNamedSize.Small).MeasureString("WWWW", GraphicsUnit.Control).Width; ;
            }
        }

        public double MeisaiTypeHeight
        {
            get
            {
                // Height of the same "WWWW" measurement.
                return FontStyle.SystemFontOfSize(TormetoNamedSize.Small).MeasureString("WWWW", GraphicsUnit.Control).Height; ;
            }
        }

        /// <summary>
        /// 編集ボタン押下時コマンド
        /// </summary>
        public Command EditMeisaiCommand { get; private set; }

        /// <summary>
        /// 編集ボタン押下時処理
        /// </summary>
        private void ExecuteEditMeisai()
        {
            // A missing action makes the edit button a no-op rather than an error.
            if (EditAction != null)
            {
                EditAction(Entity);
            }
        }


        /// <summary>
        /// 旅費明細の摘要欄を生成する。
        /// </summary>
        /// <param name="entityBody"></param>
        public static string CreateRyohiMeisaiRem(ExpenseReportBody entityBody)
        {
            // Stays empty for IncidentalCost and for any unlisted body type.
            string rem = string.Empty;

            switch (entityBody.BodyType)
            {
                case "TransportationCost":

                    // Each of these lookups throws if its detail type appears more than once.
                    var _from = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceFrom").SingleOrDefault(); // 発
                    var _to = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceTo").SingleOrDefault();  // 着
                    var _trough = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "PlaceThrough").SingleOrDefault(); // 経由

                    string _fromStr = string.Empty;
                    string _toStr = string.Empty;
                    string _troughStr = string.Empty;

                    // Details with a null value become empty strings, so the joins below never see
                    // null.
                    if (_from.Value != null)
                    {
                        _fromStr = (string)_from.Value;
                    }
                    if (_to.Value != null)
                    {
                        _toStr = (string)_to.Value;
                    }
                    if (_trough.Value != null)
                    {
                        _troughStr = (string)_trough.Value;
                    }

                    // 摘用
                    StringBuilder strBuilder = new StringBuilder();
                    // The departure place is always written first, even when empty.
                    strBuilder.Append(_fromStr);

                    if (!string.IsNullOrEmpty(_troughStr))
                    {
                        // "Tokyo", via "Nagoya", to "Osaka" gives "Tokyo ～ (Nagoya) ～ Osaka"; with
                        // no via place it is "Tokyo ～ Osaka".
                        strBuilder.AppendFormat(" ～ ({0})", _troughStr);
                    }

                    if (!string.IsNullOrEmpty(_toStr))
                    {
                        strBuilder.AppendFormat(" ～ {0}", _toStr);
                    }

                    rem = strBuilder.ToString();

                    break;
                case "LodgingCost":
                    var _unitPrice = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "UnitPrice").SingleOrDefault(); // 単価
                    var _nightCount = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "NightCount").SingleOrDefault();  // 何泊分か

                    decimal _priceCount = decimal.Zero;
                    decimal _nightexp = decimal.Zero;

                    if (_unitPrice.Value != null)
                    {
                        // The value must be a boxed decimal; any other boxed number makes this
                        // cast throw.
                        _priceCount = (decimal)_unitPrice.Value;
                    }
                    if (_nightCount.Value != null)
                    {
                        _nightexp = (decimal)_nightCount.Value;
                    }

                    // A unit price of 8000 and 2 nights gives "単価 8,000円 x 2泊分"; missing values
                    // print as 0.
                    rem = string.Format("単価 {0:#,0}円 x {1}泊分", _priceCount, _nightexp);

                    break;
                case "DailyAllowance":
                    // Reuses the variables declared in the LodgingCost case, which share the
                    // switch block's scope.
                    _unitPrice = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "UnitPrice").SingleOrDefault(); // 単価
                    var _dayCount = entityBody.DetailList.FindAll(i => i.ExpenseDetailType == "DayCount").SingleOrDefault();  // 何日分か

                    _priceCount = decimal.Zero;
                    decimal _dayexp = decimal.Zero;

                    if (_unitPrice.Value != null)
                    {
                        _priceCount = (decimal)_unitPrice.Value;
                    }
                    if (_dayCount.Value != null)
                    {
                        _dayexp = (decimal)_dayCount.Value;
                    }

                    // A unit price of 3000 and 3 days gives "単価 3,000円 x 3日分".
                    rem = string.Format("単価 {0:#,0}円 x {1}日分", _priceCount, _dayexp);

                    break;
                case "IncidentalCost":
                    // Incidental costs get no summary text, so rem stays empty.
                    break;

            }

            return rem;
        }
    }
}
