using System;
using AccLib;

namespace AccApp
{
	/// <summary>
	/// 入力画面⇒明細⇒一覧への転送結果
	/// </summary>
	public class A010TransportResult
	{
		/// <summary>
		/// 再計算するか？
		/// </summary>
		public bool IsDemandReCalc { get; set; }

		/// <summary>
		/// 入力不正な状態か？
		/// </summary>
		public bool InInvalidCondition { get; set; }

		/// <summary>
		/// メッセージ
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// 変更した条件のメッセージ
		/// </summary>
		public string ChangedConditionMessage { get; set; }

		/// <summary>
		/// 転送に成功した？
		/// </summary>
		public bool IsSuccess { get; set; }
	}

	/// <summary>
	/// 入力欄が不正になっている場合の例外
	/// </summary>
	public class A010InvalidConditionException : Exception
	{
		/// <summary>
		/// Only the message is kept; no inner exception is attached.
		/// </summary>
		public A010InvalidConditionException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// 変更した条件の例外
	/// </summary>
	public class A010ConditionChangedException : Exception
	{
		/// <summary>
		/// This is a separate type from A010InvalidConditionException, so a catch clause can tell a
		/// changed condition from an invalid one.
		/// </summary>
		public A010ConditionChangedException(string message)
			: base(message)
		{
		}
	}
}
