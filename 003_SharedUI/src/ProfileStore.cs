/*
 * Reads and writes string and boolean settings under keys prefixed by program and unit, stored
 * either in a shared in-memory dictionary or in DeviceProfile. Writes to DeviceProfile only mark
 * the store as changed. They are saved together when the store is disposed, so the store belongs
 * in a using block.
 */
using System;
using System.Collections.Generic;

namespace SharedUI
{
    /// <summary>
    /// プログラムのプロファイル (PcaAppContext.OpenProfile が開く保存値)。キーは開いた単位ごとに分かれ、
    /// 端末の DeviceProfile に Dispose で保存します。セッション単位のものは保存せず、アプリの実行中だけ持ちます。
    /// </summary>
    public class ProfileStore : IDisposable
    {
        /// <summary>
        /// キーの前に付ける、プログラムと単位を表す文字列。
        /// </summary>
        private readonly string m_Prefix;

        /// <summary>
        /// セッション単位の値 (null なら DeviceProfile)。
        /// </summary>
        private readonly IDictionary<string, string> m_Session;

        private readonly DeviceProfile m_Profile;

        private bool m_IsChanged;

        internal ProfileStore(string prefix, IDictionary<string, string> session)
        {
            this.m_Prefix = prefix;
            this.m_Session = session;
            // A DeviceProfile is created only for persisted stores; session stores never touch it.
            if (session == null)
            {
                this.m_Profile = new DeviceProfile();
            }
        }

        /// <summary>
        /// 値を取り出します。無ければ null。
        /// </summary>
        public string GetString(string key)
        {
            return this.GetString(key, null);
        }

        /// <summary>
        /// 値を取り出します。無ければ defaultValue。
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            if (this.m_Session != null)
            {
                // Session lookups use the same prefixed key, so a value written by one store is
                // visible to any other store opened with the same prefix.
                return this.m_Session.TryGetValue(this.m_Prefix + key, out var value) ? value : defaultValue;
            }
            return this.m_Profile.GetValueOrDefault(this.m_Prefix + key, defaultValue);
        }

        public void SetString(string key, string value)
        {
            if (this.m_Session != null)
            {
                this.m_Session[this.m_Prefix + key] = value;
                // Session writes return before the change flag is set, so disposing a session
                // store saves nothing.
                return;
            }
            this.m_Profile.AddOrUpdateValue(this.m_Prefix + key, value);
            this.m_IsChanged = true;
        }

        /// <summary>
        /// 真偽値を取り出します。無ければ defaultValue。
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            // Values are stored as bool.ToString text, True or False. Any other text, or a missing
            // key, gives defaultValue.
            return bool.TryParse(this.GetString(key), out var value) ? value : defaultValue;
        }

        public void SetBoolean(string key, bool value)
        {
            this.SetString(key, value.ToString());
        }

        /// <summary>
        /// 変更した値を保存します。
        /// </summary>
        public void Dispose()
        {
            if (this.m_IsChanged)
            {
                this.m_Profile.Save();
            }
        }
    }
}
