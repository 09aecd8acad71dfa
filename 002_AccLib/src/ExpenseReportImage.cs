using System;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 経費申請の添付画像を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class ExpenseReportImage : ICloneable
	{
		#region バリデーション

		/// <summary>
		/// [経費申請添付画像]の値の妥当性の検証を行います。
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
			// Only ExpenseReportId and ImageName are checked, in that order, stopping at the first
			// failure. The class has no Id of its own.
			try
			{
				/// ExpenseReportId
				if (!ValidateExpenseReportId(ExpenseReportId, throwOnError))
				{
					return false;
				}
				/// ImageName
				if (!ValidateImageName(ImageName, throwOnError))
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

		private static bool ValidateExpenseReportId(int expenseReportId, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						// This uses the label "経費申請ID", the same one the header uses for its own
						// Id.
						EntityValidator.CheckGreater<int>(expenseReportId, 0, "経費申請ID");
					}
				);
		}

		private static bool ValidateImageName(string imageName, bool throwOnError)
		{
			return EntityValidator.ValidateHelper
				(
					throwOnError,
					delegate
					{
						EntityValidator.CheckNull(imageName, "画像識別名");
						EntityValidator.CheckEmpty(imageName, "画像識別名");
						// ImageName is required: it must be non-null and non-empty, with at most
						// 256 characters. Null is checked before the other two checks.
						EntityValidator.CheckLength(imageName, 256, "画像識別名");
					}
				);
		}

		#endregion バリデーション

		#region プロパティ

		///	<summary>
		///	[経費申請ID]の値
		///	</summary>
		///	<value>[経費申請ID]の値です。</value>
		public int ExpenseReportId
		{
			get { return m_ExpenseReportId; }
			set { m_ExpenseReportId = value; }
		}

		/// <summary>
		///	[画像識別名]のプライベートな変数です。
		///	</summary>
		private string m_ImageName = string.Empty;

		/// <summary>
		///	[画像識別名]の値
		///	</summary>
		///	<value>[画像識別名]の値です。</value>
		public string ImageName
		{
			get { return m_ImageName; }
			set { m_ImageName = value; }
		}

		#endregion プロパティ

		#region 実装

		/// <summary>
		/// Clone goes through Extentions.CloneBySerializer, so fields added here should keep to
		/// serializable types.
		/// </summary>
		public object Clone()
		{
			return Extentions.CloneBySerializer(this);
		}

		#endregion 実装

		#region プライベートメンバの変数

		///	<summary>
		///	[経費申請ID]の変数です。
		///	</summary>
		private int m_ExpenseReportId;

		#endregion
	}
}
