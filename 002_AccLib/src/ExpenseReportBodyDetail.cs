using System;
using System.Runtime.Serialization;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 経費申請の明細内容（経費申請ヘッダ直下の明細の内容）を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	[KnownType(typeof(IntDate))]
	public class ExpenseReportBodyDetail : ICloneable
	{
		#region バリデーション

		/// <summary>
		/// [経費申請内容詳細]の値の妥当性の検証を行います。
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
			// The checks stop at the first failing field and return false. A TormetoException is
			// rethrown unchanged.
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
				/// BodyId
				if (!ValidateBodyId(BodyId, throwOnError))
				{
					return false;
				}
				/// ExpenseDetailType
				if (!ValidateExpenseDetailType(ExpenseDetailType, throwOnError))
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
				return true;
			}
			catch (TormetoException)
			{
				// foreach 内でスローされた検証時例外を再スロー
				throw;
			}
		}

		private static bool ValidateId(int Id, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckGreater<int>(Id, 0, "経費申請内容詳細ID");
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

		private static bool ValidateBodyId(int BodyId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// BodyId uses the label "経費申請内容ID", which is also the label
						// ExpenseReportBody uses for its own Id.
						EntityValidator.CheckGreater<int>(BodyId, 0, "経費申請内容ID");
					}
				);
		}

		private static bool ValidateExpenseDetailType(string expenseDetailType, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// Null is checked first, so CheckEmpty and CheckLength are not handed
						// null.
						EntityValidator.CheckNull(expenseDetailType, "詳細種別名");
						EntityValidator.CheckEmpty(expenseDetailType, "詳細種別名");

						// The 20-character limit fits every ExpenseDetailTypeString constant. The
						// longest, "PlaceThrough", is 12 characters.
						EntityValidator.CheckLength(expenseDetailType, 20, "詳細種別名");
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
						// OrderNumber is compared against 1, while the ID fields are compared
						// against 0.
						EntityValidator.CheckGreater<int>(orderNumber, 1, "並び順");
					}
				);
		}

		#endregion バリデーション

		#region プロパティ

		///	<summary>
		///	[申請内容詳細ID]の値
		///	</summary>
		///	<value>[申請内容詳細ID]の値です。</value>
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
		///	[申請内容ID]の値
		///	</summary>
		///	<value>[申請内容ID]の値です。</value>
		public int BodyId
		{
			get { return m_BodyId; }
			set { m_BodyId = value; }
		}

		///	<summary>
		///	申請内容詳細種別名の値です。
		///	</summary>
		public static class ExpenseDetailTypeString
		{
			///	<summary>
			///	[日付]
			///	</summary>
			public const string Date = "Date";
			///	<summary>
			///	[出発地]
			///	</summary>
			public const string PlaceFrom = "PlaceFrom";
			///	<summary>
			///	[経由地]
			///	</summary>
			public const string PlaceThrough = "PlaceThrough";
			///	<summary>
			///	[到着地]
			///	</summary>
			public const string PlaceTo = "PlaceTo";
			///	<summary>
			///	[金額]
			///	</summary>
			public const string Money = "Money";
			///	<summary>
			///	[単価]
			///	</summary>
			public const string UnitPrice = "UnitPrice";
			///	<summary>
			///	[日帰り回数]
			///	</summary>
			public const string DayCount = "DayCount";
			///	<summary>
			///	[泊数]
			///	</summary>
			public const string NightCount = "NightCount";
			///	<summary>
			///	[摘要]
			///	</summary>
			public const string Remarks = "Remarks";
		}

		///	<summary>
		///	[申請内容詳細種別名]のプライベートな変数です。
		///	</summary>

		private string m_ExpenseDetailType = string.Empty;

		///	<summary>
		///	[申請内容詳細種別名]の値
		///	</summary>
		///	<value>[申請内容詳細種別名]の値です。</value>
		public string ExpenseDetailType
		{
			// ExpenseReportBody's indexer and GetDetail look details up by this value with Single.
			// A duplicate type within one body's DetailList makes those lookups throw.
			get { return m_ExpenseDetailType; }
			set { m_ExpenseDetailType = value; }
		}

		/// <summary>
		///	値を取得/設定するためのプロパティです。
		///	</summary>
		///	<value>値を取得/設定するためのプロパティです。</value>
		public object Value
		{
			// Value is typed object. The KnownType(typeof(IntDate)) mark on the class lets
			// data-contract serialization carry an IntDate held here.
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

		/// <summary>
		/// Clone goes through Extentions.CloneBySerializer, so whatever is stored in Value must be
		/// serializable too.
		/// </summary>
		public object Clone()
		{
			return Extentions.CloneBySerializer(this);
		}

		#endregion 実装

		#region プライベートメンバの変数

		///	<summary>
		///	[申請内容詳細ID]のプライベートな変数です。
		///	</summary>
		private int m_Id;
		///	<summary>
		///	[申請ID]のプライベートな変数です。
		///	</summary>
		private int m_ExpenseReportId;
		///	<summary>
		///	[申請内容ID]のプライベートな変数です。
		///	</summary>
		private int m_BodyId;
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
