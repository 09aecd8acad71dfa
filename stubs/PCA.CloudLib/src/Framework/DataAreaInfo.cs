// 代役 (stand-in): PCA.CloudLib の DataAreaInfo (データ領域の情報) と、ローカルの DataAreaInfo テーブルの DA。
using System;
using System.Collections.Generic;

namespace PCA.CloudLib
{
	/// <summary>
	/// データ領域 (会社データ) の情報。サーバーの Common_Unit_DataAreaInfo の 1 行です。
	/// </summary>
	public class DataAreaInfo
	{
		public string Name { get; set; }
		public string IntegrationId { get; set; }
		public string CompanyCode { get; set; }
		public string CompanyName { get; set; }
		public string CompanyChainId { get; set; }
		/// <summary>期</summary>
		public int CompanyTerm { get; set; }
		/// <summary>会計期間の開始 (yyyymmdd)</summary>
		public int CompanyTermStart { get; set; }
		/// <summary>会計期間の終了 (yyyymmdd)</summary>
		public int CompanyTermEnd { get; set; }
		public string DataVersion { get; set; }
		/// <summary>このデータ領域を持つシステム領域の名前</summary>
		public string SystemAreaName { get; set; }

		/// <summary>
		/// サーバーの行 (列名は大文字小文字を問いません) から作ります。
		/// </summary>
		public static DataAreaInfo Parse(IDictionary<string, object> record, string systemAreaName)
		{
			var values = new Dictionary<string, object>(record, StringComparer.OrdinalIgnoreCase);
			string text(string key) => values.TryGetValue(key, out var v) && v != null && v != DBNull.Value ? Convert.ToString(v).TrimEnd() : string.Empty;
			int number(string key) => values.TryGetValue(key, out var v) && v != null && v != DBNull.Value ? Convert.ToInt32(v) : 0;
			return new DataAreaInfo
			{
				Name = text("Name"),
				IntegrationId = text("IntegrationId"),
				CompanyCode = text("CompanyCode"),
				CompanyName = text("CompanyName"),
				CompanyChainId = text("CompanyChainId"),
				CompanyTerm = number("CompanyTerm"),
				CompanyTermStart = number("CompanyTermStart"),
				CompanyTermEnd = number("CompanyTermEnd"),
				DataVersion = text("DataVersion"),
				SystemAreaName = systemAreaName,
			};
		}
	}

	/// <summary>
	/// ローカルの DataAreaInfo テーブル (無ければ作ります)。
	/// </summary>
	public class DADataAreaInfo
	{
		public List<DataAreaInfo> Select(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			var list = new List<DataAreaInfo>();
			using (var scope = new SqliteScope(parentScope))
			{
				scope.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [DataAreaInfo] ([Name] TEXT PRIMARY KEY NOT NULL, [IntegrationId] TEXT, [CompanyCode] TEXT, [CompanyName] TEXT, [CompanyChainId] TEXT, [CompanyTerm] INTEGER, [CompanyTermStart] INTEGER, [CompanyTermEnd] INTEGER, [DataVersion] TEXT, [SystemAreaName] TEXT)");
				using (var reader = scope.ExecuteReader("SELECT Name, IntegrationId, CompanyCode, CompanyName, CompanyChainId, CompanyTerm, CompanyTermStart, CompanyTermEnd, DataVersion, SystemAreaName FROM DataAreaInfo " + phraseAfterSelect, parameters))
				{
					while (reader.Read())
					{
						list.Add(new DataAreaInfo
						{
							Name = reader.GetTrimmedString(0),
							IntegrationId = reader.GetTrimmedString(1),
							CompanyCode = reader.GetTrimmedString(2),
							CompanyName = reader.GetTrimmedString(3),
							CompanyChainId = reader.GetTrimmedString(4),
							CompanyTerm = reader.GetInt32(5, 0),
							CompanyTermStart = reader.GetInt32(6, 0),
							CompanyTermEnd = reader.GetInt32(7, 0),
							DataVersion = reader.GetTrimmedString(8),
							SystemAreaName = reader.GetTrimmedString(9),
						});
					}
				}
				scope.CommitIfNeed();
			}
			return list;
		}
	}
}
