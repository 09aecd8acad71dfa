using System;

namespace AccLib
{
	/// <summary>
	/// 摘要を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class Rem
	{
		/// <summary>[摘要ID]の値</summary>
		public int Id { get; set; }

		/// <summary>[摘要コード]の値</summary>
		public string Code { get; set; } = string.Empty;

		/// <summary>[摘要名(カナ)]の値</summary>
		public string Kana { get; set; } = string.Empty;

		/// <summary>[摘要名]の値</summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>[表示区分]の値（true:表示する）</summary>
		public bool DisplayMode { get; set; }

		/// <summary>[更新時間]の値</summary>
		public DateTime UpdateTime { get; set; }
	}
}
