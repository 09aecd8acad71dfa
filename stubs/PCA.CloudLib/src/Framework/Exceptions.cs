// 代役 (stand-in): PCA.CloudLib / TORMETO.CloudLib の例外。Pca と Tormeto の双子は 1 本の継承の鎖に並べてあり、
// catch (TormetoException) はすべてを、catch (PcaException) は素の TormetoException 以外のすべてを受けます。
// TormetoException ← PcaException ← TormetoDAException ← PcaDAException
//                                ← TormetoBusinessException ← PcaBusinessException
//                                ← TormetoArgumentException ← PcaArgumentException
//                                ← TormetoValidateException (EntityValidator)
using System;

namespace TORMETO.CloudLib
{
	/// <summary>フレームワークの例外の基底。</summary>
	public class TormetoException : Exception
	{
		public TormetoException(string message) : base(message) { }
		public TormetoException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>データアクセスの例外。</summary>
	public class TormetoDAException : PCA.CloudLib.PcaException
	{
		public TormetoDAException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>業務上のエラー (利用者に見せる文言)。</summary>
	public class TormetoBusinessException : PCA.CloudLib.PcaException
	{
		public TormetoBusinessException(string message) : base(message) { }
	}

	/// <summary>引数の誤り。</summary>
	public class TormetoArgumentException : PCA.CloudLib.PcaException
	{
		public TormetoArgumentException(string message) : base(message) { }
	}

	/// <summary>EntityValidator の検証エラー。</summary>
	public class TormetoValidateException : PCA.CloudLib.PcaException
	{
		public TormetoValidateException(string message) : base(message) { }
	}
}

namespace PCA.CloudLib
{
	/// <summary>フレームワークの例外 (TormetoException の双子)。</summary>
	public class PcaException : TORMETO.CloudLib.TormetoException
	{
		public PcaException(string message) : base(message) { }
		public PcaException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>データアクセスの例外。</summary>
	public class PcaDAException : TORMETO.CloudLib.TormetoDAException
	{
		public PcaDAException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>業務上のエラー (利用者に見せる文言)。</summary>
	public class PcaBusinessException : TORMETO.CloudLib.TormetoBusinessException
	{
		public PcaBusinessException(string message) : base(message) { }
	}

	/// <summary>引数の誤り。</summary>
	public class PcaArgumentException : TORMETO.CloudLib.TormetoArgumentException
	{
		public PcaArgumentException(string message) : base(message) { }
	}
}
