/*
 * Holds the results of loading the journal list: the row cell view models, the ID lookup result
 * and any message about changed search conditions, all set once in the constructor.
 * JournalBodyFetchInfo tracks paging over the IDs still to load. Each time that list is assigned,
 * the batch size is recomputed: at most 50 while FetchCount is still 0, and at most 200 after
 * that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AccLib;

namespace AccApp
{
	/// <summary>
	/// 仕訳帳情報クラス
	/// </summary>
	public class JournalInfo
	{
		/// <summary>
		/// 仕訳帳セルモデルリスト
		/// </summary>
		public IList<A010MainCellViewModel> CellViewModels
		{
			get;
			private set;
		}

		/// <summary>
		/// 仕訳帳IDの取得結果
		/// </summary>
		public JournalBookIdResult JournalBookIdResult
		{
			get;
			private set;
		}

		/// <summary>
		/// 抽出条件の変更メッセージ
		/// </summary>
		public string ConditionChangedMessage
		{
			get;
			private set;
		}

		public JournalInfo(JournalBookIdResult jbResult, IList<A010MainCellViewModel> cellViewModels, string conditionChangedMessage)
		{
			CellViewModels = cellViewModels;
			JournalBookIdResult = jbResult;
			ConditionChangedMessage = conditionChangedMessage;
		}
	}

	/// <summary>
	/// 仕訳帳本体取得情報
	/// </summary>
	public class JournalBodyFetchInfo
	{
		private List<Tuple<int,bool>> _RemainTargetIds;

		/// <summary>
		/// 取得件数
		/// </summary>
		public int FetchCount { get; set; }

		/// <summary>
		/// 仕訳のサマリーの入力が行末までいっている行か？
		/// </summary>
		public bool IsLastRow { get; set; }

		/// <summary>
		/// ひとつ下の仕訳帳エントリ
		/// </summary>
		public JournalBookEntry JustBelowEntry { get; set; }

		/// <summary>
		/// 残り対象ID
		/// </summary>
		public List<Tuple<int, bool>> RemainTargetIds
		{
			// Creates an empty list on first read, so callers can add to it without a null check.
			get
			{
				if (_RemainTargetIds == null)
				{
					_RemainTargetIds = new List<Tuple<int,bool>>();
				}
				return _RemainTargetIds;
			}
			set
			{
				_RemainTargetIds = value;
				// 最初は５０件とれるかチェック
				if (FetchCount == 0)
				{
					// With 120 IDs on the first assignment, FetchCount becomes 50; a later
					// assignment of 70 IDs gives min(200, 70) = 70. If the first list is empty,
					// FetchCount stays 0, so the 50 cap applies again next time.
					FetchCount = Math.Min(50,_RemainTargetIds.Count());
				}
				else
				{
					FetchCount = Math.Min(200,_RemainTargetIds.Count());
				}
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JournalBodyFetchInfo()
		{
			// Starts as true until a fetch says otherwise.
			IsLastRow = true;
		}
	}
}
