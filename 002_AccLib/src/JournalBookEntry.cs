/*
 * Holds one locally kept cash-book line: a journal that pairs the own side (Main) with the
 * counterpart side (Match), each with department, account, sub-account, tax class and tax amounts.
 * It also holds the amount, running balance, and flags for whether it exists in the cloud and has
 * been acquired. The name and lock fields near the end are for display and are not saved. Validate
 * checks the stored inputs and either returns a flag or throws, depending on throwOnError.
 */
using System;

namespace AccLib
{
	/// <summary>
	/// 出納帳の１行（ローカルに保持する仕訳）を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class JournalBookEntry
	{
		/// <summary>[ローカルID]の値</summary>
		public int LocalId { get; set; }

		/// <summary>[クラウドに存在する]の値</summary>
		public bool ExistCloud { get; set; }

		/// <summary>[伝票ヘッダーID]の値</summary>
		public int JournalHeaderId { get; set; }

		/// <summary>[取引日付]の値</summary>
		public IntDate Date { get; set; }

		/// <summary>[伝票番号]の値</summary>
		public int Number { get; set; }

		/// <summary>[初期伝票番号]の値</summary>
		public int DefaultNumber { get; set; }

		/// <summary>[入力ユーザーID]の値</summary>
		public int InputUserId { get; set; }

		/// <summary>[状態区分]の値</summary>
		public JournalState State { get; set; }

		/// <summary>[自分明細の貸借区分]の値</summary>
		public DrCrMode MainDataDrCrMode { get; set; }

		/// <summary>[自分明細ID]の値</summary>
		public int MainDataId { get; set; }

		/// <summary>[自分税計算モード]の値</summary>
		public TaxCalcMode MainTaxCalcMode { get; set; }

		/// <summary>[自分部門ID]の値</summary>
		public int MainBuId { get; set; }

		/// <summary>[自分科目ID]の値</summary>
		public int MainKmkId { get; set; }

		/// <summary>[自分補助ID]の値</summary>
		public int MainHojoId { get; set; }

		/// <summary>[自分税区分ID]の値</summary>
		public int MainTaxClassId { get; set; }

		/// <summary>[自分消費税額]の値</summary>
		public decimal MainTaxMoney { get; set; }

		/// <summary>[自分自動計算消費税額]の値</summary>
		public decimal MainTaxOrgMoney { get; set; }

		/// <summary>[相手明細ID]の値</summary>
		public int MatchDataId { get; set; }

		/// <summary>[相手税計算モード]の値</summary>
		public TaxCalcMode MatchTaxCalcMode { get; set; }

		/// <summary>[相手部門ID]の値</summary>
		public int MatchBuId { get; set; }

		/// <summary>[相手科目ID]の値</summary>
		public int MatchKmkId { get; set; }

		/// <summary>[相手補助ID]の値</summary>
		public int MatchHojoId { get; set; }

		/// <summary>[相手税区分ID]の値</summary>
		public int MatchTaxClassId { get; set; }

		/// <summary>[相手消費税額]の値</summary>
		public decimal MatchTaxMoney { get; set; }

		/// <summary>[相手自動計算消費税額]の値</summary>
		public decimal MatchTaxOrgMoney { get; set; }

		/// <summary>[金額]の値</summary>
		public decimal Money { get; set; }

		/// <summary>[摘要]の値</summary>
		public string Summary { get; set; } = string.Empty;

		/// <summary>[並び順]の値</summary>
		public int OrderNumber { get; set; }

		/// <summary>[残高]の値</summary>
		public decimal ZanMoney { get; set; }

		/// <summary>[エラーメッセージ]の値</summary>
		public string ErrorMessage { get; set; } = string.Empty;

		/// <summary>[取得済み]の値</summary>
		public bool Acquired { get; set; }

		/// <summary>ロック区分（表示用。保存しません）</summary>
		public MasterLockType LockType { get; set; }

		/// <summary>自分部門名（表示用。保存しません）</summary>
		public string MainBuName { get; set; }

		/// <summary>相手科目名（表示用。保存しません）</summary>
		public string MatchKmkName { get; set; }

		/// <summary>相手補助名（表示用。保存しません）</summary>
		public string MatchHojoName { get; set; }

		/// <summary>相手部門名（表示用。保存しません）</summary>
		public string MatchBuName { get; set; }

		/// <summary>相手税区分名（表示用。保存しません）</summary>
		public string MatchTaxClassName { get; set; }

		/// <summary>
		/// 入力内容からデータを検証します。
		/// </summary>
		/// <param name="throwOnError">エラーのときに例外を発生させる場合はtrue。発生させない場合はfalse。</param>
		/// <returns>有効な場合はtrue。無効な場合はthrowOnErrorによって返り値またはPcaExceptionをthrowします。</returns>
		public bool Validate(bool throwOnError)
		{
			// All checks run inside one delegate handed to EntityValidator.ValidateHelper, which
			// turns a failure into either a false result or an exception according to
			// throwOnError, as the returns tag states. The last argument of each check is the
			// label for that field.
			return EntityValidator.ValidateHelper(throwOnError, () =>
			{
				// Only the date is checked for emptiness; ids such as MainKmkId, MatchKmkId or
				// MainBuId are not checked here, so a zero id passes Validate.
				EntityValidator.CheckDateEmpty(this.Date, false, "取引日付");
				EntityValidator.CheckEnum(this.State, typeof(JournalState), "状態区分");
				// There is no counterpart debit/credit field, so only the own side's DrCrMode is
				// checked against its enum.
				EntityValidator.CheckEnum(this.MainDataDrCrMode, typeof(DrCrMode), "自分貸借区分");
				EntityValidator.CheckEnum(this.MainTaxCalcMode, typeof(TaxCalcMode), "自分税計算モード");
				EntityValidator.CheckEnum(this.MatchTaxCalcMode, typeof(TaxCalcMode), "相手税計算モード");
				// The lower bound for Money has eleven nines and the upper bound twelve, so the
				// allowed positive size is ten times the negative one; these checks belong to
				// EntityValidator, not Tool.
				EntityValidator.CheckGreater(this.Money, -99999999999M, "金額");
				EntityValidator.CheckLessThan(this.Money, 999999999999M, "金額");
				EntityValidator.CheckZeroEnd(this.Money, 0, "金額");
				// Tax amounts use bounds one digit shorter than Money on each side, and the own
				// and counterpart amounts get identical checks; MainTaxOrgMoney and
				// MatchTaxOrgMoney are not checked.
				EntityValidator.CheckGreater(this.MainTaxMoney, -9999999999M, "自分消費税額");
				EntityValidator.CheckLessThan(this.MainTaxMoney, 99999999999M, "自分消費税額");
				EntityValidator.CheckZeroEnd(this.MainTaxMoney, 0, "自分消費税額");
				EntityValidator.CheckGreater(this.MatchTaxMoney, -9999999999M, "相手消費税額");
				EntityValidator.CheckLessThan(this.MatchTaxMoney, 99999999999M, "相手消費税額");
				EntityValidator.CheckZeroEnd(this.MatchTaxMoney, 0, "相手消費税額");
				// Summary is the only string checked, with a limit of 256; its empty-string
				// default keeps it non-null unless a caller assigns null.
				EntityValidator.CheckLength(this.Summary, 256, "摘要");
			});
		}
	}
}
