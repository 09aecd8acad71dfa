// 代役 (stand-in): PCA.CloudLib のサーブレット実行結果。最初の応答とページ単位の取り出し (Fetch)。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace PCA.CloudLib
{
	/// <summary>
	/// SQL の送り先。SQLite はシステム領域 (同じサーバーデータベースの public スキーマ)、
	/// ほかはデータ領域 (target がセッション ID ならそのセッションの領域、でなければ target の名前の領域) です。
	/// </summary>
	public enum ExecuteTargetSpecify
	{
		Default,
		SDO,
		AppServer,
		DataArea,
		AllArea,
		Multi,
		Target,
		SqlExecuteService,
		SQLite,
	}

	/// <summary>
	/// 実行結果をいつ閉じるか。この代役は Execute の時点で結果をすべて読み、接続をすぐ返すので、
	/// どのモードでも結果は ServletExecuter を Dispose するまで Fetch でき、接続はもう閉じています。
	/// </summary>
	public enum ExecuterCloseMode
	{
		DontClose,
		NotCloseConnection,
		AutoClose,
		Cache,
		Discard,
		CloseAfter,
	}

	/// <summary>
	/// Fetch が返す 1 ページ。
	/// </summary>
	public class PostResult
	{
		internal PostResult(string responseText)
		{
			this.ResponseText = responseText;
		}

		public string ResponseText { get; }
	}

	/// <summary>
	/// Execute の結果。ResponseText は最初の応答で、結果セットがあれば {"d":[行数,{}]}、
	/// なければ (更新系の文) 1 行目が更新した行数です。
	/// </summary>
	public class ServletExecuter : IDisposable
	{
		private readonly List<ResultSet> m_Sets;

		private int m_SetIndex;

		private int m_Position;

		internal ServletExecuter(List<ResultSet> sets, int recordsAffected)
		{
			this.m_Sets = sets;
			this.ResponseText = sets.Count == 0
				? recordsAffected.ToString(CultureInfo.InvariantCulture) + "\n"
				: "{\"d\":[" + sets[0].Rows.Count.ToString(CultureInfo.InvariantCulture) + ",{}]}";
		}

		public string ResponseText { get; }

		internal List<ResultSet> Sets
		{
			get { return this.m_Sets; }
		}

		/// <summary>
		/// 最初の応答が 1 行以上の結果セットを示すかどうか。
		/// </summary>
		public static bool DetectCanFetch(string responseText)
		{
			using (var doc = JsonDocument.Parse(responseText))
			{
				return doc.RootElement.ValueKind == JsonValueKind.Object
					&& doc.RootElement.TryGetProperty("d", out var d)
					&& d.ValueKind == JsonValueKind.Array
					&& d.GetArrayLength() > 0
					&& d[0].ValueKind == JsonValueKind.Number
					&& d[0].GetInt32() > 0;
			}
		}

		/// <summary>
		/// 次のページ (最大 fetchSize 行) を返します。nextResult が true なら次の結果セットへ移ってから読みます。
		/// </summary>
		public PostResult Fetch(int fetchSize, bool nextResult = false)
		{
			if (nextResult)
			{
				this.m_SetIndex++;
				this.m_Position = 0;
			}
			if (this.m_SetIndex >= this.m_Sets.Count)
			{
				return new PostResult("{\"f\":[],\"r\":[],\"e\":true}");
			}
			var set = this.m_Sets[this.m_SetIndex];
			var count = Math.Min(fetchSize, set.Rows.Count - this.m_Position);
			var text = set.Page(this.m_Position, count);
			this.m_Position += count;
			return new PostResult(text);
		}

		public void Dispose()
		{
			this.m_Sets.Clear();
		}
	}
}
