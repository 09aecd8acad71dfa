// 代役 (stand-in): PCA.CloudLib のサーブレットと認証の例外、エラー文と文字列の道具。
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PCA.CloudLib
{
	public enum ServletError
	{
		/// <summary>サーバーのデータベースが SQL をエラーにした。</summary>
		SqlException,

		/// <summary>サーバーに接続できなかった。</summary>
		ConnectionFailed,
	}

	/// <summary>
	/// サーブレットのエラー情報。SqlErrorCode は PostgreSQL の SQLSTATE ("23505" 一意制約違反、"23503" 外部キー制約違反など)。
	/// </summary>
	public class ServletErrorInfo
	{
		public ServletError Error { get; internal set; }

		public string SqlErrorCode { get; internal set; }

		public string SqlErrorMessage { get; internal set; }
	}

	/// <summary>
	/// サーブレットが返したエラー。
	/// </summary>
	public class PcaServletException : PcaException
	{
		internal PcaServletException(ServletErrorInfo error, Exception innerException)
			: base(error.SqlErrorMessage, innerException)
		{
			this.Error = error;
		}

		public ServletErrorInfo Error { get; }
	}

	/// <summary>
	/// 認証や権限の拒否。CertFailed はユーザー ID かパスワードの誤り。
	/// </summary>
	public class PcaSecurityException : PcaException
	{
		public PcaSecurityException(string message, bool certFailed)
			: base(message)
		{
			this.CertFailed = certFailed;
		}

		public bool CertFailed { get; }
	}

	public enum SecurIdCertResult
	{
		SystemUserNotExist,
		SystemLoginUserNotExist,
	}

	/// <summary>
	/// RSA SecurID のワンタイムパスワードの拒否。
	/// </summary>
	public class PcaRSASecurIDException : PcaSecurityException
	{
		public PcaRSASecurIDException(SecurIdCertResult certResult)
			: base("ワンタイムパスワードの認証に失敗しました。", true)
		{
			this.CertResult = certResult;
		}

		public SecurIdCertResult CertResult { get; }
	}

	public static class DBExceptionTool
	{
		/// <summary>
		/// 外部キー制約違反の文から制約名を取り出します (PostgreSQL の文では最後の "…" が制約名)。
		/// </summary>
		public static string PerseReferenceConstraintMessage(string sqlErrorMessage)
		{
			var names = Regex.Matches(sqlErrorMessage ?? string.Empty, "\"([^\"]+)\"");
			return names.Count == 0 ? string.Empty : names[names.Count - 1].Groups[1].Value;
		}
	}

	public static class StringTool
	{
		// 端末に保存するパスワードを読めなくするための鍵 (ライセンスとは関係しない)
		private static readonly byte[] s_Key = Encoding.ASCII.GetBytes("AccApp.SystemUserPasswd!");

		private static readonly byte[] s_IV = Encoding.ASCII.GetBytes("PCACloud");

		/// <summary>text の startLine 行目から lineCount 行を返します。</summary>
		public static string[] SubLines(string text, int startLine, int lineCount)
		{
			return text.Replace("\r\n", "\n").Split('\n').Skip(startLine).Take(lineCount).ToArray();
		}

		/// <summary>文字列を TripleDES で暗号化し Base64 にします。</summary>
		public static string EncodeByTripleDES(string plain)
		{
			using (var des = TripleDES.Create())
			{
				des.Key = s_Key;
				return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(plain ?? string.Empty), s_IV));
			}
		}

		/// <summary>EncodeByTripleDES の逆です。空なら空です。</summary>
		public static string DecodeByTripleDES(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
			{
				return string.Empty;
			}
			using (var des = TripleDES.Create())
			{
				des.Key = s_Key;
				return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(encoded), s_IV));
			}
		}
	}
}
