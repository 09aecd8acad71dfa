// 代役 (stand-in): PCA.CloudLib のレコード集合。サーブレットが返すページ (JSON) を読みます。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace PCA.CloudLib
{
	/// <summary>
	/// 1 つの結果セット。ページの書式:
	/// {"f":[["列名","型"],…],"r":[[値,…],…],"e":最後のページか}。"f" は結果セットの最初のページだけに付きます。
	/// 型は .NET の型名 (Int32、Decimal、String、DateTime、…) です。デモ用のファイルも同じ書式です。
	/// </summary>
	internal class ResultSet
	{
		public ResultSet(string[][] fields, List<object[]> rows)
		{
			this.Fields = fields;
			this.Rows = rows;
		}

		public string[][] Fields { get; }

		public List<object[]> Rows { get; }

		public string Page(int start, int count)
		{
			var page = new Dictionary<string, object>();
			if (start == 0)
			{
				page["f"] = this.Fields;
			}
			page["r"] = this.Rows.Skip(start).Take(count);
			page["e"] = count >= this.Rows.Count - start;
			return JsonSerializer.Serialize(page);
		}

		/// <summary>デモ用ファイルのように、全行を 1 ページに持つテキストを読みます。</summary>
		public static ResultSet Parse(string text)
		{
			string[][] fields = null;
			var rows = new List<object[]>();
			Read(text, ref fields, rows);
			return new ResultSet(fields, rows);
		}

		/// <summary>ページを読み、行を rows に加えます。最後のページなら true を返します。</summary>
		public static bool Read(string text, ref string[][] fields, List<object[]> rows)
		{
			using (var doc = JsonDocument.Parse(text))
			{
				var root = doc.RootElement;
				if (root.TryGetProperty("f", out var f))
				{
					fields = f.EnumerateArray().Select(p => p.EnumerateArray().Select(x => x.GetString()).ToArray()).ToArray();
				}
				var types = fields.Select(p => Type.GetType("System." + p[1]) ?? typeof(string)).ToArray();
				foreach (var row in root.GetProperty("r").EnumerateArray())
				{
					rows.Add(row.EnumerateArray().Select((v, i) => Decode(v, types[i])).ToArray());
				}
				return !root.TryGetProperty("e", out var e) || e.GetBoolean();
			}
		}

		private static object Decode(JsonElement v, Type type)
		{
			switch (v.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.String:
					return Convert.ChangeType(v.GetString(), type, CultureInfo.InvariantCulture);
				default:
					return Convert.ChangeType(v.GetRawText(), type, CultureInfo.InvariantCulture);
			}
		}
	}

	/// <summary>
	/// Fetch で受け取ったページを読んだレコードの集合。
	/// </summary>
	public class RecordCollection : IEnumerable<Record>
	{
		private readonly List<object[]> m_Rows = new List<object[]>();

		private string[][] m_Fields;

		private Dictionary<string, int> m_Index;

		/// <summary>最後のページまで読んだかどうか。</summary>
		public bool EndOfFetch { get; private set; }

		public int Count
		{
			get { return this.m_Rows.Count; }
		}

		public Record this[int index]
		{
			get { return new Record(this.m_Index, this.m_Rows[index]); }
		}

		/// <summary>列の情報を持つ最初のページを読みます。</summary>
		public static RecordCollection Parse(string responseText)
		{
			var collection = new RecordCollection();
			collection.Add(responseText);
			return collection;
		}

		/// <summary>列の情報だけを写した空の集合を返します (次のページを Add するため)。</summary>
		public RecordCollection CloneFieldInfo()
		{
			return new RecordCollection { m_Fields = this.m_Fields, m_Index = this.m_Index };
		}

		/// <summary>次のページの行を加えます。</summary>
		public void Add(string responseText)
		{
			this.EndOfFetch = ResultSet.Read(responseText, ref this.m_Fields, this.m_Rows);
			if (this.m_Index == null)
			{
				// 列名は大文字小文字を区別しない (PostgreSQL は小文字で返す)。同じ名前が続くときは先の列。
				this.m_Index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < this.m_Fields.Length; i++)
				{
					this.m_Index.TryAdd(this.m_Fields[i][0], i);
				}
			}
		}

		public IEnumerator<Record> GetEnumerator()
		{
			return Enumerable.Range(0, this.Count).Select(i => this[i]).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	/// <summary>
	/// 1 行。値は dynamic で返り、数値は列挙型・int・decimal などへ代入もキャストもできます。NULL は null です。
	/// </summary>
	public class Record
	{
		private readonly Dictionary<string, int> m_Index;

		private readonly object[] m_Values;

		internal Record(Dictionary<string, int> index, object[] values)
		{
			this.m_Index = index;
			this.m_Values = values;
		}

		/// <summary>列の値。列がなければ例外です。</summary>
		public dynamic this[string name]
		{
			get { return Wrap(this.m_Values[this.IndexOf(name)]); }
		}

		/// <summary>列の値。NULL なら defaultValue です。</summary>
		public dynamic this[string name, object defaultValue]
		{
			get { return this[name, defaultValue, false]; }
		}

		/// <summary>列の値。NULL のとき、または ignoreMissingField で列がないときは defaultValue です。</summary>
		public dynamic this[string name, object defaultValue, bool ignoreMissingField]
		{
			get
			{
				if (ignoreMissingField && !this.m_Index.ContainsKey(name))
				{
					return defaultValue;
				}
				return Wrap(this.m_Values[this.IndexOf(name)]) ?? defaultValue;
			}
		}

		private int IndexOf(string name)
		{
			if (!this.m_Index.TryGetValue(name, out var i))
			{
				throw new PcaException(string.Format("列 {0} が結果セットにありません。", name));
			}
			return i;
		}

		private static object Wrap(object value)
		{
			return value == null || value is string || value is DateTime || value is bool ? value : new DbNumber((IConvertible)value);
		}

		/// <summary>
		/// 数値の列の値。dynamic で代入・キャストされると、その型 (列挙型も) に変わります。
		/// </summary>
		private sealed class DbNumber : DynamicObject, IConvertible
		{
			private readonly IConvertible v;

			public DbNumber(IConvertible value)
			{
				this.v = value;
			}

			public override bool TryConvert(ConvertBinder binder, out object result)
			{
				var type = Nullable.GetUnderlyingType(binder.Type) ?? binder.Type;
				result = type.IsEnum ? Enum.ToObject(type, this.v.ToInt64(CultureInfo.InvariantCulture)) : this.v.ToType(type, CultureInfo.InvariantCulture);
				return true;
			}

			public override string ToString() => this.v.ToString(CultureInfo.InvariantCulture);

			public TypeCode GetTypeCode() => this.v.GetTypeCode();
			public bool ToBoolean(IFormatProvider p) => this.v.ToBoolean(p);
			public byte ToByte(IFormatProvider p) => this.v.ToByte(p);
			public char ToChar(IFormatProvider p) => this.v.ToChar(p);
			public DateTime ToDateTime(IFormatProvider p) => this.v.ToDateTime(p);
			public decimal ToDecimal(IFormatProvider p) => this.v.ToDecimal(p);
			public double ToDouble(IFormatProvider p) => this.v.ToDouble(p);
			public short ToInt16(IFormatProvider p) => this.v.ToInt16(p);
			public int ToInt32(IFormatProvider p) => this.v.ToInt32(p);
			public long ToInt64(IFormatProvider p) => this.v.ToInt64(p);
			public sbyte ToSByte(IFormatProvider p) => this.v.ToSByte(p);
			public float ToSingle(IFormatProvider p) => this.v.ToSingle(p);
			public string ToString(IFormatProvider p) => this.v.ToString(p);
			public object ToType(Type t, IFormatProvider p) => this.v.ToType(t, p);
			public ushort ToUInt16(IFormatProvider p) => this.v.ToUInt16(p);
			public uint ToUInt32(IFormatProvider p) => this.v.ToUInt32(p);
			public ulong ToUInt64(IFormatProvider p) => this.v.ToUInt64(p);
		}
	}
}
