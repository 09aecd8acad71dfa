/*
 * Manages the travel expense settings: the department and accounts that journals are created with.
 * LoadSettings reads each id from the per-DB "A020" profile and falls back to the first available
 * department or account when no number is stored. Each Show command opens a reference dialog
 * through ShowRef, and the selection goes to Save. Save writes the profile, reloads every setting
 * and raises the matching Name property. Name properties query the default DB on each read.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AccApp
{
    /// <summary>
    /// 出張旅費精算の設定画面のViewModelクラス。申請する仕訳に使う所属部門と科目を選ぶ。
    /// 選んだ値はデータ領域・ユーザーごとのプロファイルに保存し、未設定の項目は使える部門・科目の先頭を使う。
    /// </summary>
    public class A020SettingViewModel : ViewModelBase
    {
        bool _IsNavigating;

        public A020SettingViewModel()
        {
            // All four commands are disabled while IsNavigating is true. That flag is set for the
            // whole time a dialog is being pushed.
            ShowBuRefCommand = new Command(() => ShowRef(new A020RefBuViewModel(), bu => Save(nameof(ExpenseReportSetting.BuId), bu.Id)), () => !IsNavigating);
            ShowCashKmkRefCommand = new Command(() => ShowRef(new A020RefKmkGenkinViewModel(), kmk => Save(nameof(ExpenseReportSetting.CashKmkId), kmk.Id)), () => !IsNavigating);
            ShowSuspensePaymentsKmkRefCommand = new Command(() => ShowRef(new A020RefKmkKaribaraikinViewModel(), kmk => Save(nameof(ExpenseReportSetting.SuspensePaymentsKmkId), kmk.Id)), () => !IsNavigating);
            // The command parameter is the body type prefix. The saved key is that prefix plus
            // "KmkId", so "TransportationCost" gives "TransportationCostKmkId". Only the four
            // prefixes whose keys LoadSettings reads have any effect.
            ShowRyohiMeisaiKmkRefCommand = new Command(bodyType => ShowRef(new A020RefKmkRyohiMeisaiViewModel((string)bodyType), kmk => Save(bodyType + "KmkId", kmk.Id)), bodyType => !IsNavigating);
            Setting = LoadSettings();
        }

        /// <summary>
        /// 保存されている設定を読み込む (未設定の項目は使える部門・科目の先頭)
        /// </summary>
        public static ExpenseReportSetting LoadSettings()
        {
            using (var profile = PcaAppContext.Instance.OpenProfile("A020", ProfileUnit.PerDB))
            using (var scope = SqliteScope.NewForRead())
            {
                Func<string, Func<IEnumerable<int>>, int> load = (key, defaultIds) =>
                {
                    int id;
                    // A missing or non-numeric profile value falls back to the first id from the
                    // list. If that list is empty, FirstOrDefault gives 0.
                    return int.TryParse(profile.GetString(key), out id) ? id : defaultIds().FirstOrDefault();
                };
                // This helper is created once and used for the four travel detail accounts, so
                // each of them without a stored value gets the same first account.
                Func<IEnumerable<int>> ryohiKmkIds = () => A020Tools.GetKmkRyohiMeisai(scope).Select(k => k.Id);

                return new ExpenseReportSetting
                {
                    BuId = load(nameof(ExpenseReportSetting.BuId), () => A020Tools.GetBu(scope).Select(b => b.Id)),
                    CashKmkId = load(nameof(ExpenseReportSetting.CashKmkId), () => A020Tools.GetKmkGenkin(scope).Select(k => k.Id)),
                    SuspensePaymentsKmkId = load(nameof(ExpenseReportSetting.SuspensePaymentsKmkId), () => A020Tools.GetKmkKaribaraikin(scope).Select(k => k.Id)),
                    TransportationCostKmkId = load(nameof(ExpenseReportSetting.TransportationCostKmkId), ryohiKmkIds),
                    LodgingCostKmkId = load(nameof(ExpenseReportSetting.LodgingCostKmkId), ryohiKmkIds),
                    DailyAllowanceKmkId = load(nameof(ExpenseReportSetting.DailyAllowanceKmkId), ryohiKmkIds),
                    IncidentalCostKmkId = load(nameof(ExpenseReportSetting.IncidentalCostKmkId), ryohiKmkIds),
                };
            }
        }

        public ExpenseReportSetting Setting { get; private set; }

        /// <summary>
        /// Changing the flag refreshes CanExecute on every command, which enables or disables the
        /// buttons bound to them.
        /// </summary>
        public bool IsNavigating
        {
            get { return _IsNavigating; }
            set
            {
                if (_IsNavigating == value) { return; }
                _IsNavigating = value;
                ShowBuRefCommand.ChangeCanExecute();
                ShowCashKmkRefCommand.ChangeCanExecute();
                ShowSuspensePaymentsKmkRefCommand.ChangeCanExecute();
                ShowRyohiMeisaiKmkRefCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Looks up the department by id for the system user. An id with no matching row, such as
        /// the fallback 0, shows an empty string.
        /// </summary>
        public string BuName { get { return GetName(scope => new DABu().Select(scope, SystemUserId, "AND Id = @Id", new { Id = Setting.BuId }).Select(b => b.Name)); } }
        public string CashKmkName { get { return GetKmkName(Setting.CashKmkId); } }
        public string SuspensePaymentsKmkName { get { return GetKmkName(Setting.SuspensePaymentsKmkId); } }
        public string TransportationCostKmkName { get { return GetKmkName(Setting.TransportationCostKmkId); } }
        public string LodgingCostKmkName { get { return GetKmkName(Setting.LodgingCostKmkId); } }
        public string DailyAllowanceKmkName { get { return GetKmkName(Setting.DailyAllowanceKmkId); } }
        public string IncidentalCostKmkName { get { return GetKmkName(Setting.IncidentalCostKmkId); } }

        /// <summary>
        /// 所属部門の参照
        /// </summary>
        public Command ShowBuRefCommand { get; private set; }

        /// <summary>
        /// 現金科目の参照
        /// </summary>
        public Command ShowCashKmkRefCommand { get; private set; }

        /// <summary>
        /// 仮払金科目の参照
        /// </summary>
        public Command ShowSuspensePaymentsKmkRefCommand { get; private set; }

        /// <summary>
        /// 旅費明細 (交通費・宿泊費・日当・雑費) の科目の参照。パラメータは明細の種別名。
        /// </summary>
        public Command ShowRyohiMeisaiKmkRefCommand { get; private set; }

        static string SystemUserId { get { return PcaAppContext.Instance.Account.SystemUserId; } }

        static string GetKmkName(int id)
        {
            return GetName(scope => new DAKmk().Select(scope, SystemUserId, "AND Id = @Id", new { Id = id }).Select(k => k.Name));
        }

        static string GetName(Func<SqliteScope, IEnumerable<string>> select)
        {
            using (var scope = SqliteScope.NewForRead())
            {
                // A lookup with no rows yields an empty string instead of null, so bound labels
                // never receive null.
                return select(scope).FirstOrDefault() ?? string.Empty;
            }
        }

        async void ShowRef<T>(RefViewModelBase<T, int> viewModel, Action<T> selected) where T : class, new()
        {
            // A second tap is ignored while a dialog is still being pushed, even if the command
            // has not been disabled yet.
            if (IsNavigating) { return; }

            try
            {
                IsNavigating = true;

                var hostPage = View as DialogHostPage;
                // If the view is not a DialogHostPage, the method returns without opening
                // anything. The finally block still clears IsNavigating.
                if (hostPage == null) { return; }

                var view = new RefPage();
                viewModel.View = view;
                // Picking an item calls the selected action with the chosen entity, and that
                // action ends in Save with the matching key.
                viewModel.ItemSelected += (sender, e) => selected(e.Entity);
                view.BindingContext = viewModel;
                await hostPage.PushDialogAsync(view);
                // Initialize runs after the dialog has been pushed and its binding context has
                // been set.
                viewModel.Initialize();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// 選んだ部門・科目をプロファイルに保存して表示を更新する
        /// </summary>
        void Save(string key, int id)
        {
            using (var profile = PcaAppContext.Instance.OpenProfile("A020", ProfileUnit.PerDB))
            {
                profile.SetString(key, id.ToString());
            }

            // The whole setting is reloaded, not just the one field, so other fallback values are
            // recomputed too.
            Setting = LoadSettings();
            // The key maps to the bound name property by replacing "Id". For example, "CashKmkId"
            // becomes "CashKmkName" and "BuId" becomes "BuName".
            OnPropertyChanged(key.Replace("Id", "Name"));
        }
    }
}
