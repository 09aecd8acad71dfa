// 代役 (stand-in): PCA.CloudLib の文字列の拡張メソッド (Shift_JIS のバイト数)。
using System.Text;

namespace PCA.CloudLib
{
	/// <summary>
	/// 文字列の補助。
	/// </summary>
	public static class StringExtensions
	{
		static readonly Encoding s_ShiftJis = CreateShiftJis();

		static Encoding CreateShiftJis()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			return Encoding.GetEncoding(932);
		}

		/// <summary>Shift_JIS にしたときのバイト数 (入力桁数の制限に使います)。</summary>
		public static int GetSjisStringLength(this string text)
		{
			return string.IsNullOrEmpty(text) ? 0 : s_ShiftJis.GetByteCount(text);
		}
	}
}
