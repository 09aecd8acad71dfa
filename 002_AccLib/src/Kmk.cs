/*
 * Holds one account's master data: tax classes for each side, tax calculation and rounding modes,
 * cash-flow links, and GroupType and Pattern joined from KmkAttribute. Two computed members
 * classify the account. IsTaxKmk compares the attribute link number, and IsGroupType delegates to
 * KmkAttributeGroupTool.
 */
using System;

namespace AccLib
{
	/// <summary>
	/// 勘定科目を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class Kmk
	{
		/// <summary>仮払消費税の科目属性リンク番号</summary>
		const int KaribaraiTaxLinkNumber = 11150100;
		/// <summary>仮受消費税の科目属性リンク番号</summary>
		const int KariukeTaxLinkNumber = 12120420;

		/// <summary>[科目ID]の値</summary>
		public int Id { get; set; }

		/// <summary>[科目属性リンク番号]の値</summary>
		public int KmkAttributeLinkNumber { get; set; }

		/// <summary>[科目コード]の値</summary>
		public string Code { get; set; } = string.Empty;

		/// <summary>[科目名]の値</summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>[科目名(カナ)]の値</summary>
		public string Kana { get; set; } = string.Empty;

		/// <summary>[貸借区分]の値</summary>
		public DrCrMode DrCrMode { get; set; }

		/// <summary>[借方税区分ID]の値</summary>
		public int DrTaxClassId { get; set; }

		/// <summary>[貸方税区分ID]の値</summary>
		public int CrTaxClassId { get; set; }

		/// <summary>[使用区分]の値（true:使用する）</summary>
		public bool UseMode { get; set; }

		/// <summary>[表示区分]の値（true:表示する）</summary>
		public bool DisplayMode { get; set; }

		/// <summary>[税計算モード]の値</summary>
		public TaxCalcMode TaxCalcMode { get; set; }

		/// <summary>[消費税端数処理]の値</summary>
		public TaxRoundType TaxRoundMode { get; set; }

		/// <summary>[CF優先モード]の値</summary>
		public CfPriorityMode CfPriorityMode { get; set; }

		/// <summary>[CF直接法ID]の値</summary>
		public int DrCfDirectId { get; set; }

		/// <summary>[資金繰項目ID]の値</summary>
		public int DrFinancingId { get; set; }

		/// <summary>[更新時間]の値</summary>
		public DateTime UpdateTime { get; set; }

		/// <summary>[科目属性の属性値]の値（KmkAttribute から結合します）</summary>
		public long GroupType { get; set; }

		/// <summary>[データパターン]の値（KmkAttribute から結合します）</summary>
		public int Pattern { get; set; }

		/// <summary>マスターロック区分（クラウドサーバーで使用します）</summary>
		public MasterLockType MasterLockType { get; set; }

		/// <summary>
		/// 消費税額科目（仮払消費税・仮受消費税）かどうか。
		/// </summary>
		public bool IsTaxKmk
		{
			// True only when the link number equals one of the two constants above; any other
			// number, including the default 0 of a new Kmk, gives false.
			get { return KmkAttributeLinkNumber == KaribaraiTaxLinkNumber || KmkAttributeLinkNumber == KariukeTaxLinkNumber; }
		}

		/// <summary>
		/// 指定した科目グループに属するかどうかを判定します。
		/// </summary>
		/// <param name="kmkAttributeGroupType">科目グループ列挙</param>
		public bool IsGroupType(KmkAttributeGroupType kmkAttributeGroupType)
		{
			// Passes GroupType and Pattern to KmkAttributeGroupTool, so both must be filled from
			// KmkAttribute first; on a Kmk built without that join, both are 0.
			return KmkAttributeGroupTool.IsGroupType(GroupType, Pattern, kmkAttributeGroupType);
		}
	}
}
