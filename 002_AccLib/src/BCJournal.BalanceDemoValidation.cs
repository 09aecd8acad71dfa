/*
 * Supports a journal ledger whose rows carry running balances, and feeds and guards that ledger
 * from a journal service, a test path, a demo mode and two entry sources. Balances are computed
 * backward from a known lower row when earlier rows change, or forward from the row above when one
 * new row is added; CalcRowMoney provides the signed amount for the backward walk. The demo
 * helpers share static counters and a static month, s_Month: GetFindIdListFileNames must run
 * before the other month-based helpers, because it is the only one that sets the month. The
 * validation routines stop at the first failed check by throwing AccBusinessException with a
 * numeric code, and ThrowError_CreateFromTyobo rewrites codes raised deeper down into
 * transfer-specific messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TORMETO.CloudLib;
using System.Linq;
using System.Threading;

namespace AccLib {
	public partial class BCJournal {

		/// <summary>
		/// 残高欄の残高計算(後から取引を訂正した場合)
		/// </summary>
		/// <param name="mainKmk"></param>
		/// <param name="zenZan"></param>
		/// <param name="drOccurMoney"></param>
		/// <param name="crOccurMoney"></param>
		/// <returns></returns>
		public static decimal CalcLastRowZan(Kmk mainKmk, decimal zenZan, decimal drOccurMoney, decimal crOccurMoney) {
			if (mainKmk == null) { throw new ArgumentNullException("mainKmk"); }

			// The account's debit/credit mode decides which side raises the balance. With zenZan
			// 1000, drOccurMoney 300 and crOccurMoney 100, a Dr account gives 1000 + 300 - 100 =
			// 1200 and a Cr account gives 1000 + 100 - 300 = 800.
			if (mainKmk.DrCrMode == DrCrMode.Dr) {
				return zenZan + drOccurMoney - crOccurMoney;

			} else if (mainKmk.DrCrMode == DrCrMode.Cr) {
				return zenZan + crOccurMoney - drOccurMoney;
			}
			// Reached for any mode other than Dr or Cr, such as Invalid, so no balance is returned
			// for an account without a side.
			throw new TormetoException("想定外のKmk.DrCrModeが渡されました");
		}

		/// <summary>
		/// [前後行が存在する更新時]転送時:邪魔になる残高を全行の残高を計算し返す
		/// </summary>
		/// <param name="mainKmk"></param>
		/// <param name="entryList"></param>
		/// <param name="justBelowRow"></param>
		public static void SetJournalBookEntryZan(Kmk mainKmk, List<JournalBookEntry> entryList, JournalBookEntry justBelowRow) {
			if (mainKmk == null) { throw new ArgumentNullException("mainKmk"); }
			if (entryList == null) { throw new ArgumentNullException("entryList"); }
			if (justBelowRow == null) { throw new ArgumentNullException("justBelowRow"); }

			// Walks upward from a row whose balance is already known. calcedZan always equals
			// belowRow.ZanMoney at the top of each iteration, so copying the balance on the skip
			// branch and subtracting on the other branch never drift apart.
			decimal calcedZan = justBelowRow.ZanMoney;//下行の残高を初期値として設定
			JournalBookEntry belowRow = justBelowRow;

			// Goes from the last element to the first, so the last list element must be the row
			// directly above justBelowRow. An empty list leaves everything unchanged.
			for (int i = entryList.Count - 1; i >= 0; i--) {
				JournalBookEntry entry = entryList[i];
				//下行が削除行、仮削除行または仮登録行の場合は、下行の残高をそのまま設定し、計算しない
				if (belowRow.State == JournalState.Deleted || belowRow.State == JournalState.TemporaryDeleted || belowRow.State == JournalState.Temporary) {
					entry.ZanMoney = belowRow.ZanMoney;

				} else {
					//下行の金額を、下行の借方貸方モードが自分科目と異なる分減算
					calcedZan -= CalcRowMoney(mainKmk, belowRow);
					entry.ZanMoney = calcedZan;
				}
				// The current entry becomes the "below" row for the next, higher entry. This is
				// why each entry's state is tested one iteration after its balance is set.
				belowRow = entry;
			}
		}

		private static decimal CalcRowMoney(Kmk mainKmk, JournalBookEntry belowEntry) {
			decimal rowMoney = 0;

			// For tax-inclusive rows, the amount that moves the balance includes the tax. Money
			// 1000 with MainTaxMoney 100 counts as 1100.
			if (belowEntry.MainTaxCalcMode == TaxCalcMode.TaxInclusion) {
				//下行 税込経理方式の場合は[金額]と[消費税額]を足した値が判定金額
				rowMoney = belowEntry.Money + belowEntry.MainTaxMoney;
			} else {
				rowMoney = belowEntry.Money;
			}

			// A row posted on the side opposite to the account's own side reduces the balance, so
			// its amount is negated. Subtracting -1100 in the backward walk then raises the
			// balance above that row by 1100.
			if (mainKmk.DrCrMode != belowEntry.MainDataDrCrMode) {
				rowMoney *= -1;
			}

			return rowMoney;
		}


		/// <summary>
		/// 新規に転送する仕訳明細の残高計算
		/// </summary>
		/// <param name="mainKmk"></param>
		/// <param name="entry"></param>
		/// <param name="justAboveRowZan"></param>
		public static void SetNewJournalBookEntryZan(Kmk mainKmk, JournalBookEntry entry, decimal justAboveRowZan) {
			if (mainKmk == null) { throw new ArgumentNullException("mainKmk"); }
			if (entry == null) { throw new ArgumentNullException("journalBookEntry"); }
			// Both modes must be Dr or Cr. This check runs before any balance is written, so an
			// Invalid mode leaves entry.ZanMoney untouched.
			if (mainKmk.DrCrMode == DrCrMode.Invalid || entry.MainDataDrCrMode == DrCrMode.Invalid) { throw new TormetoException("想定外のDrCrMode"); }

			// This is the forward counterpart of the backward walk, and only Registered rows move
			// the balance. With justAboveRowZan 4800, Money 200 on the same side and no tax
			// inclusion, the result is 5000; on the opposite side it is 4600.
			if (entry.State == JournalState.Registered) {
				//自分科目の貸借モードと物か行の貸借モードが同一なら加算
				if (mainKmk.DrCrMode == entry.MainDataDrCrMode) {
					//下行が税込経理方式の場合は[金額]と[消費税額]を足した値で残高計算
					if (entry.MainTaxCalcMode == TaxCalcMode.TaxInclusion) {
						entry.ZanMoney = justAboveRowZan + entry.Money + entry.MainTaxMoney;
					} else {
						entry.ZanMoney = justAboveRowZan + entry.Money;
					}

				} else {
					//下行が税込経理方式の場合は[金額]と[消費税額]を足した値で残高計算
					if (entry.MainTaxCalcMode == TaxCalcMode.TaxInclusion) {
						entry.ZanMoney = justAboveRowZan - entry.Money - entry.MainTaxMoney;
					} else {
						entry.ZanMoney = justAboveRowZan - entry.Money;
					}
				}
			} else {
				// Any non-registered state simply inherits the balance of the row above, which
				// matches the skip rule in the backward walk.
				entry.ZanMoney = justAboveRowZan;
			}

		}

		/// <summary>
		/// Returns null without fetching when the first response says no fetch is possible, so
		/// callers must handle a null collection.
		/// </summary>
		internal static RecordCollection ExecuteCore(ServletExecuter executer) {
			RecordCollection records = null;
			// Sleep(0) gives up the rest of the current time slice before starting and before each
			// fetch round.
			Thread.Sleep(0);

			if (ServletExecuter.DetectCanFetch(executer.ResponseText) == false) {
				return records;
			}

			// Pulls pages of FetchCount records until the collection reports EndOfFetch. The first
			// page creates the collection and later pages are appended to it, so record order
			// follows fetch order.
			do {
				Thread.Sleep(0);
				PostResult result = executer.Fetch(FetchCount, false);
				if (records == null) {
					records = RecordCollection.Parse(result.ResponseText);
				} else {
					records.Add(result.ResponseText);
				}
			} while (!records.EndOfFetch);

			return records;
		}

		/// <summary>
		/// ストップウォッチ群を止めます。
		/// </summary>
		private void EndStopwatches() {
			// Stops every stopwatch held in m_Stopwatches, which ends their timings.
			m_Stopwatches.StopAll();
			foreach (Stopwatches.Report report in m_Stopwatches.Reports) {
			}
		}

		// ----------------------------------------------------------------------
		// メソッド群: テスト用
		// ----------------------------------------------------------------------

		internal static InputSlip Test_InsertInputSlip(string dataAreaName, Account account, InputSlip beInputSlip, JournalMasterData masters, TestInsertCondition condition) {
			// The master data is loaded inside a write-mode SQLite scope that is disposed before
			// the insert, so the insert itself runs outside that scope.
			BCJournal bc = new BCJournal();

			using (SqliteScope scope = SqliteScope.NewForWrite()) {
				bc.LoadMaster_Create_Internal(scope, account.SystemUserId, dataAreaName, beInputSlip, masters);
			}

			beInputSlip.Header.InputAreaUserId = masters.InputUser.Id;

			Journal journal = bc.Convert_FromInputSlip_ToJounal(beInputSlip, masters);
			journal.JournalHeader.InputUserBuId = masters.InputUser.BuId;

			// With AutoState, the state follows the company's approval mode: Registered without
			// approval and Temporary with approval. Here only the header is set, while the
			// explicit-state branch also copies the state onto every data row.
			if (condition.AutoState) {
				if (masters.Comp.JournalApprovalMode == JournalApprovalMode.NotApproval) {
					journal.JournalHeader.State = JournalState.Registered;
				} else if (masters.Comp.JournalApprovalMode == JournalApprovalMode.Approval) {
					journal.JournalHeader.State = JournalState.Temporary;
				}
			} else {
				journal.JournalHeader.State = condition.State;
				journal.JournalDataList.ForEach((JournalData data) => {
					data.State = journal.JournalHeader.State;
				});
			}

			// 日計残高
			List<DateZan> beDateZans = new List<DateZan>();
			// Daily balances are collected only when the company does not use approval and the
			// header is Registered. In any other case the list stays empty and no DateZan ids are
			// requested.
			journal.JournalDataList.ForEach((JournalData data) => {
				//【2011/05/16】正式登録でない場合は未許可状態のため日計残高は登録しない。
				if (masters.Comp.JournalApprovalMode == JournalApprovalMode.NotApproval) {
					if (journal.JournalHeader.State != JournalState.Registered) {
						// Returning inside the ForEach lambda skips only the current data row, not
						// the whole method.
						return;
					}
					if (data.KmkId > 0) {
						beDateZans.Add(bc.CreateDateZanEntity(journal.JournalHeader, data, true));
					}

					// A tax daily balance is built only when the row's tax account is in the
					// master dictionary. It is kept only when it has a nonzero debit or credit
					// amount.
					if (data.KmkId > 0 && masters.KmkDict.ContainsKey(data.TaxKmkId)) {
						DateZan dateZan = bc.CreateTaxDateZanEntity(journal.JournalHeader, data, true);
						if (dateZan.DrMoney != decimal.Zero || dateZan.CrMoney != decimal.Zero) {
							beDateZans.Add(dateZan);
						}
					}
				}
			});
			List<DateZan> insertDateZans = CreateInsertDateZans(beDateZans);

			// Asks the id service to reserve as many new ids per table as will be inserted. The
			// DateZan table is included only when there is something to insert.
			List<MaxIdParameter> maxIdParameters = new List<MaxIdParameter>();
			maxIdParameters.Add(new MaxIdParameter() { TableName = "JournalHeader", NewIdCount = 1 });
			maxIdParameters.Add(new MaxIdParameter() { TableName = "JournalData", NewIdCount = journal.JournalDataList.Count });
			maxIdParameters.Add(new MaxIdParameter() { TableName = "JournalRem", NewIdCount = journal.JournalRemList.Count });
			if (insertDateZans.Count > 0) {
				maxIdParameters.Add(new MaxIdParameter() { TableName = "DateZan", NewIdCount = insertDateZans.Count });
			}

			Dictionary<string, int> retMaxIdDict = TormetoServlet.Instance.GetNewMaxId(ExecuteTargetSpecify.AllArea, dataAreaName, dataAreaName, AppIdForCertDict[account.CurrentAppId], maxIdParameters);

			int beJournalHeaderMaxId = retMaxIdDict["JournalHeader"];
			int beJournalDataMaxId = retMaxIdDict["JournalData"];
			int beJournalRemMaxId = retMaxIdDict["JournalRem"];
			int beDateZanMaxId = 0;

			journal.JournalHeader.Id = beJournalHeaderMaxId;
			// A freshly inserted header is its own origin, so OrgId equals Id.
			journal.JournalHeader.OrgId = journal.JournalHeader.Id;
			// The returned value is the highest reserved id, so ids are handed out counting back
			// from it. For a max of 110 with 3 data rows, the rows get 108, 109 and 110.
			int dataId = (beJournalDataMaxId - journal.JournalDataList.Count) + 1;
			journal.JournalDataList.ForEach((JournalData data) => {
				data.Id = dataId++;
				data.JournalHeaderId = journal.JournalHeader.Id;
			});
			int remId = (beJournalRemMaxId - journal.JournalRemList.Count) + 1;
			journal.JournalRemList.ForEach((JournalRem rem) => {
				rem.Id = remId++;
				rem.JournalHeaderId = journal.JournalHeader.Id;
			});
			if (insertDateZans.Count > 0) {
				// The DateZan key is present only if it was requested. Otherwise 0 is passed on as
				// the max id.
				beDateZanMaxId = retMaxIdDict["DateZan"];
			}

			bc.InsertWrapper(dataAreaName, journal, masters, insertDateZans, beDateZanMaxId);

			// Returns the inserted journal converted back into slip form, carrying the assigned
			// ids.
			return bc.Convert_FromJounal_ToInputSlip(journal);
		}




		// ----------------------------------------------------------------------
		// メソッド群: デモモード
		// ----------------------------------------------------------------------

		internal static void Clear_DemoDeta() {
			// Resets every demo counter to 1 and the demo month to January, so the next demo slip
			// and row ids start from 1 again.
			s_DemoMaxHeaderId = 1;
			s_DemoMaxNumber = 1;
			s_DemoMaxDataId = 1;
			s_Month = 1;
		}

		private int GetDemoMaxHeaderId() {
			// Hands out the current counter value, then advances it, so consecutive calls yield 1,
			// 2, 3 and so on.
			int maxId = s_DemoMaxHeaderId;
			s_DemoMaxHeaderId++;
			return maxId;
		}

		private int GetDemoMaxDataId() {
			int maxId = s_DemoMaxDataId;
			s_DemoMaxDataId++;
			return maxId;
		}

		// DemoMode
		private int GetDemoMaxNumber() {
			// Numbers wrap after 99999. When the counter reaches 100000 it is reset before use, so
			// the sequence is 99998, 99999, 1, 2.
			if (s_DemoMaxNumber > 99999) {
				s_DemoMaxNumber = 1;
			}
			int number = s_DemoMaxNumber;
			s_DemoMaxNumber++;
			return number;
		}
		private InputSlip Create_InternalDemoMode(SqliteScope parentScope, TormetoSecurityScope securityScope, Account account, string dataAreaName, InputSlip inputSlip, JournalMasterData masters) {

			DateTime updateTime = DateTime.Now;

			InputSlipHeader header = inputSlip.Header;
			// Header id and slip number come from the static demo counters, not from storage, so
			// they are shared by every BCJournal instance in the process.
			header.Id = GetDemoMaxHeaderId();
			header.Number = GetDemoMaxNumber();
			// The initial state follows the company's approval mode. For any other mode, the state
			// already on the header is kept.
			if (masters.Comp.JournalApprovalMode == JournalApprovalMode.NotApproval) {
				header.State = JournalState.Registered;
			} else if (masters.Comp.JournalApprovalMode == JournalApprovalMode.Approval) {
				header.State = JournalState.Temporary;
			}

			// ユーザー設定
			masters.InputUser = GetUser(parentScope, account.SystemUserId);
			header.InputAreaUserId = masters.InputUser.Id;
			header.UpdateTime = updateTime;

			// JournalBookEntry
			using (SqliteScope scope = new SqliteScope(parentScope)) {
				DAJournalBookEntry daJournalBookEntry = new DAJournalBookEntry();
				List<JournalBookEntry> beList = daJournalBookEntry.Select(scope, null, null);
				if (beList.Count != 0) {
					s_DemoMaxDataId = beList.Max((JournalBookEntry j) => { return j.LocalId; }) + 1;
				}
			}

			int number = 1;
			// Each row carries the header id, a line number starting at 1, and two consecutive row
			// ids. With the counter at 10, the first row gets DrId 10 and CrId 11, and the second
			// gets 12 and 13.
			inputSlip.DataList.ForEach((InputSlipData data) => {
				data.Id = header.Id;
				data.LineNumber = number;
				number++;

				data.DrId = GetDemoMaxDataId();
				data.CrId = GetDemoMaxDataId();
				// The header and all rows share one timestamp taken at the start of the method.
				data.UpdateTime = updateTime;
			});

			return inputSlip;
		}

		private List<string> GetFindIdListFileNames(JournalBookIdCondition condition) {
			var fileNames = (List<string>)null;
			// This is the only place that sets the shared demo month, which the entry-file and
			// balance helpers read afterwards. A month outside 1 to 12 makes this method return
			// null.
			s_Month = condition.DemoMode_Month;
			if (s_Month == 1) {
				fileNames = new() { "FindIdList_01_Month.txt" };
			} else if (s_Month == 2) {
				fileNames = new() { "FindIdList_02_Month.txt" };
			} else if (s_Month == 3) {
				fileNames = new() { "FindIdList_03_Month.txt" };
			} else if (s_Month == 4) {
				fileNames = new() { "FindIdList_04_Month.txt" };
			} else if (s_Month == 5) {
				fileNames = new() { "FindIdList_05_Month.txt" };
			} else if (s_Month == 6) {
				fileNames = new() { "FindIdList_06_Month.txt" };
			} else if (s_Month == 7) {
				fileNames = new() { "FindIdList_07_Month.txt" };
			} else if (s_Month == 8) {
				fileNames = new() { "FindIdList_08_Month.txt" };
			} else if (s_Month == 9) {
				fileNames = new() { "FindIdList_09_Month.txt" };
			} else if (s_Month == 10) {
				fileNames = new() { "FindIdList_10_Month.txt" };
			} else if (s_Month == 11) {
				fileNames = new() { "FindIdList_11_Month.txt" };
			} else if (s_Month == 12) {
				fileNames = new() { "FindIdList_12_Month.txt" };
			}
			return fileNames;
		}

		private List<string> GetFindJournalBookEntryListNames() {
			var fileNames = (List<string>)null;
			// Relies on s_Month being set earlier by GetFindIdListFileNames. With a month outside
			// 1 to 12 it returns null.
			if (s_Month == 1) {
				fileNames = new() { "FindJournalBookEntryList_01_Month.txt" };
			} else if (s_Month == 2) {
				fileNames = new() { "FindJournalBookEntryList_02_Month.txt" };
			} else if (s_Month == 3) {
				fileNames = new() { "FindJournalBookEntryList_03_Month.txt" };
			} else if (s_Month == 4) {
				fileNames = new() { "FindJournalBookEntryList_04_Month.txt" };
			} else if (s_Month == 5) {
				fileNames = new() { "FindJournalBookEntryList_05_Month.txt" };
			} else if (s_Month == 6) {
				fileNames = new() { "FindJournalBookEntryList_06_Month.txt" };
			} else if (s_Month == 7) {
				fileNames = new() { "FindJournalBookEntryList_07_Month.txt" };
			} else if (s_Month == 8) {
				fileNames = new() { "FindJournalBookEntryList_08_Month.txt" };
			} else if (s_Month == 9) {
				fileNames = new() { "FindJournalBookEntryList_09_Month.txt" };
			} else if (s_Month == 10) {
				fileNames = new() { "FindJournalBookEntryList_10_Month.txt" };
			} else if (s_Month == 11) {
				fileNames = new() { "FindJournalBookEntryList_11_Month.txt" };
			} else if (s_Month == 12) {
				fileNames = new() { "FindJournalBookEntryList_12_Month.txt" };
			}
			return fileNames;
		}

		private void FindZanAndOccurDemoMode(JournalBookIdResult idResult) {

			// Supplies fixed opening balance and period totals for the current demo month. Month 1
			// closes at 3167216 + 2706974 - 2137103 = 3737087, which is month 2's opening balance.
			// A month outside 1 to 12 leaves idResult unchanged.
			if (s_Month == 1) {
				idResult.ZenZanMoney = 3167216;
				idResult.DrOccurMoney = 2706974;
				idResult.CrOccurMoney = 2137103;
			} else if (s_Month == 2) {
				idResult.ZenZanMoney = 3737087;
				idResult.DrOccurMoney = 2078883;
				idResult.CrOccurMoney = 1866939;
			} else if (s_Month == 3) {
				idResult.ZenZanMoney = 3949031;
				idResult.DrOccurMoney = 1376159;
				idResult.CrOccurMoney = 2428302;
			} else if (s_Month == 4) {
				idResult.ZenZanMoney = 2135872;
				idResult.DrOccurMoney = 2000000;
				idResult.CrOccurMoney = 2576361;
			} else if (s_Month == 5) {
				idResult.ZenZanMoney = 1559511;
				idResult.DrOccurMoney = 3293382;
				idResult.CrOccurMoney = 2599457;
			} else if (s_Month == 6) {
				idResult.ZenZanMoney = 2253436;
				idResult.DrOccurMoney = 2308543;
				idResult.CrOccurMoney = 1841687;
			} else if (s_Month == 7) {
				idResult.ZenZanMoney = 2720292;
				idResult.DrOccurMoney = 2983571;
				idResult.CrOccurMoney = 2344180;
			} else if (s_Month == 8) {
				idResult.ZenZanMoney = 3359683;
				idResult.DrOccurMoney = 2626159;
				idResult.CrOccurMoney = 2595726;
			} else if (s_Month == 9) {
				idResult.ZenZanMoney = 3390116;
				idResult.DrOccurMoney = 2181275;
				idResult.CrOccurMoney = 2270115;
			} else if (s_Month == 10) {
				idResult.ZenZanMoney = 3301276;
				idResult.DrOccurMoney = 2151013;
				idResult.CrOccurMoney = 2412107;
			} else if (s_Month == 11) {
				idResult.ZenZanMoney = 3040182;
				idResult.DrOccurMoney = 2646009;
				idResult.CrOccurMoney = 2675887;
			} else if (s_Month == 12) {
				idResult.ZenZanMoney = 3010304;
				idResult.DrOccurMoney = 3256822;
				idResult.CrOccurMoney = 3099910;
			}
		}





		/******************************************************************************
		 * 転送
		 ******************************************************************************
		 */
		private void Validate_CreateFromTyobo(JournalBookEntry journalBookEntry, JournalMasterData masters) {

			// バリデーション
			if (!journalBookEntry.Validate(false)) {
				// Each failed check throws immediately, so only the first problem found is
				// reported, in the order written here.
				ThrowError_001_1();
			}
			// 存在チェック
			Kmk mainKmk = null;
			// ThrowError_101 always throws, so mainKmk is non-null for every check after this one.
			if (!masters.KmkDict.TryGetValue(journalBookEntry.MainKmkId, out mainKmk)) {
				ThrowError_101();
			}
			if (journalBookEntry.MainHojoId != 0) {
				// A nonzero MainHojoId must match the id of some entry in HojoIdCombinationList. A
				// value of 0 means no sub-account is given and skips the check.
				if (!masters.HojoIdCombinationList.Exists((h) => { return h.Id == journalBookEntry.MainHojoId; })) {
					ThrowError_102();
				}
			}
			if (journalBookEntry.MainBuId != 0) {
				Bu bu = null;
				if (!masters.BuDict.TryGetValue(journalBookEntry.MainBuId, out bu)) {
					ThrowError_103();
				}
				// Lock status is checked only after the department has been found. A locked
				// department is reported before a locked account because the account lock is
				// checked later.
				if (bu.MasterLockType != MasterLockType.None) {
					ThrowError_105();
				}
			}
			if (mainKmk.MasterLockType != MasterLockType.None) {
				ThrowError_104();
			}

			// An account whose usage flag is off is rejected last, and the message names it by
			// code and name.
			if (!mainKmk.UseMode) {
				ThrowError_106(mainKmk);
			}
		}
		/// <summary>
		/// Each ThrowError_ method builds a fixed message and throws AccBusinessException with the
		/// matching code, so none of them returns.
		/// </summary>
		private void ThrowError_001_1() {
			string message = string.Format("指定した仕訳に誤りがあります。");
			string code = "001";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_101() {
			string message = string.Format("指定された自分科目が存在しないため、転送できません。");
			string code = "101";
			throw new AccBusinessException(message, code);
		}
		private void ThrowError_102() {
			string message = string.Format("指定された自分補助が存在しないため、転送できません。");
			string code = "102";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_103() {
			string message = string.Format("指定された自分部門が存在しないため、転送できません。");
			string code = "103";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_104() {
			string message = string.Format("指定された自分科目は登録権限がないため、転送できません。");
			string code = "104";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_105() {
			string message = string.Format("指定された自分部門は登録権限がないため、転送できません。");
			string code = "105";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_106(Kmk mainKmk) {
			string message = string.Format("自分科目に指定された勘定科目 '{0} {1}' の使用区分は [使用しない] に設定されているため、転送できません。", mainKmk.Code, mainKmk.Name);
			string code = "106";
			throw new AccBusinessException(message, code);
		}

		private void ThrowError_CreateFromTyobo(AccBusinessException accEx, JournalBookEntry journalBookEntry) {

			string message = null;
			string code = accEx.ErrorCode;

			// Turns errors raised while registering a ledger row into transfer-worded errors.
			// Every path ends in a throw: either the original exception for unlisted codes, or a
			// new one that carries the original as its inner exception.
			switch (accEx.ErrorCode) {
				case "001":		// 転記データに誤りがあります。
					message = "指定した仕訳に誤りがあります。";
					break;
				case "004":		// 金額を指定してください。
					message = "金額を指定してください。";
					break;
				case "005":		// 入力可能な金額桁数を超えています。
					message = "入力可能な金額桁数を超えています。";
					break;
				case "007":		// 消費税額が計算方法に合っていません。
					message = ReplaceMessage(accEx);
					break;
				case "008":		// 取引日付に会計期間外の日付が指定されています。
					message = "取引日付に会計期間外の日付が指定されています。";
					break;
				case "011":		// 勘定科目が指定されていません。
					message = "勘定科目が指定されていません。";
					break;
				case "012":		// 部門が指定されていません。
					message = "部門が指定されていません。";
					break;
				case "013":		// 税区分が指定されていません。
					message = "税区分が指定されていません。";
					break;
				case "014":		// 貸借両方に税率あり
					message = "出納帳入力からの登録では、貸借両方に税率が0でない税区分を指定できません。";
					break;
				case "016":		// 借方貸方の金額が一致しません
					message = "貸借金額が一致していません。";
					break;
				case "020":		// 属性等で登録、修正ができない勘定科目が指定されていたため、更新できませんでした。
					message = "登録権限のない勘定科目を指定されているため、転送できません。";
					break;
				case "021":		// 属性等で登録、修正ができない部門が指定されていたため、更新できませんでした。
					message = "登録権限のない部門を指定されているため、転送できません。";
					break;
				case "022":		// 仕訳年次ロック(会計期間外日付)
				case "018":     // 2023/07/19 No58(2019/DL1決年度チェックで利用)
				case "019":     // 2023/07/19 No58(2019/DL1決年度チェックで利用)
					message = ReplaceMessage(accEx);
					break;
				case "024":     // 貸方科目 勘定科目なし
					// A missing credit-side item is the main row's own account when the main data
					// is on the debit side, so it is reported as code 101. On the credit side, the
					// original message is kept with its wording adjusted.
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						code = "101";
						message = "指定された自分科目が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						message = ReplaceMessage(accEx);
					}
					break;
				case "025":     // 貸方科目 補助科目なし
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						code = "102";
						message = "指定された自分補助が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						message = ReplaceMessage(accEx);
					}
					break;
				case "026":     // 貸方科目 部門なし
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						code = "103";
						message = "指定された自分部門が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						message = ReplaceMessage(accEx);
					}
					break;
				case "027":     // 借方科目 勘定科目なし
					// This mirrors the credit case. A missing debit-side item belongs to the main
					// account when the main data is Cr, and it is reported with the own-item codes
					// 101 to 103.
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						code = "101";
						message = "指定された自分科目が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						message = ReplaceMessage(accEx);
					}
					break;
				case "028":     // 借方科目 補助科目なし
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						code = "102";
						message = "指定された自分補助が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						message = ReplaceMessage(accEx);
					}
					break;
				case "029":     // 借方科目 部門なし
					if (journalBookEntry.MainDataDrCrMode == DrCrMode.Cr) {
						code = "103";
						message = "指定された自分部門が存在しないため、転送できません。";

					} else if (journalBookEntry.MainDataDrCrMode == DrCrMode.Dr) {
						message = ReplaceMessage(accEx);
					}
					break;

				// ロックエラー
				case "036":     // ロック日付チェック
					message = "取引日付に許可されていない日付が指定されているため、転送できません。";
					break;
				default:
					throw accEx;
			}
			throw new AccBusinessException(message, code, accEx);
		}

		private string ReplaceMessage(AccBusinessException accEx) {
			string changedMessage = accEx.Message;
			// Replaces every occurrence of the word for "registration" with the word for
			// "transfer", so deeper messages read as transfer errors while keeping any inserted
			// details.
			changedMessage = changedMessage.Replace("登録", "転送");
			return changedMessage;
		}


		/******************************************************************************
		 * 経費精算
		 ******************************************************************************
		 */
		private void Validate_CreateFromExpenseReport(SqliteScope parentScope, ExpenseReportHeader expenseReportHeader, ExpenseReportSetting expenseReportSetting, JournalMasterData masters) {

			// The checks run from cheapest to most specific. Entity validation, state, and a body
			// count between 1 and 30 are checked before any lookups or per-body rules run.
			if (!expenseReportHeader.Validate(false)) {
				ThrowError_001_3();
			}
			if (expenseReportHeader.State == ExpenseReportState.Temporary) {
				ThrowError_201();
			}
			if (0 == expenseReportHeader.BodyList.Count) {
				ThrowError_202();
			}
			if (30 < expenseReportHeader.BodyList.Count) {
				ThrowError_203();
			}
			if (!ExpenseReportTools.ValidateCombination(expenseReportHeader.ExpenseReportType, expenseReportHeader.BodyList)) {
				ThrowError_204();
			}
			ExpenseReportHeader suspenseHeader = null;
			if (expenseReportHeader.ExpenseReportType == "TravelingExpenses") {
				// For travel expenses, a nonzero SuspensePaymentsId must name an existing
				// suspense-payment header. The header found, or null when the id is 0, is then
				// given to the body validation.
				int suspensePaymentsId = (int)expenseReportHeader["SuspensePaymentsId"].Value;
				if (0 != suspensePaymentsId) {
					DAExpenseReport da = new DAExpenseReport();
					suspenseHeader = da.GetHeader(parentScope, suspensePaymentsId);
					if (null == suspenseHeader) {
						ThrowError_213();
					}
				}
			}
			ExpenseReportTools.ValidateBodyList(expenseReportHeader.ExpenseReportType, expenseReportHeader.BodyList, suspenseHeader);

			if (expenseReportHeader.ExpenseReportType == "TravelingExpenses") {
				expenseReportHeader.BodyList.ForEach((ExpenseReportBody body) => {
					ExpenseReportTools.ValidateDetailList(body.BodyType, body.DetailList);
				});
			}
			// A true result means details were set on bodies that must not have them, which is
			// rejected.
			if (ExpenseReportTools.ValidateNotSettingDetail(expenseReportHeader.BodyList)) {
				ThrowError_207();
			}

			ValidateKmkAndBu(expenseReportHeader, expenseReportSetting, masters);
		}

		private void ValidateKmkAndBu(ExpenseReportHeader expenseReportHeader, ExpenseReportSetting expenseReportSetting, JournalMasterData masters) {

			// Department settings are required only when the company manages departments. A zero
			// id is reported as a missing setting (212), and an unknown id as a missing department
			// (215).
			if (masters.Comp.BuManageMode != BuManageMode.NotManage) {
				if (0 == expenseReportSetting.BuId) {
					ThrowError_212();
				}
				if (!masters.BuDict.ContainsKey(expenseReportSetting.BuId)) {
					ThrowError_215();
				}
			}

			// Each report type requires its own set of configured accounts. Types other than these
			// two have no account checks here.
			if (expenseReportHeader.ExpenseReportType == "SuspensePayments") {
				ValidateSettingKmk(expenseReportSetting.SuspensePaymentsKmkId, masters, "仮払金科目");
				ValidateSettingKmk(expenseReportSetting.CashKmkId, masters, "現金科目");

			} else if (expenseReportHeader.ExpenseReportType == "TravelingExpenses") {
				ValidateSettingKmk(expenseReportSetting.CashKmkId, masters, "現金科目");
				ValidateSettingKmk(expenseReportSetting.DailyAllowanceKmkId, masters, "日当科目");
				ValidateSettingKmk(expenseReportSetting.IncidentalCostKmkId, masters, "雑費科目");
				ValidateSettingKmk(expenseReportSetting.LodgingCostKmkId, masters, "宿泊費科目");
				ValidateSettingKmk(expenseReportSetting.SuspensePaymentsKmkId, masters, "仮払金科目");
				ValidateSettingKmk(expenseReportSetting.TransportationCostKmkId, masters, "交通費科目");
			}
		}

		private void ValidateSettingKmk(int kmkId, JournalMasterData masters, string kmkName) {
			// A zero id means the setting was never configured (212). A nonzero id that is absent
			// from the masters is reported with the given label (216).
			if (0 == kmkId) {
				ThrowError_212();
			}
			if (!masters.KmkDict.ContainsKey(kmkId)) {
				ThrowError_216(kmkName);
			}
		}

		private void ThrowError_001_3() {
			string message = string.Format("指定した申請データの内容に誤りがあります。");
			string code = "001";
			throw new AccBusinessException(message, code);
		}

		//２０１
		private void ThrowError_201() {
			string message = string.Format("申請状態が仮登録のため、仕訳を作成できません。");
			string code = "201";
			throw new AccBusinessException(message, code);
		}
		//２０２
		private void ThrowError_202() {
			string message = string.Format("経費申請内容が含まれていないため、仕訳を作成できません。");
			string code = "202";
			throw new AccBusinessException(message, code);
		}
		//２０３
		private void ThrowError_203() {
			string message = string.Format("経費申請内容が30件を超えているため、仕訳を作成できません。");
			string code = "203";
			throw new AccBusinessException(message, code);
		}
		//２０４
		private void ThrowError_204() {
			string message = string.Format("経費申請ヘッダーのパターン種別名と、経費申請内容の内容種別名の組み合わせに誤りがあります。");
			string code = "204";
			throw new AccBusinessException(message, code);
		}
		//２０７
		private void ThrowError_207() {
			string message = string.Format("詳細を設定できない経費申請内容に、詳細が設定されています。");
			string code = "207";
			throw new AccBusinessException(message, code);
		}
		//２１２
		private void ThrowError_212() {
			// The message spans two lines, telling the user to check the settings screen.
			string message = string.Format("申請に必要な設定がされていません。" + Environment.NewLine +
				"設定画面を確認してください。");
			string code = "212";
			throw new AccBusinessException(message, code);
		}
		//２１３
		private void ThrowError_213() {
			string message = string.Format("参照先の仮払金申請データが存在しません。");
			string code = "213";
			throw new AccBusinessException(message, code);
		}
		//２１５
		private void ThrowError_215() {
			string message = string.Format("設定されていた所属部門が存在しません。" + Environment.NewLine +
				"設定画面を確認してください。");
			string code = "215";
			throw new AccBusinessException(message, code);
		}
		//２１６
		private void ThrowError_216(string kmkName) {
			// kmkName is inserted into the message so the user knows which configured account is
			// missing.
			string message = string.Format("設定されていた{0}が存在しません。", kmkName) + Environment.NewLine +
				"設定画面を確認してください。";
			string code = "216";
			throw new AccBusinessException(message, code);
		}
	}
}
