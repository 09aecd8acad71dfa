/*
 * Performs the server side of the travel expense workflow and mirrors the outcome in the device's
 * permanent DB. Applying creates a journal on the server, then stores the updated report locally.
 * Withdrawing erases the server journal first and only then marks the report NotApply. Deleting
 * erases the server journal when needed and then removes the local report. Each operation runs on
 * a thread pool task and opens its own SQLite scopes. Server business errors are rethrown as
 * PcaBusinessException, except error code "309", which becomes A020ApprovedException.
 */
using AccLib;
using PCA.CloudLib;
using SharedUI;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AccApp
{
    /// <summary>
    /// 出張旅費精算のサーバーとのやりとり (申請、申請取り消し、削除)。
    /// サーバーの仕訳を作成・取り消しし、端末の経費申請 (永続DB) を更新する。
    /// </summary>
    public class A020ServerAccessManager
    {
        A020ServerAccessManager()
        {
        }

        /// <summary>
        /// The constructor is private, so this is the only instance and callers share the
        /// CompletedGetMaster subscribers.
        /// </summary>
        public static A020ServerAccessManager Instance { get; } = new A020ServerAccessManager();

        /// <summary>
        /// 基本データ (マスター) の取得が終わった時に発生する
        /// </summary>
        public event EventHandler CompletedGetMaster;

        /// <summary>
        /// 仕訳作成の前処理。仕訳の検証に使う基本データをサーバーから取得し直す。
        /// </summary>
        public async Task PreCreateJournal()
        {
            var context = PcaAppContext.Instance;
            // The master reload runs off the calling thread. The event is raised after the await,
            // so subscribers see the refreshed masters.
            await Task.Run(() => context.ContextByApp.InitializeMastersPartial(ExecuteTargetSpecify.DataArea, context.DataAreaInfo.Name, false));
            CompletedGetMaster?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 保存済みの経費申請からサーバーに仕訳を作成 (申請) し、伝票番号と状態を端末に保存する。
        /// </summary>
        /// <returns>申請後の経費申請</returns>
        public Task<ExpenseReportHeader> CreateJournal(ExpenseReportHeader saved, ExpenseReportSetting setting)
        {
            return Task.Run(() =>
            {
                var context = PcaAppContext.Instance;
                using (var pocket = SqliteScope.NewForRead())
                using (var permanent = SqliteScope.NewForWrite(context.ContextByApp.PermanentDBFileInfo))
                {
                    // Company and user rows come from the read-only default scope and are passed
                    // to UpdateWrapper together with the report.
                    var comp = new DAComp().Select(pocket).SingleOrDefault();
                    var user = new DAAreaUser().Select(pocket).FirstOrDefault();

                    ExpenseReportHeader result;
                    try
                    {
                        result = new BCJournal().CreateFromExpenseReport(pocket, permanent, context.Account, context.DataAreaInfo.Name, saved, setting);
                    }
                    catch (AccBusinessException ex)
                    {
                        // If journal creation fails, the method throws before UpdateWrapper and
                        // CommitIfNeed run, so nothing is written to the permanent DB.
                        throw new PcaBusinessException(ex.Message);
                    }

                    // The report returned by journal creation is saved locally and the stored
                    // version is what the task returns.
                    result = new DAExpenseReport().UpdateWrapper(permanent, result, comp, user, false);
                    permanent.CommitIfNeed();
                    return result;
                }
            });
        }

        /// <summary>
        /// サーバーの仕訳を取り消し (申請取り消し)、経費申請を未申請に戻す。
        /// </summary>
        /// <returns>取り消し後の申請状態</returns>
        public Task<ExpenseReportState> WithdrawJournal(ExpenseReportHeader entity)
        {
            return Task.Run(() =>
            {
                // The server journal is erased first. If that throws, the local state stays as it
                // was, so a withdrawal that failed on the server never appears as NotApply on the
                // device.
                EraseServerJournal(entity);
                using (var permanent = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    var state = new DAExpenseReport().UpdateExpenseReportState(permanent, entity.Id, ExpenseReportState.NotApply);
                    permanent.CommitIfNeed();
                    return state;
                }
            });
        }

        /// <summary>
        /// 経費申請を削除する。申請済みならサーバーの仕訳も取り消す。
        /// </summary>
        /// <param name="forceLocalOnly">サーバーの仕訳は変更せず、端末の経費申請だけを削除する</param>
        /// <exception cref="A020ApprovedException">サーバーの仕訳が承認済み</exception>
        public Task<bool> EraseJournal(ExpenseReportHeader entity, bool forceLocalOnly)
        {
            return Task.Run(() =>
            {
                // A NotApply report has no server journal to erase. forceLocalOnly is the retry
                // path after A020ApprovedException, and it deletes only the local row.
                if (!forceLocalOnly && entity.State != ExpenseReportState.NotApply)
                {
                    EraseServerJournal(entity);
                }

                using (var permanent = SqliteScope.NewForWrite(PcaAppContext.Instance.ContextByApp.PermanentDBFileInfo))
                {
                    new DAExpenseReport().DeleteWrapper(permanent, entity.Id);
                    permanent.CommitIfNeed();
                }
                // The result is true whenever no exception escapes. Failures surface only as
                // exceptions.
                return true;
            });
        }

        /// <summary>
        /// サーバーの仕訳を取り消す。承認済みなら A020ApprovedException。
        /// </summary>
        static void EraseServerJournal(ExpenseReportHeader entity)
        {
            var context = PcaAppContext.Instance;
            try
            {
                using (var pocket = SqliteScope.NewForRead())
                {
                    new BCJournal().EraseExpenseReportJournal(pocket, context.Account, context.DataAreaInfo.Name, entity.JournalId);
                }
            }
            catch (AccBusinessException ex) when (ex.ErrorCode == "309")
            {
                throw new A020ApprovedException(ex.Message);
            }
            catch (AccBusinessException ex)
            {
                throw new PcaBusinessException(ex.Message);
            }
        }
    }
}
