// 代役 (stand-in): PCA.CloudLib の DeviceProfile (端末に保存するキーと値)。データフォルダの DeviceProfile.xml に保存します。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PCA.CloudLib
{
	/// <summary>
	/// 端末ごとの設定値です。作った時点のファイルの内容を読み、Save で書き戻します。
	/// </summary>
	public class DeviceProfile
	{
		readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();

		static string FilePath => Path.Combine(SqliteFileInfo.DataFolder, "DeviceProfile.xml");

		public DeviceProfile()
		{
			if (!File.Exists(FilePath)) return;
			foreach (var e in XDocument.Load(FilePath).Root.Elements("Value"))
			{
				m_Values[(string)e.Attribute("Key")] = e.Value;
			}
		}

		/// <summary>値を取り出します。無ければ defaultValue。</summary>
		public T GetValueOrDefault<T>(string key, T defaultValue)
		{
			return m_Values.TryGetValue(key, out var text)
				? (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture)
				: defaultValue;
		}

		/// <summary>値を入れます (null は削除)。</summary>
		public void AddOrUpdateValue(string key, object value)
		{
			if (value == null) m_Values.Remove(key);
			else m_Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public void Save()
		{
			Directory.CreateDirectory(SqliteFileInfo.DataFolder);
			new XDocument(new XElement("DeviceProfile",
				m_Values.Select(p => new XElement("Value", new XAttribute("Key", p.Key), p.Value)))).Save(FilePath);
		}
	}
}
