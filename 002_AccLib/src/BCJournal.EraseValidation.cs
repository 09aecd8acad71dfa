using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using TORMETO.CloudLib;

namespace AccLib {
    /// <remarks>
    /// ビジネスロジックを実装したクラスです。
    /// </remarks>
    public partial class BCJournal
    {
        Stopwatches m_Stopwatches = new Stopwatches();

        public BCJournal()
        {
        }

        /// <summary>
        /// 伝票申請の取消が可能か検証します。取消できない場合はビジネスロジック例外とします。
        /// </summary>
        /// <param name="journal">取消対象の伝票</param>
        /// <param name="masters">伝票のマスターデータ</param>
        /// <param name="jSessionId"></param>
        /// <param name="masterLockList">マスターロックのリスト</param>
        /// <param name="appId">認証名(キーの指定で接続する場合)または認証ID(IDパスワードで接続する場合)※旧式 ユーザ機能にない場合はnull</param>
        private void Validate_EraseExpenseReportJournal(Journal journal, JournalMasterData masters, string jSessionId, List<MasterLock> masterLockList, string appId)
        {
            // マスターテーブル更新日付チェック
            DifferenceMasterUpdateTime(masters, jSessionId, appId);
            // 申請伝票チェック
            if (journal.JournalHeader.Id != journal.JournalHeader.OrgId)
            {
                // Only the original journal (Id equal to OrgId) can be withdrawn. The checks run
                // in a fixed order and the first failure is the one reported; for example, a
                // deleted journal of another user gives 307, not 308.
                ThrowError_302();
            }
            string errItem = ValidateNeedKmk(masters);
            if (!string.IsNullOrEmpty(errItem))
            {
                // A non-empty result names the missing account attribute.
                ThrowError_303(errItem);
            }
            // 申請取消可能日チェック
            if (TormetoBaseFrameworkVersion.Compare(masters.Comp.DataVersion, "3.8") >= 0)
            {
                // From DataVersion 3.8 the lock date check also takes the journal class into
                // account. Older data compares dates only, so a journal dated on the lock date
                // itself is refused. Both paths report code 305.
                if (Tool.IsBeforeJournalLockDate(journal.JournalHeader.Date, journal.JournalHeader.JournalClass, masters.Comp))
                {
                    ThrowError_305_2(masters);
                }
            }
            else if (masters.Comp.JournalLockDate >= journal.JournalHeader.Date)
            {
                ThrowError_305_1(masters);
            }

            // 入力不可日のチェック
            if (Tool.IsForbiddenJournalInputDate(journal.JournalHeader.Date, masters.InputUser))
            {
                ThrowError_312(journal.JournalHeader.Date);
            }

            // 伝票が削除・一時削除済み
            if (journal.JournalHeader.State == JournalState.Deleted || journal.JournalHeader.State == JournalState.TemporaryDeleted)
            {
                ThrowError_307();
            }
            // 他ユーザー申請
            if (journal.JournalHeader.InputAreaUserId != masters.InputUser.Id)
            {
                ThrowError_308();
            }
            // 承認完了
            if (this.InputApprovalUser(journal.JournalHeader))
            {
                ThrowError_309();
            }
            // 消込チェック
            journal.JournalDataList.ForEach(data =>
            {
                // 伝票行の金額+消費税額と未消込金額が異なる場合は消込済み
                if (data.Money + data.TaxMoney != data.NonVanishMoney)
                {
                    // Money 1000 with TaxMoney 100 must still have NonVanishMoney 1100. Any other
                    // value means the line has been cleared, and the first such line stops the
                    // check.
                    ThrowError_310(journal.JournalHeader);
                }
            });
            // ユーザーの変更・削除権限
            if (masters.InputUser.AlterRight == AlterRight.Unpermit)
            {
                ThrowError_306();
            }
            // マスターのロックチェック
            // 科目
            if (this.HasKmkMasterLock(journal, masterLockList))
            {
                // Account locks are checked before department locks, so a journal with both
                // reports the account.
                ThrowError_311("勘定科目");
            }
            // 部門
            if (this.HasBuMasterLock(journal, masters, masterLockList))
            {
                ThrowError_311("部門");
            }
        }

