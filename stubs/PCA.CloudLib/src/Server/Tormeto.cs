// 代役 (stand-in): TORMETO.CloudLib の名前で呼ばれるサーバーとセキュリティの型 (PCA.CloudLib の双子)。
using System;
using PCA.CloudLib;

namespace TORMETO.CloudLib
{
	/// <summary>
	/// PcaServlet の双子。PcaServlet.Instance と TormetoServlet.Instance は同じインスタンスです。
	/// </summary>
	public class TormetoServlet : PcaServlet
	{
		private TormetoServlet()
		{
		}

		public static new TormetoServlet Instance { get; } = new TormetoServlet();
	}

	/// <summary>
	/// PcaSecurityScope の基底 (PcaSecurityScope を TormetoSecurityScope として渡せるように)。
	/// </summary>
	public abstract class TormetoSecurityScope
	{
		/// <summary>この端末へのインストールを表す ID (初めて読んだときに作り、DeviceProfile に保存します)。</summary>
		public static string UniqueInstallId
		{
			get
			{
				var profile = new DeviceProfile();
				var id = profile.GetValueOrDefault("UniqueInstallId", string.Empty);
				if (id.Length == 0)
				{
					id = Guid.NewGuid().ToString("N");
					profile.AddOrUpdateValue("UniqueInstallId", id);
					profile.Save();
				}
				return id;
			}
		}
	}

	/// <summary>
	/// サービスログインの拒否。
	/// </summary>
	public class TormetoCertServiceException : PcaException
	{
		public TormetoCertServiceException(CertServiceError error, string message)
			: base(message)
		{
			this.Error = error;
		}

		public CertServiceError Error { get; }
	}
}
