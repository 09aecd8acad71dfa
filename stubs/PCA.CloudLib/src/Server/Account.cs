// 代役 (stand-in): PCA.CloudLib の Account (サインインした利用者) と、端末の SQLite に保存する DAAccount。
namespace PCA.CloudLib
{
	/// <summary>
	/// サインインした利用者。サービスログインで LoginFirst が保存し、データ領域ログインで画面が書き足します。
	/// </summary>
	public class Account
	{
		public string ServiceUserId { get; set; } = string.Empty;

		/// <summary>選んだアプリの ID ("Acc10")。</summary>
		public string CurrentAppId { get; set; } = string.Empty;

		/// <summary>LoginFirst が発行した証明書トークン。</summary>
		public string CertTokenId { get; set; } = string.Empty;

		public string CertCookie { get; set; } = string.Empty;

		public string SystemUserId { get; set; } = string.Empty;

		/// <summary>システムユーザーのパスワード (StringTool.EncodeByTripleDES で暗号化したもの)。</summary>
		public string SystemUserPassword { get; set; } = string.Empty;

		/// <summary>システムユーザーのパスワードの平文。</summary>
		public string PlaneSystemUserPassword
		{
			get { return StringTool.DecodeByTripleDES(this.SystemUserPassword); }
		}

		public string CurrentDataAreaName { get; set; } = string.Empty;
	}

	/// <summary>
	/// 端末の既定のデータベースの Account テーブル (1 行、無ければ作ります)。
	/// </summary>
	public class DAAccount
	{
		private const string Columns = "ServiceUserId, CurrentAppId, CertTokenId, CertCookie, SystemUserId, SystemUserPassword, CurrentDataAreaName";

		/// <summary>保存した Account を返します。無ければ空の Account です。</summary>
		public Account Get(SqliteScope parentScope)
		{
			using (var scope = new SqliteScope(parentScope))
			{
				CreateTableIfNeed(scope);
				using (var reader = scope.ExecuteReader("SELECT " + Columns + " FROM Account"))
				{
					if (!reader.Read())
					{
						return new Account();
					}
					return new Account
					{
						ServiceUserId = reader.GetString(0),
						CurrentAppId = reader.GetString(1),
						CertTokenId = reader.GetString(2),
						CertCookie = reader.GetString(3),
						SystemUserId = reader.GetString(4),
						SystemUserPassword = reader.GetString(5),
						CurrentDataAreaName = reader.GetString(6),
					};
				}
			}
		}

		/// <summary>Account を保存します (前の行と置き換えます)。</summary>
		public void Save(SqliteScope parentScope, Account account)
		{
			using (var scope = new SqliteScope(parentScope))
			{
				CreateTableIfNeed(scope);
				scope.ExecuteNonQuery("DELETE FROM Account");
				scope.ExecuteNonQuery("INSERT INTO Account (" + Columns + ") VALUES (@ServiceUserId, @CurrentAppId, @CertTokenId, @CertCookie, @SystemUserId, @SystemUserPassword, @CurrentDataAreaName)", new
				{
					account.ServiceUserId,
					account.CurrentAppId,
					account.CertTokenId,
					account.CertCookie,
					account.SystemUserId,
					account.SystemUserPassword,
					account.CurrentDataAreaName,
				});
			}
		}

		private static void CreateTableIfNeed(SqliteScope scope)
		{
			scope.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS [Account] ([ServiceUserId] TEXT NOT NULL, [CurrentAppId] TEXT NOT NULL, [CertTokenId] TEXT NOT NULL, [CertCookie] TEXT NOT NULL, [SystemUserId] TEXT NOT NULL, [SystemUserPassword] TEXT NOT NULL, [CurrentDataAreaName] TEXT NOT NULL)");
		}
	}
}
