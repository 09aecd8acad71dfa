/*
 * Backs a reference list of distinct BusinessTo values taken from expense report headers, so the
 * user can browse all of them or only recently chosen ones. LoadProfile restores the recent-value
 * stack and the last scope from the "A020" page profile, and SaveProfile pushes the chosen row's
 * value and writes both back. GetIdList turns the current search text and scope into a list of
 * header Ids. GetEntity resolves a list position to a header through EntityCache, refilling it in
 * windows via SetEntitiesCacheCore. Every query opens its own read scope on the permanent SQLite
 * database.
 */
using SharedUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccApp
{
	public class A020RefBusinessToViewModel : RefViewModelBase<AccLib.ExpenseReportHeader, int>
	{
		/// <summary>
		/// These profile keys differ from those of the other A020 reference views, so each view
		/// keeps its own history and scope.
		/// </summary>
		const string KeyRecent = "A020_Youmuchi";
		const string KeyScope = "A020_YoumuchiScope";

		/// <summary>
		/// Recently chosen BusinessTo strings. LoadProfile may replace the whole instance, and
		/// GetIdList reads it only through ToArray.
		/// </summary>
		System.Collections.Generic.StackLimited<string> _Recents = new System.Collections.Generic.StackLimited<string>(20, true);
		/// <summary>
		/// Guards only the swap of EntityCache in GetEntity.
		/// </summary>
		object _syncRoot = new object();

		public A020RefBusinessToViewModel() { }

		public override void LoadProfile()
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				var recent = persist.GetString(KeyRecent, string.Empty);
				// An empty stored value, or a deserialization that returns null, leaves the
				// freshly constructed stack in place.
				if (!string.IsNullOrEmpty(recent))
				{
					var recentXml = TORMETO.CloudLib.Extentions.XmlDeserialize<System.Collections.Generic.StackLimited<string>>(recent);
					if (recentXml != null)
					{
						_Recents = recentXml;
					}
				}
				// The fallback is the title of the current SearchScope, so a missing key keeps the
				// current scope.
				var scope = persist.GetString(KeyScope, ScopeButtonTitles[SearchScope]);
				SetRecentScope(scope, 0);
			}
		}

		public override void SaveProfile(RefCellViewModel<AccLib.ExpenseReportHeader> item)
		{
			using (var persist = SharedUI.PcaAppContext.Instance.OpenProfile("A020", SharedUI.ProfileUnit.Page))
			{
				// The text is pushed, not the Id, because GetIdList matches recent entries by
				// BusinessTo value.
				_Recents.Push(item.Entity.BusinessTo);
				var recent = TORMETO.CloudLib.Extentions.XmlSerialize(_Recents);
				persist.SetString(KeyRecent, recent);
				persist.SetString(KeyScope, ScopeButtonTitles[SearchScope]);
			}
		}

		#region プロパティ
		public override SharedUI.RefCellViewModel<AccLib.ExpenseReportHeader> CreateCellViewModel(int index)
		{
			return new RefBusinessToCellViewModel(index, this);
		}


		public override System.Collections.Generic.List<int> GetIdList(int searchScope, string searchString)
		{
			if (_Recents == null)
			{
				throw new System.ArgumentNullException("recents");
			}

			var recents = _Recents.ToArray();

			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// The glob pattern is bound as @Text. Without search text the GLOB clause is left
				// out.
				var text = !string.IsNullOrEmpty(SearchString) ? TORMETO.CloudLib.QueryHelper.SqliteGlobString(SearchString) : string.Empty;

				if (!string.IsNullOrEmpty(text))
				{
					sb.AppendLine("AND (BusinessTo GLOB @Text) ");
				}

				var ids = new List<int>();

				switch (SearchScope)
				{
					case 0: // 全件
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
						{
							// Blank values are excluded only in the full list.
							sb.AppendLine("AND BusinessTo <> ''");
							sb.AppendLine("ORDER BY BusinessTo");

							ids = new AccLib.DAExpenseReport().SelectDistinctBusinessToId(scope, sb.ToString(), new
							{
								Text = text
							});
						}
						break;
					case 1: // 直近利用
						using (var scope = PCA.CloudLib.SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
						{
							List<string> valuesIn = new List<string>();
							foreach (var p in recents)
							{
								// Single quotes are doubled so each value fits inside a SQL string
								// literal, e.g. a'b becomes 'a''b'.
								var d = p.Replace("'", "''");
								valuesIn.Add(d);
							}

							sb.AppendFormat("AND BusinessTo IN ({0})", string.Join(", ", valuesIn.Select(s => "'" + s + "'")));

							// Uses the same search filter as the full list, but restricted to the
							// recent values and unordered. The Ids it returns drive a second
							// lookup by Id.
							var idList = new AccLib.DAExpenseReport().SelectDistinctBusinessToId(scope, sb.ToString(), new
							{
								Text = text
							});

							//byIdで対応不可だったので、byDataにして対応
							var wks = string.Format("AND Id IN({0})", string.Join(", ", idList));

							// Loads the full headers for those Ids so each Id can be paired with
							// its BusinessTo text.
							var headers = new AccLib.DAExpenseReport().SelectHeader(scope, wks);

							//Idで調整
							List<string> recentValue = new List<string>();
							headers.ForEach(e =>
							{
								recentValue.Add(e.BusinessTo);
							});

							// Orders the values by their place in the recents array, as
							// A020CompareStringByRecents defines it.
							recentValue.Sort(new A020CompareStringByRecents(recents));

							foreach (var s in recentValue)
							{
								// Find returns the first header carrying the value, so each sorted
								// value contributes that header's Id.
								var tmp = headers.Find(e => e.BusinessTo == s);

								if (tmp != null)
								{
									ids.Add(tmp.Id);
								}
							}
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
		/// Returns null when the position is outside IdList and the cached header on a hit.
		/// Otherwise it rebuilds the cache around the position.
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
				// Range(position - 100, 200) covers positions position-100 to position+99, clipped
				// to IdList; e.g. position 30 with 50 Ids gives positions 0 to 49. Cached headers
				// in that window carry over and the rest go into one query. ids is never empty,
				// because the requested id lies in the window and was not cached.
				var cache = new Dictionary<int, AccLib.ExpenseReportHeader>();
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
					// The window dictionary replaces EntityCache, so headers outside the window
					// are dropped.
					EntityCache = cache;
				}

				// Null if the query returned no header for the requested Id.
				return cache.ContainsKey(id) ? cache[id] : null;
			}
			catch (System.Exception)
			{
				throw;
			}
		}

		public override string Title => "用務地";

		#endregion

		#region プライベートメソッド
		/// <summary>
		/// query is added as an extra condition to the header select. Each result is stored under
		/// its Id, overwriting any entry already in cache.
		/// </summary>
		public override void SetEntitiesCacheCore(System.Collections.Generic.Dictionary<int, AccLib.ExpenseReportHeader> cache, string query)
		{
			using (var scope = PCA.CloudLib.SqliteScope.NewForRead(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
			{
				var list = new AccLib.DAExpenseReport().SelectHeader(scope, query);
				foreach (var item in list)
				{
					cache[item.Id] = item;
				}
			}
		}
		#endregion

	}
}
