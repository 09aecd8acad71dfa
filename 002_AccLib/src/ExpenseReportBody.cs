/*
 * ExpenseReportBody holds one content row of an expense report: a type name in BodyType, an
 * untyped Value, an order number, the owning report's id, and a live list of
 * ExpenseReportBodyDetail entries that the indexer and GetDetail search by detail type name.
 * Validate checks its own fields in a fixed order and stops at the first failure. It then
 * validates every detail entry by calling that entry's Validate with throwOnError set to true.
 * Clone hands the whole object to Extentions.CloneBySerializer, and the class is marked
 * Serializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 経費申請の明細情報（経費申請ヘッダ直下の明細情報）を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class ExpenseReportBody : ICloneable
	{
		#region プロパティ
		///<summary>
		///キー加えて、Key名のみしか持たない添字アクセッサを実装します。
		///</summary>
		///<param name="detailType">アクセスするKeyを表す値です。</param>
		///<returns>指定したKeyの値</returns>
		public object this[string detailType]
		{
			// Single matches ExpenseDetailType with ordinal string equality. It throws
			// InvalidOperationException when no detail or more than one detail has that type, so
			// this lookup needs exactly one detail per type name; for example, this["Money"]
			// returns the Value of the only detail whose ExpenseDetailType is "Money".
			get { return DetailList.Single(detail => detail.ExpenseDetailType == detailType).Value; }
		}

		/// <summary>
		/// 明細の詳細の値をLinqで検索するための、ヘルパメソッドです。
		/// </summary>
		/// <param name="detailType">検索する詳細種別名です。</param>
		/// <returns>指定した詳細種別名の明細詳細</returns>
		public ExpenseReportBodyDetail GetDetail(string detailType)
		{
			// Uses the same Single rule as the indexer, but returns the detail itself, so callers
			// can read or change its Id, Value or OrderNumber directly.
			return DetailList.Single(detail => detail.ExpenseDetailType == detailType);
		}

		///	<summary>
		///	[明細内容]の参照を取得するためのプロパティです。
		///	</summary>
		///	<value>[明細内容]の参照です。</value>
		public List<ExpenseReportBodyDetail> DetailList
		{
			// Returns the field itself, which is created at field initialisation. With no setter,
			// callers add and remove details on this same list.
			get { return m_DetailList; }
		}
		#endregion プロパティ

		#region バリデーション

		/// <summary>
		/// [経費申請内容]の値の妥当性の検証を行います。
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
			// Each check below returns false at the first failure, and the remaining checks are
			// skipped. The catch uses a bare throw, so a TormetoException from any check or from a
			// nested detail reaches the caller unchanged, with its original stack trace.
			try
			{
				/// Id
				if (!ValidateId(Id, throwOnError))
				{
					return false;
				}
				/// ExpenseReportId
				if (!ValidateExpenseReportId(ExpenseReportId, throwOnError))
				{
					return false;
				}
				/// BodyType
				if (!ValidateBodyType(BodyType, throwOnError))
				{
					return false;
				}
				/// Value
				if (!ValidateValue(Value, throwOnError))
				{
					return false;
				}
				/// OrderNumber
				if (!ValidateOrderNumber(OrderNumber, throwOnError))
				{
					return false;
				}
				/// DetailList
				if (!ValidateDetailList(DetailList, throwOnError))
				{
					return false;
				}
				
				return true;
			}
			catch (TormetoException)
			{
				// foreach 内でスローされた検証時例外を再スロー
				throw;
			}
		}

		private static bool ValidateId(int id, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(id, 0, "経費申請内容ID");
					}
				);
		}
		private static bool ValidateExpenseReportId(int expenseReportId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(expenseReportId, 0, "経費申請ID");
					}
				);
		}

		private static bool ValidateBodyType(string bodyType, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// BodyType must be non-null, non-empty and within the limit of 20. The
						// names in BodyTypeString are not enforced here, so any other string that
						// passes these three checks is accepted.
						EntityValidator.CheckNull(bodyType, "内容種別名");
						EntityValidator.CheckEmpty(bodyType, "内容種別名");

						EntityValidator.CheckLength(bodyType, 20, "内容種別名");
					}
				);
		}

		private static bool ValidateValue(object value, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckNull(value, "値");
					}
				);
		}

		private static bool ValidateOrderNumber(int orderNumber, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// OrderNumber is compared against 1, while the id fields in this class are
						// compared against 0.
						EntityValidator.CheckGreater<int>(orderNumber, 1, "並び順");
					}
				);
		}

		private static bool ValidateDetailList(List<ExpenseReportBodyDetail> detailList, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckNull(detailList, "申請内容詳細一覧");
						// Every detail is checked with throwOnError forced to true, whatever the
						// caller passed. A failing detail therefore signals through an exception
						// raised inside this delegate, not through a return value.
						detailList.ForEach
							(
							 delegate(ExpenseReportBodyDetail expenseReportBodyDetail)
							 {
								 // CheckNull on the entry runs before the entry's own Validate is
								 // called on it.
								 EntityValidator.CheckNull(expenseReportBodyDetail, "経費申請内容詳細");
								 expenseReportBodyDetail.Validate(true);
							 }
							);
					}
				);
		}

		#endregion バリデーション

		#region プロパティ

		///	<summary>
		///	[明細内容ID]の値
		///	</summary>
		///	<value>[明細内容ID]の値です。</value>
		public int Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		///	<summary>
		///	[申請ID]の値
		///	</summary>
		///	<value>[申請ID]の値です。</value>
		public int ExpenseReportId
		{
			get { return m_ExpenseReportId; }
			set { m_ExpenseReportId = value; }
		}

		///	<summary>
		///	申請内容種別名の値です。
		///	</summary>
		public static class BodyTypeString
		{
			///	<summary>
			///	[仮払い金]
			///	</summary>
			public const string SuspensePayments = "SuspensePayments";
			///	<summary>
			///	[仮払い金ID]
			///	</summary>
			public const string SuspensePaymentsId = "SuspensePaymentsId";
			///	<summary>
			///	[交通費]
			///	</summary>
			public const string TransportationCost = "TransportationCost";
			///	<summary>
			///	[雑費]
			///	</summary>
			public const string IncidentalCost = "IncidentalCost";
			///	<summary>
			///	[日当]
			///	</summary>
			public const string DailyAllowance = "DailyAllowance";
			///	<summary>
			///	[宿泊費]
			///	</summary>
			public const string LodgingCost = "LodgingCost";
		}

		///	<summary>
		///	申請内容種別名を取得/設定するためのプロパティです。
		///	</summary>
		///	<value>申請内容種別名を取得/設定するためのプロパティです。</value>
		public string BodyType
		{
			get { return m_BodyType; }
			set { m_BodyType = value; }
		}

		/// <summary>
		/// 値
		/// </summary>
		public object Value
		{
			// Value is typed object, and Validate only rejects null, so content of any type can be
			// stored here.
			get { return m_Value; }
			set { m_Value = value; }
		}

		///	<summary>
		///	[並び順]の値
		///	</summary>
		///	<value>[並び順]の値です。</value>
		public int OrderNumber
		{
			get { return m_OrderNumber; }
			set { m_OrderNumber = value; }
		}

		#endregion プロパティ

		#region 実装

		public object Clone()
		{
			// All copying is delegated to Extentions.CloneBySerializer. This class adds no
			// per-field copy logic, so DetailList and any later field are copied only as far as
			// that helper handles them.
			return Extentions.CloneBySerializer(this);

		}

		#endregion 実装

		#region プライベートメンバの変数

		///	<summary>
		///	[明細内容ID]のプライベートな変数です。
		///	</summary>
		private int m_Id;
		///	<summary>
		///	[申請ID]のプライベートな変数です。
		///	</summary>
		private int m_ExpenseReportId;
		///	<summary>
		///	[明細内容]のプライベートな変数です。
		///	</summary>
		private List<ExpenseReportBodyDetail> m_DetailList = new List<ExpenseReportBodyDetail>();
		///	<summary>
		///	[申請内容種別名]のプライベートな変数です。
		///	</summary>
		private string m_BodyType = string.Empty;
		///	<summary>
		///	[値]のプライベートな変数です。
		///	</summary>
		private object m_Value;
		///	<summary>
		///	[並び順]のプライベートな変数です。
		///	</summary>
		private int m_OrderNumber;

		#endregion
	}
}
