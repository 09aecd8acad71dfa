/*
 * Keeps a pool of same-sized, same-config bitmaps and hands them out by key, so large bitmaps are
 * reused instead of created each time. A key maps to an integer slot id, and a slot id maps to a
 * bitmap. A bitmap whose slot no key points at is free for the next key that misses. GetOrNew also
 * records keys in a bounded history, and a key pushed out of it loses its slot. Recycle and
 * RecycleAll only unmap keys, while Clear and Dispose recycle the native bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using Android.Runtime;
using Java.Lang;

using Debug = System.Diagnostics.Debug;

namespace SharedUI.Droid
{
	// Bitmap は 大きくなると １枚 ５M 以上もメモリを圧迫するので CreateBitmap して使い回せるように Cacheしたい
	// 同サイズの Bitmap を Cache するので。そこで頑張る
	public class BitmapCache<TKey> : IDisposable
	{
		#region member
		/// <summary>
		/// Recent-use history of keys; a key that Push returns as dropped is unmapped in GetOrNew,
		/// so its bitmap becomes reusable.
		/// </summary>
		StackLimited<TKey> _ReferenceHistory;
		object _syncObj = new object();
		/// <summary>
		/// Slot id to bitmap. Entries stay here after their key is unmapped and are only removed by
		/// Clear.
		/// </summary>
		Dictionary<int, Bitmap> _Cache = new Dictionary<int, Bitmap>();
		/// <summary>
		/// Key to slot id. A slot is handed to a key only when no value here refers to it, so two
		/// keys never share a bitmap.
		/// </summary>
		Dictionary<TKey, int> _BitmapKeyMap = new Dictionary<TKey, int>();
		#endregion

		#region Properties
		public int Width { get; private set; }
		public int Height { get; private set; }
		public Bitmap.Config Config { get; private set; }
		public int MaxCount { get; private set; }
		#endregion

		#region Constructor
		public BitmapCache(Bitmap.Config config, int width, int height, int maxCount)
		{
			if (config == null) { throw new ArgumentNullException(nameof(config)); }
			if (width <= 0) { throw new ArgumentOutOfRangeException(nameof(width)); }
			if (height <= 0) { throw new ArgumentOutOfRangeException(nameof(height)); }
			if (maxCount <= 0) { throw new ArgumentOutOfRangeException(nameof(maxCount)); }

			Width = width;
			Height = height;
			Config = config;
			MaxCount = maxCount;

			_ReferenceHistory = new StackLimited<TKey>(maxCount - 1, true);
		}
		#endregion

		#region Public Method
		/// <summary>
		/// isCache is true only when the key already held a bitmap. When it is false, the bitmap is
		/// either new or was last used by another key, so the caller must draw it completely.
		/// </summary>
		public Bitmap GetOrNew(TKey key, out bool isCache)
		{
			lock (_syncObj)
			{
				isCache = false;

				Bitmap cache = null;
				int cacheKey = 0;
				if (_BitmapKeyMap.TryGetValue(key, out cacheKey))
				{
					_Cache.TryGetValue(cacheKey, out cache);
				}

				if (cache == null)
				{
					// Drops a mapping whose slot no longer has a bitmap, so the key is treated as
					// a fresh miss.
					_BitmapKeyMap.Remove(key);

					var cacheKeys = _Cache.Keys;
					// A slot is free when no key maps to it. The first free slot's bitmap is
					// handed over with its old pixels still in it.
					var allocateKeys = from lkey in cacheKeys where !_BitmapKeyMap.ContainsValue(lkey) select lkey;
					if (allocateKeys.Any())
					{
						cacheKey = allocateKeys.First();
						_Cache.TryGetValue(cacheKey, out cache);
					}

					if (cache == null)
					{
						// The new slot id is the smallest positive int not yet in use. For
						// example, with slots 1 and 3 present it yields 2.
						cacheKey = (from lkey in Enumerable.Range(1, int.MaxValue) where !cacheKeys.Contains(lkey) select lkey).First();

						try
						{
							cache = Bitmap.CreateBitmap(Width, Height, Config);
						}
						catch (System.Exception)
						{
							throw;
						}

						_Cache[cacheKey] = cache;
					}

					_BitmapKeyMap[key] = cacheKey;
					isCache = false;
				}
				else
				{
					isCache = true;
				}

				// 最新にする
				var removecKey = _ReferenceHistory.Push(key);
				// Unmaps the key dropped from the history, unless it is the key just requested;
				// the bitmap stays in _Cache for the next miss.
				if (!key.Equals(removecKey) && removecKey != null)
				{
					_BitmapKeyMap.Remove(removecKey);
				}

				return cache;
			}
		}

		/// <summary>
		/// Frees the key's slot for other keys. The bitmap keeps its memory and stays pooled.
		/// </summary>
		public void Recycle(TKey key)
		{
			lock (_syncObj)
			{
				_BitmapKeyMap.Remove(key);
				// 解放はしない
			}
		}

		public void RecycleAll()
		{
			lock (_syncObj)
			{
				_BitmapKeyMap.Clear();
				// 解放はしない
			}
		}

		/// <summary>
		/// Recycles every live bitmap and empties both maps and the history. It asks the Java
		/// runtime to collect only if at least one bitmap was recycled.
		/// </summary>
		public void Clear()
		{
			lock (_syncObj)
			{
				var lIndex = 0;
				foreach (var bitmap in _Cache.Values)
				{
					if (bitmap == null || bitmap.IsRecycled) { continue; }

					bitmap.Recycle();
					lIndex++;
				}
				_Cache.Clear();
				_BitmapKeyMap.Clear();
				_ReferenceHistory.Clear();

				if (lIndex > 0)
				{
					// 明示的に Gcを呼び出してみる
					Java.Lang.Runtime.GetRuntime().Gc();
				}
			}
		}

		public void Dispose()
		{
			Clear();
			_Cache = null;
		}
		#endregion
	}

	/// <summary>
	/// Two-part key variant. The parts are packed into a Tuple, whose value equality makes equal
	/// pairs find the same entry.
	/// </summary>
	public class BitmapCache<TKey1, TKey2> : BitmapCache<Tuple<TKey1, TKey2>>
	{
		#region Constructor
		public BitmapCache(Bitmap.Config config, int width, int height, int maxCount) : base(config, width, height, maxCount) { }
		#endregion

		#region Public Method
		public Bitmap GetOrNew(TKey1 key1, TKey2 key2, out bool isCache)
		{
			return GetOrNew(Tuple.Create(key1, key2), out isCache);
		}

		public void Recycle(TKey1 key1, TKey2 key2)
		{
			Recycle(Tuple.Create(key1, key2));
		}
		#endregion
	}
}
