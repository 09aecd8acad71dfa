// 代役 (stand-in): PCA.CloudLib の StackLimited<T> (件数に上限のある「最近使ったもの」のスタック、XML 化できる)。
namespace System.Collections.Generic
{
	/// <summary>
	/// 上限件数までの新しい順のスタックです。Distinct なら同じ値は 1 つだけ (積み直すと先頭へ移ります)。
	/// XmlSerializer で保存できるよう、状態を公開プロパティで持ちます。
	/// </summary>
	public class StackLimited<T>
	{
		public StackLimited() { }

		public StackLimited(int limit, bool distinct)
		{
			Limit = limit;
			Distinct = distinct;
		}

		/// <summary>上限件数</summary>
		public int Limit { get; set; }

		/// <summary>同じ値を 1 つにするか</summary>
		public bool Distinct { get; set; }

		/// <summary>新しい順の要素</summary>
		public List<T> Items { get; set; } = new List<T>();

		/// <summary>
		/// 先頭に積みます。押し出された要素 (Distinct で前からあった同じ値、または上限を超えた最も古い値) を返します。無ければ既定値です。
		/// </summary>
		public T Push(T item)
		{
			T removed = default;
			int index = Distinct ? Items.IndexOf(item) : -1;
			if (index >= 0)
			{
				removed = Items[index];
				Items.RemoveAt(index);
			}
			Items.Insert(0, item);
			if (Items.Count > Limit)
			{
				removed = Items[Items.Count - 1];
				Items.RemoveRange(Limit, Items.Count - Limit);
			}
			return removed;
		}

		public void Clear() => Items.Clear();

		/// <summary>新しい順の配列</summary>
		public T[] ToArray() => Items.ToArray();
	}
}
