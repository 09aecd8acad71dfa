/*
 * Base view model for a searchable reference list whose rows are loaded lazily. Changes to scope
 * or search text are throttled, then trigger a background fetch of the matching ids. Those ids
 * fill IdList, and one cell view model is built per index, with Items filled on the main thread:
 * the first 30 at once, the rest afterwards. Derived classes supply the ids, the cells and the
 * entity loading, which GetEntity drives through a 200-id window around the requested index.
 * Picking a row raises ItemSelected, saves the profile and closes the dialog.
 */
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.Threading;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SharedUI
{
	public abstract class RefViewModelBase<T, U> : ViewModelBase, IRefViewModel, IRefLoadProfile
		where T : class, new()
	{
		IDisposable _ObserverUpdateSource;
		object _UpdateDataSourceSync = new object();
		bool _IsProfileLoaded;
		Command _CloseCommand;
		bool _IsNavigating;
		SmartObservableCollection<RefCellViewModel<T>> _Items;
		string[] _ScopeButtonTitles;
		bool _IsBusyReload;
		ObservableCollection<SegmentInfo> _SegmentInfos;
		double _RowHeight = CommonRefCell.RowHeight;
		int _SearchScope;
		public event EventHandler<RefItemSelectedEventArgs<T>> ItemSelected;
		DataTemplate _CellTemplate;
		string _SearchString = String.Empty;
		bool m_IsSearchEnabled = true;
		SmartObservableCollection<U> _IdList;
		RefCellViewModel<T> _SelectedItem;
		Dictionary<U, T> _EntityCache;

		public RefViewModelBase()
		{
			_CloseCommand = new Command(ExecuteClose, CanExecuteClose);

			// Because && binds tighter than ||, SearchScope changes count only after
			// OnProfileLoaded has run, while SearchString changes always count. Bursts within 300
			// ms collapse into one reload that uses the current property values.
			this.PropertyChangedAsObservable().Where(e => _IsProfileLoaded && e.PropertyName == nameof(this.SearchScope) || e.PropertyName == nameof(this.SearchString)).Throttle(TimeSpan.FromMilliseconds(300))
				.Subscribe(_ => UpdateDataSource(SearchScope, SearchString));
		}

		public virtual void LoadProfile()
		{
		}

		void IRefLoadProfile.OnProfileLoaded()
		{
			_IsProfileLoaded = true;
		}

		public Command CloseCommand
		{
			get { return _CloseCommand; }
		}
		async void ExecuteClose()
		{
			if (IsNavigating)
				return;

			try
			{
				// Setting this disables CloseCommand through ChangeCanExecute, so repeated taps
				// cannot pop twice; the finally block clears it again, including on the early
				// return when View is not a DialogContentView.
				IsNavigating = true;

				if (!(View is DialogContentView view))
					return;

				await view.PopAsync();
			}
			catch (PcaException e)
			{
				ShowErrorMessage(e);
			}
			finally
			{
				IsNavigating = false;
			}
		}

		bool CanExecuteClose()
		{
			return !IsNavigating;
		}
		public virtual void SaveProfile(RefCellViewModel<T> item)
		{
		}

		public void Initialize()
		{
			// Runs the first load directly, without waiting for the throttled property-change
			// pipeline.
			UpdateDataSource(SearchScope, SearchString);
		}

		public void SetRecentScope(string recentScopeTitle, int defaultIndex = 0)
		{
			if (String.IsNullOrEmpty(recentScopeTitle))
			{
				SearchScope = defaultIndex;
				return;
			}

			// With the default two titles, a recent title equal to the second one gives
			// SearchScope 1; an unknown or empty title falls back to defaultIndex.
			var index = ScopeButtonTitles.ToList().FindIndex((t) => t == recentScopeTitle);

			if (index < 0)
			{
				SearchScope = defaultIndex;
				return;
			}
			else
			{
				SearchScope = index;
				return;
			}
		}

		void UpdateDataSource(int searchScope, string searchString)
		{
			try
			{
				IsBusyReload = true;

				// Disposing the previous subscription cancels the token passed by StartAsync, so
				// an older search that is still running throws at its next token check instead of
				// overwriting the newer results.
				if (_ObserverUpdateSource != null)
				{
					_ObserverUpdateSource.Dispose();
					_ObserverUpdateSource = null;
				}

				_ObserverUpdateSource = Observable.Select(GetIdListAsyncAsObservable(searchScope, searchString), idList =>
															  {
																  // IdList is bound to the UI, so it is replaced on
																  // the main thread; cell creation itself runs on the
																  // background thread, one cell per index.
																  Device.BeginInvokeOnMainThread(() => { IdList.ClearAddRange(idList); });
																  return Enumerable.Range(0, idList.Count).Select(i => CreateCellViewModel(i)).ToList();
															  })
															  .Select(items =>
															  {
																  Device.BeginInvokeOnMainThread(() =>
																  {
																	  // Only the first 30 cells are shown at once, and the
																	  // busy flag clears right after them; the remaining
																	  // cells are returned for the later batch.
																	  Items.ClearAddRange(items.Take(30));
																	  IsBusyReload = false;
																  });
																  return items.Skip(30);
															  })
															  .Buffer(200)
															  .Subscribe(buf => buf.ToList().ForEach(item => Device.BeginInvokeOnMainThread(() => Items.AddRange(item))));
			}
			catch (Exception)
			{
				throw;
			}
		}

		IObservable<List<U>> GetIdListAsyncAsObservable(int searchScope, string searchString)
		{
			return Observable.StartAsync(token => GetIdListAsync(token, searchScope, searchString));
		}

		Task<List<U>> GetIdListAsync(CancellationToken token, int searchScope, string searchString)
		{
			return Task.Run(() =>
			{
				// The lock runs subclass GetIdList calls one at a time. The token is checked
				// before and after the query, so a search superseded while waiting or running is
				// dropped.
				lock (_UpdateDataSourceSync)
				{
					token.ThrowIfCancellationRequested();
					var result = GetIdList(searchScope, searchString).ToList();
					token.ThrowIfCancellationRequested();
					return result;
				}
			});
		}

		public abstract RefCellViewModel<T> CreateCellViewModel(int index);

		public bool IsNavigating
		{
			get { return _IsNavigating; }
			set
			{
				if (_IsNavigating == value)
					return;

				_IsNavigating = value;
				CloseCommand.ChangeCanExecute();
			}
		}

		public SmartObservableCollection<RefCellViewModel<T>> Items
		{
			get
			{
				if (_Items == null)
					_Items = new SmartObservableCollection<RefCellViewModel<T>>();
				return _Items;
			}
		}

		public virtual string[] ScopeButtonTitles
		{
			get
			{
				if (_ScopeButtonTitles == null)
					_ScopeButtonTitles = new string[] { "すべて", "最近の履歴" };
				return _ScopeButtonTitles;
			}
		}

		public virtual bool ScopeButtonVisible => true;

		public double RowHeight
		{
			get
			{
				return _RowHeight;
			}
			set
			{
				if (_RowHeight == value)
					return;
				_RowHeight = value;
				OnPropertyChanged(nameof(RowHeight));
			}
		}
		public bool IsBusyReload
		{
			get { return _IsBusyReload; }
			set
			{
				if (_IsBusyReload == value)
					return;
				_IsBusyReload = value;
				OnPropertyChanged(nameof(IsBusyReload));
			}
		}

		public ObservableCollection<SegmentInfo> SegmentInfos
		{
			get
			{
				if (_SegmentInfos == null)
				{
					// Built once from ScopeButtonTitles, one equal-width star column per title;
					// later title changes are not picked up.
					var items = new List<SegmentInfo>();
					foreach (var title in ScopeButtonTitles)
					{
						items.Add(new SegmentInfo
						{
							BindingContext = this,
							Text = title,
							Width = new GridLength(1, GridUnitType.Star)
						});
					}
					_SegmentInfos = new ObservableCollection<SegmentInfo>(items);
				}
				return _SegmentInfos;
			}
		}

		public int SearchScope
		{
			get { return _SearchScope; }
			set
			{
				if (_SearchScope != value)
				{
					_SearchScope = value;
					// Items is cleared before OnSearchScopeChanged and the notification run, so
					// stale rows from the old scope are not shown while the throttled reload is
					// pending.
					Items.Clear();
					OnSearchScopeChanged(value);
					OnPropertyChanged(nameof(SearchScope));
				}
			}
		}

		public virtual void OnSearchScopeChanged(int index)
		{
		}
		public virtual DataTemplate CellTemplate
		{
			get
			{
				if (_CellTemplate == null)
					_CellTemplate = new DataTemplate(typeof(CommonRefCell));
				return _CellTemplate;
			}
			set
			{
				if (_CellTemplate == value)
					return;
				_CellTemplate = value;
				OnPropertyChanged(nameof(CellTemplate));
			}
		}

		public string SearchString
		{
			get { return _SearchString; }
			set
			{
				if (_SearchString != value)
				{
					_SearchString = value;
					OnPropertyChanged(nameof(SearchString));
				}
			}
		}

		public void ShowErrorMessage(Exception ex)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (!(View is Page page))
					return;
				page.DisplayAlertExt(string.Empty, ex.Message, "OK");
			});
		}


		public bool IsSearchEnabled
		{
			get { return m_IsSearchEnabled; }
			set
			{
				if (m_IsSearchEnabled != value)
				{
					m_IsSearchEnabled = value;
					OnPropertyChanged(nameof(IsSearchEnabled));
				}
			}
		}
		public SmartObservableCollection<U> IdList
		{
			get
			{
				if (_IdList == null)
					_IdList = new SmartObservableCollection<U>();
				return _IdList;
			}
		}

		public RefCellViewModel<T> SelectedItem
		{
			get { return _SelectedItem; }
			set
			{
				_SelectedItem = value;
				OnPropertyChanged(nameof(SelectedItem));

				// A non-null selection is reset to null right away, which re-enters this setter
				// with null and stops there, so the list keeps no selection; the picked value is
				// then handled.
				if (SelectedItem != null)
				{
					SelectedItem = null;
					OnSelectedItem(value);
				}
			}
		}

		public virtual void OnSelectedItem(RefCellViewModel<T> item)
		{
			// The profile is saved only when a handler is attached, but the dialog closes in every
			// case.
			if (ItemSelected != null)
			{
				ItemSelected(this, new RefItemSelectedEventArgs<T>(item.Entity));
				this.SaveProfile(item);
			}
			CloseCommand.Execute(null);
		}

		public Dictionary<U, T> EntityCache
		{
			get
			{
				if (_EntityCache == null)
					_EntityCache = new Dictionary<U, T>();
				return _EntityCache;
			}
			protected set => _EntityCache = value;
		}

		public virtual object GetEntity(int indexPath)
		{
			int index = indexPath;
			// An index outside IdList yields null rather than an exception.
			if (index < 0 || IdList.Count <= index)
				return null;

			var id = IdList[index];

			if (EntityCache.ContainsKey(id))
				return EntityCache[id];
			else
			{
				try
				{
					// Takes up to 200 ids from index-100 to index+99, clipped to the list; for
					// index 5 in a 50-id list that is indices 0 to 49.
					var ids = Enumerable.Range(index - 100, 200).Where(r => 0 <= r && r < IdList.Count).Select(r => IdList[r]).ToArray();

					var ids_1 = new List<U>();

					var cache_1 = new Dictionary<U, T>();
					foreach (var i in ids)
					{
						// Entries already cached are carried over, and only uncached ids go into
						// the query passed to the subclass.
						if (EntityCache.ContainsKey(i))
							cache_1[i] = EntityCache[i];
						else
							ids_1.Add(i);
					}

					var query = $"AND Id in ({string.Join(", ", ids_1)});";
					SetEntitiesCacheCore(cache_1, query);

					// The cache is replaced by the window's entries, so it holds only ids near the
					// latest request rather than growing without bound.
					EntityCache = cache_1;

					// If the subclass did not load the requested id, null is returned.
					if (cache_1.ContainsKey(id))
						return cache_1[id];
					else
						return null;
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		public abstract List<U> GetIdList(int searchScope, string searchString);

		public abstract string Title { get; }

		public abstract void SetEntitiesCacheCore(Dictionary<U, T> cache, string query);
	}
}
