/*
 * Reverses an expense-report journal's posting and lists journal-line ids for a search.
 * EraseExpenseReportJournal enters a security scope and a record lock, opens a servlet
 * transaction, and loads the journal through GetJournal and its masters through
 * LoadMaster_EraseExpenseReportJournal. It then validates and hands off to
 * EraseExpenseReportJournalCore, which builds negated DateZan rows with CreateDateZanEntity and
 * CreateTaxDateZanEntity and sends them in one batch with the state update from
 * QueryBuilder_EraseJournal. FindIdList is a separate read path: QueryBuilder_FindIdList builds a
 * filtered SELECT, the result rows become numbered JournalBookId entries, and FindZanAndOccur then
 * adds to the same result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using PCA.CloudLib;
using System.Threading;

namespace AccLib
{
	/// <summary>
	///伝票登録用のビジネスクラスです
	/// </summary>
	public partial class BCJournal
	{
		/// <summary>
		/// DateZanエンティティを生成する
		/// </summary>
		/// <param name="journalHeader"></param>
		/// <param name="journalData"></param>
		/// <param name="isRegist"></param>
		/// <returns></returns>
		private DateZan CreateDateZanEntity(JournalHeader journalHeader, JournalData journalData, bool isRegist)
		{
			// Header fields come from journalHeader and the id columns from the line, so every row
			// built from one journal shares Date, DateClass, JournalClass and ManageClass and
			// differs only in its ids and amounts.
			DateZan result = new DateZan()
			{
				Date = journalHeader.Date,
				DateClass = journalHeader.DateClass,
				JournalClass = journalHeader.JournalClass,
				ManageClass = journalHeader.ManageClass,
				BuId = journalData.BuId,
				KmkId = journalData.KmkId,
				HojoId = journalData.HojoId,
				TaxClassId = journalData.TaxClassId
			};

			// Only the Dr or Cr pair of amount columns is set, chosen by the line's DrCrMode; the
			// other pair keeps the default value of a new DateZan.
			if (journalData.DrCrMode == DrCrMode.Dr)
			{
				result.DrMoney = journalData.Money;
				result.DrTaxMoney = journalData.TaxMoney;
				// When isRegist is false the amounts are negated to reverse an earlier posting: a
				// Dr line with Money 1000 and TaxMoney 100 yields DrMoney -1000 and DrTaxMoney
				// -100.
				if (!isRegist)
				{
					result.DrMoney *= -1;
					result.DrTaxMoney *= -1;
				}
			}
				//貸借区分が貸方の場合、貸方カラムにセットする
			else if (journalData.DrCrMode == DrCrMode.Cr)
			{
				result.CrMoney = journalData.Money;
				result.CrTaxMoney = journalData.TaxMoney;
				if (!isRegist)
				{
					result.CrMoney *= -1;
					result.CrTaxMoney *= -1;
				}
			}
			else
				throw new PcaException("想定外のjournalData.DrCrModeが渡されました");

			// Any DrCrMode other than Dr or Cr has already thrown, so the returned row always
			// carries amounts on exactly one side.
			return result;
		}

		/// <summary>
		/// 税DateZanエンティティを生成する
		/// </summary>
		/// <param name="journalHeader"></param>
		/// <param name="journalData"></param>
		/// <param name="isRegist"></param>
		/// <returns></returns>
		private DateZan CreateTaxDateZanEntity(JournalHeader journalHeader, JournalData journalData, bool isRegist)
		{
			// KmkId is taken from the line's TaxKmkId and HojoId is not set, so the tax row is
			// keyed by the tax KmkId with HojoId left at its default.
			DateZan result = new DateZan()
			{
				Date = journalHeader.Date,
				DateClass = journalHeader.DateClass,
				JournalClass = journalHeader.JournalClass,
				ManageClass = journalHeader.ManageClass,
				BuId = journalData.BuId,
				KmkId = journalData.TaxKmkId,
				TaxClassId = journalData.TaxClassId
			};

			if (journalData.DrCrMode == DrCrMode.Dr)
			{
				// The money column gets the line's TaxMoney and the tax column gets its negation,
				// so the two cancel out.
				result.DrMoney = journalData.TaxMoney;
				result.DrTaxMoney = journalData.TaxMoney * -1;
				// Reversal flips both signs: TaxMoney 100 with isRegist false gives DrMoney -100
				// and DrTaxMoney 100.
				if (!isRegist)
				{
					result.DrMoney *= -1;
					result.DrTaxMoney *= -1;
				}
			}
			//貸借区分が貸方の場合、貸方カラムにセットする
			else if (journalData.DrCrMode == DrCrMode.Cr)
			{
				result.CrMoney = journalData.TaxMoney;
				result.CrTaxMoney = journalData.TaxMoney * -1;
				if (!isRegist)
				{
					result.CrMoney *= -1;
					result.CrTaxMoney *= -1;
				}
			}
			else
				throw new PcaException("想定外のjournalData.DrCrModeが渡されました");

			return result;
		}

		/// <summary>
		/// 引数で受けたシステムユーザーIdのユーザー情報を返却する
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="systemUserId"></param>
		/// <returns></returns>
		private AreaUser GetUser(SqliteScope parentScope, string systemUserId)
		{
			var daoAreaUser = new DAAreaUser();
			// Takes the first row that Select returns for the given UserId, so at least one
			// matching AreaUser row must exist.
			return daoAreaUser.Select(parentScope, " AND UserId = @UserId ", new { UserId = systemUserId })[0];
		}

		#region "経費精算の申請取り消し"

		/// <summary>
		/// 経費精算の申請を取り消します
		/// </summary>
		/// <param name="parentScope"></param>
		/// <param name="account"></param>
		/// <param name="dataAreaName"></param>
		/// <param name="id"></param>
		public void EraseExpenseReportJournal(SqliteScope parentScope, Account account, string dataAreaName, int id)
		{
			//パフォーマンス測定開始
			m_Stopwatches.StartNew("EraseExpenseReportJournal");
			// In demo mode the method returns before the argument check and before any scope, lock
			// or transaction is opened.
			if (PcaServlet.Instance.IsDemoMode)
				return;

			if (account == null)
				throw new ArgumentNullException("account");

			// The outer SqliteScope is passed to the master loading and master-lock reads, while
			// the servlet calls use certScope.JSessionId; the two run side by side.
			using (var scope = new SqliteScope(parentScope))
			{
				try
				{
					//実行プログラム情報 出張旅費精算のプログラム(A210)で検証を行います。
					var programs = new PcaSecurityScopeTarget(AppIdForCertDict[account.CurrentAppId], account.SystemUserId, account.PlaneSystemUserPassword);
					programs.Programs.Add(new ProgramInfo(A210, ModuleNameExpenseReport_SDO, "申請取り消しできません。"));

					// The lock key is the id argument, so a second caller erasing the same id is
					// blocked while this lock scope is held.
					var targetLockKey = new MultipleKey(id);
					using (var certScope = PcaSecurityScope.Enter(dataAreaName, programs, true))
					using (var lockScope = PcaRecordLockScope.Lock(certScope, "JournalHeader", "仕訳ヘッダー", targetLockKey, programs.Programs[0], null, account.SystemUserId))
					{
						try
						{
							// The transaction opens only after the security and record-lock scopes
							// exist, and all steps up to Commit run inside it; any exception rolls
							// back and is rethrown before the scopes are disposed.
							PcaServlet.Instance.BeginTransaction(certScope.JSessionId);

							m_Stopwatches.Start("GetJournal");
							//本来ならJournalHeaderとJournalDataを結合したレコードセットをクラウドSLを介して取得するべきだが
							//処理速度の向上を目的とし各テーブルのデータを個別のクエリで取得する。
							var beJournal = this.GetJournal(id, certScope.JSessionId);
							m_Stopwatches.Stop("GetJournal");

							// Masters are loaded from the fetched journal's lines, and the master
							// locks held for this user are read before validation, so
							// Validate_EraseExpenseReportJournal sees both.
							var masters = this.LoadMaster_EraseExpenseReportJournal(scope, account.SystemUserId, beJournal);
							//取り消す伝票で使用している部門、科目にロックがないかチェックをする
							var masterLocks = new DAMasterLock().SelectForSystemUserId(scope, account.SystemUserId);
							this.Validate_EraseExpenseReportJournal(beJournal, masters, certScope.JSessionId, masterLocks, account.CurrentAppId);

							m_Stopwatches.Start("EraseExpenseReportJournalCore");
							// This step runs only after validation returns without throwing.
							this.EraseExpenseReportJournalCore(dataAreaName, id, beJournal, masters, certScope.JSessionId, account.CurrentAppId);
							m_Stopwatches.Stop("EraseExpenseReportJournalCore");
							PcaServlet.Instance.Commit(certScope.JSessionId);
						}
						catch (Exception)
						{
							PcaServlet.Instance.Rollback(certScope.JSessionId);
							throw;
						}
					}
				}
				catch (Exception)
				{
					throw;
				}
			}

			//パフォーマンス測定終了
			EndStopwatches();
		}

		/// <summary>
		/// 経費精算の申請を取り消します
		/// </summary>
		/// <param name="dataAreaName"></param>
		/// <param name="id"></param>
		/// <param name="journal"></param>
		/// <param name="masters"></param>
		/// <param name="jSessionId"></param>
		/// <param name="appId"></param>
		private void EraseExpenseReportJournalCore(string dataAreaName, int id, Journal journal, JournalMasterData masters, string jSessionId, string appId)
		{
			// SELECT仕訳ヘッダーID
			var selectJournalHeaderIdQuery = new StringBuilder("SELECT Id, OrgId, State FROM JournalHeader WHERE OrgId = @OrgId ");
			// The id argument is matched against OrgId, not Id, both here and in the update built
			// by QueryBuilder_EraseJournal.
			var selectJournalHeaderIdParams = new ServletParameterCollection()
													 {
														 new ServletParameter(JavaSqlTypes.INTEGER, "@OrgId", id)
													 };

			//仕訳ヘッダーID選択実行
			var result = PcaServlet.Instance.Select(ExecuteTargetSpecify.AppServer, jSessionId, selectJournalHeaderIdQuery.ToString(), selectJournalHeaderIdParams, null, ExecuterCloseMode.Cache);
			// A null or empty result means no header has this OrgId, and the erase stops with a
			// business exception.
			if (result == null || result.Count == 0)
				throw new PcaBusinessException("仕訳ヘッダーが取得できませんでした。");

			//取得したレコードセットから、必要なデータを形成する
			var journalHeader = new JournalHeader()
			{
				Id = (int)result[0]["Id", 0, false],
				State = (JournalState)result[0]["State"]
			};

			//DateZanを作成するパターンかどうか？
			var isDorpDateZanPattern = false;
			// beDateZans collects one negated row per line that has a KmkId, plus a tax row when
			// the line's TaxKmkId is in KmkDict.
			var beDateZans = new List<DateZan>();
			JournalState nextState = JournalState.Deleted;
			// Registered headers move to Deleted and have their DateZan amounts reversed.
			// Temporary headers move to TemporaryDeleted with no DateZan change, and any other
			// state throws.
			if (journalHeader.State == JournalState.Registered)
			{
				//取り消し状態設定
				nextState = JournalState.Deleted;
				isDorpDateZanPattern = true;
			}
			else if (journalHeader.State == JournalState.Temporary)
			{
				//取り消し状態設定
				nextState = JournalState.TemporaryDeleted;
			}
			else
				throw new PcaException("想定外の状態でJournalStateが判断できない");

			//編集後の情報保持
			journal.JournalDataList.ForEach(
				delegate(JournalData data)
				{
					// The DateZan rows are built from journal.JournalHeader, the header fetched by
					// GetJournal, not from the header row selected above.
					data.State = journal.JournalHeader.State;

					//科目無しのデータは処理しない
					if (data.KmkId > 0)
						beDateZans.Add(this.CreateDateZanEntity(journal.JournalHeader, data, false));

					// A tax row needs both a KmkId on the line and a TaxKmkId found in the loaded
					// KmkDict; a TaxKmkId with no loaded master is skipped.
					if ((data.KmkId > 0) && masters.KmkDict.ContainsKey(data.TaxKmkId))
						beDateZans.Add(this.CreateTaxDateZanEntity(journal.JournalHeader, data, false));
				});

			//更新SQLを作成
			QueryAndParameter queryAndParameter_DropDateZan = new QueryAndParameter();
			// Grouping on KmkId, HojoId, BuId and TaxClassId merges every row sharing those ids
			// into one DateZan, so one row per combination goes into the SQL.
			if (isDorpDateZanPattern)
			{
				//残高更新SQLを作成する。UPDATE文のみ作成する
				var addDateZanList = new List<DateZan>();
				foreach (var dateZanGroup in beDateZans.GroupBy(zan => new
													  {
														  zan.KmkId,
														  zan.HojoId,
														  zan.BuId,
														  zan.TaxClassId
													  }))
				{
					var tempList = dateZanGroup.ToList();
					if (tempList != null && tempList.Count > 0)
					{
						// The clone of the group's first row supplies the date and class fields;
						// its four amounts are zeroed and then rebuilt as sums over the whole
						// group.
						var tempDateZan = (DateZan)tempList[0].Clone();
						tempDateZan.DrMoney = 0;
						tempDateZan.CrMoney = 0;
						tempDateZan.DrTaxMoney = 0;
						tempDateZan.CrTaxMoney = 0;

						tempList.ForEach(
							item =>
							{
								// Two reversed Dr rows on the same ids, -1000 and -500, sum to
								// DrMoney -1500, and the Cr columns stay at their summed value.
								tempDateZan.DrMoney += item.DrMoney;
								tempDateZan.CrMoney += item.CrMoney;
								tempDateZan.DrTaxMoney += item.DrTaxMoney;
								tempDateZan.CrTaxMoney += item.CrTaxMoney;
							});

						addDateZanList.Add(tempDateZan);
					}
				}
				//最大ID計算のために事前に最大IDを取っておく
				var maxId = PcaServlet.Instance.GetNewMaxId(ExecuteTargetSpecify.DataArea, dataAreaName, dataAreaName, AppIdForCertDict[appId], "DateZan", addDateZanList.Count) - addDateZanList.Count + 1;
				queryAndParameter_DropDateZan = this.QueryBuilder_DateZan(addDateZanList, maxId);
			}

			//仕訳伝票取り消し時の更新SQLを作成
			var queryAndParameter_EraseJournal = this.QueryBuilder_EraseJournal(id, masters, journalHeader, nextState);

			//パラメータ形成
			var servletParameters = new ServletParameterCollection();

			//クエリ結合
			var query = string.Empty;
			// The DateZan statements are placed before the erase statements and their parameters
			// are added first, and the whole batch goes out in one Execute inside the caller's
			// transaction.
			if (isDorpDateZanPattern)
			{
				query = queryAndParameter_DropDateZan.Query + queryAndParameter_EraseJournal.Query;
				servletParameters.AddRange(queryAndParameter_DropDateZan.Params.ToList());
			}
			else
				query = queryAndParameter_EraseJournal.Query;

			// The erase parameters are added on both paths; the DateZan parameters are added only
			// on the Registered path.
			servletParameters.AddRange(queryAndParameter_EraseJournal.Params.ToList());
			//SQL発行
			using (PcaServlet.Instance.Execute(ExecuteTargetSpecify.AppServer, jSessionId, query, servletParameters, null, ExecuterCloseMode.Cache)) { }

			//操作ログ出力
			this.InsertOpLog(journal, dataAreaName, masters.InputUser.UserId, OperationLogType.EraseExpenseReport, jSessionId, appId);
		}

		/// <summary>
		/// 申請取り消し時の更新クエリを生成する
		/// </summary>
		/// <param name="id"></param>
		/// <param name="masters"></param>
		/// <param name="header"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		private QueryAndParameter QueryBuilder_EraseJournal(int id, JournalMasterData masters, JournalHeader header, JournalState state)
		{
			// The header update matches on OrgId, while the data update that follows matches
			// JournalData rows on the header Id read in the core method.
			var query = new StringBuilder(String.Format("UPDATE {0} ", "JournalHeader") +
											 "SET State = @E_State,"
											 + " DeleteDateTime = @E_NewUpdateTime,"
											 + " DeleteAreaUserId = @E_DeleteAreaUserId,"
											 + " DeleteUserBuId = @E_DeleteUserBuId,"
											 + " HsId = @E_HsId, UpdateTime = @E_NewUpdateTime "
											 + "WHERE OrgId = @E_OrgId ;");
			query.AppendFormat("UPDATE {0} " + "SET State = @E_State " + "WHERE JournalHeaderId = @E_JournalHeaderId ;", "JournalData");

			// One timestamp is used for both DeleteDateTime and UpdateTime, so the two columns
			// hold the same value after an erase.
			var updateTime = DateTime.Now;
			// The deleting user and the user's BuId come from masters.InputUser, and HsId is
			// written as 0.
			var servletParameters = new ServletParameterCollection()
									  {
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_State", (int)state),
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_DeleteAreaUserId", masters.InputUser.Id.ToDBInt()),
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_DeleteUserBuId", masters.InputUser.BuId.ToDBInt()),
										  new ServletParameter(JavaSqlTypes.TIMESTAMP, "@E_NewUpdateTime", updateTime.ToDBDateTime()),
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_HsId", 0.ToDBInt()),
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_OrgId", id),
										  new ServletParameter(JavaSqlTypes.INTEGER, "@E_JournalHeaderId", header.Id),

									  };
			return new QueryAndParameter()
					 {
						 Query = query.ToString(),
						 Params = servletParameters
					 };
		}

		/// <summary>
		/// 伝票データを取得する
		/// </summary>
		/// <param name="id"></param>
		/// <param name="jSessionId"></param>
		/// <returns></returns>
		private Journal GetJournal(Int32 id, string jSessionId)
		{
			//最終的に戻り値になるオブジェクト
			var result = new Journal();
			//ヘッダーテーブルを取得するクエリ
			var clSelectHeader = new StringBuilder("SELECT Id, Date, Number, JournalClass, DateClass, ManageClass, State, LineTotalCount,"
													 + " AccProcessDate, InputDateTime, InputAreaUserId, InputUserBuId, DeleteDateTime,"
													 + " DeleteAreaUserId, DeleteUserBuId, InputProgramClass, InputMode,"
													 + " AuxiliaryInputMode, InputModuleName, ApprovalRank,"
													 + " ApprovalAreaUserId1, ApprovalAreaUserId2, ApprovalAreaUserId3, ApprovalAreaUserId4,"
													 + " ApprovalDateTime1, ApprovalDateTime2, ApprovalDateTime3, ApprovalDateTime4,"
													 + " OldId, OrgId, HsId, UpdateTime FROM JournalHeader"
													 + " WHERE (Id IN (@HeaderId)) ORDER BY Date ASC, Number ASC, Id ASC; ");
			//データテーブルを取得するクエリ
			var clSelectData = new StringBuilder("SELECT Id, JournalHeaderId, Number, DrCrMode, LineNumber,"
													 + " TaxCalcMode, BuId, KmkId, HojoId, TaxClassId, TaxKmkId,"
													 + " Money, TaxMoney, TaxOrgMoney, NonVanishMoney,"
													 + " MatchLineNumber, MatchKmkId, MatchBuId, MatchTaxKmkId, Stamp, BankTransferState"
													 + " FROM JournalData"
													 + " WHERE (JournalHeaderId IN (@HeaderId)) ORDER BY JournalHeaderId, LineNumber, DrCrMode ASC ; ");
			//パラメータ
			var sc = new ServletParameterCollection();
			//HeaderIDのパラメータ作成
			sc.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@HeaderId", id));

			//１つのレスポンスにjson形式で2テーブル分のレコードを出力する
			var composeQuery = clSelectHeader + "" + clSelectData;

			//レスポンスのレコードから、取得を行う
			using (ServletExecuter exec = PcaServlet.Instance.Execute(ExecuteTargetSpecify.AppServer, jSessionId, composeQuery, sc, null, ExecuterCloseMode.Cache))
			{
				//先頭はヘッダー情報のため、ヘッダーテーブルを作成する
				var headerPostResult = exec.Fetch(FetchCount, false);
				//ヘッダー情報が400 Bad Requestの際にパース時にエラーとなる
				if(!ServletExecuter.DetectCanFetch(exec.ResponseText))
				{
					// The header fetch is checked before parsing; when the response cannot be
					// fetched, ThrowError_304 is called instead of parsing it.
					ThrowError_304();
				}
				//ヘッダーテーブルのパース
				var headerRecordCollerction = RecordCollection.Parse(headerPostResult.ResponseText);

				// A header collection that fails to parse also goes to ThrowError_304; otherwise
				// only its first record becomes the journal header.
				if(		headerRecordCollerction == null)
				{
					ThrowError_304();
				}

				//ヘッダーテーブルのレコードを該当伝票オブジェクトにセット
				result.JournalHeader = this.CreateHeaderFromReader(headerRecordCollerction[0]);

				//得られるデータのうちヘッダーに関わる情報を省く
				var dataRecordCollectorResult = exec.Fetch(FetchCount, true);
				//データテーブルのパース
				var recordCollection2 = RecordCollection.Parse(dataRecordCollectorResult.ResponseText);

				// The second Fetch call passes true, unlike the header fetch, and its response is
				// parsed as the line rows; a null parse result goes to ThrowError_304.
				if(		recordCollection2 == null)
				{
					ThrowError_304();
				}

				//データテーブルのレコードを該当伝票オブジェクトにセット
				foreach (var record in recordCollection2)
					result.JournalDataList.Add(this.CreateDataFromReader(record));
			}

			//生成された伝票オブジェクトを返す
			return result;
		}

		/// <summary>
		/// Maps one header record by unboxing casts on required columns and Tool.GetIdOrDefault on
		/// the optional id columns; a null or differently typed value in a cast column makes the
		/// cast throw.
		/// </summary>
		private JournalHeader CreateHeaderFromReader(Record record)
		{
			return new JournalHeader
					  {
						  Id = (int)record["Id"],
						  Date = (IntDate)(int)record["Date"],
						  Number = (int)record["Number"],
						  JournalClass = (JournalClass)record["JournalClass"],
						  DateClass = (int)record["DateClass"],
						  ManageClass = (ManageClass)record["ManageClass"],
						  State = (JournalState)record["State"],
						  LineTotalCount = (int)record["LineTotalCount"],
						  AccProcessDate = (IntDate)(int)record["AccProcessDate"],
						  InputAreaUserId = (int)record["InputAreaUserId"],
						  InputUserBuId = (int)record["InputUserBuId"],
						  DeleteAreaUserId = Tool.GetIdOrDefault(record, "DeleteAreaUserId"),
						  DeleteUserBuId = Tool.GetIdOrDefault(record, "DeleteUserBuId"),
						  InputProgramClass = (InputProgramClass)record["InputProgramClass"],
						  InputMode = (JournalInputMode)record["InputMode"],
						  AuxiliaryInputMode = (AuxiliaryInputMode)record["AuxiliaryInputMode"],
						  InputModuleName = (string)record["InputModuleName"],
						  ApprovalRank = (ApprovalRank)record["ApprovalRank"],
						  ApprovalAreaUserId1 = Tool.GetIdOrDefault(record, "ApprovalAreaUserId1"),
						  ApprovalAreaUserId2 = Tool.GetIdOrDefault(record, "ApprovalAreaUserId2"),
						  ApprovalAreaUserId3 = Tool.GetIdOrDefault(record, "ApprovalAreaUserId3"),
						  ApprovalAreaUserId4 = Tool.GetIdOrDefault(record, "ApprovalAreaUserId4"),
						  OldId = Tool.GetIdOrDefault(record, "OldId"),
						  OrgId = Tool.GetIdOrDefault(record, "OrgId"),
						  HsId = Tool.GetIdOrDefault(record, "HsId")
					  };
		}

		/// <summary>
		/// Maps one line record the same way. BuId, KmkId, HojoId, TaxClassId, TaxKmkId and the
		/// Match ids go through Tool.GetIdOrDefault, while amounts and modes are cast directly.
		/// </summary>
		private JournalData CreateDataFromReader(Record record)
		{
			return new JournalData
					  {
						  Id = (int)record["Id"],
						  JournalHeaderId = (int)record["JournalHeaderId"],
						  Number = (int)record["Number"],
						  DrCrMode = (DrCrMode)record["DrCrMode"],
						  LineNumber = (int)record["LineNumber"],
						  TaxCalcMode = (TaxCalcMode)record["TaxCalcMode"],
						  BuId = Tool.GetIdOrDefault(record, "BuId"),
						  KmkId = Tool.GetIdOrDefault(record, "KmkId"),
						  HojoId = Tool.GetIdOrDefault(record, "HojoId"),
						  TaxClassId = Tool.GetIdOrDefault(record, "TaxClassId"),
						  TaxKmkId = Tool.GetIdOrDefault(record, "TaxKmkId"),
						  Money = (decimal)record["Money"],
						  TaxMoney = (decimal)record["TaxMoney"],
						  TaxOrgMoney = (decimal)record["TaxOrgMoney"],
						  NonVanishMoney = (decimal)record["NonVanishMoney"],
						  MatchLineNumber = (int)record["MatchLineNumber"],
						  MatchBuId = Tool.GetIdOrDefault(record, "MatchBuId"),
						  MatchKmkId = Tool.GetIdOrDefault(record, "MatchKmkId"),
						  MatchTaxKmkId = Tool.GetIdOrDefault(record, "MatchTaxKmkId"),
						  Stamp = (StampMode)record["Stamp"],
						  BankTransferState = (BankTransferState)record["BankTransferState"]
					  };
		}

		/// <summary>
		/// Builds JournalMasterData from local reads only. It loads the first Comp row and the
		/// current user, collects every KmkId and BuId the journal's lines refer to, and then loads
		/// those masters.
		/// </summary>
		private JournalMasterData LoadMaster_EraseExpenseReportJournal(SqliteScope parentScope, string systemUserId, Journal journal)
		{
			var result = new JournalMasterData();

			//データベースで保存されている会社情報を取得
			result.Comp = new DAComp().Select(parentScope, null, null)[0];
			result.InputUser = GetUser(parentScope, systemUserId);

			// HashSets remove repeated ids, so each Kmk and Bu is requested once even when many
			// lines share it.
			var kmkIdList = new HashSet<int>();
			var buIdList = new HashSet<int>();
			journal.JournalDataList.ForEach(
				delegate(JournalData data)
				{
					//科目と部門を格納
					kmkIdList.Add(data.KmkId);
					// Match and tax KmkIds are collected as well, so HasBuMasterLock and the
					// tax-row step in the core method can look them up in KmkDict.
					kmkIdList.Add(data.MatchKmkId);
					kmkIdList.Add(data.TaxKmkId);
					kmkIdList.Add(data.MatchTaxKmkId);
					buIdList.Add(data.BuId);
					buIdList.Add(data.MatchBuId);
				});

			//科目マスタを取得
			LoadNeedKmk(parentScope, systemUserId, result, kmkIdList);

			// The collected BuIds are joined into the IN list, so lines with BuId 5, 5 and 7
			// produce "IN (5,7)".
			var cl = new StringBuilder(" AND Id IN (" + String.Join(",", buIdList.ToArray()) + ") ");
			result.BuDict = new DABu().Select(parentScope, systemUserId, cl.ToString()).ToDictionary(b => b.Id);

			// CommonBu is the first Bu with Deletable = 0, and it is added to BuDict when the line
			// ids did not bring it in, so lookups by CommonBu.Id succeed.
			result.CommonBu = new DABu().Select(parentScope, systemUserId, " AND Deletable = 0 ")[0];
			if (!result.BuDict.ContainsKey(result.CommonBu.Id))
				result.BuDict.Add(result.CommonBu.Id, result.CommonBu);

			return result;
		}

		//「処理可能なマスタがあるかどうかを確認する
		private bool HasBuMasterLock(Journal journal, JournalMasterData masters, List<MasterLock> masterLocks)
		{
			// With no locks, or when the company's BuManageMode is None, no line can hit a Bu
			// lock.
			if (masterLocks.Count == 0)
				return false;

			if (masters.Comp.BuManageMode == BuManageMode.None)
				return false;

			var isHasLock = journal.JournalDataList.Exists(delegate(JournalData beJournalData)
			{
				// 部門共通科目は部門集計の対象外で残高は元3番の場合は0のため入力制限を行わない
				var kmk = masters.KmkDict.ContainsKey(beJournalData.KmkId) ? masters.KmkDict[beJournalData.KmkId] : null;
				// In PLKmk mode, a line whose KmkId is a BS科目-group Kmk on CommonBu is not checked
				// on its own side; the Match side is judged separately in the same way.
				var check = !(masters.Comp.BuManageMode == BuManageMode.PLKmk && ((kmk != null) && kmk.IsGroupType(KmkAttributeGroupType.BS科目) && beJournalData.BuId == masters.CommonBu.Id));

				// 取消用の対象伝票の対象に相手方部門科目の部門共通科目に該当する場合制限を行わない
				var kmkMatch = masters.KmkDict.ContainsKey(beJournalData.MatchKmkId) ? masters.KmkDict[beJournalData.MatchKmkId] : null;
				// A line is skipped only when both check and checkMatch are false; otherwise each
				// side that is still checked is compared with the locks.
				var checkMatch = !(masters.Comp.BuManageMode == BuManageMode.PLKmk && kmkMatch != null && kmkMatch.IsGroupType(KmkAttributeGroupType.BS科目) && beJournalData.MatchBuId == masters.CommonBu.Id);

				// 各伝票行に部門'0'が生じる可能性がある部門管理モードにおいて
				// BuIdを判定して、部門マスタロックの有無を判定する
				return (check || checkMatch)
					   && masterLocks.Exists(delegate(MasterLock masterLock)
				{
					//'0'の時はここで除外する
					if ((check && beJournalData.BuId != 0 && beJournalData.BuId == masterLock.LockBuId)
						|| (checkMatch && beJournalData.MatchBuId != 0 && beJournalData.MatchBuId == masterLock.LockBuId))
						return true;

					// A lock matches when a checked side's non-zero BuId equals LockBuId, so a
					// line with BuId 0 never matches on that side.
					return false;
				});
			});

			return isHasLock;
		}

		//「処理可能なマスタがあるかどうかを確認する
		private bool HasKmkMasterLock(Journal journal, List<MasterLock> masterLocks)
		{
			// Returns true as soon as any line's non-zero KmkId or MatchKmkId equals some lock's
			// LockKmkId; TaxKmkId and MatchTaxKmkId are not compared.
			if (masterLocks.Count == 0)
				return false;

			var isHasLock = journal.JournalDataList.Exists(
				delegate(JournalData beJournalData)
				{
					return masterLocks.Exists(
						delegate(MasterLock masterLock)
						{
							//'0'の時はここで除外する
							if ((beJournalData.KmkId != 0 && beJournalData.KmkId == masterLock.LockKmkId)
								|| (beJournalData.MatchKmkId != 0 && beJournalData.MatchKmkId == masterLock.LockKmkId))
								return true;

							// Ids of 0 are excluded before comparing, so a lock whose LockKmkId is
							// 0 never matches a line without a Kmk.
							return false;
						});
				});

			return isHasLock;
		}

		#endregion

		/// <summary>
		/// 伝票の検索条件を指定して、該当する伝票明細Idの一覧を返します
		/// </summary>
		/// <param name="targetSpec"></param>
		/// <param name="target"></param>
		/// <param name="condition"></param>
		/// <param name="mainKmkDrCrMode">メイン科目が借方か貸方か</param>
		/// <returns></returns>
		public JournalBookIdResult FindIdList(ExecuteTargetSpecify targetSpec, String target, JournalBookIdCondition condition, DrCrMode mainKmkDrCrMode)
		{
			JournalBookIdResult result = new JournalBookIdResult();

			List<string> fileNames = null;
			// In demo mode every KmkId except 34 returns the empty result at once; for 34 the file
			// names from GetFindIdListFileNames are passed to Execute.
			if (PcaServlet.Instance.IsDemoMode)
			{
				// 消費税 科目コード34は税抜しかないのでデモ実行時はエラーにしたくない
				if (condition.KmkId != 34)
					return result;

				fileNames = this.GetFindIdListFileNames(condition);
			}

			if (condition == null)
				throw new ArgumentNullException("condition");

			// A DrCrMode of None is rejected because FindZanAndOccur receives it to decide the
			// main Kmk's side.
			if (mainKmkDrCrMode == DrCrMode.None)
				throw new PcaArgumentException("mainKmkDrCrMode");

			this.Validate_FindIdList(condition);

			QueryAndParameter queryAndParameter = this.QueryBuilder_FindIdList(condition);

			try
			{
				RecordCollection response;
				using (var exec = PcaServlet.Instance.Execute(targetSpec, target, queryAndParameter.Query.ToString(), queryAndParameter.Params, fileNames))
				{
					response = ExecuteCore(exec);
				}

				// OrderNumber counts from 1 in response order, which follows the query's ORDER BY,
				// so the third row returned gets OrderNumber 3.
				int orderNumber = 0;
				if (response != null)
				{
					foreach (Record record in response)
					{
						result.JorunalBookIdList.Add(
							new JournalBookId
							{
								MainJournalDataId = (int)record["Id"],
								OrderNumber = ++orderNumber,
								ExistCloud = true
							});
					}
				}

				// FindZanAndOccur runs after the ids are filled in and works on the same result
				// object; an empty response still reaches this call.
				this.FindZanAndOccur(mainKmkDrCrMode, targetSpec, target, condition, result);

				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 伝票の検索条件のQueryとService.AddedParameters形式のパラメータを生成します
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		private QueryAndParameter QueryBuilder_FindIdList(JournalBookIdCondition condition)
		{
			StringBuilder query = new StringBuilder
				("SELECT JournalData.Id FROM JournalData " +
					" INNER JOIN JournalHeader ON JournalData.JournalHeaderId = JournalHeader.Id ");
			// The ManageClass and the two states are written into the SQL as integer literals, so
			// only Financial headers that are Registered or Temporary are searched.
			query.AppendFormat(" WHERE JournalHeader.ManageClass = {0} ", (int)ManageClass.Financial);

			query.AppendFormat(" AND (JournalHeader.State = {0} OR JournalHeader.State = {1} ) "
				, (int)JournalState.Registered
				, (int)JournalState.Temporary
				);

			ServletParameterCollection servletParameter = new ServletParameterCollection();

			// Each of BuId, KmkId and HojoId adds a filter only when non-zero, so a condition with
			// BuId 0, KmkId 12 and HojoId 0 filters on KmkId alone.
			if (condition.BuId != 0)
			{
				query.Append(" AND JournalData.BuId = @BuId ");
				servletParameter.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@BuId", condition.BuId));
			}
			if (condition.KmkId != 0)
			{
				query.Append(" AND JournalData.KmkId = @KmkId ");
				servletParameter.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@KmkId", condition.KmkId));
			}
			if (condition.HojoId != 0)
			{
				query.Append(" AND JournalData.HojoId = @HojoId ");
				servletParameter.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@HojoId", condition.HojoId));
			}

			// BETWEEN includes both ends, and the dates are passed as their int form, so FromDate
			// equal to ToDate selects that single date.
			query.Append(" AND JournalHeader.Date BETWEEN @FromDate AND @ToDate");
			servletParameter.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@FromDate", (int)condition.FromDate));
			servletParameter.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@ToDate", (int)condition.ToDate));

			// The ordering here sets the order in which FindIdList assigns OrderNumber.
			query.Append(" ORDER BY JournalHeader.Date ASC, JournalData.Number ASC, JournalData.JournalHeaderId ASC, JournalData.LineNumber ASC");

			return new QueryAndParameter
			{
				Query = query.ToString(),
				Params = servletParameter
			};
		}
	}
}
