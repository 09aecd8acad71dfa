/*
 * Static helpers for accounting code. They round amounts and count decimal places, and build a
 * combined date-and-class number that is compared against lock and input-restriction settings.
 * They also map dates to fiscal months through MonthRange lists and convert between zero or empty
 * values and database NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccLib
{
	/// <summary>
	/// 会計処理の共通ユーティリティです。
	/// </summary>
	public static class Tool
	{
		/// <summary>
		/// 指定した桁数に端数処理します（RoundUp と RoundDown は絶対値で切り上げ・切り捨て）。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="digits">小数点以下の桁数</param>
		/// <param name="round">端数処理の方法</param>
		public static decimal Round(decimal value, int digits, FractionRoundType round)
		{
			switch (round)
			{
				case FractionRoundType.RoundUp:
					// Negative values round toward negative infinity, so RoundUp grows the
					// absolute value for either sign: with 2 digits, 1.231 becomes 1.24 and -1.231
					// becomes -1.24.
					return Math.Round(value, digits, value < 0 ? MidpointRounding.ToNegativeInfinity : MidpointRounding.ToPositiveInfinity);
				case FractionRoundType.RoundDown:
					return Math.Round(value, digits, MidpointRounding.ToZero);
				default:
					// Any other FractionRoundType value rounds half away from zero: with 2 digits,
					// 1.235 gives 1.24 and 1.234 gives 1.23.
					return Math.Round(value, digits, MidpointRounding.AwayFromZero);
			}
		}

		/// <summary>
		/// 指定した桁数で切り捨てます。
		/// </summary>
		public static decimal RoundDown(decimal value, int digits)
		{
			return Round(value, digits, FractionRoundType.RoundDown);
		}

		/// <summary>
		/// 値が下限以上かどうかを判定します。
		/// </summary>
		public static bool CheckGreater(decimal value, decimal min)
		{
			return value >= min;
		}

		/// <summary>
		/// 値が上限以下かどうかを判定します。
		/// </summary>
		public static bool CheckLessThan(decimal value, decimal max)
		{
			return value <= max;
		}

		/// <summary>
		/// 小数点以下の有効桁数（末尾の0を除く）を返します。
		/// </summary>
		public static int GetPrecision(decimal value)
		{
			// Multiplies by 10 until no fraction is left. For 1.250 the steps are 12.50 and then
			// 125.0, giving 2, because trailing zeros do not affect the comparison. Integers give
			// 0.
			int precision = 0;
			while (value != decimal.Truncate(value))
			{
				value *= 10;
				precision++;
			}
			return precision;
		}

		/// <summary>
		/// 日付と仕訳区分を、並べ替えに使う日付・仕訳区分の値（yyyymmdd × 10 + 仕訳区分）にします。
		/// </summary>
		public static int GetDateClass(IntDate date, JournalClass journalClass)
		{
			// Multiplying by 10 leaves the last digit for the class. On the same date a smaller
			// class sorts first, and a later date outranks every class of an earlier one.
			return (int)date * 10 + (int)journalClass;
		}

		/// <summary>
		/// 日付と仕訳区分が、自社情報の仕訳締切日付・仕訳区分以前かどうかを判定します。
		/// </summary>
		public static bool IsBeforeJournalLockDate(IntDate date, JournalClass journalClass, Comp comp)
		{
			// The comparison is inclusive: the lock date with the lock class itself counts as
			// before the lock.
			return GetDateClass(date, journalClass) <= GetDateClass(comp.JournalLockDate, comp.JournalLockJournalClass);
		}

		/// <summary>
		/// 日付がユーザーの伝票入力制限期間により入力できない日付かどうかを判定します。
		/// </summary>
		public static bool IsForbiddenJournalInputDate(IntDate date, AreaUser user)
		{
			switch (user.GetJournalRestrictionState())
			{
				case JournalRestrictionState.Forbid:
					// 終了日付以前は入力禁止
					return (int)date <= (int)user.JournalRestrictionEndDate;
				// Both bounds are allowed, so a date equal to the start or end returns false.
				case JournalRestrictionState.Allow:
					// 開始日付から終了日付までのみ入力可
					return (int)date < (int)user.JournalRestrictionStartDate || (int)date > (int)user.JournalRestrictionEndDate;
				default:
					return false;
			}
		}

		/// <summary>
		/// 日付を含む月度範囲の月度を返します。
		/// </summary>
		public static int GetContainMonth(List<MonthRange> monthRangeList, IntDate date)
		{
			// Find returns the first range whose inclusive ends contain the date; no match throws
			// instead of returning a default month.
			MonthRange monthRange = monthRangeList.Find(m => (int)m.FromDate <= (int)date && (int)date <= (int)m.ToDate);
			if (monthRange == null)
			{
				throw new PcaArgumentException(string.Format("日付 '{0}' を含む月度がありません。", date));
			}
			return monthRange.Month;
		}

		/// <summary>
		/// 月度の期間（その月度の範囲の最初の開始日付から最後の終了日付まで）を返します。
		/// </summary>
		public static PeriodDate GetContainPeriod(List<MonthRange> monthRangeList, int month)
		{
			// A month may have several ranges, so the period runs from the earliest FromDate to
			// the latest ToDate; with no range for the month, Min throws
			// InvalidOperationException.
			List<MonthRange> ranges = monthRangeList.FindAll(m => m.Month == month);
			return new PeriodDate
			{
				DateFrom = (IntDate)ranges.Min(m => (int)m.FromDate),
				DateTo = (IntDate)ranges.Max(m => (int)m.ToDate),
			};
		}

		/// <summary>
		/// レコードのID項目の値を返します。NULL のときは 0 を返します。
		/// </summary>
		public static int GetIdOrDefault(Record record, string fieldName)
		{
			return (int)record[fieldName, 0];
		}

		/// <summary>
		/// ID値をDBに渡す値にします（0 は NULL）。
		/// </summary>
		public static object ToDBInt(this int value)
		{
			// 0 becomes DBNull, the reverse of the NULL-to-0 reading in GetIdOrDefault; the object
			// cast gives both branches of the conditional a common type.
			return value == 0 ? (object)DBNull.Value : value;
		}

		/// <summary>
		/// 文字列をDBに渡す値にします（null と空文字列は NULL）。
		/// </summary>
		public static object ToDBString(string value)
		{
			return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
		}

		/// <summary>
		/// 日時をDBに渡す値にします（DateTime.MinValue は NULL）。
		/// </summary>
		public static object ToDBDateTime(this DateTime value)
		{
			return value == DateTime.MinValue ? (object)DBNull.Value : value;
		}
	}
}
