// 代役 (stand-in): PCA クラウドのサインイン (サービスログイン、システムユーザーの確認、RSA SecurID)。
// サーバーのデータベースのユーザー表と照らし合わせるだけの素朴な代役です。RSA SecurID は使えません。
using System;
using System.Collections.Generic;
using Npgsql;

namespace PCA.CloudLib
{
	public enum CertServiceError
	{
		/// <summary>サービスユーザー ID かパスワードの誤り。</summary>
		UserValidError,
	}

	public enum MultiFactorAuthService
	{
		None,
		RSASecurID,
	}

	/// <summary>
	/// アプリごとのサービスユーザーの情報。
	/// </summary>
	public class ServiceUserInfo
	{
		public string SystemAreaName { get; set; }
	}

	/// <summary>
	/// RSA SecurID の利用状況。この代役ではサービスもシステムも使えません。
	/// </summary>
	public class RSASecurIdInfo
	{
		public static RSASecurIdInfo Invalid
		{
			get { return new RSASecurIdInfo(); }
		}

		public bool IsServiceAvailable { get; set; }

		public bool IsSystemAvailable { get; set; }

		public MultiFactorAuthService MultiFactorAuth { get; set; }

		public string RSATokenUserId { get; set; } = string.Empty;

		public void Clear()
		{
			this.IsServiceAvailable = false;
			this.ClearSystemUserValue();
		}

		public void ClearSystemUserValue()
		{
			this.IsSystemAvailable = false;
			this.MultiFactorAuth = MultiFactorAuthService.None;
			this.RSATokenUserId = string.Empty;
		}
	}

	public partial class PcaServlet
	{
		private Dictionary<string, ServiceUserInfo> m_ServiceUserInfos;

		/// <summary>
		/// サービスログインしたユーザーのアプリの認証 ID ごとの情報。
		/// この実行でまだログインしていなければ、端末に保存した証明書トークンから読み直します。
		/// </summary>
		public IDictionary<string, ServiceUserInfo> ServiceUserInfos
		{
			get
			{
				if (this.IsDemoMode)
				{
					return new DemoServiceUserInfos();
				}
				if (this.m_ServiceUserInfos == null)
				{
					this.m_ServiceUserInfos = this.ReadServiceUserInfos(
						"SELECT s.AppIdForCert, s.SystemAreaName FROM Common_Global_ServiceUser s JOIN Common_Global_CertToken t ON t.UserId = s.UserId WHERE t.TokenId = @TokenId",
						new ServletParameter(JavaSqlTypes.VARCHAR, "@TokenId", ReadAccount().CertTokenId));
				}
				return this.m_ServiceUserInfos;
			}
		}

		/// <summary>
		/// サービスログイン。ユーザー ID とパスワードがアプリの認証 ID に登録されていれば、
		/// 証明書トークンを発行して端末の Account に保存します。
		/// </summary>
		public void LoginFirst(string userId, string password, string appId, string appIdForCert)
		{
			var infos = this.ReadServiceUserInfos(
				"SELECT AppIdForCert, SystemAreaName FROM Common_Global_ServiceUser WHERE UserId = @UserId AND Password = @Password",
				new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", userId),
				new ServletParameter(JavaSqlTypes.VARCHAR, "@Password", password));
			if (!infos.ContainsKey(appIdForCert))
			{
				throw new TORMETO.CloudLib.TormetoCertServiceException(CertServiceError.UserValidError, "サービスユーザーIDまたはパスワードが間違っています。");
			}
			var token = Guid.NewGuid().ToString("N");
			this.Run(ExecuteTargetSpecify.SQLite, null, "INSERT INTO Common_Global_CertToken (TokenId, UserId) VALUES (@TokenId, @UserId)", new[]
			{
				new ServletParameter(JavaSqlTypes.VARCHAR, "@TokenId", token),
				new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", userId),
			}, cmd => cmd.ExecuteNonQuery());
			using (var scope = SqliteScope.NewForWrite())
			{
				var dao = new DAAccount();
				var account = dao.Get(scope);
				account.ServiceUserId = userId;
				account.CurrentAppId = appId;
				account.CertTokenId = token;
				account.CertCookie = token;
				dao.Save(scope, account);
				scope.CommitIfNeed();
			}
			this.m_ServiceUserInfos = infos;
		}

