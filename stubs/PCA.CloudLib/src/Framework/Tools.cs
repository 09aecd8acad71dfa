// 代役 (stand-in): PCA.CloudLib / TORMETO.CloudLib の小さな道具 (バージョン比較、Stopwatches、TaskCanceller)。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCA.CloudLib
{
	/// <summary>
	/// フレームワークのバージョン ("2.1"、"3.8" など、ドット区切りの数字) の比較。
	/// </summary>
	public static class PcaBaseFrameworkVersion
	{
		/// <summary>v1 &lt; v2 なら負、等しければ 0、v1 &gt; v2 なら正。足りない桁は 0 とみなします。</summary>
		public static int Compare(string v1, string v2)
		{
			var a = Parse(v1);
			var b = Parse(v2);
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				int c = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
				if (c != 0) return c;
			}
			return 0;
		}

		static int[] Parse(string version) =>
			(version ?? string.Empty).Split('.', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s, out var n) ? n : 0).ToArray();
	}

	/// <summary>
	/// キーごとに、実行中のタスクを取り消せるように登録します。
	/// </summary>
	public static class TaskCanceller
	{
		static readonly Dictionary<string, CancellationTokenSource> s_Sources = new Dictionary<string, CancellationTokenSource>();

		/// <summary>登録します。同じキーの前の登録は取り消します。タスクが終われば登録は消えます。</summary>
		public static void Set(string key, Task task, CancellationTokenSource cancellationTokenSource)
		{
			Cancel(key);
			lock (s_Sources) s_Sources[key] = cancellationTokenSource;
			task.ContinueWith(_ =>
			{
				lock (s_Sources)
				{
					if (s_Sources.TryGetValue(key, out var current) && current == cancellationTokenSource) s_Sources.Remove(key);
				}
			});
		}

		/// <summary>キーのタスクを取り消します。</summary>
		public static void Cancel(string key)
		{
			CancellationTokenSource source;
			lock (s_Sources)
			{
				if (!s_Sources.TryGetValue(key, out source)) return;
				s_Sources.Remove(key);
			}
			source.Cancel();
		}
	}
}

namespace TORMETO.CloudLib
{
	/// <summary>
	/// TormetoBaseFrameworkVersion は PcaBaseFrameworkVersion と同じ比較です。
	/// </summary>
	public static class TormetoBaseFrameworkVersion
	{
		public static int Compare(string v1, string v2) => PCA.CloudLib.PcaBaseFrameworkVersion.Compare(v1, v2);
	}

	/// <summary>
	/// 名前付きのストップウォッチの入れ子 (処理時間の計測)。
	/// </summary>
	public class Stopwatches
	{
		readonly List<Report> m_Running = new List<Report>();

		/// <summary>1 つの計測。</summary>
		public class Report
		{
			internal readonly Stopwatch Watch = Stopwatch.StartNew();
			public string Name { get; internal set; }
			public TimeSpan Elapsed => Watch.Elapsed;
		}

		/// <summary>始めた順の計測</summary>
		public List<Report> Reports { get; } = new List<Report>();

		/// <summary>計測を始めます。</summary>
		public Stopwatches Start(string name)
		{
			var report = new Report { Name = name };
			Reports.Add(report);
			m_Running.Add(report);
			return this;
		}

		/// <summary>これまでの計測を捨てて始めます。</summary>
		public Stopwatches StartNew(string name)
		{
			StopAll();
			Reports.Clear();
			return Start(name);
		}

		/// <summary>名前の計測 (最後に始めたもの) を止めます。</summary>
		public void Stop(string name)
		{
			var report = m_Running.LastOrDefault(r => r.Name == name);
			if (report == null) return;
			report.Watch.Stop();
			m_Running.Remove(report);
		}

		/// <summary>最後に始めた計測を止めます。</summary>
		public void Pop()
		{
			if (m_Running.Count == 0) return;
			m_Running[m_Running.Count - 1].Watch.Stop();
			m_Running.RemoveAt(m_Running.Count - 1);
		}

		public void StopAll()
		{
			m_Running.ForEach(r => r.Watch.Stop());
			m_Running.Clear();
		}
	}
}
