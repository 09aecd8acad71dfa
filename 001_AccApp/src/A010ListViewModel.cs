/*
 * Loads and holds the list of journal book entries for a search condition. Load first resolves the
 * condition against local masters and reads company settings. It then fetches entry IDs and bodies
 * from the cloud in batches inside a security scope, adds unsent entries from the permanent local
 * database, sorts them, merges master information, and chains running balances starting from
 * idResult.ZenZanMoney. The resulting cell view models replace Items, and TotalText adds the
 * unsent registered entries to the cloud totals. Mode and LeftDrCrMode are derived from the main
 * kmk, and the cell and input view models read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccLib;
using SharedUI;

namespace AccApp
{
	/// <summary>
	/// 出納帳一覧の ViewModel (表示条件に合う仕訳と、その残高)
	/// </summary>
	public class A010ListViewModel : SharedUI.ViewModelBase
	{
		private const string KeyIsShowKmk = "IsShowKmk";

		private bool _IsShowKmk;

		private SmartObservableCollection<A010MainCellViewModel> _Items;

		public A010ListViewModel()
		{
			// The IsShowKmk choice is read from the A010 profile when the view model is
			// constructed, defaulting to false.
			using (var profile = PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.DisplayMode))
			{
				IsShowKmk = profile.GetBoolean(KeyIsShowKmk, false);
			}
		}

		/// <summary>
		/// 会社情報
		/// </summary>
		public Comp Comp { get; private set; }

		/// <summary>
		/// 出納帳の種類 (自分科目が現金か預金か)
		/// </summary>
		public A010Mode Mode { get; private set; }

		/// <summary>
		/// 入金 (預金なら引出) になる自分科目の貸借
		/// </summary>
		public DrCrMode LeftDrCrMode
		{
			get { return Mode == A010Mode.Genkin ? DrCrMode.Dr : DrCrMode.Cr; }
		}

		/// <summary>
		/// 表示条件
		/// </summary>
		public A010SearchCondition SearchCondition { get; private set; }

		/// <summary>
		/// 表示条件の表記 (科目、補助、月度)
		/// </summary>
		public string ConditionText
		{
			get
			{
				if (SearchCondition == null) return string.Empty;
				return string.Format("{0} {1} {2}月度", SearchCondition.MainKmk.Name, SearchCondition.MainHojo.Name, SearchCondition.MonthRange.Month);
			}
		}

		/// <summary>
		/// 前月からの残高と、月度の借方・貸方の発生額の表記
		/// </summary>
		public string TotalText { get; private set; }

		/// <summary>
		/// 一覧の行
		/// </summary>
		public SmartObservableCollection<A010MainCellViewModel> Items
		{
			get
			{
				if (_Items == null)
				{
					_Items = new SmartObservableCollection<A010MainCellViewModel>();
				}
				return _Items;
			}
		}

		/// <summary>
		/// 科目を表示するか？ (セルの定義ファイルを切り替える)
		/// </summary>
		public bool IsShowKmk
		{
			get { return _IsShowKmk; }
			set
			{
				if (_IsShowKmk == value) return;
				_IsShowKmk = value;
				// PaintSource is a static member, so switching it affects every JournalCellLabel.
				// RowHeight is notified because the design height follows the paint source.
				JournalCellLabel.PaintSource = value ? JournalCellLabel.PaintSourceKmk : JournalCellLabel.PaintSourceDefault;
				OnPropertyChanged(nameof(IsShowKmk));
				OnPropertyChanged(nameof(RowHeight));
			}
		}

		/// <summary>
		/// 一覧の行の高さ (セルの定義ファイルの高さ。科目表示で変わる)
		/// </summary>
		public int RowHeight
		{
			// Rounded up, for example a design height of 43.2 gives 44.
			get { return (int)Math.Ceiling(JournalCellLabel.DesignPaint.Height); }
		}

		/// <summary>
		/// 表示条件を確かめ、その条件の仕訳と残高を読み込む
		/// </summary>
		/// <param name="condition">表示条件</param>
		/// <returns>保存されていた表示条件を変えたときのメッセージ (変えなければ null)</returns>
		public string Load(A010SearchCondition condition)
		{
			// Set before CreateJournalInfo because ResolveCondition and CreateIdCondition both
			// read it.
			SearchCondition = condition;
			var info = CreateJournalInfo();
			// ClearAddRange replaces the whole list in one step.
			Items.ClearAddRange(info.CellViewModels);
			var total = info.JournalBookIdResult;
			// 一覧に出す未転送の仕訳も、残高と同じ金額でその貸借の発生額に数える
			var unsent = info.CellViewModels.Select(c => c.Entity).Where(e => !e.ExistCloud && e.State == JournalState.Registered).ToList();
			// For example, a cloud DrOccurMoney of 1000 plus one unsent Dr entry of 200 with tax
			// 16 under TaxInclusion gives 1216.
			var drMoney = total.DrOccurMoney + unsent.Where(e => e.MainDataDrCrMode == DrCrMode.Dr).Sum(OccurMoney);
			var crMoney = total.CrOccurMoney + unsent.Where(e => e.MainDataDrCrMode == DrCrMode.Cr).Sum(OccurMoney);
			TotalText = string.Format("前残 {0}  借方 {1}  貸方 {2}", total.ZenZanMoney.CreateMoneyString(), drMoney.CreateMoneyString(), crMoney.CreateMoneyString());
			OnPropertyChanged(nameof(SearchCondition));
			OnPropertyChanged(nameof(ConditionText));
			OnPropertyChanged(nameof(TotalText));
			return info.ConditionChangedMessage;
		}

		/// <summary>
		/// 仕訳の発生額 (税込経理なら消費税額を足す)
		/// </summary>
		private static decimal OccurMoney(JournalBookEntry entry)
		{
			return entry.MainTaxCalcMode == TaxCalcMode.TaxInclusion ? entry.Money + entry.MainTaxMoney : entry.Money;
		}

		/// <summary>
		/// 表示条件から仕訳帳IDの取得条件を作る
		/// </summary>
		public JournalBookIdCondition CreateIdCondition()
		{
			// A hojo or bu Id of 0 is passed as it is. The local query in CreateJournalInfo skips
			// those filters when they are 0.
			return new JournalBookIdCondition
			{
				KmkId = SearchCondition.MainKmk.Id,
				HojoId = SearchCondition.MainHojo.Id,
				BuId = SearchCondition.MainBu.Id,
				FromDate = SearchCondition.MonthRange.FromDate,
				ToDate = SearchCondition.MonthRange.ToDate,
				DemoMode_Month = SearchCondition.MonthRange.Month,
			};
		}

		/// <summary>
		/// 未転送の仕訳を削除する (呼び出し側が両方のスコープをコミットする)
		/// </summary>
		public void DeleteEntity(SqliteScope pocketScope, SqliteScope permanentScope, JournalBookEntry entry)
		{
			new DAJournalBookEntry().Delete(permanentScope, entry.LocalId, false);
		}

		/// <summary>
		/// クラウドの仕訳 (JournalBodyFetchInfo の件数ずつ) と端末の未転送の仕訳を日付順に並べ、残高を付ける
		/// </summary>
		private JournalInfo CreateJournalInfo()
		{
			var context = PcaAppContext.Instance;
			var account = context.Account;
			string message;
			using (var scope = SqliteScope.NewForRead())
			{
				// Comp is re-read on every load, and ResolveCondition reads Comp.BuManageMode, so
				// this line must come first.
				Comp = new DAComp().Select(scope)[0];
				message = ResolveCondition(scope, account.SystemUserId);
			}
			var mainKmk = SearchCondition.MainKmk;
			// A main kmk whose view side is Left gives Genkin, and any other side gives Yokin.
			// LeftDrCrMode follows from this.
			Mode = BCJournal.GetDrJournalViewLRType(mainKmk) == LRType.Left ? A010Mode.Genkin : A010Mode.Yokin;
			var idCondition = CreateIdCondition();

			var bc = new BCJournal();
			var entries = new List<JournalBookEntry>();
			// The cloud reads run inside a security scope built from the current account, and its
			// JSessionId is passed to both the ID query and the body query.
			var target = new PcaSecurityScopeTarget(BCJournal.AppIdForCertDict[account.CurrentAppId], account.SystemUserId, account.PlaneSystemUserPassword);
			target.Programs.Add(new ProgramInfo(BCJournal.A250, BCJournal.ModuleNameSuitou_SDO, "表示できません。"));
			JournalBookIdResult idResult;
			using (var security = PcaSecurityScope.Enter(context.DataAreaInfo.Name, target, true))
			{
				idResult = bc.FindIdList(ExecuteTargetSpecify.SDO, security.JSessionId, idCondition, mainKmk.DrCrMode);
				var idList = idResult.JorunalBookIdList;
				var fetchInfo = new JournalBodyFetchInfo { RemainTargetIds = idList.Select(i => Tuple.Create(i.MainJournalDataId, i.ExistCloud)).ToList() };
				var fetched = 0;
				// The loop runs until fetchInfo reports a FetchCount of 0. fetched and
				// RemainTargetIds advance by the same count, so GetRange stays aligned with the
				// remaining IDs.
				while (fetchInfo.FetchCount > 0)
				{
					entries.AddRange(bc.FindJournalBookEntryList(ExecuteTargetSpecify.SDO, security.JSessionId, idList.GetRange(fetched, fetchInfo.FetchCount)));
					fetched += fetchInfo.FetchCount;
					fetchInfo.RemainTargetIds = fetchInfo.RemainTargetIds.Skip(fetchInfo.FetchCount).ToList();
				}
			}

			using (var scope = SqliteScope.NewForRead(context.ContextByApp.PermanentDBFileInfo))
			{
				var da = new DAJournalBookEntry();
				da.CreateTableIfNeed(scope);
				// Reads only entries not in the cloud, for the main kmk and the date range.
				var phrase = "AND ExistCloud = 0 AND MainKmkId = @KmkId AND Date BETWEEN @FromDate AND @ToDate ";
				// The hojo and bu filters are added only when non-zero, so an ID of 0 means any.
				if (idCondition.HojoId != 0) phrase += "AND MainHojoId = @HojoId ";
				if (idCondition.BuId != 0) phrase += "AND MainBuId = @BuId ";
				// idCondition doubles as the parameter object for the @ placeholders.
				entries.AddRange(da.Select(scope, phrase + "ORDER BY OrderNumber", idCondition));
			}

			// Sorts by date, then cloud entries before local ones on the same day, then
			// OrderNumber.
			entries = entries.OrderBy(e => (int)e.Date).ThenBy(e => e.ExistCloud ? 0 : 1).ThenBy(e => e.OrderNumber).ToList();
			using (var scope = SqliteScope.NewForRead())
			{
				new DAJournalBookEntry().MergeMasterInformation(scope, entries, account.SystemUserId);
			}
			// Balances form a chain: each entry's ZanMoney is derived from the previous balance,
			// starting with ZenZanMoney, so the sort above decides every balance.
			var zan = idResult.ZenZanMoney;
			foreach (var entry in entries)
			{
				BCJournal.SetNewJournalBookEntryZan(mainKmk, entry, zan);
				zan = entry.ZanMoney;
			}
			return new JournalInfo(idResult, entries.Select(e => new A010MainCellViewModel(this, e)).ToList(), message);
		}

		/// <summary>
		/// 保存されていた表示条件を端末のマスターから引き直す。使えない項目は既定 (先頭) に変える
		/// </summary>
		/// <returns>保存されていた表示条件を変えたときのメッセージ (変えなければ null)</returns>
		private string ResolveCondition(SqliteScope scope, string userId)
		{
			var condition = SearchCondition;
			// Captured before any updates. A message is returned only when a saved condition
			// existed and at least one item changed.
			var hadCondition = condition.ExistSelectedData;

			var kmkIds = new DAKmk().SelectCanUseIdList(scope, userId, new List<KmkAttributeGroupType> { KmkAttributeGroupType.Profit }, "ORDER BY Code");
			// An empty list of usable kmk stops the load with an exception.
			if (kmkIds.Count == 0) throw new PcaException("出納帳に使用できる勘定科目がありません。");
			// A saved kmk that is not in the usable list falls back to the first one by Code.
			var kmkId = kmkIds.Contains(condition.SelectedMainKmkId) ? condition.SelectedMainKmkId : kmkIds[0];
			var changed = condition.UpdateMainKmk(new DAKmk().Select(scope, userId, "AND Id = @Id", new { Id = kmkId })[0]);

			var hojoIds = new DAHojo().SelectCanUseIdList(scope, userId, "AND KmkId = @KmkId ORDER BY Code", new { KmkId = kmkId });
			// FirstOrDefault yields 0 when the kmk has no usable hojo, and 0 is passed to
			// UpdateMainHojo as null.
			var hojoId = hojoIds.Contains(condition.SelectedMainHojoId) ? condition.SelectedMainHojoId : hojoIds.FirstOrDefault();
			changed |= condition.UpdateMainHojo(hojoId == 0 ? null : new DAHojo().Select(scope, userId, "AND Id = @Id", new { Id = hojoId })[0]);

			// The bu is looked up only in UserNamed mode and only when a saved ID exists.
			// Otherwise, or when the lookup finds no row, NoneSelectBu is used.
			var bu = Comp.BuManageMode == BuManageMode.UserNamed && condition.SelectedMainBuId != 0
				? new DABu().Select(scope, userId, "AND Id = @Id", new { Id = condition.SelectedMainBuId }).FirstOrDefault()
				: null;
			changed |= condition.UpdateMainBu(bu ?? A010Tools.NoneSelectBu);

			var ranges = new DAMonthRange().Select(scope, "ORDER BY OrderNumber");
			var today = IntDate.Today;
			// Month range precedence: first the saved ID, then the range containing today, then
			// the first range by OrderNumber. First() throws if there are no ranges at all.
			var range = ranges.Find(r => r.Id == condition.SelectedMonthRangeId)
				?? ranges.Find(r => r.FromDate <= today && today <= r.ToDate)
				?? ranges.First();
			changed |= condition.UpdateMonthRange(range);

			// The resolved condition is saved whether or not it changed.
			condition.SaveProfile();
			return hadCondition && changed ? "保存されていた表示条件が使えないため、表示条件を変更しました。" : null;
		}
	}
}
