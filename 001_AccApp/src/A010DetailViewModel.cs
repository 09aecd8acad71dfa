/*
 * View model for one row of the journal list. It wraps a JournalBookEntry and turns it into
 * display strings, replacing them with asterisks when the entry is permanently locked and already
 * exists in the cloud. The account, sub-account and list mode come from the main view model, which
 * is held through a weak reference. The edit and delete commands are enabled only for entries not
 * yet in the cloud and only while IsNavigating is false. That flag blocks re-entry into both
 * commands and, through the BackPreview message, cancels back navigation while it is set.
 */
using System;
using AccLib;
using TORMETO.CloudLib;
using SharedUI;
using Command = Xamarin.Forms.Command;

namespace AccApp
{
	/// <summary>
	/// 仕訳一覧セルのViewModel用
	/// </summary>
	public class A010DetailViewModel : SharedUI.ViewModelBase
	{
		/// <summary>
		/// Held weakly so this row does not keep the main view model alive. The getter returns null
		/// once the target has been collected.
		/// </summary>
		private WeakReference _MainViewModel; // A010MainViewModel

		private JournalBookEntry _Entity;

		public A010DetailViewModel(A010MainViewModel mainViewModel, JournalBookEntry entity)
		{
			MainViewModel = mainViewModel; // メイン画面
			ModifyCommand = new Command(ExecuteModify, CanExecuteModify); // 編集
			DeleteCommand = new Command(ExecuteDelete, CanExecuteDelete); // 削除
			// Assigned after both commands exist, because the Entity setter calls ChangeCanExecute
			// on them and would otherwise hit null commands.
			Entity = entity;
		}

		/// <summary>
		/// メイン画面のViewModel
		/// </summary>
		public A010MainViewModel MainViewModel
		{
			get
			{
				return _MainViewModel == null ? null : _MainViewModel.Target as A010MainViewModel;
			}
			set
			{
				_MainViewModel = new WeakReference(value);
			}
		}

		/// <summary>
		/// 仕訳帳エントリ
		/// </summary>
		public JournalBookEntry Entity
		{
			get
			{
				// The getter creates an empty entry on demand, so reading Entity never yields
				// null.
				if (_Entity == null)
				{
					_Entity = new JournalBookEntry();
				}
				return _Entity;
			}
			set
			{
				// Only reference equality is checked: reassigning the same instance after changing
				// its fields raises no notifications and does not refresh the commands.
				if (_Entity == value) return;
				_Entity = value;
				OnPropertyChanged("Entity");

				// These display properties are all computed from the entry, so the bound cell only
				// refreshes its text if they are raised here.
				OnPropertyChanged("ErrorMessage");
				OnPropertyChanged("IsVisibleError");
				OnPropertyChanged("Date");
				OnPropertyChanged("Number");
				OnPropertyChanged("Money");
				OnPropertyChanged("TaxMoney");
				OnPropertyChanged("Summary");
				OnPropertyChanged("MainBuName");
				OnPropertyChanged("MatchKmkName");
				OnPropertyChanged("MatchHojoName");
				OnPropertyChanged("MatchBuName");
				OnPropertyChanged("MatchTaxClassName");
				OnPropertyChanged("TaxCalcMode");
				OnPropertyChanged("ModeText");

				// Whether edit and delete are allowed depends on the new entry's ExistCloud, so
				// both commands are re-queried.
				ModifyCommand.ChangeCanExecute();
				DeleteCommand.ChangeCanExecute();
			}
		}

