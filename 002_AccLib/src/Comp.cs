using System;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 会社の会計情報を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class Comp : ICloneable
	{
		#region プロパティ

		/// <summary>
		/// 会計情報を個別に扱うIDを表現するプロパティです。
		/// </summary>
		public int Id
		{
			get { return m_Id; }
			set { m_Id = value;}
		}

		/// <summary>
		/// [会計開始日]の値
		/// </summary>
		public IntDate StartDate
		{
			// StartDate, EndDate and JournalLockDate have no initializer and hold default(IntDate)
			// until assigned. Nothing in this class checks that StartDate comes before EndDate, or
			// that the lock date falls between them.
			get { return m_StartDate; }
			set { m_StartDate = value;}
		}

		/// <summary>
		/// [会計終了日]の値
		/// </summary>
		public IntDate EndDate
		{
			get { return m_EndDate; }
			set { m_EndDate = value;}
		}

		/// <summary>
		/// [期表示タイプ]の値
		/// </summary>
		public KoyomiMode KoyomiMode
		{
			get { return m_KoyomiMode; }
			set { m_KoyomiMode = value;}

		}

		/// <summary>
		/// [部門管理モード]の値
		/// </summary>
		public BuManageMode BuManageMode
		{
			get { return m_BuManageMode; }
			set { m_BuManageMode = value;}
		}

		/// <summary>
		/// [伝票番号モード]の値
		/// </summary>
		public JournalNumberMode JournalNumberMode
		{
			get { return m_JournalNumberMode; }
			set {m_JournalNumberMode = value;}
		}

		/// <summary>
		/// [伝票番号チェックモード]の値
		/// </summary>
		public JournalNumberCheckMode JournalNumberCheckMode
		{
			get { return m_JournalNumberCheckMode; }
			set {m_JournalNumberCheckMode = value;}
		}

		/// <summary>
		/// [ロック日]の値
		/// </summary>
		public IntDate JournalLockDate
		{
			get { return m_JournalLockDate; }
			set { m_JournalLockDate = value;}
		}

		/// <summary>
		/// [伝票承認モード]の値
		/// </summary>
		public JournalApprovalMode JournalApprovalMode
		{
			get { return m_JournalApprovalMode; }
			set { m_JournalApprovalMode = value;}
		}

		/// <summary>
		/// [消費税伝票処理モード]の値
		/// </summary>
		public TaxMode TaxMode
		{
			get { return m_TaxMode; }
			set { m_TaxMode = value; }
		}

		/// <summary>
		/// [消費税計算モード]の値
		/// </summary>
		public TaxCalcMode TaxCalcMode
		{
			get { return m_TaxCalcMode; }
			set {m_TaxCalcMode = value;}
		}

		/// <summary>
		/// [消費税端数処理モード]の値
		/// </summary>
		public TaxRoundType TaxRoundMode
		{
			// The property is named TaxRoundMode but its type is TaxRoundType.
			get { return m_TaxRoundMode; }
			set { m_TaxRoundMode = value; }
		}

		/// <summary>
		/// [既定の科目属性パターン]の値
		/// </summary>
		public int DefaultKmkAttributePattern
		{
			// DefaultKmkAttributePattern starts at 0 and is not range-checked here.
			get { return m_DefaultKmkAttributePattern; }
			set { m_DefaultKmkAttributePattern = value; }
		}

		/// <summary>
		///	[データバージョン]の値
		///	</summary>
		///	<value>[データバージョン]の値です。</value>
		public String DataVersion
		{
			// DataVersion and SDODataVersion start as String.Empty, while the setters accept null.
			get { return m_DataVersion; }
			set { m_DataVersion = value; }
		}

		/// <summary>
		/// [会社更新時間]の値
		/// </summary>
		public DateTime UpdateTime
		{
			get { return m_UpdateTime; }
			set { m_UpdateTime = value; }
		}

		/// <summary>
		///	[基準月対策版SDO維持データバージョン]の値
		///	</summary>
		///	<value>[基準月対策版SDO維持データバージョン]の値です。</value>
		public String SDODataVersion
		{
			get { return m_SDODataVersion; }
			set { m_SDODataVersion = value; }
		}

		/// <summary>
		/// [ロック伝票以後区分]の値
		/// </summary>
		public JournalClass JournalLockJournalClass
		{
			get { return m_JournalLockJournalClass; }
			set { m_JournalLockJournalClass = value; }
		}
		#endregion プロパティ

		#region 実装
		/// <summary>
		/// Clone goes through Extentions.CloneBySerializer, so every field type here has to stay
		/// serializable.
		/// </summary>
		public object Clone()
		{
			return Extentions.CloneBySerializer(this);

		}
		#endregion 実装
		#region プライベートメンバの変数

		/// <summary>
		/// [ID]のプライベートな変数です。
		/// </summary>
		private int m_Id;

		/// <summary>
		/// [会計開始日]のプライベートな変数です。
		/// </summary>
		private IntDate m_StartDate;

		/// <summary>
		/// [会計終了日]のプライベートな変数です。
		/// </summary>
		private IntDate m_EndDate;

		/// <summary>
		/// [部門管理モード]のプライベートな変数です。
		/// </summary>
		private BuManageMode m_BuManageMode;

		/// <summary>
		/// [伝票番号モード]のプライベートな変数です。
		/// </summary>
		private JournalNumberMode m_JournalNumberMode;

		/// <summary>
		/// [ロック日]のプライベートな変数です。
		/// </summary>
		private IntDate m_JournalLockDate;

		/// <summary>
		/// [伝票承認モード]のプライベートな変数です。
		/// </summary>
		private JournalApprovalMode m_JournalApprovalMode;

		/// <summary>
		/// [消費税端数処理モード]のプライベートな変数です。
		/// </summary>
		private TaxRoundType m_TaxRoundMode;

		/// <summary>
		/// [既定の科目属性パターン]のプライベートな変数です。
		/// </summary>
		private int m_DefaultKmkAttributePattern;

		/// <summary>
		/// [会社更新時間]のプライベートな変数です。
		/// </summary>
		private DateTime m_UpdateTime;

		/// <summary>
		/// Explicit defaults for a new Comp are set here and below: KoyomiMode.Year,
		/// JournalNumberCheckMode.Allow, TaxMode.Proportional, TaxCalcMode.Bill and
		/// JournalLockJournalClass.Close3. BuManageMode, JournalNumberMode, JournalApprovalMode and
		/// TaxRoundMode have no initializer and start at their enum's zero value.
		/// </summary>
		private KoyomiMode m_KoyomiMode = KoyomiMode.Year;

		/// <summary>
		/// [伝票番号チェックモード]のプライベートな変数です。
		/// </summary>
		private JournalNumberCheckMode	m_JournalNumberCheckMode = JournalNumberCheckMode.Allow;

		/// <summary>
		/// [消費税伝票処理モード]のプライベートな変数です。
		/// </summary>
		private TaxMode	m_TaxMode = TaxMode.Proportional;

		/// <summary>
		/// [消費税計算タイプ]のプライベートな変数です。
		/// </summary>
		private TaxCalcMode	m_TaxCalcMode = TaxCalcMode.Bill;

		/// <summary>
		///	[データバージョン]のプライベートな変数です。
		///	</summary>
		private String m_DataVersion = String.Empty;

		/// <summary>
		/// [基準月対策版SDO維持データバージョン]
		/// </summary>
		private string m_SDODataVersion = String.Empty;

		/// <summary>
		/// [ロック伝票以後区分]のプライベートな変数です。
		/// </summary>
		private JournalClass	m_JournalLockJournalClass = JournalClass.Close3;

		#endregion
	}
}
