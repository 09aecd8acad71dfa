/*
 * Builds, converts, labels and validates the bodies and detail rows of an expense report, keyed by
 * type-name strings. The Create methods give a new row a default Value whose runtime type matches
 * its type name. The ToObject methods parse text into the same runtime types, and the validators
 * insist on exactly those types. ValidateBodyList and ValidateDetailList first check each Value's
 * type and range, throwing AccBusinessException code 211. They then check which types appear and
 * how often, using codes 205, 206, 208 to 210, and 214 for the referenced header. Unknown type
 * names raise an exception rather than being ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCA.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 経費申請のツールクラス
	/// </summary>
	public static class ExpenseReportTools
	{
		#region "Create関数群"

		/// <summary>
		/// 経費申請内容を作成(値設定用)
		/// </summary>
		/// <param name="bodyType">経費申請内容の種別名</param>
		/// <param name="headerId">経費申請ヘッダのID</param>
		/// <param name="order">表示順</param>
		/// <returns>経費申請内容</returns>
		public static ExpenseReportBody CreateDefaultBody(string bodyType, int headerId, int order)
		{
			// Valueは共通で後から設定する
			var newBody = new ExpenseReportBody
			{
				BodyType = bodyType,
				ExpenseReportId = headerId,
				OrderNumber = order,
			};

			// bodyTypeにより、Valueに初期値を設定する
			switch (bodyType)
			{
				// The five amount types start at decimal zero, the runtime type ValidateBodyValue
				// later requires for them.
				case "SuspensePayments":	// 仮払金額
				case "TransportationCost": // 交通費
				case "IncidentalCost":     // 雑費
				case "DailyAllowance":     // 日当
				case "LodgingCost":        // 宿泊費
					newBody.Value = decimal.Zero;
					break;
				// The literal 0 stores an int, not a decimal; ValidateBodyValue accepts only Int32
				// for this type, and ValidateBodyList reads it back with an int cast.
				case "SuspensePaymentsId": // 仮払金申請ID
					newBody.Value = 0;
					break;
				// Any other bodyType, including a layout type such as TravelingExpenses, is
				// rejected before a row is returned.
				default:
					throw new PcaArgumentException("予期しない bodyType が指定されました");
			}

			return newBody;
		}

		/// <summary>
		/// 経費申請内容詳細を作成(値設定用)
		/// </summary>
		/// <param name="detailType">経費申請内容の種別名</param>
		/// <param name="headerId">経費申請ヘッダのID</param>
		/// <param name="bodyId">経費申請内容のID</param>
		/// <param name="order">表示順</param>
		/// <returns>経費申請内容詳細</returns>
		public static ExpenseReportBodyDetail CreateDefauultDetail(string detailType, int headerId, int bodyId, int order)
		{
			// Valueは共通で後から設定する
			var newDetail = new ExpenseReportBodyDetail
			{
				ExpenseReportId = headerId,
				BodyId = bodyId,
				ExpenseDetailType = detailType,
				OrderNumber = order,
			};

			// detailTypeにより、Valueに初期値を設定する
			switch (detailType)
			{
				// Each default has the runtime type ValidateDetailValue checks for it: IntDate for
				// the date, string for the text fields, decimal for amounts and counts.
				case "Date":                     // 日付
					newDetail.Value = IntDate.MinDate;
					break;
				case "PlaceFrom":                // 出発地
				case "PlaceThrough":             // 経由地
				case "PlaceTo":                  // 目的地
				case "Remarks":                  // 備考
					newDetail.Value = string.Empty;
					break;
				case "Money":                    // 金額
				case "UnitPrice":                // 単価
				case "DayCount":                 // 日数
				case "NightCount":               // 泊数
					newDetail.Value = decimal.Zero;
					break;
				// An unknown detailType throws before any row is built for it.
				default:
					throw new PcaArgumentException("予期しない detailType が指定されました");
			}

			return newDetail;
		}
		#endregion

		#region ToObject関数群

		/// <summary>
		/// 経費申請内容の値を文字列から適切な型のオブジェクトに変換する
		/// </summary>
		/// <param name="bodyType">経費申請内容の種別名</param>
		/// <param name="value">経費申請の値(文字列)</param>
		/// <returns></returns>
		public static object BodyValueToObject(string bodyType, string value)
		{
			// Parses the text form of a body Value into the runtime type the Create and Validate
			// methods use. Example: "1500" becomes 1500m for TransportationCost but the int 1500
			// for SuspensePaymentsId. Text that does not parse throws from Convert before any
			// validation runs.
			switch (bodyType)
			{
				case "SuspensePayments":      // 仮払金額
				case "TransportationCost":    // 交通費
				case "IncidentalCost":        // 雑費
				case "DailyAllowance":        // 日当
				case "LodgingCost":           // 宿泊費
					return Convert.ToDecimal(value);
				case "SuspensePaymentsId":    // 仮払金申請ID
					return Convert.ToInt32(value);
				default:
					throw new PcaArgumentException("予期しない bodyType が指定されました");
			}
		}
		/// <summary>
		/// 経費申請内容詳細の値を文字列から適切な型のオブジェクトに変換する
		/// </summary>
		/// <param name="detailType">経費申請内容の種別名</param>
		/// <param name="value">経費申請の値(文字列)</param>
		/// <returns></returns>
		public static object DetailValueToObject(string detailType, string value)
		{
			switch (detailType)
			{
				case "Date":                    // 日付
					// The text is parsed to DateTime and then cast to IntDate, so
					// ValidateDetailValue sees an IntDate. Text fields come back unchanged, and
					// numbers become decimal, including DayCount and NightCount.
					return (IntDate)Convert.ToDateTime(value);
				case "PlaceFrom":               // 出発地
				case "PlaceThrough":            // 経由地
				case "PlaceTo":                 // 目的地
				case "Remarks":                 // 備考
					return value;
				case "Money":                   // 金額
				case "UnitPrice":               // 単価
				case "DayCount":                // 日数
				case "NightCount":              // 泊数
					return Convert.ToDecimal(value);
				default:
					throw new PcaArgumentException("予期しない detailType が指定されました");
			}
		}
		#endregion

		#region Display関数群

		/// <summary>
		/// 経費申請内容の日本語名を取得する
		/// </summary>
		/// <param name="bodyType">経費申請内容の種別名</param>
		/// <returns></returns>
		public static string GetDisplayItemBody(string bodyType)
		{
			// Maps a body type name to its Japanese label, which ValidateBodyValue uses to name
			// the offending item in error 211. Unlike the Create and ToObject methods, an unknown
			// name throws PcaBusinessException here.
			switch (bodyType)
			{
				case "SuspensePayments":      // 仮払金額
					return "仮払金額";
				case "TransportationCost":    // 交通費
					return "交通費";
				case "IncidentalCost":        // 雑費
					return "雑費";
				case "DailyAllowance":        // 日当
					return "日当";
				case "LodgingCost":           // 宿泊費
					return "宿泊費";
				case "SuspensePaymentsId":    // 仮払金申請ID
					return "仮払金額(仮払金申請ID)";
				default:
					throw new PcaBusinessException("対象外の経費申請内容です。");
			}
		}
		/// <summary>
		/// 経費詳細種別の日本語名を取得する
		/// </summary>
		/// <param name="detailType">経費詳細の詳細種別名</param>
		/// <returns></returns>
		public static string GetDisplayItemBodyDetail(string detailType)
		{
			// Same mapping for detail types; ValidateDetailValue uses it in its error 211 message.
			switch (detailType)
			{
				case "Date":             // 日付
					return "日付";
				case "PlaceFrom":        // 出発地
					return "出発地";
				case "PlaceThrough":     // 経由地
					return "経由地";
				case "PlaceTo":          // 目的地
					return "目的地";
				case "Remarks":          // 備考
					return "備考";
				case "Money":            // 金額
					return "金額";
				case "UnitPrice":        // 単価
					return "単価";
				case "DayCount":         // 日数
					return "日数";
				case "NightCount":       // 泊数
					return "泊数";
				default:
					throw new PcaBusinessException("対象外の経費申請内容詳細です。");
			}
		}
		#endregion

		#region 入力値検証

		/// <summary>
		/// 経費申請レイアウトがのタイプがBodyの組み合わせがただしいかどうか
		/// </summary>
		/// <param name="expenseReportType">経費申請レイアウトのタイプ</param>
		/// <param name="bodyList">経費申請内容のリスト</param>
		/// <returns></returns>
		public static bool ValidateCombination(string expenseReportType, List<ExpenseReportBody> bodyList)
		{
			// 仮払金額
			if (expenseReportType == "SuspensePayments")
			{
				// For a suspense-payment layout, every body must be SuspensePayments, and a single
				// other type makes the result false; an empty list passes.
				if (bodyList.Count(b => b.BodyType != "SuspensePayments") > 0)
					return false;
			}
			// 出張旅費精算
			else if (expenseReportType == "TravelingExpenses")
			{
				// 作成可能内容を 仮払金申請IDに変更した
				if (bodyList.Count(b =>
					b.BodyType != "SuspensePaymentsId" &&
					b.BodyType != "TransportationCost" &&
					b.BodyType != "IncidentalCost" &&
					b.BodyType != "DailyAllowance" &&
					b.BodyType != "LodgingCost") > 0)
				{
					// Reached when any body falls outside SuspensePaymentsId and the four cost
					// types; a SuspensePayments amount body is not allowed in a travel layout.
					return false;
				}
			}
			// Layout types other than the two above are not checked here and return true, as does
			// an empty list; ValidateBodyList is where an unknown layout type throws.
			return true;
		}

		/// <summary>
		/// 仮払金額・仮払金申請IDの経費申請内容に詳細が設定されているかどうか
		/// </summary>
		/// <param name="bodyList"></param>
		/// <returns></returns>
		public static bool ValidateNotSettingDetail(List<ExpenseReportBody> bodyList)
		{
			// True when any SuspensePayments or SuspensePaymentsId body has at least one detail
			// row; ValidateDetailList defines no required detail set for either type. An empty
			// list gives false.
			return bodyList.Exists(body =>
				(body.BodyType == "SuspensePayments" || body.BodyType == "SuspensePaymentsId") &&
				body.DetailList.Count > 0);
		}

		/// <summary>
		/// 経費申請の内容が定められた仕様の組み合わせになっているか
		/// 例) 交通費 + 出発地 + 目的地 の組み合わせは許可するが 出発地 + 経由地 などの組み合わせは不許可とする
		/// </summary>
		/// <param name="expenseReportType">経費申請レイアウトのタイプ</param>
		/// <param name="bodyList">経費申請の内容の一覧</param>
		/// <param name="refExpenseReportHeader">参照先の精算データ</param>
		/// <returns></returns>
		public static void ValidateBodyList(string expenseReportType, List<ExpenseReportBody> bodyList, ExpenseReportHeader refExpenseReportHeader)
		{
			// 想定されている組み合わせであるかチェックする
			ValidateBodyValue(bodyList);

			// 仮払金額
			if (expenseReportType == "SuspensePayments")
			{
				// Runs only after ValidateBodyValue has passed, so every Value already has its
				// expected runtime type. A suspense-payment layout needs exactly one
				// SuspensePayments body: none gives 205, two or more give 206. Other body types
				// are not counted here; ValidateCombination decides which may appear.
				int sp = bodyList.Count(b => b.BodyType == "SuspensePayments");
				if (sp < 1)
				{
					ThrowError_205();
				}
				else if (sp > 1)
				{
					string message = string.Format("重複不可となっている経費申請内容が重複しています。");
					string errorCode = "206";
					throw new AccBusinessException(message, errorCode);
				}
			}
			// 出張旅費精算
			else if (expenseReportType == "TravelingExpenses")
			{
				// A travel layout needs exactly one SuspensePaymentsId body, with the same 205 and
				// 206 outcomes.
				int spId = bodyList.Count(b => b.BodyType == "SuspensePaymentsId");

				if (spId < 1)
				{
					ThrowError_205();
				}
				else if (spId > 1)
				{
					string message = string.Format("重複不可となっている経費申請内容が重複しています。");
					string errorCode = "206";
					throw new AccBusinessException(message, errorCode);
				}
				else
				{
					// Single cannot fail here because the count was just found to be one. The int
					// cast holds because ValidateBodyValue accepted only an Int32 Value for this
					// type.
					int refId = (int)bodyList.Single(b => b.BodyType == "SuspensePaymentsId").Value;

					// A reference ID of 0, the default from CreateDefaultBody, means no suspense
					// payment is linked, so refExpenseReportHeader is not read at all in that
					// case.
					if (refId != 0)
					{
						// Example: with refId 42, a header whose Id is 41 raises
						// PcaBusinessException, while a header with Id 42 whose type is
						// TravelingExpenses raises code 214.
						if (refExpenseReportHeader.Id != refId)
						{
							throw new PcaBusinessException("指定された出張旅費精算データの仮払金申請参照先と、指定された参照先経費申請データが一致しません。");
						}
						if (refExpenseReportHeader.ExpenseReportType != "SuspensePayments")
						{
							string message = string.Format("参照先の仮払金申請データが存在しません。");
							string errorCode = "214";
							throw new AccBusinessException(message, errorCode);
						}
					}
				}
			}
			// 対象外の経費申請レイアウト
			else
			{
				// Any other layout type throws here, after the body values have already been
				// checked, unlike ValidateCombination, which returns true for it.
				throw new PcaArgumentException("ExpenseReportTypeが不正");
			}
		}

		/// <summary>
		/// ExpenseReport_205
		/// </summary>
		public static void ThrowError_205()
		{
			// Shared by both layout branches of ValidateBodyList for a missing required body; it
			// always throws and never returns normally.
			string message = string.Format("必須となっている経費申請内容が含まれていません。");
			string errorCode = "205";
			throw new AccBusinessException(message, errorCode);
		}

		/// <summary>
		/// 経費申請の内容詳細が定められた仕様の組み合わせになっているか
		/// 例) 交通費 + 出発地 + 目的地 の組み合わせは許可するが 出発地 + 経由地 などの組み合わせは不許可とする
		/// </summary>
		/// <param name="bodyType">経費申請内容の種別名</param>
		/// <param name="detailList">経費申請内容詳細の内容の一覧</param>
		public static void ValidateDetailList(string bodyType, List<ExpenseReportBodyDetail> detailList)
		{
			// 値に問題が無いかを確認する
			ValidateDetailValue(detailList);

			// Detail values are type- and range-checked first, so a bad value yields 211 before
			// any combination error. Each cost type then names the exact set of detail types it
			// must have, each one once.
			switch (bodyType)
			{
				case "TransportationCost":
					TypeCheckDetail(detailList,
						"Date",
						"PlaceFrom",
						"PlaceThrough",
						"PlaceTo",
						"Money",
						"Remarks"
						);
					break;

				case "IncidentalCost":
					TypeCheckDetail(detailList,
						"Date",
						"Money",
						"Remarks"
						);
					break;

				case "DailyAllowance":
					TypeCheckDetail(detailList,
						"Date",
						"UnitPrice",
						"DayCount",
						"Remarks"
						);
					break;

				case "LodgingCost":
					TypeCheckDetail(detailList,
						"Date",
						"UnitPrice",
						"NightCount",
						"Remarks"
						);
					break;
				
				// Any number of detail rows of known detail types passes for this body type.
				case "SuspensePaymentsId":
					// 仮送りIdは型内容の入力・値のバリデーション以外不要
					break;
				// SuspensePayments has no case, so every call with that body type throws, either
				// here or in ValidateDetailValue.
				default:
					throw new PcaBusinessException("計算対象外の経費申請内容です。");
			}
		}

		/// <summary>
		/// 経費申請内容詳細の表示種別名と経費申請内容詳細の入力値が適当かチェック
		/// </summary>
		/// <param name="detailList">経費申請内容詳細</param>
		/// <param name="values">入力すべき詳細種別名</param>
		private static void TypeCheckDetail(List<ExpenseReportBodyDetail> detailList, params string[] values)
		{
			// 詳細種別の数が組み合わせと一致してない場合は例外
			if (values.Count() != detailList.Count)
			{
				// The counts must match first. With n required types and n rows, finding each type
				// exactly once in the loop below means the list holds that set and nothing else.
				string message = string.Format("経費申請内容の内容種別名と、経費申請内容詳細の詳細種別名の組み合わせに誤りがあります。");
				string errorCode = "208";
				throw new AccBusinessException(message, errorCode);
			}

			// The order of values decides which error wins. Example for IncidentalCost (Date,
			// Money, Remarks) with rows Date, Money, Money: the counts are 3 and 3, and Date is
			// found once. Money is then found twice, so code 210 is thrown before the missing
			// Remarks could give 209.
			foreach (string item in values)
			{
				int result = detailList.Count(detail => detail.ExpenseDetailType == item);

				// 必要な詳細項目が含まれていない
				if (result == 0)
				{
					string message = string.Format("必須となっている経費申請内容詳細が含まれていません。");
					string errorCode = "209";
					throw new AccBusinessException(message, errorCode);
				}
				//  もしくは必要以上の項目が入力されている
				else if (result > 1)
				{
					string message = string.Format("重複不可となっている経費申請内容詳細が重複しています。");
					string errorCode = "210";
					throw new AccBusinessException(message, errorCode);
				}
			}
		}

		/// <summary>
		/// 経費申請内容の入力情報に問題がないかチェック
		/// </summary>
		/// <param name="bodyList">経費申請内容のリスト</param>
		private static void ValidateBodyValue(List<ExpenseReportBody> bodyList)
		{
			// 想定されているフォーマットであるかチェックする
			string errMsg = null;

			// Stops at the first body with a bad value. errMsg is set inside the switch, and the
			// check after it throws 211 at once, so errMsg is never carried from one body to the
			// next. An unrecognised body type throws PcaBusinessException instead.
			bodyList.ForEach(body =>
			{
				switch (body.BodyType)
				{
					case "SuspensePayments":	// 仮払金額
						// Value must be non-null, since GetType is called on it, and must be
						// exactly a boxed decimal; an int amount fails even if it is whole. This
						// break leaves the switch and skips the range checks.
						if (body.Value.GetType() != typeof(decimal))
						{
							errMsg = "-9,999,999 ～ 99,999,999 の整数で指定してください。";
							break;
						}
						decimal sp = Convert.ToDecimal(body.Value);
						// Each of the three checks sets the same message, so several failures
						// still give one error. A Tool.GetPrecision result above 0 is rejected, in
						// line with the message's demand for a whole number.
						if (Tool.CheckGreater(sp, -9999999) == false)
							errMsg = "-9,999,999 ～ 99,999,999 の整数で指定してください。";

						if (Tool.CheckLessThan(sp, 99999999) == false)
							errMsg = "-9,999,999 ～ 99,999,999 の整数で指定してください。";

						if (Tool.GetPrecision(sp) > 0) 
							errMsg = "-9,999,999 ～ 99,999,999 の整数で指定してください。";
						break;
					case "TransportationCost":// 交通費
					case "IncidentalCost":    // 雑費
						if (body.Value.GetType() != typeof(decimal))
						{
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";
							break;
						}
						// Transport and incidental amounts are passed narrower bounds than the
						// suspense amount, while daily allowance and lodging below are passed
						// wider ones.
						decimal transport = Convert.ToDecimal(body.Value);
						if (Tool.CheckGreater(transport, -999999) == false)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";

						if (Tool.CheckLessThan(transport, 9999999) == false)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";

						if (Tool.GetPrecision(transport) > 0)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";
						break;
					case "DailyAllowance":    // 日当
					case "LodgingCost":       // 宿泊費
						if (body.Value.GetType() != typeof(decimal))
						{
							errMsg = "-99,999,999 ～ 999,999,999 の整数で指定してください。";
							break;
						}
						decimal dailyallowance = Convert.ToDecimal(body.Value);
						if (Tool.CheckGreater(dailyallowance, -99999999) == false)
							errMsg = "-99,999,999 ～ 999,999,999 の整数で指定してください。";

						if (Tool.CheckLessThan(dailyallowance, 999999999) == false)
							errMsg = "-99,999,999 ～ 999,999,999 の整数で指定してください。";

						if (Tool.GetPrecision(dailyallowance) > 0)
							errMsg = "-99,999,999 ～ 999,999,999 の整数で指定してください。";
						break;
					case "SuspensePaymentsId":// 仮払金申請ID
						// The ID must be a boxed int, which CreateDefaultBody and
						// BodyValueToObject both produce. No range is checked, and 0 passes.
						if (body.Value.GetType() != typeof(Int32))
							errMsg = "数値で指定してください。";
						break;
					default:
						throw new PcaBusinessException("計算対象外の経費申請内容です。");
				}
				// エラーメッセージが何かセットされていたら入力エラーとする
				if (string.IsNullOrEmpty(errMsg) == false)
				{
					// The label comes from GetDisplayItemBody, so the text names the item in
					// Japanese, then gives the specific rule on a new line, under code 211.
					string message = string.Format(
						// 指定された経費申請データの [{0}] の値に誤りがあります。
						// {1}
						"指定された経費申請データの [{0}] の値に誤りがあります。" + Environment.NewLine + "{1}", ExpenseReportTools.GetDisplayItemBody(body.BodyType), errMsg);
					string errorCode = "211";
					throw new AccBusinessException(message, errorCode);
				}
			});

		}

		/// <summary>
		/// 経費申請内容詳細の入力情報に問題がないかチェック
		/// </summary>
		/// <param name="detailList">経費申請内容詳細のリスト</param>
		private static void ValidateDetailValue(List<ExpenseReportBodyDetail> detailList)
		{
			// 想定されているフォーマットであるかチェックする
			string errMsg = null;

			// Works like ValidateBodyValue. The first detail with a bad value throws 211, named by
			// GetDisplayItemBodyDetail, and an unknown detail type throws PcaBusinessException.
			detailList.ForEach(detail =>
			{
				switch (detail.ExpenseDetailType)
				{
					case "Date": // 日付
						// Only an IntDate passes; a DateTime or a date string does not, so text
						// must go through DetailValueToObject first.
						if (detail.Value.GetType() != typeof(IntDate))
							errMsg = "日付に変換できる値で指定してください。";
						break;
					case "PlaceFrom":    // 出発地
					case "PlaceThrough": // 経由地
					case "PlaceTo":      // 目的地
					case "Remarks":      // 備考
						// Text fields must be strings and must also pass ValidateStrings; the
						// empty string from CreateDefauultDetail satisfies the type check.
						if (detail.Value.GetType() != typeof(string))
							errMsg = "全角20/半角40文字までで指定してください。";
						else if (!ValidateStrings(Convert.ToString(detail.Value), false))
							errMsg = "全角20/半角40文字までで指定してください。";
						break;
					case "Money":    // 金額
					case "UnitPrice":    // 単価
						if (detail.Value.GetType() != typeof(decimal))
						{
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";
							break;
						}
						decimal detailvalue = Convert.ToDecimal(detail.Value);
						if (Tool.CheckGreater(detailvalue, -999999) == false)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";

						if (Tool.CheckLessThan(detailvalue, 9999999) == false)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";

						if (Tool.GetPrecision(detailvalue) > 0)
							errMsg = "-999,999 ～ 9,999,999 の整数で指定してください。";
						break;
					case "DayCount": // 日数
					case "NightCount":   // 泊数
						if (detail.Value.GetType() != typeof(decimal))
						{
							errMsg = "0.1 ～ 99.9 で、小数点以下1桁までで指定してください。";
							break;
						}

						decimal secondvalue = Convert.ToDecimal(detail.Value);
						// Counts are passed the decimal bounds 0.1m and 99.9m. Tool.GetPrecision
						// may be up to 1 rather than 0, so one decimal place is accepted.
						if (Tool.CheckGreater(secondvalue, 0.1m) == false)
							errMsg = "0.1 ～ 99.9 で、小数点以下1桁までで指定してください。";

						if (Tool.CheckLessThan(secondvalue, 99.9m) == false)
							errMsg = "0.1 ～ 99.9 で、小数点以下1桁までで指定してください。";

						if (Tool.GetPrecision(secondvalue) > 1)
							errMsg = "0.1 ～ 99.9 で、小数点以下1桁までで指定してください。";
						break;
					default:
						throw new PcaBusinessException("計算対象外の経費申請内容詳細です。");
				}
				// エラーメッセージが何かセットされていたら入力エラーとする
				if (string.IsNullOrEmpty(errMsg) == false)
				{
					string message = string.Format(
						// 指定された経費申請データの [{0}] の値に誤りがあります。
						// {1}
						"指定された経費申請データの [{0}] の値に誤りがあります。" + Environment.NewLine + "{1}", ExpenseReportTools.GetDisplayItemBodyDetail(detail.ExpenseDetailType), errMsg);
					string errorCode = "211";
					throw new AccBusinessException(message, errorCode);
				}
			});

		}

		/// <summary>
		/// 文字列チェック共通処理
		/// </summary>
		/// <param name="target"></param>
		/// <param name="throwOnError"></param>
		/// <returns></returns>
		private static bool ValidateStrings(string target, bool throwOnError)
		{
			// Hands the check to EntityValidator with a limit of 40 and passes throwOnError
			// through. ValidateDetailValue passes false and treats a false result as error 211.
			return EntityValidator.ValidateHelper(throwOnError, delegate ()
			{
				EntityValidator.CheckLength(target, 40, "");
			});
		}
		#endregion
	}
}
