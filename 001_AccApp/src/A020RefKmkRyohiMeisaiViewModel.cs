/*
 * Backs a reference list of Kmk records that have no rows in Hojo and that
 * DAKmk.SelectCanUseIdList returns for the current user and two fixed group types. One class
 * serves four expense body types: the constructor argument picks the title and the profile keys.
 * Recent Id strings and the last scope persist in the "A020" page profile under those keys, so
 * each body type has its own history. GetIdList yields Ids for the current search and scope.
 * GetEntity serves positions from EntityCache, refilled in 200-position windows by
 * SetEntitiesCacheCore.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccApp
{
	public class A020RefKmkRyohiMeisaiViewModel : RefViewModelBase<AccLib.Kmk, int>
	{
		/// <summary>
		/// Set by the constructor to one of the four KeyRecent constants.
		/// </summary>
		string _KeyRecent;
		string _KeyScope = string.Empty;
		string _Title = string.Empty;

		const string KeyRecent_TransportationCost = "A020_RefTransportationCostKmk";
		const string KeyRecent_LodgingCost = "A020_RefLodgingCostKmk";
		const string KeyRecent_DailyAllowance = "A020_RefDailyAllowanceKmk";
		const string KeyRecent_IncidentalCost = "A020_RefIncidentalCostKmk";

		const string KeyScope_TransportationCost = "A020_TransportationCostKmkScope";
		const string KeyScope_LodgingCost = "A020_LodgingCostKmkScope";
		const string KeyScope_DailyAllowance = "A020_DailyAllowanceKmkScope";
		const string KeyScope_IncidentalCost = "A020_IncidentalCostKmkScope";

		/// <summary>
		/// Recent Kmk Ids stored as strings, replaced by LoadProfile when a saved stack
		/// deserializes.
		/// </summary>
		System.Collections.Generic.StackLimited<string> _RecentIds = new System.Collections.Generic.StackLimited<string>(20, true);
		object _syncRoot = new object();

		public A020RefKmkRyohiMeisaiViewModel(string expenseReportBodyType)
		{
			// Only these four strings are accepted. Any other value throws, so a constructed
			// instance always has its title and both keys set.
			switch (expenseReportBodyType)
			{
				case "TransportationCost":
					_Title = "交通費科目";
					_KeyRecent = KeyRecent_TransportationCost;
					_KeyScope = KeyScope_TransportationCost;
					break;
				case "LodgingCost":
					_Title = "宿泊費科目";
					_KeyRecent = KeyRecent_LodgingCost;
					_KeyScope = KeyScope_LodgingCost;
					break;
				case "DailyAllowance":
					_Title = "日当科目";
					_KeyRecent = KeyRecent_DailyAllowance;
					_KeyScope = KeyScope_DailyAllowance;
					break;
				case "IncidentalCost":
					_Title = "雑費科目";
					_KeyRecent = KeyRecent_IncidentalCost;
					_KeyScope = KeyScope_IncidentalCost;
					break;
				default:
					// The exception message is the parameter name.
					throw new System.Exception(nameof(expenseReportBodyType));
			}
		}

		public override void LoadProfile()
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				var recent = persist.GetString(_KeyRecent, string.Empty);
				if (!string.IsNullOrEmpty(recent))
				{
					var recentXml = TORMETO.CloudLib.Extentions.XmlDeserialize<System.Collections.Generic.StackLimited<string>>(recent);
					if (recentXml != null)
					{
						_RecentIds = recentXml;
					}
				}

				// Falls back to the current scope's title when this body type has no saved scope.
				var scope = persist.GetString(_KeyScope, ScopeButtonTitles[SearchScope]);
				SetRecentScope(scope, 0);
			}
		}

		public override void SaveProfile(RefCellViewModel<AccLib.Kmk> item)
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				// The Id goes onto the stack as text under this body type's key.
				_RecentIds.Push(item.Entity.Id.ToString());
				var recent = TORMETO.CloudLib.Extentions.XmlSerialize(_RecentIds);
				persist.SetString(_KeyRecent, recent);
				persist.SetString(_KeyScope, ScopeButtonTitles[SearchScope]);
			}
		}

		#region プロパティ

		public override SharedUI.RefCellViewModel<AccLib.Kmk> CreateCellViewModel(int index)
		{
			return new KmkRefCellViewModel(index, this);
		}


		public override System.Collections.Generic.List<int> GetIdList(int searchScope, string searchString)
		{
			if (_RecentIds == null)
			{
				throw new System.ArgumentNullException("recentIds");
			}

			var recentIds = _RecentIds.ToArray();

			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				var text = !string.IsNullOrEmpty(SearchString) ? TORMETO.CloudLib.QueryHelper.SqliteGlobString(SearchString) : string.Empty;

				if (!string.IsNullOrEmpty(text))
				{
					// Searches code, kana and name with the same pattern.
					sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
				}

				// Kmk Ids that appear in Hojo are left out.
				sb.AppendLine("AND Id NOT IN (SELECT Distinct KmkId FROM Hojo)");

				var userId = SharedUI.PcaAppContext.Instance.Account.SystemUserId;
				//科目区分
				List<AccLib.KmkAttributeGroupType> nssgrp = new List<AccLib.KmkAttributeGroupType>();
				// These two group types are passed to SelectCanUseIdList in both scopes. Unlike
				// the other Kmk view, there is no link number condition.
				nssgrp.Add(AccLib.KmkAttributeGroupType.Kinkyu);
				nssgrp.Add(AccLib.KmkAttributeGroupType.DebtAccount);

				List<int> ids = new List<int>();
				switch (SearchScope)
				{
					case 0: // 全件
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead())
						{
							sb.AppendLine("ORDER BY Code");

							ids = new AccLib.DAKmk().SelectCanUseIdList(scope, userId, nssgrp, sb.ToString(), new
							{
								Text = text
							});
						}
						break;
					case 1: // 直近利用
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead())
						{
							// Non-numeric recent entries are skipped; e.g. "7", "a", "9" give "AND
							// Id IN (7, 9)".
							sb.AppendFormat("AND Id IN ({0})", string.Join(", ", recentIds.Where(r => int.TryParse(r, out _))));

							ids = new AccLib.DAKmk().SelectCanUseIdList(scope, userId, nssgrp, sb.ToString(), new
							{
								Text = text
							});

							// Orders the result by CompareIdByRecentsId against the recent Id
							// strings.
							ids.Sort(new CompareIdByRecentsId(recentIds));
						}
						break;
					default:
						throw new System.ArgumentOutOfRangeException(nameof(searchScope));
				}

				return ids.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Null for positions outside IdList and the cached record on a hit. A miss reloads the
		/// surrounding window.
		/// </summary>
		public override object GetEntity(int indexPath)
		{
			var position = indexPath;
			//見つからなければnull
			if ((position < 0) || (IdList.Count <= position)) { return null; }

			//キャッシュにあれば返す
			var id = IdList[position];
			if (EntityCache.ContainsKey(id)) { return EntityCache[id]; }

			//キャッシュに無かった場合
			//index(position)の前後100個の情報を取得してキャッシュする
			try
			{
				//位置から有効なインデックスのリスト取得 idではID配列の位置
				var idxArray = Enumerable.Range(position - 100, 200)
					 .Where(r => (0 <= r) && (r < IdList.Count))
					 .Select(r => IdList[r])
					 .ToArray();

				//キャッシュにあるidと無いidを取得
				var ids = new List<int>();
				// Covers positions position-100 to position+99 within IdList; e.g. position 0 with
				// 300 Ids gives 0 to 99. Cached records carry over and the rest are loaded in one
				// query. The missed id is always in that query.
				var cache = new Dictionary<int, AccLib.Kmk>();
				foreach (var idx in idxArray)
				{
					if (EntityCache.ContainsKey(idx)) { cache[idx] = EntityCache[idx]; } else { ids.Add(idx); }
				}

				//無い分のキャッシュを取得
				var where = string.Format("AND Id in ({0});", string.Join(", ", ids));

				//キャッシュへセット
				SetEntitiesCacheCore(cache, where);

				//↑のキャッシュを参照に渡すとスレッドの問題が発生するのでセットする処理とディクショナリに代入する処理が入り混じらないように排他制御
				lock (_syncRoot)
				{
					// The new dictionary becomes EntityCache, dropping records outside the window.
					EntityCache = cache;
				}

				// Null if the requested Id was not returned.
				return cache.ContainsKey(id) ? cache[id] : null;
			}
			catch (Exception)
			{
				throw;
			}
		}



		/// <summary>
		/// Fixed by the constructor for the chosen body type.
		/// </summary>
		public override string Title => _Title;

		#endregion

		#region プライベートメソッド
		/// <summary>
		/// Loads the records matching query for the current system user and stores each under its
		/// Id, overwriting existing entries.
		/// </summary>
		public override void SetEntitiesCacheCore(System.Collections.Generic.Dictionary<int, AccLib.Kmk> cache, string query)
		{
			using (var scope = PCA.CloudLib.SqliteScope.NewForRead())
			{
				var kmkList = new AccLib.DAKmk().Select(scope, SharedUI.PcaAppContext.Instance.Account.SystemUserId, query);

				foreach (var item in kmkList)
				{
					cache[item.Id] = item;
				}
			}
		}
		#endregion

	}
}
