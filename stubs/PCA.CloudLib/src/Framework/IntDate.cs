// 代役 (stand-in): PCA.CloudLib の IntDate (yyyymmdd の int で持つ日付) と KoyomiMode / IntDateDisplayStyle。
using System;
using System.Globalization;

namespace PCA.CloudLib
{
	/// <summary>
	/// 暦モード (Comp.KoyomiMode、サーバーとローカル DB には int で入る)。
	/// </summary>
	public enum KoyomiMode
	{
		/// <summary>西暦</summary>
		Western = 0,
		/// <summary>和暦 (元号年)</summary>
		Year = 1,
	}

	/// <summary>
	/// 日付の表示形式。
	/// </summary>
	public enum IntDateDisplayStyle
	{
		/// <summary>年月日</summary>
		YMd,
	}

	/// <summary>
	/// yyyymmdd 形式の int で持つ日付です。0 が空日付です。
	/// </summary>
	[Serializable]
	public struct IntDate : IEquatable<IntDate>, IComparable<IntDate>, IFormattable
	{
		static readonly CultureInfo s_Japanese = new CultureInfo("ja-JP");

		int m_Value;

		IntDate(int value)
		{
			m_Value = value;
		}

		/// <summary>空日付</summary>
		public static readonly IntDate Empty = new IntDate(0);

		/// <summary>扱える最小の日付 (1900/01/01)</summary>
		public static readonly IntDate MinDate = new IntDate(19000101);

		/// <summary>今日 (端末の時刻)</summary>
		public static IntDate Today => (IntDate)DateTime.Today;

		/// <summary>今日 (UTC)</summary>
		public static IntDate UtcNow => (IntDate)DateTime.UtcNow;

		public static explicit operator IntDate(int value) => new IntDate(value);

		public static implicit operator int(IntDate date) => date.m_Value;

		public static explicit operator IntDate(DateTime value) => new IntDate(value.Year * 10000 + value.Month * 100 + value.Day);

		/// <summary>空日付は DateTime.MinValue になります。</summary>
		public static explicit operator DateTime(IntDate date) =>
			date.m_Value == 0 ? DateTime.MinValue : new DateTime(date.m_Value / 10000, date.m_Value / 100 % 100, date.m_Value % 100);

		public static bool operator ==(IntDate a, IntDate b) => a.m_Value == b.m_Value;
		public static bool operator !=(IntDate a, IntDate b) => a.m_Value != b.m_Value;
		public static bool operator <(IntDate a, IntDate b) => a.m_Value < b.m_Value;
		public static bool operator >(IntDate a, IntDate b) => a.m_Value > b.m_Value;
		public static bool operator <=(IntDate a, IntDate b) => a.m_Value <= b.m_Value;
		public static bool operator >=(IntDate a, IntDate b) => a.m_Value >= b.m_Value;

		public bool Equals(IntDate other) => m_Value == other.m_Value;
		public override bool Equals(object obj) => obj is IntDate d && Equals(d);
		public override int GetHashCode() => m_Value;
		public int CompareTo(IntDate other) => m_Value.CompareTo(other.m_Value);

		/// <summary>yyyy/MM/dd (空日付は空文字列)</summary>
		public override string ToString() => ToString("yyyy/MM/dd");

		/// <summary>DateTime の書式で文字列にします (日本語の曜日)。空日付は空文字列です。</summary>
		public string ToString(string format) => m_Value == 0 ? string.Empty : ((DateTime)this).ToString(format, s_Japanese);

		/// <summary>string.Format や $"{date:MM/dd}" の書式 (書式が無ければ yyyy/MM/dd)。</summary>
		string IFormattable.ToString(string format, IFormatProvider formatProvider) => string.IsNullOrEmpty(format) ? ToString() : ToString(format);

		/// <summary>暦モードと表示形式に従って表示文字列にします。</summary>
		public string ToDisplayString(KoyomiMode mode = KoyomiMode.Western, IntDateDisplayStyle style = IntDateDisplayStyle.YMd)
		{
			if (m_Value == 0) return string.Empty;
			if (mode == KoyomiMode.Western) return ToString("yyyy/MM/dd");
			var culture = (CultureInfo)s_Japanese.Clone();
			culture.DateTimeFormat.Calendar = new JapaneseCalendar();
			return ((DateTime)this).ToString("gy/MM/dd", culture);
		}
	}
}
