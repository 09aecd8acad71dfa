/*
 * Backs a reference list of Kmk records that have a fixed KmkAttributeLinkNumber, have no rows in
 * Hojo, and are returned by DAKmk.SelectCanUseIdList for the current system user. Recent choices
 * are kept as Id strings in the "A020" page profile together with the last scope. GetIdList builds
 * the Id list for the current search text and scope. GetEntity serves list positions from
 * EntityCache, refilling a 200-position window through SetEntitiesCacheCore. Queries use the
 * parameterless read-only SQLite scope, not the permanent database file the expense header views
 * open.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccApp
{
	public class A020RefKmkKaribaraikinViewModel : RefViewModelBase<AccLib.Kmk, int>
	{

		const string KeyRecent = "A020_RefSuspensePaymentsKmk";
		const string KeyScope = "A020_SuspensePaymentsKmkScope";

		/// <summary>
		/// Recent Kmk Ids held as strings, in the same form they are serialized to the profile.
		/// </summary>
		System.Collections.Generic.StackLimited<string> _RecentIds = new System.Collections.Generic.StackLimited<string>(20, true);
		object _syncRoot = new object();

		public A020RefKmkKaribaraikinViewModel()
		{
		}

		public override void LoadProfile()
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				var recent = persist.GetString(KeyRecent, string.Empty);
				if (!string.IsNullOrEmpty(recent))
				{
					// A null result from deserialization keeps the default stack.
					var recentXml = TORMETO.CloudLib.Extentions.XmlDeserialize<System.Collections.Generic.StackLimited<string>>(recent);
					if (recentXml != null)
					{
						_RecentIds = recentXml;
					}
				}
				// Without a saved scope, the title of the current SearchScope is used.
				var scope = persist.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
				SetRecentScope(scope, 0);
			}
		}

		public override void SaveProfile(RefCellViewModel<AccLib.Kmk> item)
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				// The Id is stored as text, and GetIdList parses it back.
				_RecentIds.Push(item.Entity.Id.ToString());
				var recent = TORMETO.CloudLib.Extentions.XmlSerialize(_RecentIds);
				persist.SetString(KeyRecent, recent);
				persist.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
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
					// The same pattern is tried against code, kana and name.
					sb.AppendLine("AND (Code GLOB @Text OR Kana GLOB @Text OR Name GLOB @Text) ");
				}

				// Excludes every Kmk Id that appears in Hojo.
				sb.AppendLine("AND Id NOT IN (SELECT Distinct KmkId FROM Hojo)");

				sb.AppendLine("AND KmkAttributeLinkNumber = @LinkNumber");
				// Bound as @LinkNumber in both scopes.
				var linkNumber = 11150090;
				var userId = SharedUI.PcaAppContext.Instance.Account.SystemUserId;

				List<int> ids = new List<int>();
				switch (SearchScope)
				{
					case 0: // 全件
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead())
						{
							sb.AppendLine("ORDER BY Code");

							//科目属性固定区分
							List<AccLib.KmkAttributeGroupType> ltype = new List<AccLib.KmkAttributeGroupType>();

							// An empty group list is passed in this view.
							ids = new AccLib.DAKmk().SelectCanUseIdList(scope, userId, ltype, sb.ToString(), new
							{
								Text = text,
								LinkNumber = linkNumber
							});
						}

						break;
					case 1: // 直近利用
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead())
						{
							// Entries that fail int.TryParse are dropped; e.g. recents "12" and
							// "x" give "AND Id IN (12)".
							sb.AppendFormat("AND Id IN ({0})", string.Join(", ", recentIds.Where(r => int.TryParse(r, out _))));

							//科目属性固定区分
							List<AccLib.KmkAttributeGroupType> ltype = new List<AccLib.KmkAttributeGroupType>();

							ids = new AccLib.DAKmk().SelectCanUseIdList(scope, userId, ltype, sb.ToString(), new
							{
								Text = text,
								LinkNumber = linkNumber
							});

							// The result is ordered by CompareIdByRecentsId against the stored Id
							// strings.
							ids.Sort(new CompareIdByRecentsId(recentIds));
						}
						break;
					default:
						throw new System.ArgumentOutOfRangeException(nameof(searchScope));
				}

				return ids.ToList();
			}
			catch (System.Exception)
			{
				throw;
			}
		}


		/// <summary>
		/// Returns null outside IdList and the cached entry on a hit. Otherwise it reloads the
		/// window around the position.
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
				// The window is position-100 to position+99 clipped to IdList; e.g. position 5
				// with 20 Ids gives 0 to 19. Cached records carry over and the rest go into one
				// query. The requested id is uncached and inside the window, so ids holds at least
				// that id.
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
					// EntityCache is replaced by the window, so records outside it are discarded.
					EntityCache = cache;
				}

				// Null if the query did not return the requested Id.
				return cache.ContainsKey(id) ? cache[id] : null;

			}
			catch (System.Exception)
			{
				throw;
			}
		}
		public override string Title => "仮払金科目";

		#endregion

		#region プライベートメソッド
		/// <summary>
		/// DAKmk.Select receives the current system user Id and the extra condition. Each result
		/// overwrites any entry with the same Id.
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