		/// <summary>
		/// サービスからログアウトします (証明書トークンを無効にします)。
		/// </summary>
		public void Logout()
		{
			this.m_ServiceUserInfos = null;
			if (this.IsDemoMode)
			{
				return;
			}
			this.Run(ExecuteTargetSpecify.SQLite, null, "DELETE FROM Common_Global_CertToken WHERE TokenId = @TokenId", new[]
			{
				new ServletParameter(JavaSqlTypes.VARCHAR, "@TokenId", ReadAccount().CertTokenId),
			}, cmd => cmd.ExecuteNonQuery());
		}

		/// <summary>
		/// システムユーザーを確かめます (デモモードでは確かめません)。dataAreaName があれば、その領域の有効な領域ユーザーであることも確かめます。
		/// </summary>
		public void ValidateUser(string appIdForCert, string systemUserId, string password, string dataAreaName)
		{
			if (this.IsDemoMode)
			{
				return;
			}
			using (var connection = Connect(dataAreaName, true))
			{
				CheckSystemUser(connection, systemUserId, password, dataAreaName != null);
			}
		}

		/// <summary>RSA SecurID の利用状況 (この代役では使えません)。</summary>
		public RSASecurIdInfo GetRSASecurIdInfo(string appIdForCert)
		{
			return RSASecurIdInfo.Invalid;
		}

		/// <summary>RSA SecurID の利用状況 (この代役では使えません)。</summary>
		public RSASecurIdInfo GetRSASecurIdInfo(string appIdForCert, string systemUserId)
		{
			return RSASecurIdInfo.Invalid;
		}

		/// <summary>RSA SecurID のワンタイムパスワードの認証。この代役では使えないので拒否します。</summary>
		public void CertifyRSASecurId(string appIdForCert, string tokenUserId, string oneTimePassword)
		{
			throw new PcaException("RSA SecurID の認証サービスは利用できません。");
		}

		/// <summary>
		/// システム領域を開き、ExecuteTargetSpecify.SQLite の送り先の名前を返します (同じサーバーデータベースの public スキーマ)。
		/// </summary>
		public string Open(string systemAreaName)
		{
			return systemAreaName;
		}

		/// <summary>
		/// システムユーザーのパスワードと、inArea なら接続先のデータ領域の有効な領域ユーザーであることを確かめます。
		/// </summary>
		internal static void CheckSystemUser(NpgsqlConnection connection, string systemUserId, string password, bool inArea)
		{
			var user = new[] { new ServletParameter(JavaSqlTypes.VARCHAR, "@UserId", systemUserId) };
			var stored = Command(connection, null, "SELECT Password FROM public.Common_Global_SystemUser WHERE UserId = @UserId", user, cmd => cmd.ExecuteScalar() as string);
			if (stored == null || stored != password)
			{
				throw new PcaSecurityException("システムユーザーIDまたはパスワードが間違っています。", true);
			}
			if (inArea && Command(connection, null, "SELECT COUNT(*) FROM Common_App_AreaUser WHERE UserId = @UserId AND Status = 0", user, cmd => (long)cmd.ExecuteScalar()) == 0)
			{
				throw new PcaSecurityException(string.Format("{0} は領域ユーザーに登録されていません。", systemUserId), false);
			}
		}

		private Dictionary<string, ServiceUserInfo> ReadServiceUserInfos(string sql, params ServletParameter[] parameters)
		{
			return this.Run(ExecuteTargetSpecify.SQLite, null, sql, parameters, cmd =>
			{
				var infos = new Dictionary<string, ServiceUserInfo>();
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						infos[reader.GetString(0)] = new ServiceUserInfo { SystemAreaName = reader.GetString(1) };
					}
				}
				return infos;
			});
		}

		/// <summary>
		/// デモモードのサービスユーザーの情報: どのアプリの認証 ID にもデモのシステム領域を答えます。
		/// </summary>
		private class DemoServiceUserInfos : Dictionary<string, ServiceUserInfo>, IDictionary<string, ServiceUserInfo>
		{
			ServiceUserInfo IDictionary<string, ServiceUserInfo>.this[string key]
			{
				get { return new ServiceUserInfo { SystemAreaName = "DEMO" }; }
				set { }
			}
		}

		private static Account ReadAccount()
		{
			using (var scope = SqliteScope.NewForRead())
			{
				return new DAAccount().Get(scope);
			}
		}
	}
}