        /// <summary>
        /// クラウドのマスターと端末のマスターの更新日時に差異がないか確認して、
        /// 異なる場合はビジネスロジック例外とします。（突合せを実行してください）
        /// </summary>
        /// <param name="masters"></param>
        /// <param name="jSessionId"></param>
        /// <param name="appId">認証名(キーの指定で接続する場合)または認証ID(IDパスワードで接続する場合)※旧式 ユーザ機能にない場合はnull</param>
        private void DifferenceMasterUpdateTime(JournalMasterData masters, string jSessionId, string appId)
        {
            string masterIdBlock = string.Empty;
            // Data before 2.1 has no SDODataVersion column. Selecting NULL under that name keeps
            // both UNION ALL branches at three columns.
            if (TormetoBaseFrameworkVersion.Compare(masters.Comp.DataVersion, "2.1") >= 0)
            {
                masterIdBlock = " , SDODataVersion ";
            }
            else
            {
                masterIdBlock = ", NULL AS SDODataVersion ";
            }

            StringBuilder builder = new StringBuilder();
            // Table names are literals formatted into the SQL; only the user id is a parameter.
            builder.AppendFormat(@" SELECT '{0}' AS MasterName, UpdateTime {1} FROM {0} "
                    , "Comp"
                    , masterIdBlock);
            builder.Append(@" UNION ALL ");
            builder.AppendFormat(@" SELECT '{0}' AS MasterName, UpdateTime, NULL AS SDODataVersion FROM Common_App_AreaUser WHERE Id = @Id "
                    , "Common_App_AreaUser");

            ServletParameterCollection pcol = new ServletParameterCollection();
            pcol.Add(new ServletParameter(JavaSqlTypes.INTEGER, "@Id", masters.InputUser.Id));

            RecordCollection rcollection;
            using (var executer = TormetoServlet.Instance.Execute(ExecuteTargetSpecify.Target, jSessionId, builder.ToString(), pcol, null, ExecuterCloseMode.AutoClose))
            {
                rcollection = ExecuteCore(executer);
            }
            if (rcollection == null)
            {
                throw new TormetoBusinessException(@"結果セットが取得できなかった。");
            }

            var uedList = new List<UpdateTimeEntity>();

            using (var enumerator = rcollection.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Record record = enumerator.Current;
                    UpdateTimeEntity entity = new UpdateTimeEntity();
                    entity.MasterName = (string)record["MasterName"];
                    entity.UpdateTime = (DateTime)record["UpdateTime"];

                    // サーバーのデータバージョンを端末に保存する
                    if (entity.MasterName == "Comp")
                    {
                        // Only the Comp row carries SDODataVersion. It is checked against the
                        // local DataVersion before any update time is compared.
                        BCComp.CheckSDODataVersion((string)record["SDODataVersion", string.Empty], masters.Comp.DataVersion, appId);
                    }

                    uedList.Add(entity);
                }
            }

            // Exactly one Comp row and one matching user row are expected. A missing user or extra
            // Comp rows end here.
            if (uedList.Count != 2)
            {
                throw new TormetoException(@"更新日付時間の取得件数に間違いがあります。");
            }

            uedList.ForEach(entity =>
            {
                if (entity.MasterName == "Comp")
                {
                    // Any difference means the local masters are out of date, and the withdrawal
                    // stops with 301.
                    if (!entity.UpdateTime.IsEqualsWithinMargin(masters.Comp.UpdateTime))
                    {
                        // データに差異あり
                        ThrowError_301("会社基本情報");
                    }
                }
                else if (entity.MasterName == "Common_App_AreaUser")
                {
                    if (!entity.UpdateTime.IsEqualsWithinMargin(masters.InputUser.UpdateTime))
                    {
                        // データに差異あり
                        ThrowError_301("領域ユーザー");
                    }
                }
                else
                {
                    throw new TormetoException(@"想定外のテーブルデータを取得しています。");
                }
            });
        }

        #region エラー
        /// <summary>
        /// Each error method always throws an AccBusinessException carrying its code as a string.
        /// Both lock date variants share code 305.
        /// </summary>
        private void ThrowError_301(string entityName)
        {
            string message = String.Format(@"{0}が最新でないため取り消しできません。{1}最新の状態に更新後に再度実行してください。", entityName, Environment.NewLine);
            throw new AccBusinessException(message, "301");
        }
        private void ThrowError_302()
        {
            string message = String.Format(@"指定された伝票は新規登録された伝票ではありません。");
            throw new AccBusinessException(message, "302");
        }
        
