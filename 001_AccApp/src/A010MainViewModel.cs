/*
 * View model for the main page. It owns the list view model, opens the new-entry, month range,
 * condition and setting screens, opens the detail page when a row is selected, and transports
 * unsent entries. Navigation goes through Navigate, which sets IsNavigating so that the five
 * commands stay disabled until the push finishes. Transport sets IsBusyTransport in the same way
 * and runs on a worker thread. After a save or a transport, UpdateToolbarItem(true) reloads the
 * list and enables the transport toolbar item only when unsent entries exist.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AccLib;
using SharedUI;
using Command = Xamarin.Forms.Command;

namespace AccApp
{
	/// <summary>
	/// 出納帳入力のメイン画面の ViewModel
	/// </summary>
	public class A010MainViewModel : SharedUI.ViewModelBase
	{
		private bool _IsNavigating;

		private bool _IsBusyTransport;

		public A010MainViewModel()
		{
			ListViewModel = new A010ListViewModel();
			NewEntryCommand = new Command(ExecuteNewEntry, CanExecuteCommand); // 新規
			ShowMonthRangeCommand = new Command(ExecuteShowMonthRange, CanExecuteCommand); // 月度
			ShowConditionCommand = new Command(ExecuteShowCondition, CanExecuteCommand); // 条件
			ShowSettingCommand = new Command(ExecuteShowSetting, CanExecuteCommand); // 設定
			TransportCommand = new Command(ExecuteTransport, CanExecuteCommand); // 転送
		}

		/// <summary>
		/// 一覧の ViewModel
		/// </summary>
		public A010ListViewModel ListViewModel { get; private set; }

		/// <summary>
		/// 縦向き？
		/// </summary>
		public bool IsPortrait { get; set; }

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
				ChangeCanExecuteAllCommands();
			}
		}

		/// <summary>
		/// 転送中？ (転送中は画面を閉じられない)
		/// </summary>
		public bool IsBusyTransport
		{
			get { return _IsBusyTransport; }
			private set
			{
				if (_IsBusyTransport == value) return;
				_IsBusyTransport = value;
				OnPropertyChanged(nameof(IsBusyTransport));
				// Transport blocks the commands as well, so their CanExecute is re-evaluated here
				// too.
				ChangeCanExecuteAllCommands();
			}
		}

		/// <summary>
		/// 一覧で選んだ行 (選ぶと明細を開く)
		/// </summary>
		public A010MainCellViewModel SelectedItem
		{
			// Always null, so the list never keeps a selection. The setter raises a change to
			// clear the highlight and then opens the detail page.
			get { return null; }
			set
			{
				if (value == null) return;
				OnPropertyChanged(nameof(SelectedItem)); // 一覧の選択を外す
				Navigate(async () =>
				{
					var page = new A010DetailPage();
					page.BindingContext = new A010DetailViewModel(this, value.Entity) { View = page };
					await Navigation.PushAsync(page);
				});
			}
		}

		public Command NewEntryCommand { get; private set; }

		public Command ShowMonthRangeCommand { get; private set; }

		public Command ShowConditionCommand { get; private set; }

		public Command ShowSettingCommand { get; private set; }

		public Command TransportCommand { get; private set; }

		/// <summary>
		/// 保存されていた表示条件で一覧を読み込む
		/// </summary>
		public void Init()
		{
			// A new A010SearchCondition is filled from the saved values by ResolveCondition during
			// Load.
			Reload(new A010SearchCondition());
		}

		/// <summary>
		/// ツールバーを更新する
		/// </summary>
		/// <param name="isReCalc">一覧を読み込み直すか (仕訳を保存・削除・転送したとき)</param>
		public void UpdateToolbarItem(bool isReCalc)
		{
			if (isReCalc)
			{
				Reload(ListViewModel.SearchCondition);
			}

			int unsentCount;
			using (var scope = SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
			{
				var da = new DAJournalBookEntry();
				da.CreateTableIfNeed(scope);
				// Counts every unsent entry in the permanent database, not only those that match
				// the current condition.
				unsentCount = da.SelectCount(scope, "AND ExistCloud = 0");
			}
			// Posted to the main thread so the toolbar is always changed on the UI thread,
			// wherever this is called from.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				var page = View as Xamarin.Forms.Page;
				if (page != null)
				{
					// For example, 3 unsent entries with no transport running enable the item,
					// while a running transport keeps it disabled.
					page.SetToolbarItemEnabled("転送", unsentCount > 0 && !IsBusyTransport);
				}
			});
		}

		/// <summary>
		/// すべてのコマンドに実行できるかどうかの変化を伝える
		/// </summary>
		public void ChangeCanExecuteAllCommands()
		{
			NewEntryCommand.ChangeCanExecute();
			ShowMonthRangeCommand.ChangeCanExecute();
			ShowConditionCommand.ChangeCanExecute();
			ShowSettingCommand.ChangeCanExecute();
			TransportCommand.ChangeCanExecute();
		}

		/// <summary>
		/// メッセージ購読開始
		/// </summary>
		public void SubscribeMessage()
		{
			Xamarin.Forms.MessagingCenter.Subscribe<object>(this, "MenuUpdated", (object proxy) =>
			{
				// A "MenuUpdated" message refreshes the toolbar without reloading the list.
				UpdateToolbarItem(false);
			});
		}

		/// <summary>
		/// メッセージ購読解除
		/// </summary>
		public void UnsubscribeMessage()
		{
			Xamarin.Forms.MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
		}

		private bool CanExecuteCommand()
		{
			var page = View as DialogHostPage;
			// Commands are also blocked while a dialog is open on the host page.
			return !IsNavigating && !IsBusyTransport && (page == null || !page.IsOpened);
		}

		private void ExecuteNewEntry()
		{
			Navigate(async () =>
			{
				var page = new A010InputPage();
				page.BindingContext = new A010InputViewModel(this, null, null) { View = page };
				await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(page));
			});
		}

		private void ExecuteShowMonthRange()
		{
			Navigate(async () =>
			{
				List<MonthRange> monthRanges;
				using (var scope = SqliteScope.NewForRead())
				{
					monthRanges = new DAMonthRange().Select(scope, "ORDER BY OrderNumber");
				}
				var view = new A010MonthRangeView();
				var viewModel = new A010MonthRangeViewModel(monthRanges) { View = view };
				viewModel.MonthRangeSelected += (sender, e) =>
				{
					if (ListViewModel.SearchCondition.UpdateMonthRange(e.MonthRange))
					{
						Reload(ListViewModel.SearchCondition);
					}
				};
				view.BindingContext = viewModel;
				await ((DialogHostPage)View).PushDialogAsync(view);
			});
		}

		private void ExecuteShowCondition()
		{
			Navigate(async () =>
			{
				var page = new A010ConditionPage();
				var viewModel = new A010ConditionViewModel(this, ListViewModel.SearchCondition) { View = page };
				viewModel.DemandReCalc += (sender, e) => Reload(e.Condition);
				page.BindingContext = viewModel;
				await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(page));
			});
		}

		private void ExecuteShowSetting()
		{
			Navigate(async () =>
			{
				var view = new A010SettingView();
				view.BindingContext = new A010SettingViewModel(ListViewModel) { View = view };
				await ((DialogHostPage)View).PushDialogAsync(view);
			});
		}

		private async void ExecuteTransport()
		{
			// Ignores a second call that arrives before CanExecute is re-evaluated.
			if (IsBusyTransport) return;
			string message;
			try
			{
				IsBusyTransport = true;
				message = await Task.Run(() => Transport());
			}
			finally
			{
				// Cleared before UpdateToolbarItem so the transport item can be enabled again. The
				// list reloads even when a rejection stopped the transport.
				IsBusyTransport = false;
			}
			UpdateToolbarItem(true);
			if (message != null)
			{
				await ShowMessageAsync(message);
			}
		}

		/// <summary>
		/// 未転送の仕訳を順にクラウドへ転送し、転送した仕訳をクラウドにあるものとして記録し直す。
		/// 拒否されたら、その仕訳にメッセージを記録して止める
		/// </summary>
		/// <returns>拒否されたときのメッセージ (すべて転送したら null)</returns>
		private static string Transport()
		{
			var context = PcaAppContext.Instance;
			var da = new DAJournalBookEntry();
			// Master data is read through the default scope, while writes go to the permanent
			// database scope.
			using (var scopePocket = SqliteScope.NewForRead())
			using (var scopePermanent = SqliteScope.NewForWrite(context.ContextByApp.PermanentDBFileInfo))
			{
				try
				{
					da.CreateTableIfNeed(scopePermanent);
					// Entries are sent in OrderNumber order.
					foreach (var entry in da.Select(scopePermanent, "AND ExistCloud = 0 ORDER BY OrderNumber"))
					{
						var localId = entry.LocalId;
						try
						{
							new BCJournal().CreateFromTyobo(scopePocket, context.Account, context.DataAreaInfo.Name, entry);
						}
						catch (Exception ex) when (ex is TormetoException || ex is AccBusinessException)
						{
							entry.ErrorMessage = ex.Message;
							da.Update(scopePermanent, entry);
							// Stops at the first rejected entry. That entry keeps its message, and
							// the entries already sent stay recorded.
							return ex.Message;
						}
						// The sent entry is recorded again by a Delete followed by an Insert, with
						// its error message cleared.
						da.Delete(scopePermanent, localId, false);
						entry.ErrorMessage = string.Empty;
						da.Insert(scopePermanent, new[] { entry });
					}
					return null;
				}
				finally
				{
					// Commits in finally, so rows written before a rejection or an exception are
					// kept.
					scopePermanent.CommitIfNeed();
				}
			}
		}

		/// <summary>
		/// 表示条件で一覧を読み込み、表示条件を変えたときやできなかったときはメッセージを出す
		/// </summary>
		private async void Reload(A010SearchCondition condition)
		{
			string message;
			try
			{
				// Only a TormetoException is turned into a message; a non-null result from Load is
				// shown as well.
				message = ListViewModel.Load(condition);
			}
			catch (TormetoException ex)
			{
				message = ex.Message;
			}
			if (message != null)
			{
				await ShowMessageAsync(message);
			}
		}

		/// <summary>
		/// 画面遷移する。遷移中は他のコマンドを受け付けない
		/// </summary>
		private async void Navigate(Func<Task> navigation)
		{
			// While one navigation runs, further calls are ignored.
			if (IsNavigating) return;
			TormetoException exception = null;
			try
			{
				IsNavigating = true;
				await navigation();
			}
			catch (TormetoException ex)
			{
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
	}
}
