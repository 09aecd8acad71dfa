/*
 * ExpenseReportHeader is the top-level expense report entity. It carries report fields such as the
 * report type, state, dates, total and journal links. It also holds two live lists: BodyList of
 * ExpenseReportBody rows and ImageList of ExpenseReportImage attachments. Validate checks the
 * header fields one by one in a fixed order and returns false at the first failure. It then
 * descends into every body, which in turn validates its own details, and into every image, calling
 * their Validate with throwOnError true. The string indexer finds a body by its BodyType, and
 * Clone delegates to Extentions.CloneBySerializer.
 */
using System;
using System.Collections.Generic;
using TORMETO.CloudLib;

using System.Linq;

namespace AccLib
{
	/// <summary>
	/// 経費申請内容を表現する  エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class ExpenseReportHeader : ICloneable
	{
		#region プロパティ
		///<summary>
		///キー加えて、Key名のみしか持たない添字アクセッサを実装します。
		///</summary>
		///<param name="bodyType">アクセスするKeyを表す値です。</param>
		///<returns>指定したKeyの値</returns>
		public ExpenseReportBody this[string bodyType]
		{
			get
			{
				// SingleOrDefault returns null when no body has the given BodyType and throws
				// InvalidOperationException when two or more do. For example,
				// header["LodgingCost"] is null on a report with no lodging row, so callers must
				// check for null. ExpenseReportBody's indexer differs here: it uses Single and
				// throws when nothing matches.
				return BodyList.SingleOrDefault(body => body.BodyType == bodyType);
			}
		}

		///	<summary>
		///	[申請内容]の参照を取得するためのプロパティです。
		///	</summary>
		///	<value>[申請内容]の参照です。</value>
		public List<ExpenseReportBody> BodyList
		{
			// Returns the list field itself, which is created at construction. Bodies are added to
			// and removed from this list, and nothing in this class copies the header's Id into a
			// body's ExpenseReportId.
			get { return m_BodyList; }
		}

		///	<summary>
		///	[画像情報]の参照を取得するためのプロパティです。
		///	</summary>
		///	<value>[画像情報]の参照です。</value>
		public List<ExpenseReportImage> ImageList
		{
			// Also returned without copying. There is no setter, so the list is filled in place by
			// whoever builds the report.
			get { return m_ImageList; }
		}
		#endregion プロパティ

		#region バリデーション

		/// <summary>
		/// [経費申請]の値の妥当性の検証を行います。
		/// </summary>
		/// <param name="throwOnError">
		/// 検証エラーが生じた時に、<see cref="TormetoValidateException"/> を発行するかどうかの
		/// 真偽値 (この値が false の場合、戻り値で妥当性を返却します。)
		/// </param>
		/// <returns>検証成功の場合は true、失敗の場合は false。</returns>
		/// <remarks> ・すべての属性の検証を行います。 <br />
		///           ・<paramref name="throwOnError"/> が false の場合、検証エラーが発生した場合の 
		///           ログ情報は呼び出し側で出力 する必要があります。<br />
		///           ・本メソッドでは、属性間の依存関係チェック や リレーションデータ (主キー / 外部キー) 
		///           等のチェック は行いません。</remarks>
		/// <exception cref="TormetoIllegalArgumentException">
		/// 引数が不正です。
		/// </exception>
		public bool Validate(bool throwOnError)
		{
			/// Id
			if (!ValidateId(Id, throwOnError))
			{
				// The first failing field ends validation here, so a report with a bad Id reports
				// nothing about its other fields. Unlike the body, detail and image classes, this
				// method has no try/catch around its checks.
				return false;
			}
			/// ExpenseReportType
			if (!ValidateExpenseType(ExpenseReportType, throwOnError))
			{
				return false;
			}
			/// State
			if (!ValidateState(State, throwOnError))
			{
				return false;
			}
			/// Date
			if (!ValidateDate(Date, throwOnError))
			{
				return false;
			}
			/// DateText
			if (!ValidateDateText(DateText, throwOnError))
			{
				return false;
			}
			/// Business
			if (!ValidateBusiness(Business, throwOnError))
			{
				return false;
			}
			/// BusinessTo
			if (!ValidateBusinessTo(BusinessTo, throwOnError))
			{
				return false;
			}
			/// FromDate
			if (!ValidateFromDate(FromDate, throwOnError))
			{
				return false;
			}
			/// EndDate
			if (!ValidateEndDate(EndDate, throwOnError))
			{
				return false;
			}
			/// Memo
			if (!ValidateMemo(Memo, throwOnError))
			{
				return false;
			}
			/// TotalMoney
			if (!ValidateTotalMoney(TotalMoney, throwOnError))
			{
				return false;
			}
			/// FirstJournalId
			if (!ValidateFirstJournalId(FirstJournalId, throwOnError))
			{
				return false;
			}
			/// JournalId
			if (!ValidateJournalId(JournalId, throwOnError))
			{
				return false;
			}
			/// Number
			if (!ValidateNumber(Number, throwOnError))
			{
				return false;
			}
			/// ImageCount
			if (!ValidateImageCount(ImageCount, throwOnError))
			{
				return false;
			}
			///	UniqueId
			if (!ValidateUniqueId(UniqueId, throwOnError))
			{
				return false;
			}
			/// BodyList
			if (!ValidateBodyList(BodyList, throwOnError))
			{
				return false;
			}
			/// ImageList
			if (!ValidateImageList(ImageList, throwOnError))
			{
				return false;
			}
			// Reaching this line means every header field, every body with its details, and every
			// image passed. FirstJournalUpdateTime, JournalUpdateTime, FromDateText and
			// RefExpenseReportHeaderId are not checked by any step above.
			return true;
		}

		private static bool ValidateId(int id, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(id, 0, "経費申請ID");
					}
				);
		}

		private static bool ValidateExpenseType(string expenseReportType, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// ExpenseReportType must be non-null, non-empty and within the limit of
						// 20. The values in ExpenseReportTypeString are not enforced, so any other
						// string that passes these checks is accepted.
						EntityValidator.CheckNull(expenseReportType, "パターン種別名");
						EntityValidator.CheckEmpty(expenseReportType, "パターン種別名");

						EntityValidator.CheckLength(expenseReportType, 20, "パターン種別名");
					}
				);
		}

		private static bool ValidateState(ExpenseReportState state, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// State is an enum value type, so no null check applies to it. Instead it
						// goes to CheckEnum together with typeof(ExpenseReportState).
						EntityValidator.CheckEnum(state, typeof(ExpenseReportState), "申請状態");
					}
				);
		}

		private static bool ValidateDate(IntDate date, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// Date, FromDate and EndDate all go through CheckDateEmpty with the same
						// false flag. Nothing in Validate compares FromDate with EndDate, so their
						// relative order is not checked here.
						EntityValidator.CheckDateEmpty(date, false, "申請日");
					}
				);
		}

		private static bool ValidateDateText(string dateText, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// DateText, BusinessTo, Memo and UniqueId receive only a length check,
						// with no CheckNull or CheckEmpty. Business, in the next validator, must
						// also be non-null and non-empty.
						EntityValidator.CheckLength(dateText, 20, "申請日文字列");
					}
				);
		}

		private static bool ValidateBusiness(string business, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckNull(business, "用件");
						EntityValidator.CheckEmpty(business, "用件");
						// Business has the same limit of 40 as BusinessTo and Memo.
						EntityValidator.CheckLength(business, 40, "用件");
					}
				);
		}

		private static bool ValidateBusinessTo(string businessTo, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckLength(businessTo, 40, "用務先");
					}
				);
		}

		private static bool ValidateFromDate(IntDate fromDate, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckDateEmpty(fromDate, false, "実施日(開始)");
					}
				);
		}

		private static bool ValidateEndDate(IntDate endDate, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckDateEmpty(endDate, false, "実施日(終了)");
					}
				);
		}

		private static bool ValidateMemo(string memo, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckLength(memo, 40, "メモ文字列");
					}
				);
		}

		private static bool ValidateTotalMoney(decimal totalMoney, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// The bounds are 11-digit values, -99999999999 and 99999999999. The casts
						// turn the long literals into decimal so they match the generic argument;
						// for example, a total of 12345 lies between both bounds. CheckZeroEnd
						// then receives 0 as its second argument.
						EntityValidator.CheckGreater<decimal>(totalMoney, (decimal)-99999999999, "合計金額");
						EntityValidator.CheckLessThan<decimal>(totalMoney, (decimal)99999999999, "合計金額");
						EntityValidator.CheckZeroEnd(totalMoney, 0, "合計金額");
					}
				);
		}

		private static bool ValidateFirstJournalId(int firstJournalId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// FirstJournalId, JournalId, Number and ImageCount are all compared
						// against 0 through CheckGreater, the same bound used for Id.
						EntityValidator.CheckGreater<int>(firstJournalId, 0, "初代伝票ID");
					}
				);
		}

		private static bool ValidateJournalId(int journalId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(journalId, 0, "伝票ID");
					}
				);
		}

		private static bool ValidateNumber(int number, bool throwOnError) 
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(number, 0, "伝票番号");
					}
				);
		}

		private static bool ValidateImageCount(int imageCount, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// ImageCount is validated as a number on its own. Nothing compares it with
						// ImageList.Count, so the two can disagree without any check failing.
						EntityValidator.CheckGreater<int>(imageCount, 0, "添付画像件数");
					}
				);
		}

		private static bool ValidateUniqueId(string uniqueId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// UniqueId only has its length limited, to 40; nothing here inspects its
						// format.
						EntityValidator.CheckLength(uniqueId, 40, "ユニークGUID");
					}
				);
		}

		private static bool ValidateBodyList(List<ExpenseReportBody> bodyList, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// CheckNull runs before ForEach. Each body is then validated with
						// throwOnError true, which also validates every detail of that body. A
						// failing detail anywhere in the tree therefore surfaces as an exception
						// inside this delegate rather than as a false return.
						EntityValidator.CheckNull(bodyList, "申請内容一覧");
						bodyList.ForEach
							(
							 delegate(ExpenseReportBody expenseReportBody)
							 {
								 EntityValidator.CheckNull(expenseReportBody, "経費申請内容");
								 expenseReportBody.Validate(true);
							 }
							);
					}
				);
		}

		private static bool ValidateImageList(List<ExpenseReportImage> imageList, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckNull(imageList, "画像一覧");
						imageList.ForEach
							(
							 delegate(ExpenseReportImage expenseReportImage)
							 {
								 EntityValidator.CheckNull(expenseReportImage, "経費申請添付画像");
								 // Images are handled the same way as bodies. Each entry must be
								 // non-null and pass ExpenseReportImage.Validate(true), which
								 // checks its ExpenseReportId and ImageName.
								 expenseReportImage.Validate(true);
							 }
							);
					}
				);
		}
		#endregion バリデーション

		#region プロパティ

		///	<summary>
		///	[ID]の値
		///	</summary>
		///	<value>[ID]の値です。</value>
		public int Id
		{
			get { return m_Id; }
			// Setting Id does not pass the value on to the ExpenseReportId of the bodies or
			// images. Those are separate fields, and each is checked against 0 on its own.
			set { m_Id = value; }
		}

		///	<summary>
		///	[参照元経費申請ID]の値
		///	</summary>
		///	<value>[参照元経費申請ID]の値です。</value>
		public int RefExpenseReportHeaderId { get; set; }

		///	<summary>
		///	[パターン種別名]の値です。
		///	</summary>
		public static class ExpenseReportTypeString
		{
			///	<summary>
			///	[仮払い]
			///	</summary>
			public const string SuspensePayments = "SuspensePayments";
			///	<summary>
			///	[出張旅費]
			///	</summary>
			public const string TravelingExpenses = "TravelingExpenses";
		}

		/// <summary>
		/// [パターン種別名]の値
		/// </summary>
		/// <value>[パターン種別名]の値です。</value>
		public string ExpenseReportType
		{
			get { return m_ExpenseReportType; }
			set { m_ExpenseReportType = value; }
		}

		/// <summary>
		///	[状態]の値
		///	</summary>
		///	<value>[状態]の値です。</value>
		public ExpenseReportState State
		{
			get { return m_State; }
			set { m_State = value; }
		}

		/// <summary>
		/// [申請日]の値
		/// </summary>
		///	<value>[申請日]の値です。</value>
		public IntDate Date
		{
			get { return m_Date; }
			set { m_Date = value; }
		}

		/// <summary>
		/// [申請日文字列]の値
		/// </summary>
		///	<value>[申請日文字列]の値です。</value>
		public string DateText
		{
			get { return m_DateText; }
			set { m_DateText = value; }
		}

		/// <summary>
		/// [用件]の値
		/// </summary>
		///	<value>[用件]の値です。</value>
		public string Business
		{
			get { return m_Business; }
			set { m_Business = value; }
		}

		/// <summary>
		/// [用務先]の値
		/// </summary>
		///	<value>[用務先]の値です。</value>
		public string BusinessTo
		{
			get { return m_BusinessTo; }
			set { m_BusinessTo = value; }
		}

		/// <summary>
		/// [実施時期(開始)]の値
		/// </summary>
		///	<value>[実施時期(開始)]の値です。</value>
		public IntDate FromDate
		{
			get { return m_FromDate; }
			set { m_FromDate = value; }
		}

		/// <summary>
		/// [実施時期(終了)]の値
		/// </summary>
		///	<value>[実施時期(終了)]の値です。</value>
		public IntDate EndDate
		{
			get { return m_EndDate; }
			set { m_EndDate = value; }
		}

		/// <summary>
		/// [メモ]の値
		/// </summary>
		///	<value>[メモ]の値です。</value>
		public string Memo
		{
			get { return m_Memo; }
			set { m_Memo = value; }
		}

		/// <summary>
		/// [合計金額]の値
		/// </summary>
		///	<value>[合計金額]の値です。</value>
		public decimal TotalMoney
		{
			get { return m_TotalMoney; }
			// TotalMoney is stored as given; nothing in this class adds up body or detail values
			// into it.
			set { m_TotalMoney = value; }
		}

		/// <summary>
		/// [初代伝票ID]の値
		/// </summary>
		///	<value>[初代伝票ID]の値です。</value>
		public int FirstJournalId
		{
			get { return m_FirstJournalId; }
			set { m_FirstJournalId = value; }
		}

		/// <summary>
		/// [伝票ID]の値
		/// </summary>
		///	<value>[伝票ID]の値です。</value>
		public int JournalId
		{
			get { return m_JournalId; }
			set { m_JournalId = value; }
		}

		/// <summary>
		/// [伝票番号]の値
		/// </summary>
		///	<value>[伝票番号]の値です。</value>
		public int Number
		{
			get { return m_Number; }
			set { m_Number = value; }
		}

		/// <summary>
		/// [初代伝票更新時間]の値
		/// </summary>
		///	<value>[初代伝票更新時間]の値です。</value>
		public DateTime FirstJournalUpdateTime
		{
			// FirstJournalUpdateTime and JournalUpdateTime are plain stored values with no
			// validator.
			get { return m_FirstJournalUpdateTime; }
			set { m_FirstJournalUpdateTime = value; }
		}

		/// <summary>
		/// [伝票更新時間]の値
		/// </summary>
		///	<value>[伝票更新時間]の値です。</value>
		public DateTime JournalUpdateTime
		{
			get { return m_JournalUpdateTime; }
			set { m_JournalUpdateTime = value; }
		}

		/// <summary>
		/// [添付画像件数]の値
		/// </summary>
		///	<value>[添付画像件数]の値です。</value>
		public int ImageCount
		{
			get { return m_ImageCount; }
			set { m_ImageCount = value; }
		}

		///	<summary>
		///	[ユニークGUID]の値
		///	</summary>
		///	<value>[ユニークGUID]の値です。</value>
		public string UniqueId
		{
			get { return m_UniqueId; }
			set { m_UniqueId = value; }
		}

		/// <summary>
		///	[実施日(開始)文字列]の値
		///	</summary>
		///	<value>[実施日(開始)文字列]の値です。</value>
		public string FromDateText 
		{
			get { return m_FromDateText; }
			// FromDateText has no validator, unlike DateText, which is limited to 20.
			set { m_FromDateText = value; }
		}
		#endregion プロパティ

		#region 実装

		public object Clone()
		{
			// All copying goes through Extentions.CloneBySerializer. BodyList and ImageList are
			// fields of this Serializable object and are passed to that helper along with every
			// other field.
			return Extentions.CloneBySerializer(this);
		}

		#endregion 実装

		#region プライベートメンバの変数

		///	<summary>
		///	[ID]のプライベートな変数です。
		///	</summary>
		private int m_Id;
		///	<summary>
		///	[パターン種別名]のプライベートな変数です。
		///	</summary>
		private string m_ExpenseReportType = string.Empty;
		///	<summary>
		///	[状態]のプライベートな変数です。
		///	</summary>
		private ExpenseReportState m_State;
		///	<summary>
		///	[申請日]のプライベートな変数です。
		///	</summary>
		private IntDate m_Date;
		///	<summary>
		///	[申請日文字列]のプライベートな変数です。
		///	</summary>
		private string m_DateText = string.Empty; 
		///	<summary>
		///	[申請内容]のプライベートな変数です。
		///	</summary>
		private List<ExpenseReportBody> m_BodyList = new List<ExpenseReportBody>();
		///	<summary>
		///	[用件]のプライベートな変数です。
		///	</summary>
		private string m_Business = string.Empty;
		///	<summary>
		///	[用務先]のプライベートな変数です。
		///	</summary>
		private string m_BusinessTo = string.Empty;
		///	<summary>
		///	[実施時期(開始)]のプライベートな変数です。
		///	</summary>
		private IntDate m_FromDate;
		///	<summary>
		///	[実施時期(終了)]のプライベートな変数です。
		///	</summary>
		private IntDate m_EndDate;
		///	<summary>
		///	[メモ]のプライベートな変数です。
		///	</summary>
		private string m_Memo = string.Empty;
		///	<summary>
		///	[合計金額]のプライベートな変数です。
		///	</summary>
		private decimal m_TotalMoney;
		///	<summary>
		///	[初代伝票ID]のプライベートな変数です。
		///	</summary>
		private int m_FirstJournalId;
		///	<summary>
		///	[伝票ID]のプライベートな変数です。
		///	</summary>
		private int m_JournalId;
		///	<summary>
		///	[伝票番号]のプライベートな変数です。
		///	</summary>
		private int m_Number;
		///	<summary>
		///	[初代伝票更新時間]のプライベートな変数です。
		///	</summary>
		private DateTime m_FirstJournalUpdateTime;
		///	<summary>
		///	[伝票更新時間]のプライベートな変数です。
		///	</summary>
		private DateTime m_JournalUpdateTime;
		///	<summary>
		///	[添付画像件数]のプライベートな変数です。
		///	</summary>
		private int m_ImageCount;
		///	<summary>
		///	[ユニークGUID]のプライベートな変数です。
		///	</summary>
		private string m_UniqueId = string.Empty;
		///	<summary>
		///	[画像情報]のプライベートな変数です。
		///	</summary>
		private List<ExpenseReportImage> m_ImageList = new List<ExpenseReportImage>();
		///	<summary>
		///	[実施日(開始)文字列]のプライベートな変数です。
		///	</summary>
		private string m_FromDateText = string.Empty;

		#endregion 	
	}
}
