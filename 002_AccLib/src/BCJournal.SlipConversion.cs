/*
 * Converts between an entered slip (InputSlip, where one row holds a debit side and a credit side)
 * and a journal (Journal, with one JournalData per side plus a header and a summary per row), and
 * loads the master data that conversion needs. LoadMaster_Create_Internal fills a
 * JournalMasterData through the given SqliteScope and calls LoadNeedKmk for accounts. It must run
 * before Convert_FromInputSlip_ToJounal, which reads KmkDict, Comp, CommonBu, the fund-trade lists
 * and ShokuchiKmk from it. The forward conversion buffers rows until the running debit and credit
 * totals are equal, stamps that group with mode flags, and lets SetMacth fill each line's Match
 * fields, using the 食違高 account where there is no single counterpart. The reverse conversion pairs
 * each debit row with the credit row of the same line number and header and rebuilds one slip row
 * per pair, adding tax back into TaxNuki amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORMETO.CloudLib;
using AccLib;
using System.Text;

namespace AccLib
{
    /// <summary>
    /// 仕訳データ(Journal)のビジネスクラス
    /// 仕訳データ(Journal)は仕訳テーブルを集約商品とする。
    /// また、リポジトリとして、下記テーブルをもつ。
    /// ・伝票ヘッダ(JournalHeader)
    /// ・伝票データ(JournalData)
    /// ・仕訳摘要(JourrnalRem)
    /// ※トランザクションを担当するサービス以外からの呼び出しは禁止
    /// </summary>
    public partial class BCJournal
    {
        #region 他マスタデータロード(独自処理)

        /// <summary>
        /// 仕訳データクラスを作成する際の補助となるマスタデータ情報の取得を行う。
        /// ここで取得するマスタ情報は仕訳データクラス作成時に必要なマスタ情報の取得と
        /// 後の取得処理得データ取得件数が多くなるケースが想定される場合においてメソッドの再帰利用をしない為にここで取得を行う。
        /// </summary>
        /// <param name="systemUserId">システムユーザID</param>
        /// <param name="masters">仕訳用マスタデータクラス</param>
        /// <param name="inputSlip">入力用伝票データクラス</param>
        private void LoadMaster_Create_Internal(SqliteScope parentScope, string systemUserId, string dataAreaName, 
            InputSlip inputSlip, JournalMasterData masters)
        {
            // データエリア情報
            if (masters.DataAreaInfo == null)
            {
                // データエリア名により、データエリア情報を取得する
                List<DataAreaInfo> areaInfoList = new DADataAreaInfo().Select(parentScope, " WHERE Name = @Name", new { Name = dataAreaName });
                // When several areas share the name the first row returned is used; with none,
                // DataAreaInfo stays null.
                if (areaInfoList.Count > 0)
                {
                    masters.DataAreaInfo = areaInfoList[0];
                }
            }

            // 自社情報 
            if (masters.Comp == null)
            {
                // Assumes the company table has at least one row, since an empty result makes the
                // [0] index throw. Like the other header masters here, it is loaded only while the
                // property is null, so a reused JournalMasterData keeps its earlier value.
                masters.Comp = new DAComp().Select(parentScope, null, null)[0];
            }

            // 会計期間情報
            if (masters.MonthRangeList == null)
            {
                // Loaded with no condition, so every accounting period row is kept.
                masters.MonthRangeList = new DAMonthRange().Select(parentScope, null, null);
            }

            // 入力者情報
            if (masters.InputUser == null)
            {
                masters.InputUser = this.GetUser(parentScope, systemUserId);
            }

            // 利用科目リスト
            // ※入力1行は貸借あるため、科目IDを倍の個数持っている
            HashSet<int> kmkIdList = new HashSet<int>();
            HashSet<int> taxIdList = new HashSet<int>();
            HashSet<int> buIdList = new HashSet<int>();
            HashSet<int> hojoIdList = new HashSet<int>();
            // Each input row adds both its debit and credit IDs. The sets drop duplicates, so an
            // account used on both sides is added once, and the 0 of an empty side is added like
            // any other value.
            inputSlip.DataList.ForEach(
                data =>
                {
                    kmkIdList.Add(data.DrKmkId);
                    kmkIdList.Add(data.CrKmkId);
                    taxIdList.Add(data.DrTaxClassId);
                    taxIdList.Add(data.CrTaxClassId);
                    buIdList.Add(data.DrBuId);
                    buIdList.Add(data.CrBuId);
                    hojoIdList.Add(data.DrHojoId);
                    hojoIdList.Add(data.CrHojoId);
                }
            );

            // 利用科目情報と補助情報
            this.LoadNeedKmk(parentScope, systemUserId, masters, kmkIdList);

            // 共通部門
            if (masters.CommonBu == null)
            {
                // The common department is the first department returned with Deletable = 0; an
                // empty result makes the [0] index throw.
                masters.CommonBu = new DABu().Select(parentScope, systemUserId, " AND Deletable = 0 ", null)[0];
            }
            // 部門情報
            if (masters.BuDict == null)
            {
                StringBuilder addCondBu = new StringBuilder(
                    string.Format(" AND Id IN ({0}) ", string.Join(",", buIdList.ToArray()))
                );
                // Only the departments named by the input rows are read, keyed by Id for later
                // lookups. For example, rows using departments 3 and 5 give the condition " AND Id
                // IN (3,5) ".
                masters.BuDict = new DABu().Select(parentScope, systemUserId, addCondBu.ToString(), null).ToDictionary(b => b.Id);
            }
            // Adds the common department when the query did not return it, so a BuId that
            // CreateDrData or CreateCrData replaces with CommonBu.Id resolves in BuDict. This
            // check runs even when BuDict came from an earlier call.
            if (masters.BuDict.ContainsKey(masters.CommonBu.Id) == false)
            {
                masters.BuDict.Add(masters.CommonBu.Id, masters.CommonBu);
            }

            // 税区分情報
            if (masters.TaxClassList == null)
            {
                StringBuilder addCondTax = new StringBuilder(
                    string.Format(" AND Id IN ({0}) ", string.Join(",", taxIdList.ToArray()))
                );
                // Same pattern as departments: only the tax classes referenced by either side of
                // any row are read, and the list is kept while non-null.
                masters.TaxClassList = new DATaxClass().Select(parentScope, addCondTax.ToString(), null);
            }

            /////////////////////////////////////////
            // 以下、ここ迄の情報で生成する。
            /////////////////////////////////////////

            // 資金勘定科目リスト
            masters.CFFundTradeKmkList = new DACashFlowItem().SelectFundTradeKmk(parentScope);

            // 財務CF取引科目リスト
            masters.FNFundTradeKmkList = new DAFinancingItem().SelectFundTradeKmk(parentScope);

            // 補助IDコンビネーション取得条件
            StringBuilder addCondHojo = new StringBuilder(
                string.Format(" AND Id IN ({0}) ", string.Join(",", hojoIdList.ToArray()))
            );
            // Unlike the null-guarded entries above, the two fund-trade account lists and this
            // sub-account combination list are reloaded on every call and overwrite earlier
            // values. The sub-account IDs come from both sides of every row.
            masters.HojoIdCombinationList = new DAHojo().SelectIdCombination(parentScope, addCondHojo.ToString(), null);
        }


        /// <summary>
        /// 仕訳用マスタデータクラスに必要な科目及び補助科目情報をセットを行う。
        /// 特殊科目は必ず取得する。
        /// </summary>
        /// <param name="systemUserId">ユーザID</param>
        /// <param name="kmkIdList">科目リスト</param>
        private void LoadNeedKmk(SqliteScope parentScope, string systemUserId, JournalMasterData masters, HashSet<int> kmkIdList)
        {
            // 特殊科目の科目属性リンク番号（仮払金・仮受金・食違高）
            const int karibaraiLinkNumber = 11150100;
            const int kariukeLinkNumber = 12120420;
            const int shokuchiLinkNumber = 19900010;

            // 特殊科目の科目属性リンク番号を取得
            HashSet<int> specialKmkAttributeLinkNumberList = new HashSet<int> {
                karibaraiLinkNumber,
                kariukeLinkNumber,
                shokuchiLinkNumber
            };

            // The query returns the union of the three special accounts, found by attribute link
            // number, and every account the slip uses, so the special accounts reach KmkDict even
            // when no row names them. For example, rows using accounts 101 and 205 end the
            // condition with "OR Id IN (101,205) )".
            StringBuilder addCond = new StringBuilder(
                string.Format(" AND (KmkAttributeLinkNumber IN ({0}) OR Id IN ({1}) )",
                    string.Join(",", specialKmkAttributeLinkNumberList.ToArray()),
                    string.Join(",", kmkIdList.ToArray())
                )
            );

            // 科目リスト
            List<Kmk> kmkList = new DAKmk().Select(parentScope, systemUserId, addCond.ToString(), null);
            // KmkDict is rebuilt on every call, and ToDictionary throws if an Id comes back twice.
            // The three special accounts are then picked with SingleOrDefault, which gives null
            // when no account carries the link number and throws when more than one does.
            masters.KmkDict = kmkList.ToDictionary(k => k.Id);

            // 仮払金の科目を取得する
            masters.KaribaraiKmk = kmkList.SingleOrDefault(k => k.KmkAttributeLinkNumber == karibaraiLinkNumber);

            // 仮受金の科目を取得する
            masters.KariukeKmk = kmkList.SingleOrDefault(k => k.KmkAttributeLinkNumber == kariukeLinkNumber);

            // 食違高の科目を取得する
            masters.ShokuchiKmk = kmkList.SingleOrDefault(k => k.KmkAttributeLinkNumber == shokuchiLinkNumber);
        }
        #endregion

        #region 変換実装処理
        /// <summary>
        /// 伝票データをもとに仕訳データに変換を行う
        /// </summary>
        private Journal Convert_FromInputSlip_ToJounal(InputSlip inputSlip, JournalMasterData masters)
        {
            // ヘッダを作成
            Journal journal = new Journal();
            // CreateHeader copies the slip header fields. Journal rows and summaries are then
            // appended to journal.JournalDataList and journal.JournalRemList as the loop below
            // runs.
            journal.JournalHeader = this.CreateHeader(inputSlip);

            // 更新時間はすべて共通で良い
            DateTime updateTime = DateTime.Now;
            // One timestamp is taken and written to the header, to every journal row and to every
            // summary, so all records from one conversion share the same UpdateTime.
            journal.JournalHeader.UpdateTime = updateTime;

            // マッチング補助データ
            List<JournalData> tempJournalList = new List<JournalData>();
            // Buffer state for the current matching group. Rows collect in tempJournalList, and
            // non-empty sides are counted and summed until the debit and credit totals are equal.
            // At that point the group is flushed and all of this state is reset for the next
            // group.
            decimal drTempMoney = 0;
            decimal crTempMoney = 0;
            int drCount = 0;
            int crCount = 0;
            // The mode flags are per group. Each starts false, turns true once any side in the
            // group qualifies, and is copied onto every buffered row, empty sides included, when
            // the group is flushed.
            bool cfFundTradeMode = false;
            bool cfPLTradeMode = false;
            bool cfAutoCalcTaxMode = false;
            bool financingTradeMode = false;

            // 連番
            int drCrMatchNumber = 1;

            // 伝票データを基に仕訳データに変換を行う
            inputSlip.DataList.ForEach(data =>
            {
                /////////
                // 借方
                /////////
                JournalData drData = this.CreateDrData(masters, data);
                drData.UpdateTime = updateTime;
                // The match number is assigned before the balance check, so every row buffered
                // into one group shares it; it only increments after a balanced flush. Example: Dr
                // A 1000 / Cr empty, then Dr empty / Cr B 600, then Dr empty / Cr C 400 all get
                // number 1, because the totals first meet (1000 = 1000) on the third row.
                drData.DrCrMatchNumber = drCrMatchNumber;

                // 入力科目が1つでも資金勘定科目であれば、資金勘定起動のモードにする
                if (cfFundTradeMode == false)
                {
                    // A fund-trade entry matches by account or by sub-account, depending on its
                    // own CfPriorityMode; entries with any other mode never match. The search is
                    // skipped once the flag is already true for the group.
                    FundTradeKmk cfKmk = masters.CFFundTradeKmkList.Find(target =>
                    {
                        bool rt = false;
                        switch (target.CfPriorityMode)
                        {
                            case CfPriorityMode.Kmk:
                                if (target.KmkId == drData.KmkId) { rt = true; }
                                break;
                            case CfPriorityMode.Hojo:
                                if (target.HojoId == drData.HojoId) { rt = true; }
                                break;
                        }
                        return rt;
                    });
                    cfFundTradeMode = (cfKmk != null);
                }

                // 入力科目が1つでもPL科目であれば、PL科目起動のモードにする
                if (cfPLTradeMode == false)
                {
                    if (masters.KmkDict.ContainsKey(drData.KmkId) == true)
                    {
                        Kmk kmk = masters.KmkDict[drData.KmkId];
                        // A false result leaves the flag open for the next side to set. Sides
                        // whose KmkId is not a KmkDict key leave it unchanged.
                        cfPLTradeMode = kmk.IsGroupType(KmkAttributeGroupType.PL科目);
                    }
                }

                // 入力科目で自動税額計算が1つでも使用されていると自動税額計算のモードにする
                if (cfAutoCalcTaxMode == false)
                {
                    // Any nonzero tax amount on a side, positive or negative, switches the group
                    // to automatic tax mode.
                    cfAutoCalcTaxMode = (drData.TaxMoney != 0M);
                }

                // 入力科目が1つでも財務キャッシュフロー科目であれば、財務キャッシュフロー科目起動のモードにする
                if (financingTradeMode == false)
                {
                    // FNFundTradeKmkList holds plain account IDs, so this is a direct comparison
                    // with the side's KmkId.
                    financingTradeMode = masters.FNFundTradeKmkList.Exists(target =>
                    {
                        bool rt = false;
                        if (target == drData.KmkId) { rt = true; }
                        return rt;
                    });
                }

                // 借方金額は空行を除く、借方金額の合計
                if (drData.KmkId != 0)
                {
                    // A side with KmkId 0 counts as empty: it is still buffered and added to the
                    // journal, but it adds nothing to the count or total. The total uses Money +
                    // TaxMoney, so a TaxNuki side with DrMoney 1100 and DrTaxMoney 100 stores
                    // Money 1000 and adds 1100.
                    drCount++;
                    drTempMoney += (drData.Money + drData.TaxMoney);
                }
                // 行IDが伝票データをもとに生成した仕訳データの行IDは変更したくないので、ディープコピーも含め、子行は生成する。
                tempJournalList.Add(drData);

                /////////
                // 貸方
                /////////
                JournalData crData = this.CreateCrData(masters, data);
                // The credit side repeats the debit-side steps with its own fields. Both sides of
                // one input row therefore share the match number, timestamp and LineNumber.
                crData.UpdateTime = updateTime;
                crData.DrCrMatchNumber = drCrMatchNumber;

                // 入力科目が1つでも資金勘定科目であれば、資金勘定起動のモードにする
                if (cfFundTradeMode == false)
                {
                    FundTradeKmk cfKmk = masters.CFFundTradeKmkList.Find(target =>
                    {
                        bool rt = false;
                        switch (target.CfPriorityMode)
                        {
                            case CfPriorityMode.Kmk:
                                if (target.KmkId == crData.KmkId) { rt = true; }
                                break;
                            case CfPriorityMode.Hojo:
                                if (target.HojoId == crData.HojoId) { rt = true; }
                                break;
                        }
                        return rt;
                    });
                    cfFundTradeMode = (cfKmk != null);
                }

                // 入力科目が1つでもPL科目であれば、PL科目起動のモードにする
                if (cfPLTradeMode == false)
                {
                    if (masters.KmkDict.ContainsKey(crData.KmkId) == true)
                    {
                        Kmk kmk = masters.KmkDict[crData.KmkId];
                        cfPLTradeMode = kmk.IsGroupType(KmkAttributeGroupType.PL科目);
                    }
                }

                // 入力科目で自動税額計算が1つでも使用されていると自動税額計算のモードにする
                if (cfAutoCalcTaxMode == false)
                {
                    cfAutoCalcTaxMode = (crData.TaxMoney != 0M);
                }

                // 入力科目が1つでも財務キャッシュフロー科目であれば、財務キャッシュフロー科目起動のモードにする
                if (financingTradeMode == false)
                {
                    financingTradeMode = masters.FNFundTradeKmkList.Exists(target =>
                    {
                        bool rt = false;
                        if (target == crData.KmkId) { rt = true; }
                        return rt;
                    });
                }

                // 貸方金額は空行を除く、貸方金額の合計
                if (crData.KmkId != 0)
                {
                    crCount++;
                    crTempMoney += (crData.Money + crData.TaxMoney);
                }
                // 行IDが伝票データをもとに生成した仕訳データの行IDは変更したくないので、ディープコピーも含め、子行は生成する。
                tempJournalList.Add(crData);

                /////////////////////
                // マッチングの条件
                /////////////////////
                // 借方と貸方の金額が一致し、空行のみでない場合にマッチングを行う
                if (drTempMoney == crTempMoney && (drCount != 0 || crCount != 0))
                {
                    //////////////
                    // 資金勘定・PL科目起動フラグ指定設定
                    //////////////
                    tempJournalList.ForEach(temData =>
                    {
                        // Reached when the totals are equal and at least one non-empty side
                        // exists, for example after a single row Dr 500 / Cr 500, or Dr A 0 with
                        // an empty credit. The group flags are written onto every buffered row
                        // before SetMacth runs. masters.ShokuchiKmk must be non-null here, because
                        // its Id is read for the call.
                        temData.CfFundTradeMode = cfFundTradeMode;
                        temData.CfPLTradeMode = cfPLTradeMode;
                        temData.CfAutoCalcTaxMode = cfAutoCalcTaxMode;
                        temData.FinancingTradeMode = financingTradeMode;
                    });

                    ///////////
                    // マッチング設定
                    ///////////
                    this.SetMacth(journal, drCount, crCount, tempJournalList, masters.ShokuchiKmk.Id);

                    // 仕訳データに一連の関連のあるデータをセットし初期化を行う。
                    journal.JournalDataList.AddRange(tempJournalList);
                    // AddRange has already copied the row references into the journal list, so
                    // clearing the buffer leaves them in the journal. Resetting sums, counts and
                    // flags makes the next row start a new group.
                    tempJournalList.Clear();
                    drTempMoney = 0;
                    crTempMoney = 0;
                    drCount = 0;
                    crCount = 0;
                    cfFundTradeMode = false;
                    cfPLTradeMode = false;
                    cfAutoCalcTaxMode = false;
                    financingTradeMode = false;

                    // 次の借方と貸方が一致するにインクリメント
                    drCrMatchNumber++;
                }
                else
                {
                    // 伝票の最終時に借方と貸方が一致しない場合はバッファーしているものをデフォルトの食違高でマッチングを作成する。
                    if (inputSlip.DataList.IndexOf(data) == (inputSlip.DataList.Count - 1) && tempJournalList.Count > 0)
                    {
                        ///////////////////////
                        // 資金勘定・PL科目起動フラグ指定設定
                        //////////////
                        tempJournalList.ForEach(temData =>
                        {
                            // Reached only on the last input row while the totals still differ, so
                            // a trailing unbalanced group is flushed with the counts it has.
                            // Example: a single row Dr 1000 / Cr 800 gives drCount 1 and crCount
                            // 1, and SetMacth pairs the two sides even though the amounts differ.
                            // If every buffered side is empty, both counts are 0 and SetMacth sets
                            // no match fields.
                            temData.CfFundTradeMode = cfFundTradeMode;
                            temData.CfPLTradeMode = cfPLTradeMode;
                            temData.CfAutoCalcTaxMode = cfAutoCalcTaxMode;
                            temData.FinancingTradeMode = financingTradeMode;
                        });

                        ///////////
                        // マッチング設定
                        ///////////
                        this.SetMacth(journal, drCount, crCount, tempJournalList, masters.ShokuchiKmk.Id);

                        // 仕訳データに一連の関連のあるデータをセットし初期化を行う。
                        journal.JournalDataList.AddRange(tempJournalList);
                        // The buffer and totals are not reset here, because no row follows the
                        // last one.
                        cfFundTradeMode = false;
                        cfPLTradeMode = false;
                        cfAutoCalcTaxMode = false;
                        financingTradeMode = false;
                    }
                }

                // 仕訳摘要データを作成する。
                JournalRem rem = new JournalRem();
                // One summary is made per input row, in input order, whichever group the row falls
                // into. CreateMeisaiList later finds it again by LineNumber and header.
                rem.LineNumber = data.LineNumber;
                rem.Summary = data.Summary;
                rem.UpdateTime = updateTime;
                journal.JournalRemList.Add(rem);
            });

            return journal;
        }

        /// <summary>
        /// 仕訳ヘッダクラスを生成し、返却する。
        /// </summary>
        /// <param name="inputSlip">入力用伝票データクラス</param>
        private JournalHeader CreateHeader(InputSlip inputSlip)
        {
            JournalHeader header = new JournalHeader();
            header.Date = inputSlip.Header.Date;
            header.JournalClass = inputSlip.Header.JournalClass;
            header.ManageClass = inputSlip.Header.ManageClass;
            header.InputProgramClass = inputSlip.Header.InputProgramClass;
            header.InputAreaUserId = inputSlip.Header.InputAreaUserId;
            header.Number = inputSlip.Header.Number;
            header.InputMode = inputSlip.Header.InputMode;
            header.InputModuleName = inputSlip.Header.InputModuleName;
            // LineTotalCount counts input rows, not journal rows; each input row yields two
            // JournalData entries, one per side.
            header.LineTotalCount = inputSlip.DataList.Count;

            return header;
        }

        /// <summary>
        /// 伝票データの借方情報をもとに仕訳データクラスを生成し、返却する。
        /// </summary>
        /// <param name="masters">仕訳へ情報変換するために必要な各マスタ情報をまとめたクラス</param>
        /// <returns>作成した仕訳データ</returns>
        private JournalData CreateDrData(JournalMasterData masters, InputSlipData data)
        {
            // 仕訳データを新規作成
            JournalData journalData = new JournalData();

            // 借方/貸方
            journalData.DrCrMode = DrCrMode.Dr;

            // 税額計算区分
            journalData.TaxCalcMode = data.DrTaxCalcMode;

            // 部門
            if (this.SelectionCommonBu(masters.Comp.BuManageMode, data.DrKmkId, data.DrBuId) == true)
            {
                // An entered account with no department, under AllKmkManage or PLKmk management,
                // gets the common department. Otherwise the entered BuId is kept, even when it is
                // 0.
                journalData.BuId = masters.CommonBu.Id;
            }
            else
            {
                journalData.BuId = data.DrBuId;
            }

            // 科目
            journalData.KmkId = data.DrKmkId;

            // 補助
            journalData.HojoId = data.DrHojoId;

            // 税区分
            journalData.TaxClassId = data.DrTaxClassId;

            // 金額
            if(data.DrTaxCalcMode == TaxCalcMode.TaxNuki)
            {
                // For TaxNuki the stored Money is the entered amount minus tax: DrMoney 1100 with
                // DrTaxMoney 100 gives Money 1000. Other modes store DrMoney unchanged, with
                // TaxMoney kept separately. ConvertSlipData reverses this by adding TaxMoney back.
                journalData.Money = data.DrMoney - data.DrTaxMoney;
            }
            else { 
                journalData.Money = data.DrMoney;
            }

            // 消費税額
            journalData.TaxMoney = data.DrTaxMoney;

            // 元の消費税額
            journalData.TaxOrgMoney = data.DrTaxOrgMoney;

            // 行番号
            journalData.LineNumber = data.LineNumber;

            return journalData;
        }

        /// <summary>
        /// 伝票データの貸方情報をもとに仕訳データクラスを生成し、返却する。
        /// </summary>
        /// <param name="masters">仕訳へ情報変換するために必要な各マスタ情報をまとめたクラス</param>
        /// <returns>作成した仕訳データ</returns>
        private JournalData CreateCrData(JournalMasterData masters, InputSlipData data)
        {
            // 仕訳データを新規作成
            JournalData journalData = new JournalData();

            // 借方/貸方
            journalData.DrCrMode = DrCrMode.Cr;

            // 税額計算区分
            journalData.TaxCalcMode = data.CrTaxCalcMode;

            // 部門
            if (this.SelectionCommonBu(masters.Comp.BuManageMode, data.CrKmkId, data.CrBuId) == true)
            {
                // Mirrors CreateDrData, reading the credit-side fields of the same input row.
                journalData.BuId = masters.CommonBu.Id;
            }
            else
            {
                journalData.BuId = data.CrBuId;
            }

            // 科目
            journalData.KmkId = data.CrKmkId;

            // 補助
            journalData.HojoId = data.CrHojoId;

            // 税区分
            journalData.TaxClassId = data.CrTaxClassId;

            // 金額
            if (data.CrTaxCalcMode == TaxCalcMode.TaxNuki)
            {
                journalData.Money = data.CrMoney - data.CrTaxMoney;
            }
            else
            {
                journalData.Money = data.CrMoney;
            }

            // 消費税額
            journalData.TaxMoney = data.CrTaxMoney;

            // 元の消費税額
            journalData.TaxOrgMoney = data.CrTaxOrgMoney;

            // 行番号
            journalData.LineNumber = data.LineNumber;

            return journalData;
        }

        /// <summary>
        /// マッチング内容を補正して仕訳データにセットする。
        /// つり合い取引はマッチング放棄の為、ここで処置する。
        /// </summary>
        /// <param name="beJournal">仕訳データ</param>
        /// <param name="drCount">借方件数</param>
        /// <param name="crCount">貸方件数</param>
        /// <param name="journalDataList">仕訳データのリスト</param>
        /// <param name="shokuchiId">食違高の科目ID</param>
        private void SetMacth(Journal beJournal, int drCount, int crCount, List<JournalData> journalDataList, int shokuchiId)
        {
            // Shared by the lambdas below; each non-empty row looks up its counterpart into it
            // before copying that row's fields.
            JournalData tempData = null;

            // 振替伝票(つり合い取引)はマッチング対だとうまくいかないので、ここで特別処理を行う。
            if (beJournal.JournalHeader.InputProgramClass == InputProgramClass.Torihiki)
            {
                // For the Torihiki input program, every non-empty row is matched to the 食違高
                // account, with the other match fields zeroed, and listed in SpecialShokuchiList
                // whatever the counts. The early return skips the count-based cases.
                journalDataList.ForEach(data =>
                {
                    if (data.KmkId == 0)
                    {
                        return;
                    }
                    data.MatchLineNumber = 0;
                    data.MatchBuId = 0;
                    data.MatchKmkId = shokuchiId;
                    data.MatchHojoId = 0;
                    data.MatchTaxClassId = 0;
                    data.MatchTaxKmkId = 0;
                    data.MatchTaxMoney = 0;
                    data.MatchTaxOrgMoney = 0;
                    beJournal.SpecialShokuchiList.Add(data);
                });
                return;
            }

            // With one debit and one credit, each non-empty side copies the other side's line,
            // department, account, sub-account, tax class, tax account and tax amounts into its
            // Match fields. Find searches for a non-empty row with the opposite DrCrMode, so empty
            // sides in the buffer are passed over.
            if (drCount == 1 && crCount == 1)
            {
                //借方、貸方共通内容設定
                journalDataList.ForEach(data =>
                {
                    if (data.KmkId == 0)
                    {
                        return;
                    }
                    tempData = journalDataList.Find(target => target.KmkId != 0 && target.DrCrMode == (data.DrCrMode == DrCrMode.Dr ? DrCrMode.Cr : DrCrMode.Dr));
                    if (tempData == null)
                    {
                        return;
                    }
                    data.MatchLineNumber = tempData.LineNumber;
                    data.MatchBuId = tempData.BuId;
                    data.MatchKmkId = tempData.KmkId;
                    data.MatchHojoId = tempData.HojoId;
                    data.MatchTaxClassId = tempData.TaxClassId;
                    data.MatchTaxKmkId = tempData.TaxKmkId;
                    data.MatchTaxMoney = tempData.TaxMoney;
                    data.MatchTaxOrgMoney = tempData.TaxOrgMoney;
                });
            }
            else if ((drCount == 0 && crCount > 0) || (drCount > 0 && crCount == 0))
            {
                //特殊対象設定（借方空行・貸方複数）
                //特殊対象設定（借方複数・貸方空行）
                journalDataList.ForEach(data =>
                {
                    // Reached when only one side has non-empty rows, for example a trailing
                    // unbalanced group with debits only. With no counterpart, every non-empty row
                    // is matched to 食違高 and listed in SpecialShokuchiList.
                    if (data.KmkId == 0)
                    {
                        return;
                    }
                    data.MatchLineNumber = 0;
                    data.MatchBuId = 0;
                    data.MatchKmkId = shokuchiId;
                    data.MatchHojoId = 0;
                    data.MatchTaxClassId = 0;
                    data.MatchTaxKmkId = 0;
                    data.MatchTaxMoney = 0;
                    data.MatchTaxOrgMoney = 0;
                    beJournal.SpecialShokuchiList.Add(data);
                });
            }
            else if (drCount == 1 && crCount > 1)
            {
                journalDataList.ForEach(data =>
                {
                    if (data.KmkId == 0)
                    {
                        return;
                    }
                    // One debit against several credits: the single debit cannot name one
                    // counterpart, so it is matched to 食違高, while each credit is matched to that
                    // debit. Example: Dr A 1000 against Cr B 600 and Cr C 400 gives A → 食違高, B → A
                    // and C → A.
                    if (data.DrCrMode == DrCrMode.Dr)
                    {
                        //特殊対象設定（借方単数、貸方複数・借方側）
                        data.MatchLineNumber = 0;
                        data.MatchBuId = 0;
                        data.MatchKmkId = shokuchiId;
                        data.MatchHojoId = 0;
                        data.MatchTaxClassId = 0;
                        data.MatchTaxKmkId = 0;
                        data.MatchTaxMoney = 0;
                        data.MatchTaxOrgMoney = 0;
                        beJournal.SpecialShokuchiList.Add(data);
                    }
                    else if (data.DrCrMode == DrCrMode.Cr)
                    {
                        //通常対象設定（借方単数、貸方複数・貸方側）
                        tempData = journalDataList.Find(target => target.DrCrMode == DrCrMode.Dr && target.KmkId != 0);
                        if (tempData == null)
                        {
                            return;
                        }
                        data.MatchLineNumber = tempData.LineNumber;
                        data.MatchBuId = tempData.BuId;
                        data.MatchKmkId = tempData.KmkId;
                        data.MatchHojoId = tempData.HojoId;
                        data.MatchTaxClassId = tempData.TaxClassId;
                        data.MatchTaxKmkId = tempData.TaxKmkId;
                        data.MatchTaxMoney = tempData.TaxMoney;
                        data.MatchTaxOrgMoney = tempData.TaxOrgMoney;
                    }
                });

            }
            else if (drCount > 1 && crCount == 1)
            {
                journalDataList.ForEach(data =>
                {
                    if (data.KmkId == 0)
                    {
                        return;
                    }

                    // Mirror of the previous case: the single credit goes to 食違高, and each debit
                    // is matched to that credit.
                    if (data.DrCrMode == DrCrMode.Cr)
                    {
                        //特殊対象設定（借方複数、貸方単数・貸方側）
                        data.MatchLineNumber = 0;
                        data.MatchBuId = 0;
                        data.MatchKmkId = shokuchiId;
                        data.MatchHojoId = 0;
                        data.MatchTaxClassId = 0;
                        data.MatchTaxKmkId = 0;
                        data.MatchTaxMoney = 0;
                        data.MatchTaxOrgMoney = 0;
                        beJournal.SpecialShokuchiList.Add(data);
                    }
                    else
                    {
                        //通常対象設定（借方複数、貸方単数・借方側）
                        tempData = journalDataList.Find(target => target.DrCrMode == DrCrMode.Cr && target.KmkId != 0);
                        if (tempData == null)
                        {
                            return;
                        }
                        data.MatchLineNumber = tempData.LineNumber;
                        data.MatchBuId = tempData.BuId;
                        data.MatchKmkId = tempData.KmkId;
                        data.MatchHojoId = tempData.HojoId;
                        data.MatchTaxClassId = tempData.TaxClassId;
                        data.MatchTaxKmkId = tempData.TaxKmkId;
                        data.MatchTaxMoney = tempData.TaxMoney;
                        data.MatchTaxOrgMoney = tempData.TaxOrgMoney;
                    }
                });

            }
            else if (drCount > 1 && crCount > 1)
            {
                //特殊対象設定（借方複数、貸方複数）
                journalDataList.ForEach(data =>
                {
                    // Several debits against several credits have no one-to-one pairing, so every
                    // non-empty row on both sides is matched to 食違高. Count combinations not
                    // covered by any branch, such as both 0, leave the rows unchanged.
                    if (data.KmkId == 0)
                    {
                        return;
                    }
                    data.MatchLineNumber = 0;
                    data.MatchBuId = 0;
                    data.MatchKmkId = shokuchiId;
                    data.MatchHojoId = 0;
                    data.MatchTaxClassId = 0;
                    data.MatchTaxKmkId = 0;
                    data.MatchTaxMoney = 0;
                    data.MatchTaxOrgMoney = 0;
                    beJournal.SpecialShokuchiList.Add(data);
                });
            }
        }

        /// <summary>
        /// 共通部門が使用される条件に該当するか検証を行う
        /// </summary>
        /// <param name="buManageMode">部門管理の方法（ユーザーインターフェース＞オプション設定＞プレファレンス）</param>
        /// <param name="kmkId">科目ID</param>
        /// <param name="buId">部門ID</param>
        /// <returns>（true：共通部門が使用される条件/false：原票の入力内容を踏襲）</returns>
        private bool SelectionCommonBu(BuManageMode buManageMode, int kmkId, int buId)
        {
            // Example: kmkId 101 with buId 0 under PLKmk returns true. The same input under any
            // other mode, or with buId 4, or an empty side with kmkId 0, returns false.
            if (kmkId != 0)
            {
                if (buManageMode == BuManageMode.AllKmkManage || buManageMode == BuManageMode.PLKmk)
                {
                    if (buId == 0) { return true; }
                }
            }
            return false;
        }
        #endregion

        #region 変換補助処理
        /// <summary>
        /// 仕訳データをもとに伝票データに変換を行う
        /// </summary>
        private InputSlip Convert_FromJounal_ToInputSlip(Journal journal)
        {
            // 伝票データクラスを生成する。ここで履歴用の情報としてIDはセットしたGuidはセットしない。Udiは補正処理で設定する。
            InputSlip slip = new InputSlip();

            // 伝票ヘッダ変換
            slip.Header = new InputSlipHeader
                {
                    Date = journal.JournalHeader.Date,
                    Id = journal.JournalHeader.Id,
                    JournalClass = journal.JournalHeader.JournalClass,
                    ManageClass = journal.JournalHeader.ManageClass,
                    Number = journal.JournalHeader.Number,
                    State = journal.JournalHeader.State,
                    InputAreaUserId = journal.JournalHeader.InputAreaUserId,
                    InputMode = journal.JournalHeader.InputMode,
                    InputModuleName = journal.JournalHeader.InputModuleName,
                    InputProgramClass = journal.JournalHeader.InputProgramClass,
                    UpdateTime = journal.JournalHeader.UpdateTime
                };

            // 仕訳データをマッチングの条件をもとに仮入力明細(BCJournal.Meisai)を作成する。
            this.CreateMeisaiList(journal).ForEach(Meisai =>
            {
                // 仮入力明細から伝票データクラスを生成する。
                InputSlipData data = this.ConvertSlipData(journal, Meisai);
                // Slip rows are added in the order the debit rows appear in JournalDataList.
                slip.DataList.Add(data);
            });

            return slip;
        }

        /// <summary>
        /// 仕訳データをマッチングの条件をもとに仮入力明細を作成する。
        /// ※この場合借方と貸方はマッチング(1対1)である事が前提
        /// </summary>
        /// <param name="journal">仕訳データ</param>
        /// <returns>仮入力明細のリスト</returns>
        private List<Meisai> CreateMeisaiList(Journal journal)
        {
            List<Meisai> results = new List<Meisai>();

            // Only debit rows start a Meisai, so the result has one entry per debit row.
            journal.JournalDataList.ForEach(data =>
            {
                // 借方行を元にする
                if (data.DrCrMode != DrCrMode.Dr)
                {
                    return;
                }

                // マッチング行を取得する。この場合借方と貸方はマッチング(1対1)である事が前提
                JournalData crData = journal.JournalDataList.Find(d => d.LineNumber == data.LineNumber &&
                                                                          d.JournalHeaderId == data.JournalHeaderId && d.DrCrMode == DrCrMode.Cr);


                // The credit row and the summary are found by LineNumber within the same header,
                // which matches how the forward conversion numbered both sides of a row. Find
                // returns the first hit or null, and ConvertSlipData reads fields of both, so each
                // debit row needs a credit row and a summary.
                JournalRem rem = journal.JournalRemList.Find(r => r.LineNumber == data.LineNumber &&
                                                                  r.JournalHeaderId == data.JournalHeaderId);

                // 仮入力明細の作成
                Meisai newMeisai = new Meisai { DrData = data, CrData = crData, LineNumber = data.LineNumber, Rem = rem };
                results.Add(newMeisai);
            });
            return results;
        }

        /// <summary>
        /// 内部のみのクラスである仮入力明細から伝票データクラスを生成する。
        /// </summary>
        /// <param name="journal">仕訳データ</param>
        /// <param name="target">伝票入力の仮明細</param>
        /// <returns>伝票データクラス</returns>
        private InputSlipData ConvertSlipData(Journal journal, Meisai target)
        {
            // Id and UpdateTime come from the journal header, while DrId and CrId carry the
            // journal rows' own Ids. For TaxNuki sides, Money + TaxMoney restores the entered
            // amount (1000 + 100 gives 1100); other modes copy Money as stored.
            InputSlipData data = new InputSlipData
                {
                    // 伝票ヘッダID
                    Id = journal.JournalHeader.Id,

                    // 行番号
                    LineNumber = target.LineNumber,

                    // 更新時間
                    UpdateTime = journal.JournalHeader.UpdateTime,

                    // 摘要
                    Summary = target.Rem.Summary,
                    RemId = target.Rem.Id,

                    // 借方情報
                    DrBuId = target.DrData.BuId,
                    DrHojoId = target.DrData.HojoId,
                    DrId = target.DrData.Id,
                    DrKmkId = target.DrData.KmkId,
                    DrMoney = target.DrData.TaxCalcMode == TaxCalcMode.TaxNuki ? target.DrData.Money + target.DrData.TaxMoney : target.DrData.Money,
                    DrTaxCalcMode = target.DrData.TaxCalcMode,
                    DrTaxClassId = target.DrData.TaxClassId,
                    DrTaxMoney = target.DrData.TaxMoney,
                    DrTaxOrgMoney = target.DrData.TaxOrgMoney,

                    // 貸方情報
                    CrBuId = target.CrData.BuId,
                    CrHojoId = target.CrData.HojoId,
                    CrId = target.CrData.Id,
                    CrKmkId = target.CrData.KmkId,
                    CrMoney = target.CrData.TaxCalcMode == TaxCalcMode.TaxNuki ? target.CrData.Money + target.CrData.TaxMoney : target.CrData.Money,
                    CrTaxCalcMode = target.CrData.TaxCalcMode,
                    CrTaxClassId = target.CrData.TaxClassId,
                    CrTaxMoney = target.CrData.TaxMoney,
                    CrTaxOrgMoney = target.CrData.TaxOrgMoney
                };
            return data;
        }
        #endregion

    }
}
