/*
 * View model for one row of the list, exposing display strings for a JournalBookEntry. For a row
 * whose entity is permanently locked and also in the cloud, the display properties other than Zan
 * return lock text instead of their values. The list view model is held weakly and supplies Mode
 * and LeftDrCrMode for the mode text.
 */
using System;
using AccLib;
using SharedUI;

namespace AccApp
{
	/// <summary>
	/// 出納帳一覧の 1 行の ViewModel
	/// </summary>
	public class A010MainCellViewModel : SharedUI.ViewModelBase, ICachedCellViewModel
	{
		/// <summary>
		/// Weak, so rows do not keep the list alive. ModeText reads Mode and LeftDrCrMode through
		/// it.
		/// </summary>
		private WeakReference _ListViewModel; // A010ListViewModel

		public A010MainCellViewModel(A010ListViewModel listViewModel, JournalBookEntry entity)
		{
			_ListViewModel = new WeakReference(listViewModel);
			Entity = entity;
		}

		/// <summary>
		/// 一覧の ViewModel
		/// </summary>
		public A010ListViewModel ListViewModel
		{
			get { return _ListViewModel.Target as A010ListViewModel; }
		}

		/// <summary>
		/// 仕訳帳エントリ
		/// </summary>
		public JournalBookEntry Entity { get; private set; }

		/// <summary>
		/// セルが表示されているか？
		/// </summary>
		public bool IsAppeared { get; set; }

		/// <summary>
		/// セルに結び付いたとき、表示する値を描き直させる
		/// </summary>
		public void DemandSetEntity()
		{
			// An empty property name refreshes every binding at once when the row is bound to a
			// cell.
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// 参照ロック？
		/// </summary>
		public bool IsReferenceLock
		{
			// Both conditions are required, so an entry that exists only locally is never shown as
			// locked.
			get { return Entity.LockType == MasterLockType.PermanentLock && Entity.ExistCloud; }
		}

		/// <summary>
		/// 表示用の日付
		/// </summary>
		public string Date
		{
			get { return IsReferenceLock ? A010Tools.LockEntryString : Entity.Date.ToString("MM/dd (ddd)"); }
		}

		/// <summary>
		/// 表示用の取引Ｎｏ (未転送なら「未転送」)
		/// </summary>
		public string Number
		{
			get
			{
				if (IsReferenceLock) return A010Tools.LockEntryString;
				// Entries not in the cloud show 未転送 instead of a number.
				return Entity.ExistCloud ? Entity.Number.ToString() : "未転送";
			}
		}

		/// <summary>
		/// 表示用のモード (入金／出金、引出／預入)
		/// </summary>
		public string ModeText
		{
			get
			{
				if (IsReferenceLock) return A010Tools.LockEntryString;
				var mode = ListViewModel.Mode;
				return Entity.MainDataDrCrMode == ListViewModel.LeftDrCrMode ? A010Tools.GetLeftText(mode) : A010Tools.GetRightText(mode);
			}
		}

		/// <summary>
		/// 表示用の金額
		/// </summary>
		public string Money
		{
			// Locked rows use their own money placeholder string rather than the general lock
			// text.
			get { return IsReferenceLock ? A010Tools.LockEntryMoneyString : Entity.Money.CreateMoneyString(); }
		}

		/// <summary>
		/// 表示用の残高
		/// </summary>
		public string Zan
		{
			// Not masked, even for locked rows, so the running balance stays visible.
			get { return Entity.ZanMoney.CreateMoneyString(); }
		}

		/// <summary>
		/// 表示用の摘要
		/// </summary>
		public string Summary
		{
			get { return IsReferenceLock ? A010Tools.LockEntryString : Entity.Summary; }
		}

		/// <summary>
		/// 表示用の相手科目
		/// </summary>
		public string MatchKmkName
		{
			get { return IsReferenceLock ? A010Tools.LockEntryString : Entity.MatchKmkName; }
		}

		/// <summary>
		/// 表示用の相手補助
		/// </summary>
		public string MatchHojoName
		{
			get { return IsReferenceLock ? A010Tools.LockEntryString : Entity.MatchHojoName; }
		}
	}
}
