/*
 * View model for the input page, which creates a new journal book entry or edits a clone of an
 * existing one and saves it to the permanent local database. The constructor fills the entity from
 * the list's search condition, or clones the given entry, and then loads the masters it
 * references. Every later edit goes through UpdateEntity, which applies the change, reloads the
 * masters and recalculates tax. Reference dialogs and the money calculator open through ShowRef
 * and PushDialog, which set IsNavigating so that the commands are disabled until the push
 * completes. In manual numbering mode, the next journal number is fetched in the background when
 * the page appears or focus changes, and the fetch can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccLib;
using SharedUI;
using Command = Xamarin.Forms.Command;

namespace AccApp
{
	/// <summary>
	/// 出納帳の入力画面 (新規・編集) の ViewModel
	/// </summary>
	public class A010InputViewModel : SharedUI.ViewModelBase
	{
		/// <summary>
		/// Held weakly so that this view model does not keep the main view model alive.
		/// MainViewModel returns null once that view model has been collected.
		/// </summary>
		private WeakReference _MainViewModel; // A010MainViewModel

		/// <summary>
		/// Also weak. For a new entry it wraps null, so DetailViewModel is null and ExecuteSave
		/// skips the detail refresh.
		/// </summary>
		private WeakReference _DetailViewModel; // A010DetailViewModel

		/// <summary>
		/// Company settings taken from the list view model. They decide IsVisibleNumber and
		/// IsVisibleBu and feed tax calculation.
		/// </summary>
		private readonly Comp _Comp;

		/// <summary>
		/// Masters for the entity's IDs. MainKmk and MainHojo come from the search condition, and
		/// LoadMasters reloads the rest after every change.
		/// </summary>
		private readonly JournalBookMasterInformation _Masters;

		/// <summary>
		/// Kept outside _Masters and read only by MatchBuName.
		/// </summary>
		private Bu _MatchBu;

		private bool _IsNavigating;

		/// <summary>
		/// Blocks a second concurrent fetch in GetNumberIfNeed and is bound for a busy indicator
		/// through its property change.
		/// </summary>
		private bool _IsBusy_GetNumber;

		/// <summary>
		/// Replaced on each fetch, so GetNumAsyncCancell only reaches the latest one.
		/// </summary>
		private CancellationTokenSource _GetNumCanceller;

		/// <summary>
		/// Text of the number field. It stays apart from Entity.Number and is parsed into it only
		/// on save.
		/// </summary>
		private string _Number;

		/// <param name="mainViewModel">メイン画面</param>
		/// <param name="detailViewModel">明細画面 (新規入力なら null)</param>
		/// <param name="entry">編集する仕訳 (新規入力なら null)</param>
		public A010InputViewModel(A010MainViewModel mainViewModel, A010DetailViewModel detailViewModel, JournalBookEntry entry)
		{
			_MainViewModel = new WeakReference(mainViewModel);
			_DetailViewModel = new WeakReference(detailViewModel);
			// Every command here except FocusChangedCommand shares CanExecuteCommand, so they are
			// all disabled while IsNavigating is true.
			SaveCommand = new Command(ExecuteSave, CanExecuteCommand);
			CancelCommand = new Command(ExecuteCancel, CanExecuteCommand);
			ChangeModeCommand = new Command(ExecuteChangeMode, CanExecuteCommand);
			ShowInputMoneyCommand = new Command(ExecuteShowInputMoney, CanExecuteCommand);
			// Each reference command builds a fresh reference view model plus a selection
			// callback. Every callback except the one for the Rem reference routes the choice
			// through UpdateEntity, either directly or via the OnMatch…Selected methods, so
			// masters and tax follow the selection. The Rem callback only sets Summary.
			ShowMatchKmkRefCommand = new Command(() => ShowRef(new A010RefKmkViewModel(Entity.MainDataDrCrMode, false), OnMatchKmkSelected), CanExecuteCommand);
			ShowMatchHojoRefCommand = new Command(() => ShowRef(new A010RefHojoViewModel(_Masters.MatchKmk, false), OnMatchHojoSelected), CanExecuteCommand);
			ShowMatchBuRefCommand = new Command(() => ShowRef(new A010RefBuViewModel(false), bu => UpdateEntity(scope => Entity.MatchBuId = bu.Id)), CanExecuteCommand);
			ShowMatchTaxClassRefCommand = new Command(() => ShowRef(new A010RefTaxClassViewModel(_Masters.MatchTaxClass, false), taxClass => UpdateEntity(scope => Entity.MatchTaxClassId = taxClass.Id)), CanExecuteCommand);
			ShowRemRefCommand = new Command(() => ShowRef(CreateRefRemViewModel(), rem => Summary = rem.SelectedResult), CanExecuteCommand);
			ShowAutoRefCommand = new Command(() => ShowRef(new A010RefAutoViewModel(_Masters.MainKmk, _Masters.MainHojo, mainViewModel.ListViewModel.SearchCondition.MainBu), OnAutoSelected), CanExecuteCommand);
			// This command has no CanExecute, so a number fetch can still start while navigating.
			FocusChangedCommand = new Command(GetNumberIfNeed);

			var listViewModel = mainViewModel.ListViewModel;
			var condition = listViewModel.SearchCondition;
			_Comp = listViewModel.Comp;
			// A MainHojo with Id 0 is kept as null here, so later tax lookups receive null instead
			// of that object.
			_Masters = new JournalBookMasterInformation
			{
				MainKmk = condition.MainKmk,
				MainHojo = condition.MainHojo.Id == 0 ? null : condition.MainHojo,
			};
			using (var scope = SqliteScope.NewForRead())
			{
				if (entry == null)
				{
					var today = IntDate.Today;
					var monthRange = condition.MonthRange;
					// 部門を指定しない行は共通部門にする
					var commonBuId = new DABu().Select(scope, UserId, "AND Deletable = 0")[0].Id;
					// The date is today when today lies inside the selected month range; otherwise
					// it is the range's FromDate, for example when a past month is being viewed. A
					// MainBu Id of 0 falls back to the common bu, and MatchBuId always starts as
					// the common bu.
					Entity = new JournalBookEntry
					{
						Date = monthRange.FromDate <= today && today <= monthRange.ToDate ? today : monthRange.FromDate,
						State = JournalState.Registered,
						InputUserId = new DAAreaUser().Select(scope, "AND UserId = @UserId", new { UserId = UserId })[0].Id,
						MainDataDrCrMode = listViewModel.LeftDrCrMode,
						MainKmkId = condition.MainKmk.Id,
						MainHojoId = condition.MainHojo.Id,
						MainBuId = condition.MainBu.Id == 0 ? commonBuId : condition.MainBu.Id,
						MatchBuId = commonBuId,
					};
					// Runs after Entity is assigned because it reads Entity.Date and
					// MainDataDrCrMode. Match tax is not set, because no MatchKmk has been chosen
					// yet.
					SetMainTax(scope);
				}
				else
				{
					// 中止したとき明細に残らないよう、複製を編集する
					Entity = entry.CloneBySerializer();
					// A stored number of 0 shows as an empty field. An empty field is one of the
					// conditions GetNumberIfNeed needs before it fetches.
					_Number = entry.Number == 0 ? string.Empty : entry.Number.ToString();
				}
				// Runs for both branches inside the same read scope and fills _Masters from the
				// entity's IDs.
				LoadMasters(scope);
			}
		}

		/// <summary>
		/// メイン画面の ViewModel
		/// </summary>
		public A010MainViewModel MainViewModel
		{
			get { return _MainViewModel.Target as A010MainViewModel; }
		}

		/// <summary>
		/// 明細画面の ViewModel (新規入力なら null)
		/// </summary>
		public A010DetailViewModel DetailViewModel
		{
			get { return _DetailViewModel.Target as A010DetailViewModel; }
		}

		/// <summary>
		/// 入力中の仕訳帳エントリ
		/// </summary>
		public JournalBookEntry Entity { get; private set; }

		/// <summary>
		/// 画面のタイトル
		/// </summary>
		public string Title
		{
			// LocalId 0 marks an entity not yet stored locally. ExecuteSave uses the same test to
			// choose Insert over Update.
			get { return Entity.LocalId == 0 ? "新規入力" : "編集"; }
		}

		/// <summary>
		/// 取引日付
		/// </summary>
		public DateTime Date
		{
			get { return (DateTime)Entity.Date; }
			set
			{
				// Compares after converting IntDate to DateTime, so setting the same date raises
				// no notification.
				if ((DateTime)Entity.Date == value) return;
				Entity.Date = (IntDate)value;
				OnPropertyChanged(nameof(Date));
			}
		}

		/// <summary>
		/// 伝票番号を入力するか？ (手動付番のとき)
		/// </summary>
		public bool IsVisibleNumber
		{
			get { return _Comp.JournalNumberMode == JournalNumberMode.Manually; }
		}

		/// <summary>
		/// 伝票番号 (空なら転送時に付番)
		/// </summary>
		public string Number
		{
			get { return _Number; }
			set
			{
				if (_Number == value) return;
				_Number = value;
				OnPropertyChanged(nameof(Number));
			}
		}

		/// <summary>
		/// 取得した次の伝票番号
		/// </summary>
		public int DefaultNumber
		{
			// Lives on the entity. A non-zero value stops GetNumberIfNeed from fetching again,
			// even if the user clears the field.
			get { return Entity.DefaultNumber; }
			set
			{
				if (Entity.DefaultNumber == value) return;
				Entity.DefaultNumber = value;
				OnPropertyChanged(nameof(DefaultNumber));
			}
		}

		/// <summary>
		/// 表示用のモード (入金／出金、引出／預入)
		/// </summary>
		public string ModeText
		{
			get
			{
				var listViewModel = MainViewModel.ListViewModel;
				// When the entity's side equals the list's LeftDrCrMode, the left text for the
				// list's mode is shown; otherwise the right text is shown.
				return Entity.MainDataDrCrMode == listViewModel.LeftDrCrMode ? A010Tools.GetLeftText(listViewModel.Mode) : A010Tools.GetRightText(listViewModel.Mode);
			}
		}

		/// <summary>
		/// 表示用の金額
		/// </summary>
		public string Money
		{
			get { return Entity.Money.CreateMoneyString(); }
		}

		/// <summary>
		/// 表示用の消費税
		/// </summary>
		public string TaxMoney
		{
			get { return Entity.MatchTaxMoney.CreateMoneyString(); }
		}

		/// <summary>
		/// 表示用の消費税計算モード
		/// </summary>
		public string TaxCalcMode
		{
			get { return Entity.MatchTaxCalcMode.ConvertToString(); }
		}

		/// <summary>
		/// 摘要
		/// </summary>
		public string Summary
		{
			get { return Entity.Summary; }
			set
			{
				if (Entity.Summary == value) return;
				Entity.Summary = value;
				OnPropertyChanged(nameof(Summary));
			}
		}

		/// <summary>
		/// 表示用の相手科目
		/// </summary>
		public string MatchKmkName
		{
			get { return _Masters.MatchKmk == null ? "未設定" : _Masters.MatchKmk.Name; }
		}

		/// <summary>
		/// 相手補助を選べるか？ (相手科目を選んだあと)
		/// </summary>
		public bool IsVisibleMatchHojo
		{
			// MatchHojo can only be chosen after MatchKmk, because the hojo reference is built
			// from _Masters.MatchKmk.
			get { return _Masters.MatchKmk != null; }
		}

		/// <summary>
		/// 表示用の相手補助
		/// </summary>
		public string MatchHojoName
		{
			get { return _Masters.MatchHojo == null ? "未設定" : _Masters.MatchHojo.Name; }
		}

		/// <summary>
		/// 相手部門を選べるか？
		/// </summary>
		public bool IsVisibleBu
		{
			get { return _Comp.BuManageMode == BuManageMode.UserNamed; }
		}

		/// <summary>
		/// 表示用の相手部門
		/// </summary>
		public string MatchBuName
		{
			get { return _MatchBu == null ? "未設定" : _MatchBu.Name; }
		}

		/// <summary>
		/// 表示用の相手税区分
		/// </summary>
		public string MatchTaxClassName
		{
			get { return _Masters.MatchTaxClass == null ? "未設定" : _Masters.MatchTaxClass.Name; }
		}

		/// <summary>
		/// 画面遷移中？
		/// </summary>
		public bool IsNavigating
		{
			get { return _IsNavigating; }
			set
			{
				if (_IsNavigating == value) return;
				_IsNavigating = value;
				// Exactly these ten commands are refreshed, and IsNavigating raises no property
				// change of its own. FocusChangedCommand is not included because it ignores this
				// flag.
				foreach (var command in new[] { SaveCommand, CancelCommand, ChangeModeCommand, ShowInputMoneyCommand, ShowMatchKmkRefCommand,
					ShowMatchHojoRefCommand, ShowMatchBuRefCommand, ShowMatchTaxClassRefCommand, ShowRemRefCommand, ShowAutoRefCommand })
				{
					command.ChangeCanExecute();
				}
			}
		}

		/// <summary>
		/// 伝票番号の取得中？
		/// </summary>
		public bool IsBusy_GetNumber
		{
			get { return _IsBusy_GetNumber; }
			private set
			{
				if (_IsBusy_GetNumber == value) return;
				_IsBusy_GetNumber = value;
				OnPropertyChanged(nameof(IsBusy_GetNumber));
			}
		}

		public Command SaveCommand { get; private set; }

		public Command CancelCommand { get; private set; }

		/// <summary>
		/// 入金／出金 (引出／預入) の切り替え
		/// </summary>
		public Command ChangeModeCommand { get; private set; }

		public Command ShowInputMoneyCommand { get; private set; }

		public Command ShowMatchKmkRefCommand { get; private set; }

		public Command ShowMatchHojoRefCommand { get; private set; }

		public Command ShowMatchBuRefCommand { get; private set; }

		public Command ShowMatchTaxClassRefCommand { get; private set; }

		public Command ShowRemRefCommand { get; private set; }

		public Command ShowAutoRefCommand { get; private set; }

		/// <summary>
		/// 伝票番号欄のフォーカスが変わったとき (番号が無ければ取得する)
		/// </summary>
		public Command FocusChangedCommand { get; private set; }

		/// <summary>
		/// 画面表示時 (番号が無ければ取得する)
		/// </summary>
		public void OnAppearing()
		{
			GetNumberIfNeed();
		}

		/// <summary>
		/// 伝票番号の取得を取り消す
		/// </summary>
		public void GetNumAsyncCancell()
		{
			// Null until the first fetch starts. After Cancel, GetNumberIfNeed discards any result
			// it receives.
			if (_GetNumCanceller != null)
			{
				_GetNumCanceller.Cancel();
			}
		}

		private static string UserId
		{
			get { return PcaAppContext.Instance.Account.SystemUserId; }
		}

		private DrCrMode MatchDrCrMode
		{
			// The side opposite MainDataDrCrMode, for example Dr gives Cr. ExecuteChangeMode flips
			// the entity by assigning this value.
			get { return Entity.MainDataDrCrMode == DrCrMode.Dr ? DrCrMode.Cr : DrCrMode.Dr; }
		}

		private bool CanExecuteCommand()
		{
			return !IsNavigating;
		}

		private async void ExecuteSave()
		{
			// Guards against a second tap that arrives before CanExecute is re-evaluated.
			if (IsNavigating) return;
			TormetoException exception = null;
			try
			{
				IsNavigating = true;
				int number;
				// Empty or non-numeric text becomes 0, for example "" or "abc" gives 0.
				Entity.Number = int.TryParse(Number, out number) ? number : 0;
				// Clears a message left by an earlier failed transport before the entity is
				// checked again.
				Entity.ErrorMessage = string.Empty;
				using (var scope = SqliteScope.NewForRead())
				{
					var da = new DAJournalBookEntry();
					// Tax is recalculated, and the entity is checked and merged with master
					// information, in a read scope before anything is written. A TormetoException
					// here therefore leaves the permanent database unchanged.
					BCJournal.CalcTaxMoneyTyobo(Entity, _Comp, _Masters);
					da.CheckSafe(scope, Entity, UserId);
					da.MergeMasterInformation(scope, new List<JournalBookEntry> { Entity }, UserId);
				}
				// The write goes to the permanent database file, and CommitIfNeed finishes it.
				using (var scope = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
				{
					var da = new DAJournalBookEntry();
					if (Entity.LocalId == 0)
					{
						da.Insert(scope, new[] { Entity }, true);
					}
					else
					{
						da.Update(scope, Entity);
					}
					scope.CommitIfNeed();
				}

				// Only edits have a detail view model. Updating it lets the detail page show the
				// saved values.
				if (DetailViewModel != null)
				{
					DetailViewModel.UpdateDisplay(Entity);
				}
				await Navigation.PopModalAsync();
				// Runs after the modal closes. isReCalc is true, so the main list reloads and
				// includes the saved entry.
				MainViewModel.UpdateToolbarItem(true);
			}
			catch (TormetoException ex)
			{
				exception = ex;
			}
			finally
			{
				// Reset before the error message is awaited, so the commands are usable again
				// while it is shown.
				IsNavigating = false;
			}
			if (exception != null)
			{
				await ShowMessageAsync(exception.Message);
			}
		}

		private async void ExecuteCancel()
		{
			if (IsNavigating) return;
			try
			{
				IsNavigating = true;
				// Cancels a pending number fetch so that its result is not applied to a page that
				// is closing. The edits made to the clone are simply dropped.
				GetNumAsyncCancell();
				await Navigation.PopModalAsync();
			}
			finally
			{
				IsNavigating = false;
			}
		}

		private void ExecuteChangeMode()
		{
			// Flipping the side changes the default tax class lookup. Main tax is therefore
			// recomputed, and match tax too when a MatchKmk is set.
			UpdateEntity(scope =>
			{
				Entity.MainDataDrCrMode = MatchDrCrMode;
				SetMainTax(scope);
				if (_Masters.MatchKmk != null)
				{
					SetMatchTax(scope, _Masters.MatchKmk, _Masters.MatchHojo);
				}
			});
		}

		private void ExecuteShowInputMoney()
		{
			// The limits allow up to 11 digits when positive and 10 digits when negative.
			var view = new InputNumView(new InputNumViewCondition
			{
				InitNumString = Entity.Money.ToString(),
				MaxLimit = 99999999999,
				MinLimit = -9999999999,
			})
			{
				Title = "金額"
			};
			// The result goes through UpdateEntity so that tax money is recalculated for the new
			// amount.
			view.CalcCompleted += (sender, e) => UpdateEntity(scope => Entity.Money = e.Result);
			PushDialog(view);
		}

		private void OnMatchKmkSelected(Kmk kmk)
		{
			UpdateEntity(scope =>
			{
				Entity.MatchKmkId = kmk.Id;
				// The hojo reference is built from the previous MatchKmk, so the old hojo ID is
				// cleared and tax defaults use the new kmk with no hojo.
				Entity.MatchHojoId = 0;
				SetMatchTax(scope, kmk, null);
			});
		}

		private void OnMatchHojoSelected(Hojo hojo)
		{
			UpdateEntity(scope =>
			{
				Entity.MatchHojoId = hojo.Id;
				SetMatchTax(scope, _Masters.MatchKmk, hojo);
			});
		}

		private void OnAutoSelected(Auto auto)
		{
			UpdateEntity(scope =>
			{
				// First() takes the Auto's row with the lowest LineNumber and throws if the Auto
				// has no rows.
				var autoEntry = new DAAutoEntry().Select(scope, "AND AutoId = @AutoId ORDER BY LineNumber", new { AutoId = auto.Id }).First();
				new BCJournal().MergeJournalBookEntryFromAuto(scope, Entity, autoEntry, MainViewModel.ListViewModel.CreateIdCondition(), UserId);
				// Runs after the merge, so the main tax defaults come from the entity as the merge
				// left it.
				SetMainTax(scope);
			});
		}

		/// <summary>
		/// 摘要の参照 (連想摘要は自分科目と相手科目の貸借の組で引く)
		/// </summary>
		private A010RefRemViewModel CreateRefRemViewModel()
		{
			// The kmk IDs are ordered by side. When the main side is Dr, MainKmkId is the debit ID
			// and MatchKmkId the credit ID; when it is Cr, the two are swapped.
			var isDr = Entity.MainDataDrCrMode == DrCrMode.Dr;
			var drKmkId = isDr ? Entity.MainKmkId : Entity.MatchKmkId;
			var crKmkId = isDr ? Entity.MatchKmkId : Entity.MainKmkId;
			using (var scope = SqliteScope.NewForRead())
			{
				// Tells the reference whether any usable entries exist for this debit/credit pair.
				var hasRemEntry = new DARem().SelectCanUseIdList(scope, drKmkId, crKmkId).Count > 0;
				return new A010RefRemViewModel(hasRemEntry, drKmkId, crKmkId);
			}
		}

		/// <summary>
		/// 自分側の既定の税計算モードと税区分を設定する
		/// </summary>
		private void SetMainTax(SqliteScope scope)
		{
			Entity.MainTaxCalcMode = BCJournal.GetDefaultTaxCalcMode(_Comp, _Masters.MainKmk, _Masters.MainHojo);
			// The entity's date and side both feed the default tax class lookup, which is why a
			// side change calls this again.
			Entity.MainTaxClassId = new DATaxClass().SelectDefaultTaxClass(scope, Entity.Date, Entity.MainDataDrCrMode, _Masters.MainKmk, _Masters.MainHojo).Id;
		}

		/// <summary>
		/// 相手側の既定の税計算モードと税区分を設定する
		/// </summary>
		private void SetMatchTax(SqliteScope scope, Kmk kmk, Hojo hojo)
		{
			Entity.MatchTaxCalcMode = BCJournal.GetDefaultTaxCalcMode(_Comp, kmk, hojo);
			// Uses MatchDrCrMode, the side opposite the main one.
			Entity.MatchTaxClassId = new DATaxClass().SelectDefaultTaxClass(scope, Entity.Date, MatchDrCrMode, kmk, hojo).Id;
		}

		/// <summary>
		/// 仕訳の ID から税区分と相手側のマスターを引き直す
		/// </summary>
		private void LoadMasters(SqliteScope scope)
		{
			var daTaxClass = new DATaxClass();
			// When no row matches an ID, that master becomes null, and the display properties show
			// 未設定.
			_Masters.MainTaxClass = daTaxClass.Select(scope, "AND Id = @Id", new { Id = Entity.MainTaxClassId }).FirstOrDefault();
			_Masters.MatchTaxClass = daTaxClass.Select(scope, "AND Id = @Id", new { Id = Entity.MatchTaxClassId }).FirstOrDefault();
			_Masters.MatchKmk = new DAKmk().Select(scope, UserId, "AND Id = @Id", new { Id = Entity.MatchKmkId }).FirstOrDefault();
			_Masters.MatchHojo = new DAHojo().Select(scope, UserId, "AND Id = @Id", new { Id = Entity.MatchHojoId }).FirstOrDefault();
			_MatchBu = new DABu().Select(scope, UserId, "AND Id = @Id", new { Id = Entity.MatchBuId }).FirstOrDefault();
		}

		/// <summary>
		/// 仕訳を変え、マスターを引き直して税額を計算し直す。できなければメッセージを出す
		/// </summary>
		private async void UpdateEntity(Action<SqliteScope> change)
		{
			TormetoException exception = null;
			try
			{
				// The change and LoadMasters share one read scope, so the masters are reloaded
				// from the IDs the change has just set. Tax is then computed from those masters.
				using (var scope = SqliteScope.NewForRead())
				{
					change(scope);
					LoadMasters(scope);
				}
				BCJournal.CalcTaxMoneyTyobo(Entity, _Comp, _Masters);
			}
			catch (TormetoException ex)
			{
				exception = ex;
			}
			// An empty name raises a change for every property, so all bound fields refresh, even
			// after a failure.
			OnPropertyChanged(string.Empty);
			if (exception != null)
			{
				await ShowMessageAsync(exception.Message);
			}
		}

		/// <summary>
		/// 手動付番で番号が空なら、次の伝票番号をサーバーから取得する
		/// </summary>
		private async void GetNumberIfNeed()
		{
			// Fetches only when all of these hold: manual numbering is on, no fetch is running, no
			// number has been fetched before, and the field is empty. For example, a number the
			// user has typed prevents a fetch.
			if (!IsVisibleNumber || IsBusy_GetNumber || DefaultNumber != 0 || !string.IsNullOrEmpty(Number)) return;
			var context = PcaAppContext.Instance;
			_GetNumCanceller = new CancellationTokenSource();
			var token = _GetNumCanceller.Token;
			TormetoException exception = null;
			try
			{
				IsBusy_GetNumber = true;
				int month;
				using (var scope = SqliteScope.NewForRead())
				{
					// The month passed to the server is the month range that contains the entity's
					// date.
					month = Tool.GetContainMonth(new DAMonthRange().Select(scope), Entity.Date);
				}
				// The server call runs on a worker thread. The token only prevents the task from
				// starting, so a call already running completes, and its result is dropped below.
				var number = await Task.Run(() => new BCJournal().GetNextJournalNumber(context.Account, context.DataAreaInfo.Name, month), token);
				// A cancel that arrives while the call is running leaves DefaultNumber and Number
				// unchanged.
				if (!token.IsCancellationRequested)
				{
					DefaultNumber = number;
					Number = number.ToString();
				}
			}
			catch (TormetoException ex)
			{
				exception = ex;
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				IsBusy_GetNumber = false;
			}
			if (exception != null)
			{
				await ShowMessageAsync(exception.Message);
			}
		}

		private void ShowRef<T, U>(RefViewModelBase<T, U> viewModel, Action<T> selected) where T : class, new()
		{
			// The page and view model are linked both ways. Initialize is passed as the pushed
			// callback, so it runs only after the dialog is shown.
			var refPage = new RefPage { BindingContext = viewModel };
			viewModel.View = refPage;
			viewModel.ItemSelected += (sender, e) => selected(e.Entity);
			PushDialog(refPage, viewModel.Initialize);
		}

		/// <summary>
		/// ダイアログ (参照、電卓) を開く
		/// </summary>
		private async void PushDialog(DialogContentView view, Action pushed = null)
		{
			// While a dialog push is in progress, further dialog requests are ignored.
			if (IsNavigating) return;
			try
			{
				IsNavigating = true;
				// View is cast to DialogHostPage, so the cast throws if the bound view is any
				// other type.
				await ((DialogHostPage)View).PushDialogAsync(view);
				if (pushed != null)
				{
					pushed();
				}
			}
			finally
			{
				IsNavigating = false;
			}
		}
	}
}
