/*
 * Keeps the app-lock settings and failure counters as one object cached in a static field. It is
 * loaded lazily from the DeviceProfile entry under ProfileKey and written back by Save. Limits
 * such as lockout time, attempt counts and the one-time-password validity are static and are not
 * saved. Changes made through Instance stay in memory until Save is called.
 */
using System;

namespace SharedUI
{
    /// <summary>
    /// アプリのロック (パスコード、ログイン失敗によるロックアウト、RSA SecurID の認証) の設定と状態。
    /// 端末の DeviceProfile に保存します。
    /// </summary>
    public class AppLockSettings
    {
        /// <summary>
        /// DeviceProfile のキー。
        /// </summary>
        private const string ProfileKey = "AppLockSettings";

        /// <summary>
        /// Filled on the first read of Instance and reused afterwards; Save does not replace it.
        /// </summary>
        private static AppLockSettings s_Instance;

        /// <summary>
        /// ロックアウトの時間。
        /// </summary>
        public static TimeSpan LockTime { get; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// RSA SecurID の認証の有効期間。
        /// </summary>
        public static TimeSpan RSASecurIdCertifyExpire { get; } = TimeSpan.FromHours(1);

        /// <summary>
        /// パスコードの入力をこの回数失敗するごとにロックアウト (またはデータ消去) します。
        /// </summary>
        public static int PasscodeMaxFailedAttempts { get; } = 5;

        /// <summary>
        /// サービスログインの認証をこの回数失敗するごとにロックアウトします。
        /// </summary>
        public static int ServiceMaxFailedAttempts { get; } = 5;

        /// <summary>
        /// システムユーザーの認証をこの回数失敗するごとにロックアウトします。
        /// </summary>
        public static int SystemMaxFailedAttempts { get; } = 5;

        /// <summary>
        /// 保存された設定を取得します。
        /// </summary>
        public static AppLockSettings Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    // An absent or empty stored value yields a new object with the property
                    // defaults, such as PasscodeOnActivate set to true.
                    var saved = new DeviceProfile().GetValueOrDefault(ProfileKey, string.Empty);
                    s_Instance = string.IsNullOrEmpty(saved) ? new AppLockSettings() : Extentions.XmlDeserialize<AppLockSettings>(saved);
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// ロックアウトを始めた時刻。
        /// </summary>
        public DateTime LockStartTime { get; set; } = DateTime.MinValue;

        public bool PasscodeEnabled { get; set; }

        public string Passcode { get; set; } = string.Empty;

        /// <summary>
        /// 起動時だけでなく、再開するたびにパスコードを求めるか。
        /// </summary>
        public bool PasscodeOnActivate { get; set; } = true;

        /// <summary>
        /// パスコードの入力に続けて失敗したときにローカルのデータを消去するか。
        /// </summary>
        public bool ClearServiceDataOnPasscodeFailed { get; set; }

        /// <summary>
        /// Failure counters are saved with the settings; nothing in this class resets them.
        /// </summary>
        public int PasscodeFailedAttempts { get; set; }

        public int ServiceLogonFailedAttempts { get; set; }

        /// <summary>
        /// 直前のサービスログインが認証で失敗したか。
        /// </summary>
        public bool ServiceLoginJustBeforeCertFailed { get; set; }

        public int SystemLogonFailedAttempts { get; set; }

        /// <summary>
        /// 直前のシステムユーザーのログインが認証で失敗したか。
        /// </summary>
        public bool SystemLoginJustBeforeCertFailed { get; set; }

        public int RSASecurIDCertifyFailedAttempts { get; set; }

        /// <summary>
        /// RSA SecurID のワンタイムパスワードを最後に認証した時刻。
        /// </summary>
        public DateTime RSASecurIDCertifiedTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Together with RSASecurIDCertifiedTime, these two values record the last accepted
        /// one-time password. IsCertifiedOneTimePassword can then accept the same user and password
        /// again within the validity period.
        /// </summary>
        public string RSASecurIDCertifiedTokenUserId { get; set; } = string.Empty;

        public string RSASecurIDCertifiedPassword { get; set; } = string.Empty;

        /// <summary>
        /// ワンタイムパスワードが、有効期間内にこのトークンユーザーで認証済みのものかを返します。
        /// </summary>
        public bool IsCertifiedOneTimePassword(string tokenUserId, string password)
        {
            // An empty password is rejected, which also covers the empty defaults. Otherwise both
            // strings must match exactly and the certification must be no more than one hour old.
            // Certified at T and checked at T+59 minutes gives true; at T+61 minutes it gives
            // false. With the MinValue default, the age is far beyond an hour.
            return !string.IsNullOrEmpty(password)
                && tokenUserId == this.RSASecurIDCertifiedTokenUserId
                && password == this.RSASecurIDCertifiedPassword
                && DateTime.Now - this.RSASecurIDCertifiedTime <= RSASecurIdCertifyExpire;
        }

        /// <summary>
        /// 設定を端末に保存します。
        /// </summary>
        public void Save()
        {
            var profile = new DeviceProfile();
            // The whole object, counters included, is serialized into one profile value;
            // profile.Save then writes the profile.
            profile.AddOrUpdateValue(ProfileKey, Extentions.XmlSerialize(this));
            profile.Save();
        }
    }
}
