// 代役 (stand-in): PCA.CloudLib の SqliteDataReader / パラメーター値の拡張メソッドと DateTimeExtension。
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace PCA.CloudLib
{
	/// <summary>
	/// ローカル DB の読み書きの補助 (NULL と既定値の変換)。
	/// </summary>
	public static class SqliteExtensions
	{
		/// <summary>NULL なら既定値を返します。</summary>
		public static int GetInt32(this SqliteDataReader reader, int i, int defaultValue)
		{
			return reader.IsDBNull(i) ? defaultValue : reader.GetInt32(i);
		}

		/// <summary>末尾の空白を除いた文字列 (NULL は空文字列)。</summary>
		public static string GetTrimmedString(this SqliteDataReader reader, int i)
		{
			return reader.IsDBNull(i) ? string.Empty : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture).TrimEnd();
		}

		/// <summary>TEXT の UpdateTime 列 (ToTimeStamp で書いたもの) を読みます。NULL は DbEmpty。</summary>
		public static DateTime GetTimeStamp(this SqliteDataReader reader, int i)
		{
			if (reader.IsDBNull(i)) return DateTimeExtension.DbEmpty;
			var value = reader.GetValue(i);
			return value is DateTime d ? d : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>空文字列と null を NULL にします。</summary>
		public static object ToSqliteString(this string value)
		{
			return string.IsNullOrEmpty(value) ? DBNull.Value : (object)value;
		}

		/// <summary>0 を NULL にします (未指定の Id)。</summary>
		public static object ToSqliteNullableInt(this int value)
		{
			return value == 0 ? DBNull.Value : (object)value;
		}
	}

	/// <summary>
	/// DateTime の補助。
	/// </summary>
	public static class DateTimeExtension
	{
		/// <summary>DB の「空」の日時 (1900/01/01)。</summary>
		public static readonly DateTime DbEmpty = new DateTime(1900, 1, 1);

		/// <summary>ローカル DB の TEXT 列に入れる日時の文字列 (並べ替えできる形式)。</summary>
		public static object ToTimeStamp(this DateTime value)
		{
			return value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
		}

		/// <summary>2 つの日時の差が 1 秒未満かどうか。</summary>
		public static bool IsEqualsWithinMargin(this DateTime value, DateTime other)
		{
			return Math.Abs((value - other).Ticks) < TimeSpan.TicksPerSecond;
		}
	}
}
