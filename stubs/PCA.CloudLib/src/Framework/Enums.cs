// 代役 (stand-in): PCA.CloudLib の列挙型 (MasterLockType ほか)。
namespace PCA.CloudLib
{
	/// <summary>
	/// マスターロックの種類 (MasterLock.LockType、int で保存)。部品ごとに名前が違うため同じ値に別名があります。
	/// 0: ロックなし、1: 入力注意、2: ロック (参照のみ)、3: ロックして名前も不明にする。
	/// </summary>
	public enum MasterLockType
	{
		None = 0,
		NONE = None,
		Free = None,
		Regular = None,
		/// <summary>入力注意</summary>
		Warn = 1,
		/// <summary>ロック (参照のみ)</summary>
		Lock = 2,
		ReadOnly = Lock,
		READONLY = Lock,
		PermanentLock = Lock,
		/// <summary>ロックして名前も見せない</summary>
		LockAndNameUnknown = 3,
		Name = LockAndNameUnknown,
		NoDataRegister = LockAndNameUnknown,
		REPLACEABLE = LockAndNameUnknown,
	}

	/// <summary>
	/// 端数処理。
	/// </summary>
	public enum FractionRoundType
	{
		/// <summary>切り捨て</summary>
		RoundDown,
		/// <summary>切り上げ</summary>
		RoundUp,
		/// <summary>四捨五入</summary>
		Round,
	}

	/// <summary>
	/// データの状態 (経費申請の State で、取り消されていないもの)。
	/// </summary>
	public enum DataState
	{
		Add = 1,
		Update = 2,
	}
}
