/*
 * Serves a cash and deposit book entry screen. It computes balances brought forward and period
 * totals for one ledger account, loads journal lines and the latest revision of each journal from
 * the server, and issues monthly journal numbers. It also prepares per-line consumption tax and
 * merges auto-journal edits before saving. Server work goes through PcaServlet as SQL text plus a
 * ServletParameterCollection. The three read methods check PcaServlet.Instance.IsDemoMode first
 * and take a separate path when it is set. The static tax helpers use HasDifference to require
 * master information whose ids agree with the entry, and they resolve rounding and calc modes by
 * falling back from sub-account to account to company settings.
 */
using PCA.CloudLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AccLib
{
    /// <summary>
    /// 出納帳入力スマートデバイスオプション用のビジネスロジッククラス。
    /// </summary>
    public partial class BCJournal
    {
        #region 出納帳入力①：ロード (ボタン表示のために用いる)

        #region 対象期間の前残(累積)と当期発生(累積)を取得する為の処理

        /// <summary>
        /// 対象期間の前残(累積)と当期発生(累積)を取得します。
        /// </summary>
        /// <param name="drcrMode">出納帳の貸借区分</param>
        /// <param name="targetSpec">対象サーバ仕様</param>
        /// <param name="target">ターゲットのJSESSIONID</param>
        /// <param name="condition">検索条件</param>
        /// <param name="idResult">取得結果</param>
        private void FindZanAndOccur(DrCrMode drcrMode, ExecuteTargetSpecify targetSpec, string target,
            JournalBookIdCondition condition, JournalBookIdResult idResult)
        {
            // The catch below rethrows with a bare throw, so any failure while building or running
            // the query reaches the caller unchanged with its original stack.
            try
            {
                //デモモードのとき
                if (PcaServlet.Instance.IsDemoMode)
                {
                    // In demo mode the server is not queried at all; FindZanAndOccurDemoMode fills
                    // idResult and the method returns before any SQL is built.
                    FindZanAndOccurDemoMode(idResult);
                    return;
                }

                //前残累積用SQL文
                StringBuilder Zan1 = new StringBuilder("SELECT 'Zan' AS RowName , SUM(DrMoney + DrTaxMoney - CrMoney - CrTaxMoney) AS Zan " +
                                                                                         ",0 AS DrOccorMoney, 0 AS CrOccorMoney " +
                                                                                         "FROM DateZan ");

                //当期発生累積用SQL文
                StringBuilder Occ1 = new StringBuilder("SELECT 'Occ' AS RowName , SUM(DrMoney + DrTaxMoney - CrMoney - CrTaxMoney) AS Zan " +
                                                                                         ",0 AS DrOccorMoney, 0 AS CrOccorMoney  " +
                                                                                         "FROM DateZan ");

                //借方貸方発生累積用SQL文
                StringBuilder DrCr = new StringBuilder("SELECT 'drcr' AS RowName , 0 AS Zan " +
                                                        ", SUM(DrMoney + DrTaxMoney) AS DrOccorMoney, SUM(CrMoney + CrTaxMoney) AS CrOccorMoney " +
                                                        "FROM DateZan ");

                //前残
                Zan1.AppendFormat(" WHERE ManageClass = {0} AND JournalClass = 0 ", 0);
                //当期発生
                Occ1.AppendFormat(" WHERE ManageClass = {0} AND JournalClass <> 0 ", 0);
                //累積用
                DrCr.AppendFormat(" WHERE ManageClass = {0} ", 0);

                //パラメータを生成する。
                ServletParameterCollection Zan1PSC = new ServletParameterCollection();
                // Each of the three subqueries keeps its own parameter collection. Every parameter
                // name carries a z_, o_ or drcr_ prefix, so the names stay unique once the
                // collections are merged for the single UNION ALL statement.
                ServletParameterCollection Occ1PSC = new ServletParameterCollection();
                ServletParameterCollection DrCrPSC = new ServletParameterCollection();

                #region 科目、補助科目、部門による抽出条件（ 前残専用、当期発生専用、貸借累積専用 ）

                //科目に関する条件指定
                Zan1.Append(" AND KmkId = @z_KmkId ");
                // All three subqueries are restricted to the same ledger account, condition.KmkId,
                // each through its own prefixed parameter.
                Zan1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@z_KmkId", condition.KmkId));

                Occ1.Append(" AND KmkId = @o_KmkId ");
                Occ1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@o_KmkId", condition.KmkId));

                DrCr.Append(" AND KmkId = @drcr_KmkId ");
                DrCrPSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@drcr_KmkId", condition.KmkId));


                //部門に関する条件指定
                if (condition.BuId == 0)
                {
                    // A BuId of 0 restricts the opening-balance subquery to rows with no
                    // department. A non-zero BuId adds an equality filter on that department to
                    // all three subqueries.
                    Zan1.Append(" AND BuId IS NULL ");                    
                }
                else
                {
                    Zan1.Append(" AND BuId = @z_BuId ");
                    Zan1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@z_BuId", condition.BuId));

                    Occ1.Append(" AND BuId = @o_BuId ");
                    Occ1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@o_BuId", condition.BuId));

                    DrCr.Append(" AND BuId = @drcr_BuId ");
                    DrCrPSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@drcr_BuId", condition.BuId));


                }

                //補助科目に関する条件指定
                if (condition.HojoId == 0)
                {
                    // A HojoId of 0 likewise restricts the opening-balance rows to those with no
                    // sub-account. A non-zero value filters all three subqueries on that
                    // sub-account.
                    Zan1.Append(" AND HojoId IS NULL ");
                }
                else
                {
                    Zan1.Append(" AND HojoId = @z_HojoId ");
                    Zan1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@z_HojoId", condition.HojoId));

                    Occ1.Append(" AND HojoId = @o_HojoId ");
                    Occ1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@o_HojoId", condition.HojoId));

                    DrCr.Append(" AND HojoId = @drcr_HojoId ");
                    DrCrPSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@drcr_HojoId", condition.HojoId));
                }

                #endregion

                #region 対象期間による抽出条件

                //前残の条件はSQL文生成済み
                //当期発生は対象期間の初日の前日までの発生を計算
                Occ1.Append(" AND Date < @o_Date ");
                // Dates are sent as the integer form of IntDate, so the comparison is numeric. The
                // strict less-than leaves FromDate itself out of the brought-forward occurrences,
                // and it is counted in the period range below instead.
                Occ1PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@o_Date", (int)condition.FromDate));

                //貸借累積は対象期間
                DrCr.Append(" AND Date BETWEEN @drcr_FromDate AND @drcr_ToDate");
                // BETWEEN is inclusive at both ends, so debits and credits dated exactly FromDate
                // or ToDate are both part of the period totals.
                DrCrPSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@drcr_FromDate", (int)condition.FromDate));
                DrCrPSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@drcr_ToDate", (int)condition.ToDate));

                #endregion

                //UNION ALLで結合　
                string sql = Zan1.ToString() + " UNION ALL " + Occ1.ToString() + " UNION ALL " + DrCr.ToString();
                // Parameters are appended in the same Zan, Occ, DrCr order in which the subqueries
                // appear in the combined SQL text.
                ServletParameterCollection psc = new ServletParameterCollection();
                psc.AddRange(Zan1PSC);
                psc.AddRange(Occ1PSC);
                psc.AddRange(DrCrPSC);

                //前残累積、当期発生累積の取得
                using (ServletExecuter ex = PcaServlet.Instance.Execute(targetSpec, target, sql, psc, null, ExecuterCloseMode.AutoClose))
                {
                    //キャンセル(注)：追加
                    System.Threading.Thread.Sleep(0);

                    // If the response does not report a fetchable result set, PcaBusinessException
                    // is thrown instead of parsing.
                    if (ServletExecuter.DetectCanFetch(ex.ResponseText) == false)
                    {
                        throw new PcaBusinessException("結果セットが取得できなかった。");
                    }

                    // Only up to FetchCount rows are fetched; the code below reads three rows, one
                    // per subquery.
                    RecordCollection rc = RecordCollection.Parse(ex.Fetch(FetchCount).ResponseText);

                    //1行目（前残）2行目（当期発生）3行目（借方、貸方発生累積）
                    decimal ZenM = System.Convert.ToDecimal(rc[0]["Zan", 0]);
                    // Rows are read by position. Index 0 is the opening-balance row and index 1
                    // the pre-period occurrences, both read from the Zan column; their sum is the
                    // balance brought forward into the period.
                    decimal OccM = System.Convert.ToDecimal(rc[1]["Zan", 0]);
                    // Sums are stored as debit minus credit, so a debit-side book keeps the sign
                    // and a credit-side book negates it. For example, ZenM 1000 and OccM -300 give
                    // 700 for Dr and -700 for Cr. Any other drcrMode leaves ZenZanMoney as it was.
                    if (drcrMode == DrCrMode.Dr)
                    {
                        idResult.ZenZanMoney = ZenM + OccM;
                    }
                    else if (drcrMode == DrCrMode.Cr)
                    {
                        idResult.ZenZanMoney = (ZenM + OccM) * -1;
                    }
                    // The period debit and credit totals come from the third row, index 2, and are
                    // not sign-adjusted by drcrMode.
                    idResult.DrOccurMoney = System.Convert.ToDecimal(rc[2]["DrOccorMoney", 0]);
                    idResult.CrOccurMoney = System.Convert.ToDecimal(rc[2]["CrOccorMoney", 0]);
                }
            }
            catch (Exception cex)
            {
                throw;
            }
        }

        #endregion

        #endregion

        #region 出納帳入力②：明細表表示（ ようやく明細を表示 ）

        /// <summary>
        /// JournalBookEntryレコードのリストを取得します。
        /// </summary>
        /// <param name="targetSpec">対象サーバ仕様</param>
        /// <param name="target">ターゲットのJSESSIONID</param>
        /// <param name="journalBookIdList">出納帳IDのリスト</param>
        /// <returns>検索結果</returns>
        public List<JournalBookEntry> FindJournalBookEntryList(ExecuteTargetSpecify targetSpec, string target, List<JournalBookId> journalBookIdList)
        {
            //デモモードのときの挙動を追加
            //csvから読み取った文字列を扱うための配列
            List<string> demoData = null;

            //デモモードは、項目名を保持する
            if (PcaServlet.Instance.IsDemoMode)
            {
                // In demo mode the expected column names are collected and passed to Execute as
                // its demo data argument; live mode passes null there.
                demoData = GetFindJournalBookEntryListNames();
            }
            
            //サーバからの返却値を加工して返すので、結果はreturnしない。
            //引数のチェック
            if (journalBookIdList == null)
            {
                // The null check runs after the demo-mode branch, so a null list throws in demo
                // mode as well.
                throw new ArgumentNullException("journalBookIdList");
            }

            // The main line JD is joined to its counter line JD2 in the same header (the line
            // numbered MatchLineNumber with the opposite DrCrMode) and to its remark row JR by
            // line number. Both are outer joins, so a line without a counter line or remark still
            // appears, with nulls in those columns.
            StringBuilder sql = new StringBuilder
                 ("SELECT JD.JournalHeaderId, JD.Id as MainId, JD2.Id as MatchId, JD2.TaxCalcMode as MatchTaxCalcMode, JD.DrCrMode, JD.LineNumber, JD.TaxCalcMode, JD.BuId, JD.KmkId, JD.HojoId, JD.TaxClassId, JD.TaxKmkId, " +
                    "JD.Money, JD.TaxMoney,  JD.TaxOrgMoney, JD.Stamp, JD.Reserve1, JD.Reserve2, JD.Reserve3, " +
                    "JD.MatchBuId, JD.MatchKmkId, JD.MatchHojoId, JD.MatchTaxClassId, JD.MatchTaxMoney, JD.MatchTaxOrgMoney, " +
                    "JR.Id, JR.Number1, JR.Number2, JR.LabelId, JR.LabelString, JR.Summary, " +
                    "JH.Id, JH.Date, JH.Number, JH.JournalClass, JH.ManageClass, JH.State, JH.InputDateTime, JH.InputAreaUserId, JH.InputProgramClass, " +
                    "JH.DeleteDateTime, JH.InputMode, JH.InputModuleName, JH.Reserve1, JH.Reserve2, JH.Reserve3, " +
                    "JH.ReserveMoney1, JH.ReserveMoney2, JH.ReserveMoney3, JH.ReserveString1, JH.ReserveString2, JH.ReserveString3, JH.UpdateTime " +
                 "FROM JournalData AS JD LEFT OUTER JOIN JournalData AS JD2 " +
                        "ON (JD.JournalHeaderId = JD2.JournalHeaderId AND JD.MatchLineNumber = JD2.LineNumber AND JD.DrCrMode != JD2.DrCrMode) " +
                    "INNER JOIN JournalHeader AS JH ON JD.JournalHeaderId = JH.Id " +
                    "LEFT OUTER JOIN JournalRem AS JR ON (JD.JournalHeaderId = JR.JournalHeaderId AND JD.LineNumber = JR.LineNumber)");

            // PSC stays empty when the id list is empty.
            ServletParameterCollection PSC = new ServletParameterCollection();
            
            // An empty id list adds no WHERE clause, so the query is not restricted by JD.Id at
            // all.
            if (journalBookIdList.Count > 0)
            {
                sql.Append(" WHERE JD.Id IN( ");
                
                for (int i = 0; i < journalBookIdList.Count; i++)
                {
                    // Each id gets its own numbered parameter, @Id_0, @Id_1 and so on, bound to
                    // that JournalBookId's MainJournalDataId.
                    string prm = string.Format("@Id_{0}", i);
                    sql.AppendFormat(" {0} , ", prm);
                    PSC.Add(new ServletParameter(JavaSqlTypes.INTEGER, prm, journalBookIdList[i].MainJournalDataId));
                }

                // Each item was written as " @Id_n , ", so the last comma sits two characters from
                // the end. Removing one character there turns " @Id_0 ,  @Id_1 , " into " @Id_0 ,
                // @Id_1  " before the closing parenthesis is added.
                sql.Remove(sql.Length - 2, 1);
                sql.Append(" ) ");
            }

            RecordCollection rs;
            using (ServletExecuter exe = PcaServlet.Instance.Execute(targetSpec, target, sql.ToString(), PSC, demoData, ExecuterCloseMode.AutoClose))
            {
                rs = ExecuteCore(exe);
            }

            // A null record set from ExecuteCore raises PcaBusinessException rather than returning
            // an empty list.
            if (rs == null)
            {
                throw new PcaBusinessException("結果セットが取得できなかった。");
            }

            List<JournalBookEntry> jbEntryList = new List<JournalBookEntry>();
            foreach (Record record in rs)
            {
                if (PcaServlet.Instance.IsDemoMode)
                {
                    // In demo mode the rows are filtered here in code: a row whose MainId has no
                    // matching JournalBookId in the list is skipped.
                    int id = (int)record["MainId"];
                    if (journalBookIdList.Find(j => j.MainJournalDataId == id) == null)
                    {
                        continue;
                    }
                }
                // Each kept record is mapped together with the id list, so the entry can pick up
                // its OrderNumber and LocalId.
                JournalBookEntry entry = CreateJournalBookEntry(record, journalBookIdList);
                jbEntryList.Add(entry);
            }

            // The returned list follows each JournalBookId's OrderNumber, not the order in which
            // the server returned the rows.
            jbEntryList = jbEntryList.OrderBy(r => r.OrderNumber).ToList();

            return jbEntryList;
        }

        /// <summary>
        /// 出納帳レコードと伝票IDのリストから出納帳エントリを作成する。
        /// </summary>
        /// <param name="record">レコード</param>
        /// <param name="journalBookIdList">出納帳IDのリスト</param>
        /// <returns>出納帳エントリのインスタンス</returns>
        private JournalBookEntry CreateJournalBookEntry(Record record, List<JournalBookId> journalBookIdList)
        {
            // Id columns, including those from the outer-joined counter line, are read through
            // Tool.GetIdOrDefault. The other columns are cast directly, and MatchTaxCalcMode is
            // read with TaxCalcMode.Off as its default.
            JournalBookEntry jbEntry = new JournalBookEntry()
            {
                /* ここからは伝票ヘッダの情報を伝票明細情報に設定する*/
                JournalHeaderId = (int)record["JournalHeaderId"],
                Date = (IntDate)(int)record["Date"],
                Money = (decimal)record["Money"],
                Number = (int)record["Number"],
                Summary = (string)record["Summary"],
                InputUserId = (int)record["InputAreaUserId"],
                State = (JournalState)record["State"],

                /* ここからは伝票情報テーブル(明細部)の情報を設定する。 */
                MainDataId = (int)record["MainId"],
                MainKmkId = Tool.GetIdOrDefault(record, "KmkId"),
                MainHojoId = Tool.GetIdOrDefault(record, "HojoId"),
                MainBuId = Tool.GetIdOrDefault(record, "BuId"),
                MainTaxClassId = Tool.GetIdOrDefault(record, "TaxClassId"),
                MainDataDrCrMode = (DrCrMode)record["DrCrMode"],
                MainTaxCalcMode = (TaxCalcMode)record["TaxCalcMode"],
                MainTaxMoney = (decimal)record["TaxMoney"],
                MainTaxOrgMoney = (decimal)record["TaxOrgMoney"],
                MatchDataId = Tool.GetIdOrDefault(record, "MatchId"),
                MatchKmkId = Tool.GetIdOrDefault(record, "MatchKmkId"),
                MatchHojoId = Tool.GetIdOrDefault(record, "MatchHojoId"),
                MatchBuId = Tool.GetIdOrDefault(record, "MatchBuId"),
                MatchTaxClassId = Tool.GetIdOrDefault(record, "MatchTaxClassId"),
                MatchTaxCalcMode = (TaxCalcMode)record["MatchTaxCalcMode", TaxCalcMode.Off, true],
                MatchTaxMoney = (decimal)record["MatchTaxMoney"],
                MatchTaxOrgMoney = (decimal)record["MatchTaxOrgMoney"],

            };

            /* ここからは出納帳情報ごとの情報を追加入力 */

            JournalBookId findId = journalBookIdList.Find(j => j.MainJournalDataId == jbEntry.MainDataId);

            // The JournalBookId whose MainJournalDataId equals this row's MainId supplies both the
            // display order and the LocalId.
            jbEntry.OrderNumber = findId.OrderNumber;

            jbEntry.LocalId = findId.MainJournalDataId;

            // Entries built from server rows are marked as existing in the cloud and as already
            // acquired.
            jbEntry.ExistCloud = true;


            jbEntry.Acquired = true;

            return jbEntry;
        }

        #endregion

        #region 出納帳入力③：確認のため明細情報の最新版を呼行する

        /// <summary>
        /// 指定した伝票IDの最新情報を取得します。
        /// </summary>
        /// <param name="targetSpec">対象サーバ仕様</param>
        /// <param name="target">ターゲットのJSESSIONID</param>
        /// <param name="firstJournalIdList">取得条件とする伝票IDのリスト</param>
        /// <returns>検索結果</returns>
        public List<JournalInformation> FindLatestJournalInformation(ExecuteTargetSpecify targetSpec, string target,
            List<int> firstJournalIdList)
        {
            //デモモード
            if (PcaServlet.Instance.IsDemoMode)
            {
                // Demo mode returns an empty list before the argument check, so a null list does
                // not throw in that mode.
                return new List<JournalInformation>();
            }

            //サーバからの返却値を加工して返すので、結果はreturnしない。
            //引数のチェック
            if (firstJournalIdList == null)
            {
                throw new ArgumentNullException("firstJournalIdList");
            }

            List<JournalInformation> result = new List<JournalInformation>();

            // An empty id list returns the empty result without querying the server.
            if (firstJournalIdList.Count < 1)
            {
                return result;
            }

            StringBuilder inbetween = new StringBuilder(" WHERE OrgId IN( ");
            ServletParameterCollection psc = new ServletParameterCollection();

            for (int i = 0; i < firstJournalIdList.Count; i++)
            {
                string prm = string.Format("@OrgId_{0}", i);
                inbetween.AppendFormat(" {0} , ", prm);
                psc.Add(new ServletParameter(JavaSqlTypes.INTEGER, prm, firstJournalIdList[i]));
            }

            // Same trailing-comma removal as in FindJournalBookEntryList: the comma after the last
            // @OrgId_n parameter is dropped before the list is closed.
            inbetween.Remove(inbetween.Length - 2, 1);
            inbetween.Append(" ) ");

            // The subquery keeps, for each requested OrgId, only the header with the largest Id,
            // so one row per original journal comes back. For example, headers with Ids 10, 14 and
            // 17 sharing OrgId 10 yield only the row with Id 17.
            StringBuilder sql = new StringBuilder(string.Format
                ("SELECT Id, OrgId, State, ApprovalRank , Number, UpdateTime "
                +"FROM JournalHeader WHERE Id IN (SELECT MAX(Id) FROM JournalHeader {0} GROUP BY OrgId)"
                , inbetween.ToString()));

            RecordCollection rs =
                PcaServlet.Instance.Select(targetSpec, target, sql.ToString(), psc, null, ExecuterCloseMode.AutoClose);

            // A null record set yields an empty list here, whereas FindJournalBookEntryList throws
            // in that case.
            if (rs != null)
            {
                foreach (Record record in rs)
                {
                    result.Add(CreateJournalInformation(record));
                }
            }

            return result;
        }

        /// <summary>
        /// レコードから伝票情報を作成します。
        /// </summary>
        /// <param name="record">レコード</param>
        /// <returns>伝票情報</returns>
        private JournalInformation CreateJournalInformation(Record record)
        {
            JournalInformation ji = new JournalInformation() {
                LatestJournalId = (int)record["Id"],
                LatestJournalNumber = (int)record["Number"],
                FirstJournalId = (int)record["OrgId"],
                UpdateTime = (DateTime)record["UpdateTime"]
            };

            // Approval is true for any non-zero ApprovalRank, read through its Int16 value.
            ApprovalRank ar = (ApprovalRank)record["ApprovalRank"];
            ji.Approval = (UInt32)((Int16)ar) != 0;

            JournalState js = (JournalState)record["State"];

            // Deleted and temporarily deleted journals report Approval false regardless of their
            // ApprovalRank.
            if (js == JournalState.Deleted || js == JournalState.TemporaryDeleted)
            {
                ji.Approval = false;
            }

            return ji;
        }

        #endregion

        #region 出納帳入力④：新規の場合の伝票番号をもらう

        /// <summary>
        /// 月別自動付番から取得します。
        /// </summary>
        /// <param name="account">アカウント</param>
        /// <param name="dataAreaName">データエリア名</param>
        /// <param name="month">月</param>
        /// <returns>伝票番号</returns>
        public int GetNextJournalNumber(Account account, string dataAreaName, int month)
        {
            if (account == null)
            {
                throw new ArgumentNullException("account");
            }

            try
            {
                // The security target combines the certificate app id mapped from
                // account.CurrentAppId with the account's system user id and plain password.
                var target = new PcaSecurityScopeTarget(
                    AppIdForCertDict[account.CurrentAppId]
                    , account.SystemUserId
                    , account.PlaneSystemUserPassword);

                // This program entry is reused as target.Programs[0] when the record lock below is
                // taken.
                target.Programs.Add(new ProgramInfo(A250, ModuleNameSuitou_SDO, "伝票番号の取得を実行できません。", true));

                // The lock key is a MultipleKey built from 0. The counter statements below touch
                // only the JournalNumber row whose BuId is null.
                MultipleKey key = new MultipleKey(0);



                // The security scope supplies the JSessionId the SQL runs under. The record lock
                // on JournalNumber is held across both the update and the read-back of the
                // counter.
                using (var pss = PcaSecurityScope.Enter(
                    dataAreaName,
                    target,
                    true))
                {
                    //月別自動付番カウンタテーブルへの排他ロック
                    using (var prls = PcaRecordLockScope.Lock(pss,
                        "JournalNumber",
                        JournalNumberName,
                        key,
                        target.Programs[0],
                        null,
                        account.SystemUserId))
                    {
                        //次番号ゲットSQL文
                        string monthName = GetMonth(month);
                        // The month column is incremented, wrapping to 1 once the stored value is
                        // 99999 or more, and the new value is selected back in the same batch. For
                        // example, month 4 uses column Month4; a stored 41 becomes 42 and 42 is
                        // returned, while 99999 becomes 1. UpdateTime is written as the text form
                        // of DateTime.Now.
                        string sql =
                              string.Format
                                ("UPDATE JournalNumber SET {0} = (CASE WHEN (SELECT {0} FROM JournalNumber WHERE BuId IS NULL) >= 99999 THEN 1 ELSE (SELECT {0} FROM JournalNumber WHERE BuId IS NULL ) + 1 END), UpdateTime = '{1}' WHERE BuId IS NULL ; "
                                 + "SELECT {0} FROM JournalNumber WHERE BuId IS NULL; "
                                 , monthName, DateTime.Now);


                        RecordCollection rc;

                        // The two-statement batch runs with ExecuteTargetSpecify.Multi against the
                        // scope's JSessionId, with no parameters.
                        using (ServletExecuter se = PcaServlet.Instance.Execute(ExecuteTargetSpecify.Multi, pss.JSessionId, sql, null, null, ExecuterCloseMode.AutoClose))
                        {
                            rc = ExecuteCore(se);
                        }

                        if (rc == null)
                        {
                            throw new PcaException("伝票番号の取得に失敗しました。");
                        }

                        // The first row of the result holds the newly issued number in the month
                        // column.
                        return (int)rc[0][monthName];
                    }
                }


            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 月に該当する文字列を取得します。
        /// </summary>
        /// <param name="month">月</param>
        /// <returns>月に該当する文字列</returns>
        private string GetMonth(int month)
        {
            // The month is inserted as given, so 1 yields Month1 and 12 yields Month12; no range
            // check happens here.
            return string.Format("Month{0}", month);
        }


        #endregion

        #region 出納帳入力⑦　アップサート前準備として改めて科目のデフォルト消費税入力値の計算

        /// <summary>
        /// 当該伝票行の対象科目の条件により、科目別消費税額の計算入力が可能かどうかを判定します。
        /// </summary>
        /// <param name="entry">出納帳エントリ。</param>
        /// <param name="masterInfo">出納帳マスタ情報。</param>
        /// <returns>入力できる場合はtrue、できない場合はfalse。</returns>
        public static bool CanInputJournalEntryTaxMoney(JournalBookEntry entry, JournalBookMasterInformation masterInfo)
        {
            //引数チェック
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            if (masterInfo == null)
            {
                throw new ArgumentNullException("masterInfo");
            }

            //伝票とマスタ情報を比較
            if (HasDifference(entry, masterInfo))
            {
                // The entry's ids must agree with the master information before any tax decision
                // is made; a mismatch throws PcaBusinessException.
                throw new PcaBusinessException(String.Format("指定した伝票とマスター情報に相違があります。"));
            }

            //伝票の金額のチェック
            if (entry.Money == decimal.Zero)   //対象額が0円
            {
                // A zero amount never allows tax input, whatever the accounts are.
                return false;
            }
            //科目に消費税科目が指定されているか、課税区分に消費税がない == の条件に当てはまらない時は計算を行なう
            if (CanInputJournalEntryTaxMoneyCore(masterInfo.MainKmk, masterInfo.MainTaxClass, entry.MainTaxCalcMode) == true)   //借方科目の区分によっては入力可能
            {
                // The entry's own side is checked first with MainTaxCalcMode; if it qualifies, the
                // counter side is not examined.
                return true;
            }

            // Otherwise the counter side decides, using MatchKmk, MatchTaxClass and
            // MatchTaxCalcMode.
            if (CanInputJournalEntryTaxMoneyCore(masterInfo.MatchKmk, masterInfo.MatchTaxClass, entry.MatchTaxCalcMode) == true) //貸方科目の区分によっては入力可能
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 自分科目と相殺科目の相殺科目の区分の査定を行ないます。
        /// </summary>
        /// <remarks>
        /// EnableInputJournalEntryTaxMoney の冗長化を防ぐためのロジック。
        /// </remarks>
        /// <param name="kmk">科目マスタ。</param>
        /// <param name="taxClass">課税区分マスタ。</param>
        /// <param name="taxCalcMode">課税計算区分。</param>
        /// <returns>入力できる場合はtrue、できない場合はfalse。</returns>
        private static bool CanInputJournalEntryTaxMoneyCore(Kmk kmk, TaxClass taxClass, TaxCalcMode taxCalcMode)
        {
            // The checks return false in turn for no account, a tax account, no tax class, a zero
            // rate, or a calc mode other than outside or inside tax. Input is allowed only when
            // all of them pass.
            if (kmk == null)
            {
                return false;
            }
            //消費税額科目か
            if (kmk.IsTaxKmk)
            {
                return false;
            }

            if (taxClass == null)
            {
                return false;
            }

            if (taxClass.Rate == decimal.Zero)   //税率が0
            {
                return false;
            }

            if (taxCalcMode != TaxCalcMode.OutTax && taxCalcMode != TaxCalcMode.InTax)  //課税計算区分が外税・内税以外
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 消費税額を計算します。
        /// </summary>
        /// <param name="target">計算対象金額。</param>
        /// <param name="taxRate">税率。</param>
        /// <param name="calcMode">計算区分。</param>
        /// <param name="roundType">端数区分。</param>
        /// <returns>消費税額。</returns>
        public static decimal CalcTaxMoney(decimal target, decimal taxRate, TaxCalcMode calcMode, TaxRoundType roundType)
        {
            // Passes all four arguments through to TaxTool.Calculate unchanged.
            return TaxTool.Calculate(target, taxRate, calcMode, roundType);
        }

        /// <summary>
        /// 科目別消費税額の計算を行います。
        /// </summary>
        /// <param name="entry">出納帳エントリ。</param>
        /// <param name="comp">自社情報エントリ。</param>
        /// <param name="masterInfo">出納帳マスタ情報。</param>
        /// <remarks>科目の消費税コードから一律計算を行います。計算入力ができない条件に当てはまる場合は0を代入します。</remarks>
        public static void CalcTaxMoneyTyobo(JournalBookEntry entry, Comp comp, JournalBookMasterInformation masterInfo)
        {
            //引数チェック
            if (entry == null)
            {
                throw new ArgumentNullException("journalBookEntry");
            }
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            if (masterInfo == null)
            {
                throw new ArgumentNullException("masterInfo");
            }

            //自社情報と伝票の情報の照らし合わせ
            if (HasDifference(entry, masterInfo))
            {
                // The entry's ids must agree with the master information; otherwise
                // PcaBusinessException is thrown before any field is changed.
                throw new PcaBusinessException(String.Format("指定した伝票とマスター情報に相違があります。"));
            }

            //初期化(金額／消費税２つ)
            entry.MainTaxMoney = decimal.Zero;
            // Together with the line above, all four tax fields are cleared first, so a side that
            // is not computed below ends at zero instead of keeping an earlier amount.
            entry.MainTaxOrgMoney = decimal.Zero;
            // At most one side gets tax. If the own side's tax class exists, has a non-zero rate
            // and its account is not a tax account, the own side is computed with MainTaxCalcMode
            // and the counter side is skipped. Otherwise the counter side is computed if it passes
            // the same test.
            entry.MatchTaxMoney = decimal.Zero;
            // On the counter side, an InTax mode is computed as OutTax on the full Money, while
            // any other mode is passed to CalcTaxMoney as is. Rounding comes from
            // GetDefaultTaxRoundType, and in every computed case the Org amount is set equal to
            // the tax amount.
            entry.MatchTaxOrgMoney = decimal.Zero;

            //借方科目が課税対象か・・・
            if (masterInfo.MainTaxClass != null && masterInfo.MainTaxClass.Rate != decimal.Zero && masterInfo.MainKmk.IsTaxKmk == false)
            {
                //補助科目の内容を適用します。
                //丸め区分
                TaxRoundType drTaxRoundType = GetDefaultTaxRoundType(comp, masterInfo.MainKmk, masterInfo.MainHojo);

                //処理区分
                TaxCalcMode drTaxCalcMode = entry.MainTaxCalcMode;

                //課税消費税額計算
                entry.MainTaxMoney = CalcTaxMoney(entry.Money, masterInfo.MainTaxClass.Rate, drTaxCalcMode, drTaxRoundType);

                //課税消費税額（原）
                //伝票入力上付票テーブルと伝票情報テーブルの「課税消費税額（原）」には「課税消費税額」と同じ値をセットします。
                entry.MainTaxOrgMoney = entry.MainTaxMoney;
			}
            else
            {
                //相手科目が課税対象か・・・
                if (masterInfo.MatchTaxClass != null && masterInfo.MatchTaxClass.Rate != Decimal.Zero && masterInfo.MatchKmk.IsTaxKmk == false)
                {
                    //補助科目の内容を適用します。
                    //丸め区分
                    TaxRoundType crTaxRoundType = GetDefaultTaxRoundType(comp, masterInfo.MatchKmk, masterInfo.MatchHojo);

                    //消費税率
                    decimal taxRate = masterInfo.MatchTaxClass.Rate;

                    //相手科目の課税計算区分が内税だったら
                    if (entry.MatchTaxCalcMode == TaxCalcMode.InTax)
                    {
                        //課税計算区分に〔外税〕を仮定して消費税額計算
                        entry.MatchTaxMoney = CalcTaxMoney(entry.Money, taxRate, TaxCalcMode.OutTax, crTaxRoundType);
                        //課税消費税額（原） 伝票入力上付票テーブルと伝票情報テーブルの「課税消費税額（原）」には「課税消費税額」と同じ値をセットします。
                        entry.MatchTaxOrgMoney = entry.MatchTaxMoney;
                    }
                    //それ以外だったら
                    else
                    {
                        //消費税額
                        //選択された課税計算区分により消費税額を求めます。
                        entry.MatchTaxMoney = CalcTaxMoney(entry.Money, taxRate, entry.MatchTaxCalcMode, crTaxRoundType);

                        //課税消費税額（原） 伝票入力上付票テーブルと伝票情報テーブルの「課税消費税額（原）」には「課税消費税額」と同じ値をセットします。
                        entry.MatchTaxOrgMoney = entry.MatchTaxMoney;

                    }

                }

            }
        }

        /// <summary>
        /// 査定情報の比較を行います。
        /// </summary>
        /// <param name="journalBookEntry">出納帳エントリ。</param>
        /// <param name="masters">マスタ情報。</param>
        /// <returns>相違あり true/ なし false。</returns>
        private static bool HasDifference(JournalBookEntry journalBookEntry, JournalBookMasterInformation masters)
        {
            // An entry id of 0 means unset and is not compared. Any non-zero id must equal the Id
            // of the matching master object, so that master must be present. The checks cover
            // account, sub-account and tax class on the own side, then the counter side. For
            // example, MainKmkId 12 against a MainKmk with Id 15 returns true.
            if (journalBookEntry.MainKmkId != 0 && journalBookEntry.MainKmkId != masters.MainKmk.Id)
            {
                return true;
            }
            if (journalBookEntry.MainHojoId != 0 && journalBookEntry.MainHojoId != masters.MainHojo.Id)
            {
                return true;
            }
            if (journalBookEntry.MainTaxClassId != 0 && journalBookEntry.MainTaxClassId != masters.MainTaxClass.Id)
            {
                return true;
            }
            if (journalBookEntry.MatchKmkId != 0 && journalBookEntry.MatchKmkId != masters.MatchKmk.Id)
            {
                return true;
            }
            if (journalBookEntry.MatchHojoId != 0 && journalBookEntry.MatchHojoId != masters.MatchHojo.Id)
            {
                return true;
            }
            if (journalBookEntry.MatchTaxClassId != 0 && journalBookEntry.MatchTaxClassId != masters.MatchTaxClass.Id)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 会社設定に使用するTaxRoundTypeデフォルトを先頭から順に指定された場合に適用する（Noneは指定されない状態）。
        /// </summary>
        /// <param name="comp">会社設定情報。</param>
        /// <param name="kmk">科目マスタ情報。</param>
        /// <param name="hojo">補助科目マスタ情報。</param>
        private static TaxRoundType GetDefaultTaxRoundType(Comp comp, Kmk kmk, Hojo hojo = null)
        {
            // TaxRoundType.None marks an unset value, so the first set value wins in the order
            // sub-account, account, company, and a null hojo or kmk is skipped. For example, hojo
            // None with kmk set to a rounding mode returns kmk's mode.
            if (hojo != null)
            {
                if (hojo.TaxRoundMode != TaxRoundType.None)
                {
                    return hojo.TaxRoundMode;
                }
            }
            if (kmk != null)
            {
                if (kmk.TaxRoundMode != TaxRoundType.None)
                {
                    return kmk.TaxRoundMode;
                }

            }
            // The company setting is returned as is, even when it is None.
            return comp.TaxRoundMode;
        }

        #endregion
        #region 出納帳入力⑩。自動仕訳編集画面で編集した結果を合致にマージする。
        /// <summary>
        /// 自動仕訳エントリの内容を出納エントリにマージします。
        /// </summary>
        /// <param name="parentScope">スコープ</param>
        /// <param name="entry">出納帳エントリ</param>
        /// <param name="autoEntry">自動仕訳エントリ</param>
        /// <param name="journalBookIdCondition">出納帳ID取得条件</param>
        /// <param name="systemUserId">システムユーザーID</param>
        public void MergeJournalBookEntryFromAuto(SqliteScope parentScope, JournalBookEntry entry, AutoEntry autoEntry, JournalBookIdCondition journalBookIdCondition, string systemUserId)
        {
            //引数チェック
            //出納帳エントリが未設定だった
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            //自動仕訳エントリが未設定だった
            if (autoEntry == null)
            {
                throw new ArgumentNullException("autoEntry");
            }
            //出納帳ID取得条件が未設定だった
            if (journalBookIdCondition == null)
            {
                throw new ArgumentNullException("journalBookIdCondition");
            }
            //AutoEntryが自分科目ではない
            if (journalBookIdCondition.KmkId != autoEntry.DrKmkId && journalBookIdCondition.KmkId != autoEntry.CrKmkId)
            {
                // The own account must be the auto entry's debit or credit account; otherwise
                // PcaException is thrown before any master lookup.
                throw new PcaException("自分科目に合致する自動仕訳が見つかりません。");
            }

            //相手科目
            Kmk partnerKmk = null;
            //相手補助科目
            Hojo partnerHojo = null;
            //課税区分
            TaxClass taxClass = null;
            //会社情報
            Comp comp = null;
            #region 相手科目、相手補助科目、消費税区分情報の整理。

            // All master lookups share one child SqliteScope of parentScope, which is disposed
            // before the merge itself runs.
            using (SqliteScope jrnMergeScope = new SqliteScope(parentScope))
            {
                // The company settings are the first row DAComp returns. If the auto entry has the
                // own account on both sides, the debit branch runs because it is tested first.
                comp = new DAComp().Select(jrnMergeScope, null, null)[0];
                //自分科目＝自動仕訳の借方科目の場合
                if (journalBookIdCondition.KmkId == autoEntry.DrKmkId)
                {
                    //自動仕訳の貸方指定科目IDが未設定以外のとき
                    if (autoEntry.CrKmkId != 0)
                    {
                        //条件に合致する科目のリストを返却します．
                        partnerKmk = new DAKmk().Select(jrnMergeScope, systemUserId, string.Format(" AND ID = {0}", autoEntry.CrKmkId))[0];
                    }
                    // In the debit branch the partner is the credit side. Its account and
                    // sub-account are looked up only when their ids are non-zero, each taking the
                    // first row of the filtered result, and otherwise stay null.
                    if (autoEntry.CrHojoId != 0)
                    {
                        //条件（補助科目ID指定）に合致する補助科目のリストを返却します．
                        partnerHojo = new DAHojo().Select(jrnMergeScope, systemUserId, string.Format(" AND ID = {0}", autoEntry.CrHojoId))[0];
                    }
                    //課税区分情報取得
                    //課税区分が未指定の場合は相手科目のデフォルト課税区分を取得します．
                    taxClass = autoEntry.CrTaxClassId == 0 ? partnerKmk == null ? null : new DATaxClass().SelectDefaultTaxClass(jrnMergeScope, entry.Date, DrCrMode.Cr, partnerKmk, partnerHojo, null)
								//指定されている場合は条件（課税区分ID指定）に合致する課税区分を取得します．
								:new DATaxClass().SelectDefaultTaxClass(jrnMergeScope, entry.Date, autoEntry.CrTaxClassId, null);
                }
                //自分科目＝自動仕訳の貸方科目の場合
                else if (journalBookIdCondition.KmkId == autoEntry.CrKmkId)
                {
                    // In the credit branch the partner is the debit side, looked up the same way.
                    // In both branches a non-zero partner tax class id selects that class. With id
                    // 0, the partner account's default for the entry date and the partner's side
                    // is used, or null if no partner account was found.
                    if (autoEntry.DrKmkId != 0)
                    {
                        //条件（科目ID指定）に合致する科目のリストを返却します．
                        partnerKmk = new DAKmk().Select(jrnMergeScope, systemUserId, string.Format(" AND ID = {0}", autoEntry.DrKmkId))[0];
                    }
                    if (autoEntry.DrHojoId != 0)
                    {
                        //条件（補助科目ID指定）に合致する補助科目のリストを返却します．
                        partnerHojo = new DAHojo().Select(jrnMergeScope, systemUserId, string.Format(" AND ID = {0}", autoEntry.DrHojoId))[0];
                    }

                    //課税区分が未指定の場合は相手科目のデフォルト課税区分を取得します．
                    taxClass = autoEntry.DrTaxClassId == 0 ? partnerKmk == null ? null : new DATaxClass().SelectDefaultTaxClass(jrnMergeScope, entry.Date, DrCrMode.Dr, partnerKmk, partnerHojo, null)
                        //指定されている場合は条件（課税区分ID指定）に合致する課税区分を取得します．
                        : new DATaxClass().SelectDefaultTaxClass(jrnMergeScope, entry.Date, autoEntry.DrTaxClassId, null);
                }
            }

                #endregion

            //会社設定のデフォルト消費税計算用の準備

            //デフォルトの課税計算区分
            TaxCalcMode taxCalcMode = GetDefaultTaxCalcMode(comp, partnerKmk, partnerHojo);

            // The calc mode that replaces CompDefault is resolved from the partner sub-account,
            // then the partner account, then the company, before the entry is overwritten.
            MergeJournalBookEntryCore(entry, autoEntry, journalBookIdCondition, taxClass, taxCalcMode);
        }

        /// <summary>
        /// 自動仕訳エントリの内容を出納帳エントリにマージします。
        /// </summary>
        /// <param name="journalBookEntry">出納帳エントリ</param>
        /// <param name="autoEntry">自動仕訳エントリ</param>
        /// <param name="journalBookIdCondition">出納帳ID取得条件</param> 
        /// <param name="taxClass">課税区分</param>
        /// <param name="defaultTaxCalcMode">デフォルトの課税計算区分</param>
        private void MergeJournalBookEntryCore(JournalBookEntry journalBookEntry, AutoEntry autoEntry, JournalBookIdCondition journalBookIdCondition, TaxClass taxClass, TaxCalcMode defaultTaxCalcMode)
        {
            //自分科目＝自動仕訳の借方科目でした。
            if (journalBookIdCondition.KmkId == autoEntry.DrKmkId)
            {
                // A non-zero department in the search condition keeps the entry's own department;
                // only a condition BuId of 0 lets the auto entry's department replace it.
                if (journalBookIdCondition.BuId == 0)
                {
                    journalBookEntry.MainBuId = autoEntry.DrBuId;
                }

                // The entry becomes a debit line and takes its counter account, sub-account and
                // department from the auto entry's credit side.
                journalBookEntry.MainDataDrCrMode = DrCrMode.Dr;
                journalBookEntry.MatchKmkId = autoEntry.CrKmkId;
                journalBookEntry.MatchHojoId = autoEntry.CrHojoId;
                journalBookEntry.MatchBuId = autoEntry.CrBuId;

                //自動仕訳の課税計算区分が会社標準だったら・・・
                if (autoEntry.CrTaxCalcMode == TaxCalcMode.CompDefault)
                {
                    // A CompDefault mode on the auto entry is replaced by the resolved default, so
                    // the entry stores a concrete mode where one could be resolved.
                    journalBookEntry.MatchTaxCalcMode = defaultTaxCalcMode;
                }
                else
                {
                    journalBookEntry.MatchTaxCalcMode = autoEntry.CrTaxCalcMode;
                }

                // The amount comes from the auto entry's debit money, the same side as the own
                // account.
                journalBookEntry.Money = autoEntry.DrMoney;
            }

                //自分科目＝自動仕訳の貸方科目
            else if (journalBookIdCondition.KmkId == autoEntry.CrKmkId)
            {
                // Same department rule as in the debit branch.
                if (journalBookIdCondition.BuId == 0)
                {
                    journalBookEntry.MainBuId = autoEntry.CrBuId;
                }

                // Mirrors the debit branch: the entry becomes a credit line and its counter fields
                // come from the auto entry's debit side.
                journalBookEntry.MainDataDrCrMode = DrCrMode.Cr;
                journalBookEntry.MatchKmkId = autoEntry.DrKmkId;
                journalBookEntry.MatchHojoId = autoEntry.DrHojoId;
                journalBookEntry.MatchBuId = autoEntry.DrBuId;

                //自動仕訳の課税計算区分が会社標準だったら・・・
                if (autoEntry.DrTaxCalcMode == TaxCalcMode.CompDefault)
                {
                    journalBookEntry.MatchTaxCalcMode = defaultTaxCalcMode;
                }
                else
                {
                    journalBookEntry.MatchTaxCalcMode = autoEntry.DrTaxCalcMode;
                }

                // The amount comes from the auto entry's credit money.
                journalBookEntry.Money = autoEntry.CrMoney;
            }

            //伝票情報用、課税区分取得処理
            if (taxClass == null)
            {
                // A null tax class stores 0, the same value HasDifference treats as unset.
                journalBookEntry.MatchTaxClassId = 0;

            }
            else
            {
                journalBookEntry.MatchTaxClassId = taxClass.Id;
            }
            // The auto entry's summary replaces the entry's summary whichever branch ran.
            journalBookEntry.Summary = autoEntry.Summary;
        }
        #endregion

        #region 出納帳入力⑬サマリ表示条件：部門補助指定の表記名

        /// <summary>
        /// 出納帳画面のビューの列に当てはまるID情報を取得します。
        /// </summary>
        /// <param name="mainKmk">科目マスター情報。</param>
        public static LRType GetDrJournalViewLRType(Kmk mainKmk)
        {

            //引数のチェックを行なう
            if (mainKmk == null)
            {
                throw new ArgumentNullException("mainKmk");
            }

            //現金または預金
            if (mainKmk.IsGroupType(KmkAttributeGroupType.現金))
            {
                // Cash is tested before deposit, so an account in both groups maps to Left; an
                // account in neither group throws PcaException.
                return LRType.Left;
            }
            if (mainKmk.IsGroupType(KmkAttributeGroupType.預金))
            {
                return LRType.Right;
            }
            throw new PcaException("対応していない科目が指定されました。");

        }

        #endregion

        #region 出納帳入力：デフォルトの課税計算区分判定

        /// <summary>
        /// デフォルトの課税計算区分を取得します。
        /// </summary>
        /// <param name="comp">会社設定情報。</param>
        /// <param name="kmk">科目マスタ情報。</param>
        /// <param name="hojo">補助科目マスタ情報。</param>
        public static TaxCalcMode GetDefaultTaxCalcMode(Comp comp, Kmk kmk, Hojo hojo = null)
        {
            //引数チェック
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            //会社設定のデフォルト消費税入力区分をセットします。優先順位は
            //補助科目>科目>会社設定
            if(hojo != null)
            {
                // CompDefault marks an unset calc mode, so the first set value wins in the order
                // sub-account, account, company. For example, hojo CompDefault with kmk OutTax
                // returns OutTax.
                if(hojo.TaxCalcMode != TaxCalcMode.CompDefault)
                {
                    return hojo.TaxCalcMode;
                }
            }
            //科目があって・・・
            if (kmk != null)
            {
                if (kmk.TaxCalcMode != TaxCalcMode.CompDefault)
                {
                    return kmk.TaxCalcMode;
                }
            }
            // The company's mode is returned without further checks, even if it is CompDefault
            // itself.
            return comp.TaxCalcMode;
        }

        #endregion
    }
}
