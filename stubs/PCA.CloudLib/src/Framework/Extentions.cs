// 代役 (stand-in): TORMETO.CloudLib の Extentions (複製、XML 化、日付の int 化) と QueryHelper。
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace TORMETO.CloudLib
{
	/// <summary>
	/// 汎用の補助。XmlSerialize / XmlDeserialize は using static で単純名でも呼ばれるため、
	/// ここでは通常の静的メソッドとし、拡張メソッド版は XmlExtentions にあります。
	/// </summary>
	public static class Extentions
	{
		/// <summary>シリアライズを通した深い複製 ([Serializable] ならフィールド、それ以外は公開プロパティ)。</summary>
		public static T CloneBySerializer<T>(this T obj)
		{
			if (obj == null) return obj;
			var serializer = new DataContractSerializer(obj.GetType());
			using (var stream = new MemoryStream())
			{
				serializer.WriteObject(stream, obj);
				stream.Position = 0;
				return (T)serializer.ReadObject(stream);
			}
		}

		/// <summary>XML の文字列にします。</summary>
		public static string XmlSerialize(object obj)
		{
			var builder = new StringBuilder();
			using (var writer = new StringWriter(builder))
			{
				new XmlSerializer(obj.GetType()).Serialize(writer, obj);
			}
			return builder.ToString();
		}

		/// <summary>XmlSerialize の文字列から戻します。</summary>
		public static T XmlDeserialize<T>(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>日付を yyyymmdd の int にします。</summary>
		public static int ToInt(DateTime value)
		{
			return value.Year * 10000 + value.Month * 100 + value.Day;
		}
	}

	/// <summary>
	/// XmlSerialize / XmlDeserialize の拡張メソッド版。
	/// </summary>
	public static class XmlExtentions
	{
		public static string XmlSerialize(this object obj) => Extentions.XmlSerialize(obj);

		public static T XmlDeserialize<T>(this string xml) => Extentions.XmlDeserialize<T>(xml);
	}

	/// <summary>
	/// 検索条件の補助。
	/// </summary>
	public static class QueryHelper
	{
		/// <summary>
		/// 入力文字列を含む値に一致する GLOB パターン (*文字列*) にします。GLOB の特殊文字は [] で囲みます。
		/// </summary>
		public static string SqliteGlobString(string text)
		{
			var builder = new StringBuilder("*");
			foreach (var c in text)
			{
				if (c == '*' || c == '?' || c == '[') builder.Append('[').Append(c).Append(']');
				else builder.Append(c);
			}
			return builder.Append('*').ToString();
		}
	}
}