		/// <summary>
		/// エラー
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return Entity == null ? string.Empty : Entity.ErrorMessage;
			}
		}

		/// <summary>
		/// エラー表示？
		/// </summary>
		public bool IsVisibleError
		{
			get
			{
				if (Entity == null) return false;
				return !string.IsNullOrEmpty(Entity.ErrorMessage);
			}
		}

		/// <summary>
		/// 表示用の日付
		/// </summary>
		public string Date
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.Date.ToString("yyyy/MM/dd (ddd)");
			}
		}

		/// <summary>
		/// 表示用の取引Ｎｏ
		/// </summary>
		public string Number
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				// An entry that has not reached the cloud has no transaction number yet, so "未転送"
				// is shown instead.
				if (!Entity.ExistCloud) return "未転送";
				return Entity.Number.ToString();
			}
		}

		/// <summary>
		/// 表示用の取引Ｎｏが可能か？
		/// </summary>
		public bool IsVisibleNumber
		{
			get
			{
				// Returns true for every numbering mode except Sequential.
				return MainViewModel.ListViewModel.Comp.JournalNumberMode != JournalNumberMode.Sequential;
			}
		}

		/// <summary>
		/// 表示用のモード
		/// </summary>
		public string ModeText
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";

				// Starts from the right-side label for the list mode. It switches to the left-side
				// label when the entry's main side lines up with the account's display side: debit
				// with Left, or credit with Right. For example, a credit entry shown under a Left
				// account keeps the right-side label.
				var mode = A010Tools.GetRightText(MainViewModel.ListViewModel.Mode);
				var mainBalType = BCJournal.GetDrJournalViewLRType(MainKmk);
				if ((Entity.MainDataDrCrMode == DrCrMode.DrMode && mainBalType == LRType.Left)
					|| (Entity.MainDataDrCrMode == DrCrMode.CrMode && mainBalType == LRType.Right))
				{
					mode = A010Tools.GetLeftText(MainViewModel.ListViewModel.Mode);
				}
				return mode;
			}
		}

		/// <summary>
		/// 主科目
		/// </summary>
		public Kmk MainKmk
		{
			get
			{
				return MainViewModel.ListViewModel.SearchCondition.MainKmk;
			}
		}

		/// <summary>
		/// 表示用の金額
		/// </summary>
		public string Money
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "***,***";
				// "#,0" groups thousands and drops decimals, so 1234567 becomes "1,234,567円".
				return string.Format("{0:#,0}円", Entity.Money);
			}
		}

		/// <summary>
		/// 表示用の消費税
		/// </summary>
		public string TaxMoney
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "***,***";
				return string.Format("{0:#,0}円", Entity.MatchTaxMoney);
			}
		}

		/// <summary>
		/// 表示用の消費税計算モード
		/// </summary>
		public string TaxCalcMode
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return A010Tools.ConvertToString(Entity.MatchTaxCalcMode);
			}
		}

		/// <summary>
		/// 表示用のサマリー
		/// </summary>
		public string Summary
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.Summary;
			}
		}

		/// <summary>
		/// 表示用の主科目
		/// </summary>
		public string MainKmkName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return MainViewModel.ListViewModel.SearchCondition.MainKmk.Name;
			}
		}

		/// <summary>
		/// 表示用の主補助
		/// </summary>
		public string MainHojoName
		{
			get
			{
				// Unlike MainKmkName, this property has no entry or lock check and always reads
				// the search condition.
				return MainViewModel.ListViewModel.SearchCondition.MainHojo.Name;
			}
		}

		/// <summary>
		/// 表示用の主部門
		/// </summary>
		public string MainBuName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.MainBuName;
			}
		}

		/// <summary>
		/// 表示用の相手科目
		/// </summary>
		public string MatchKmkName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.MatchKmkName;
			}
		}

		/// <summary>
		/// 表示用の相手補助
		/// </summary>
		public string MatchHojoName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.MatchHojoName;
			}
		}

		/// <summary>
		/// 表示用の相手部門
		/// </summary>
		public string MatchBuName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.MatchBuName;
			}
		}

		/// <summary>
		/// 表示用の相手税区分
		/// </summary>
		public string MatchTaxClassName
		{
			get
			{
				if (Entity == null) return string.Empty;
				if (IsReferenceLock) return "******";
				return Entity.MatchTaxClassName;
			}
		}
		
		private bool _IsNavigating;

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
				ModifyCommand.ChangeCanExecute();
				DeleteCommand.ChangeCanExecute();
			}
		}

		/// <summary>
		/// 参照ロック？
		/// </summary>
		public bool IsReferenceLock
		{
			get
			{
				// All three conditions must hold, so an entry that exists only locally is never
				// masked, whatever its lock type.
				return Entity != null
					&& Entity.LockType == PCA.CloudLib.MasterLockType.PermanentLock
					&& Entity.ExistCloud;
			}
		}

		/// <summary>
		/// 編集
		/// </summary>
		public Command ModifyCommand
		{
			get;
			private set;
		}
		private async void ExecuteModify()
		{
			TormetoException exception = null;
			// Checked before the try block, so a second tap during navigation returns without
			// touching the flag that the first call resets in finally.
			if (IsNavigating) return;
			// 編集画面に遷移する
			try
			{
				// Setting the flag disables both commands through the setter until finally clears
				// it.
				IsNavigating = true;
				if (View != null)
				{
					var inputPage = new A010InputPage();
					var inputViewModel = new A010InputViewModel(MainViewModel, this, Entity);
					inputViewModel.View = inputPage;
					inputPage.BindingContext = inputViewModel;

					// ペインの切り替え
					await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(inputPage));
				}
			}
			catch(TormetoException ex)
			{
				exception = ex;
			}
			catch
			{
				// Only TormetoException is turned into an alert; any other exception propagates
				// after finally has reset IsNavigating.
				throw;
			}
			finally
			{
				IsNavigating = false;
			}
			// The alert is shown after finally, so IsNavigating is already false while the dialog
			// is open.
			if (exception != null)
			{
				var page = View as Xamarin.Forms.Page;
				if (page != null)
				{
					await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
				}
			}
		}
		private bool CanExecuteModify()
		{
			if (Entity == null) return false;
			// Editing is limited to entries that have not been transferred to the cloud.
			return !Entity.ExistCloud && !IsNavigating;
		}

		/// <summary>
		/// 削除
		/// </summary>
		public Command DeleteCommand
		{
			get;
			private set;
		}
		private async void ExecuteDelete()
		{
			TormetoException exception = null;
			if (IsNavigating) return;
			try
			{
				IsNavigating = true;
				if (View != null)
				{

					var page = View as A010DetailPage;
					// The result is true only when the "削除" button is chosen; cancelling skips the
					// deletion, the pop and the toolbar update.
					var ok = await page.DisplayAlertExt(string.Empty, "削除しますか？", "削除", "キャンセル");
					if (ok)
					{
						// 削除
						try
						{
							// Two write scopes are opened, one on the permanent database file and
							// one created with null. Both are passed to DeleteEntity, and each is
							// committed only after DeleteEntity returns, so a throw skips both
							// commits.
							using (var scopePermanent = SqliteScope.NewForWrite(SharedUI.PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
							using (var scopePocket = SqliteScope.NewForWrite(null))
							{
								MainViewModel.ListViewModel.DeleteEntity(scopePocket, scopePermanent, Entity);
								scopePocket.CommitIfNeed();
								scopePermanent.CommitIfNeed();
							}
						}
						catch (TormetoException ex)
						{
							// A failed deletion is recorded, but the page is still popped and the
							// toolbar refreshed below; the alert comes last.
							exception = ex;
						}
						catch
						{
							throw;
						}

						// ペインの切り替え
						await Navigation.PopAsync();

						// ヘッダーフッターの更新
						MainViewModel.UpdateToolbarItem(true);
					}
				}
			}
			catch (TormetoException ex)
			{
				exception = ex;
			}
			catch
			{
				throw;
			}
			finally
			{
				IsNavigating = false;
			}
			if (exception != null)
			{
				var page = View as Xamarin.Forms.Page;
				if (page != null)
				{
					await page.DisplayAlertExt(string.Empty, exception.Message, "OK");
				}
			}
		}
		private bool CanExecuteDelete()
		{
			if (Entity == null) return false;
			// Same rule as editing: only entries not in the cloud can be deleted, and not during
			// navigation.
			return !Entity.ExistCloud && !IsNavigating;
		}

		/// <summary>
		/// 仕訳帳エントリを更新する
		/// </summary>
		/// <param name="entry"></param>
		internal void UpdateDisplay(JournalBookEntry entry)
		{
			Entity = entry;
		}
		
		/// <summary>
		/// メニューを更新する
		/// </summary>
		public void UpdateToolbarItem()
		{
			// The toolbar is changed on the main thread, because this runs from a MessagingCenter
			// callback. The items are looked up by their title text.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				var page = View as Xamarin.Forms.Page;
				if (page != null)
				{
					page.SetToolbarItemEnabled("編集", !Entity.ExistCloud);
					page.SetToolbarItemEnabled("削除", !Entity.ExistCloud);
				}
			});
		}

		/// <summary>
		/// メッセージ購読開始
		/// </summary>
		internal void SubscribeMessage()
		{
			// Each MenuUpdated message re-applies the toolbar state from the current entry.
			Xamarin.Forms.MessagingCenter.Subscribe<object>(this, "MenuUpdated", (object proxy) =>
			{
				this.UpdateToolbarItem();
			});

			// 戻るボタン
			Xamarin.Forms.MessagingCenter.Subscribe<SharedUI.BackPreviewNotify>(this, "BackPreview", (notify) =>
			{
				// While an edit or delete is in progress, the back request is cancelled so the
				// page stays until the operation finishes.
				if (IsNavigating)
				{
					notify.Cancel();
				}
			});
		}

		/// <summary>
		/// メッセージ購読解除
		/// </summary>
		internal void UnsubscribeMessage()
		{
			// Removes both subscriptions made in SubscribeMessage, matched by this instance,
			// message name and type argument.
			Xamarin.Forms.MessagingCenter.Unsubscribe<object>(this, "MenuUpdated");
			Xamarin.Forms.MessagingCenter.Unsubscribe<SharedUI.BackPreviewNotify>(this, "BackPreview");
		}
	}
}
