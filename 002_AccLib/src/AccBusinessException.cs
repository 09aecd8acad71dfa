/*
 * Carries a business-rule failure with an error code next to the message. The two-argument
 * constructor chains to the three-argument one with a null inner exception, so ErrorCode is
 * assigned in one place only.
 */
using System;

namespace AccLib
{
	/// <summary>
	/// 会計の業務ルールに反したときに発生する例外です。エラーコードで原因を識別します。
	/// </summary>
	public class AccBusinessException : Exception
	{
		/// <summary>
		/// メッセージとエラーコードを指定して例外を作成します。
		/// </summary>
		public AccBusinessException(string message, string errorCode)
			: this(message, errorCode, null)
		{
		}

		/// <summary>
		/// メッセージとエラーコード、原因となった例外を指定して例外を作成します。
		/// </summary>
		public AccBusinessException(string message, string errorCode, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		/// <summary>エラーコード（"001" など）</summary>
		public string ErrorCode { get; }
	}
}