        private void ThrowError_303(string errItem)
        {
            string message = String.Format(@"勘定科目属性 '{0}' を持つ勘定科目属性が存在しません。", errItem);
            throw new AccBusinessException(message, "303");
        }
        private void ThrowError_304()
        {
            string message = String.Format(@"サーバーに申請データが見つからないため、取り消しできません。");
            throw new AccBusinessException(message, "304");
        }
        private void ThrowError_305_1(JournalMasterData masters)
        {
            string message = String.Format(@"仕訳締切日 '{0}' 以前の申請データは取り消しできません。", masters.Comp.JournalLockDate);
            throw new AccBusinessException(message, "305");
        }
        private void ThrowError_305_2(JournalMasterData masters)
        {
            // Placeholder {1} is the line break, so the lock date and the journal class text end
            // up on the second line.
            string message = String.Format(@"仕訳締切日付が設定されています。{1}'{0} {2}' 以前の申請データは取り消しできません。"
                , masters.Comp.JournalLockDate
                , Environment.NewLine
                , masters.Comp.JournalLockJournalClass.ToStringExLongText()
                );
            throw new AccBusinessException(message, "305");
        }
        private void ThrowError_306()
        {
            string message = String.Format(@"仕訳変更・削除権がないため、申請取り消しできません。");
            throw new AccBusinessException(message, "306");
        }
        private void ThrowError_307()
        {
            string message = String.Format(@"サーバーの申請データが削除または変更されているため、取り消しできません。");
            throw new AccBusinessException(message, "307");
        }
        private void ThrowError_308()
        {
            string message = String.Format(@"他のユーザーの申請データは取り消しできません。");
            throw new AccBusinessException(message, "308");
        }
        private void ThrowError_309()
        {
            string message = String.Format(@"サーバーの申請データが承認済みのため、取り消しできません。");
            throw new AccBusinessException(message, "309");
        }
        private void ThrowError_310(JournalHeader header)
        {
            string message = String.Format(@"伝票 '{0} {1}' は消込されているため、申請取り消しできません。", header.Date, header.Number);
            throw new AccBusinessException(message, "310");
        }
        private void ThrowError_311(string entityName)
        {
            string message = String.Format(@"サーバーの申請データに入力権限のない [{0}] が指定されているため、取り消しできません。", entityName);
            throw new AccBusinessException(message, "311");
        }
        private void ThrowError_312(IntDate journalDate)
        {
            string message = String.Format(@"伝票日付 '{0}' の入力は許可されていないため、申請取り消しできません。", journalDate);
            throw new AccBusinessException(message, "312");
        }
        #endregion
        #region 勘定科目仕訳帳の作成メソッド
        /// <summary>
        /// 勘定科目仕訳帳の伝票データ取得条件を検証します
        /// </summary>
        /// <param name="condition">絞り込み条件</param>
        private void Validate_FindIdList(JournalBookIdCondition condition)
        {
            // KmkId 0 is rejected, so the FindIdList query always filters by account.
            if (condition.KmkId == 0)
            {
                throw new TormetoBusinessException(string.Format(@"集計条件が不正です。"));
            }
            // Both ends of the range are required, and the message is the same as for a missing
            // account.
            if (condition.FromDate == IntDate.Empty || condition.ToDate == IntDate.Empty)
            {
                throw new TormetoBusinessException(string.Format(@"集計条件が不正です。"));
            }
        }
        #endregion
        internal class TestInsertCondition
        {
            /// <summary>
            /// 自動設定: True
            /// </summary>
            public bool AutoState { get; set; }
            public JournalState State { get; set; }
            public TestInsertCondition()
            {
                this.AutoState = true;
            }
        }
        private class Meisai
        {
            public int LineNumber { get; set; }
            public JournalData DrData { get; set; }
            public JournalData CrData { get; set; }
            public JournalRem Rem { get; set; }
        }
        /// <summary>
        /// 更新日時の対象テーブルとIdを保持するクラスです。
        /// </summary>
        private class UpdateTimeEntity
        {
            /// <summary>テーブルの物理名称</summary>
            public string MasterName { get; set; }
            /// <summary>テーブルおよびMasterBaseDataのId</summary>
            public int Id { get; set; }
            /// <summary>テーブルの更新日時</summary>
            public DateTime UpdateTime { get; set; }
        }
        /// <summary>
        /// （RecordCollectionに変換できない）SQL文を作成するクラスです。
        /// </summary>
        private class QueryAndParameter
        {
            /// <summary>
            /// SQL文
            /// </summary>
            public string Query { get; set; }
            /// <summary>
            /// パラメーターのコレクション
            /// </summary>
            public ServletParameterCollection Params { get; set; }
        }
    }
}
