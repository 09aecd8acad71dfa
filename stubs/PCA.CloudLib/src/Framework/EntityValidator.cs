// 代役 (stand-in): PCA.CloudLib の EntityValidator (エンティティの値の検証。失敗は TormetoValidateException)。
using System;
using TORMETO.CloudLib;

namespace PCA.CloudLib
{
	/// <summary>
	/// エンティティの値の検証です。Check* は不正な値で TormetoValidateException を投げます。
	/// </summary>
	public static class EntityValidator
	{
		/// <summary>
		/// 検証を実行します。不正なら throwOnError のとき例外をそのまま投げ、そうでなければ false を返します。
		/// </summary>
		public static bool ValidateHelper(bool throwOnError, Action validate)
		{
			try
			{
				validate();
				return true;
			}
			catch (TormetoValidateException)
			{
				if (throwOnError) throw;
				return false;
			}
		}

		/// <summary>value が minValue 以上であること。</summary>
		public static void CheckGreater<T>(T value, T minValue, string caption) where T : IComparable<T>
		{
			if (value.CompareTo(minValue) < 0) throw new TormetoValidateException(string.Format("{0}は{1}以上の値を指定してください。", caption, minValue));
		}

		/// <summary>value が maxValue 以下であること。</summary>
		public static void CheckLessThan<T>(T value, T maxValue, string caption) where T : IComparable<T>
		{
			if (value.CompareTo(maxValue) > 0) throw new TormetoValidateException(string.Format("{0}は{1}以下の値を指定してください。", caption, maxValue));
		}

		/// <summary>value が enumType に定義された値であること。</summary>
		public static void CheckEnum(object value, Type enumType, string caption)
		{
			if (value == null || !Enum.IsDefined(enumType, value)) throw new TormetoValidateException(string.Format("{0}に不正な値 ({1}) が指定されました。", caption, value));
		}

		public static void CheckNull(object value, string caption)
		{
			if (value == null) throw new TormetoValidateException(string.Format("{0}が指定されていません。", caption));
		}

		public static void CheckEmpty(string value, string caption)
		{
			if (string.IsNullOrEmpty(value)) throw new TormetoValidateException(string.Format("{0}を入力してください。", caption));
		}

		/// <summary>文字数が maxLength 以下であること (null は可)。</summary>
		public static void CheckLength(string value, int maxLength, string caption)
		{
			if (value != null && value.Length > maxLength) throw new TormetoValidateException(string.Format("{0}は{1}文字以内で入力してください。", caption, maxLength));
		}

		/// <summary>日付が実在すること。allowEmpty でなければ空日付も不可。</summary>
		public static void CheckDateEmpty(IntDate value, bool allowEmpty, string caption)
		{
			if (value == IntDate.Empty)
			{
				if (allowEmpty) return;
				throw new TormetoValidateException(string.Format("{0}を入力してください。", caption));
			}
			int v = value;
			if (!DateTime.TryParseExact(v.ToString("D8"), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out _))
				throw new TormetoValidateException(string.Format("{0}が正しい日付ではありません。", caption));
		}

		/// <summary>小数部が digits 桁以内であること。</summary>
		public static void CheckZeroEnd(decimal value, int digits, string caption)
		{
			if (decimal.Round(value, digits) != value) throw new TormetoValidateException(string.Format("{0}は小数{1}桁以内で指定してください。", caption, digits));
		}
	}
}
