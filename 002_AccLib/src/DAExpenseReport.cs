/*
 * Reads and writes expense reports stored as a header table plus body, body-detail and image
 * tables that point back to the header Id. Each public method opens a SqliteScope nested in the
 * caller's scope and hands the work to the per-table DA classes or runs its own SQL. Writing
 * methods call CommitIfNeed only after every step in the scope has succeeded. Updates run in a
 * fixed order: check the header fields, the dates and the type pairings, then check the referenced
 * suspense-payment report, then delete and reinsert the child rows and rewrite the header. Static
 * helpers compute amounts and build default body templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using PCA.CloudLib;
namespace AccLib
{
	/// <summary>
	/// 経費申請のデータアクセスクラス
	/// </summary>
	public class DAExpenseReport
	{
		/// <summary>
		/// 経費申請テーブルが存在しない場合はテーブルを作成する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <returns>テーブルを作成した場合：true / テーブルは作成済みだった場合：false</returns>
		public bool CreateTableIfNeedWrapper(SqliteScope parentScope)
		{
			// Tables are created in the order header, body, detail, image. The method returns
			// false as soon as one call reports that its table already existed, so the later
			// tables are not touched and nothing is committed. True comes back only when all four
			// were newly created.
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					bool isCreated;
					var header = new DAExpenseReportHeader();
					isCreated = header.CreateTableIfNeed(scope);
					// Example: if the header table already exists, the method returns false here
					// and never reaches the body, detail or image tables.
					if (isCreated == false)
					{
						return isCreated;
					}
					var body = new DAExpenseReportBody();
					isCreated = body.CreateTableIfNeed(scope);
					if (isCreated == false)
					{
						return isCreated;
					}
					var detail = new DAExpenseReportBodyDetail();
					isCreated = detail.CreateTableIfNeed(scope);
					if (isCreated == false)
					{
						return isCreated;
					}
					var image = new DAExpenseReportImage();
					isCreated = image.CreateTableIfNeed(scope);
					if (isCreated == false)
					{
						return isCreated;
					}
					scope.CommitIfNeed();
					return true;
				}
			}
			catch (Exception)
			{
				// The catch rethrows the original exception unchanged. By then the using block has
				// already disposed the nested scope, so nothing from this scope has been
				// committed.
				throw;
			}
		}

		/// <summary>
		/// 経費申請を取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する経費申請配列 / 取得失敗：null</returns>
		/// <remarks>引数なしで呼ぶと、全件取得する</remarks>
		public List<ExpenseReportHeader> SelectHeader(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var header = new DAExpenseReportHeader();
					return header.Select2(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請を取得した時の件数を取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		public int SelectCount(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var header = new DAExpenseReportHeader();
					return header.SelectCount(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請のIdを取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する経費申請配列のId配列 / 取得失敗：null</returns>
		public List<int> SelectIdList(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var header = new DAExpenseReportHeader();
					return header.SelectIdList(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請のIdと更新日時と申請状態を取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する経費申請配列のId配列 / 取得失敗：null</returns>
		public List<ExpenseReportIdCombination> SelectIdCombination(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var header = new DAExpenseReportHeader();
					return header.SelectIdCombination(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 事業所別リスト用の、不重複な事業所リストを取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する事業所Idのリスト、取得失敗：null</returns>
		public List<int> SelectDistinctBusinessId(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var result = new List<int>();
					// The inner query groups headers by Business and keeps the lowest Id of each
					// group, so each business is represented by one header Id. Example: headers 3
					// and 5 with Business 10 and header 4 with Business 20 give 3 and 4.
					// phraseAfterSelect is appended after "WHERE 1 = 1", so it must start with AND
					// and can only use the derived table's Id and Business columns.
					var query = "SELECT Id FROM (SELECT MIN(Id) AS Id, Business AS Business FROM ExpenseReportHeader GROUP BY Business) AS DistinctBusiness WHERE 1 = 1 " + phraseAfterSelect;
					using (var reader = scope.ExecuteReader(query, parameters))
					{
						while (reader.Read())
						{
							// Column 0 is the MIN(Id) alias from the subquery.
							result.Add(reader.GetInt32(0));
						}
					}
					return result;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 事業所別リスト用の、不重複な事業所リストを取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する事業所Idのリスト、取得失敗：null</returns>
		public List<int> SelectDistinctBusinessToId(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var result = new List<int>();
					// Works like the Business query but groups by BusinessTo. Rows whose
					// BusinessTo is NULL or empty are excluded before grouping, so those headers
					// contribute no Id.
					var query = "SELECT Id FROM (SELECT MIN(Id) AS Id, BusinessTo AS BusinessTo FROM ExpenseReportHeader WHERE BusinessTo IS NOT NULL AND BusinessTo <> '' GROUP BY BusinessTo) AS DistinctBusinessTo WHERE 1 = 1 " + phraseAfterSelect;
					using (var reader = scope.ExecuteReader(query, parameters))
					{
						while (reader.Read())
						{
							result.Add(reader.GetInt32(0));
						}
					}
					return result;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請テーブルに仮登録する
		/// </summary>
		/// <param name="expenseReportType">パターン種別名</param>
		/// <returns>経費ヘッダを返す</returns>
		public ExpenseReportHeader InsertTemporary(SqliteScope parentScope, string expenseReportType)
		{
			// Arguments are checked before any scope is opened, so a bad type name never touches
			// the database.
			if (String.IsNullOrEmpty(expenseReportType))
			{
				throw new ArgumentNullException("expenseReportType");
			}
			if (expenseReportType != "SuspensePayments" &&
				expenseReportType != "TravelingExpenses")
			{
				throw new PcaBusinessException("指定されたパターン種別は存在しません。");
			}

			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					//
					// 仮登録のデータがあったら捨てる
					//
					string query = " AND ExpenseReportType = '{0}' AND State = {1} ";
					// The filter selects headers of the same pattern type that are still in
					// Temporary state. Each one is removed through DeleteWrapper, so earlier
					// drafts of that type are discarded before a new draft is made.
					query = String.Format(query, expenseReportType, (int)ExpenseReportState.Temporary);

					new DAExpenseReportHeader().Select(scope, query, null).ForEach(
						(head) =>
						{
							// DeleteWrapper throws if a SuspensePaymentsId body refers to this Id,
							// and the exception aborts the whole insert.
							DeleteWrapper(scope, head.Id);
						});

					//経費申請Idの算出
					//経費申請ヘッダに仮登録（ヘッダの情報が無いため、IDとパターン種別しか登録しない。）
					object idObj = scope.ExecuteScalar("SELECT MAX(Id) FROM ExpenseReportHeader", null);
					// MAX(Id) yields DBNull on an empty table, so id stays 0 and the first header
					// gets Id 1. If the current maximum is 7, the new header gets 8.
					int id = 0;
					if (idObj != System.DBNull.Value)
					{
						id = Convert.ToInt32(idObj);
					}

					// Only the Id, the type, the Temporary state and a fresh GUID string are set
					// here. Every other header field keeps its default until UpdateWrapper fills
					// it in.
					var entities = new ExpenseReportHeader
					{
						Id = id + 1,
						ExpenseReportType = expenseReportType,
						State = ExpenseReportState.Temporary,
						UniqueId = System.Guid.NewGuid().ToString(),
					};
					new DAExpenseReportHeader().Insert(scope, new List<ExpenseReportHeader> { entities });

					// The in-memory entity is returned so the caller learns the assigned Id.
					return entities;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請テーブルを更新する
		/// </summary>
		/// <param name="expenseReportHeader">ヘッダ部</param>
		/// <param name="comp">会社データエンティティ</param>
		/// <param name="areaUser">エリアユーザーエンティティ</param>
		/// <param name="updateWithImageList">添付画像を更新するかどうか</param>
		/// <returns>更新後のヘッダ部</returns>
		public ExpenseReportHeader UpdateWrapper(SqliteScope parentScope, ExpenseReportHeader expenseReportHeader, Comp comp, AreaUser areaUser, bool updateWithImageList)
		{
			// All argument, date and combination checks run before the update scope is opened. A
			// failure at this stage writes nothing.
			if (expenseReportHeader == null)
			{
				throw new ArgumentNullException("expenseReportHeader");
			}
			if (comp == null)
			{
				throw new ArgumentNullException("comp");
			}
			if (areaUser == null)
			{
				throw new ArgumentNullException("areaUser");
			}

			//バリデート（ヘッダ部）
			if (expenseReportHeader.Validate(false) == false)
			{
				throw new PcaBusinessException("指定した経費申請データの内容に誤りがあります。");
			}
			// In this class Temporary is set only by InsertTemporary, so an update must always
			// move the report to some other state.
			if (expenseReportHeader.State == ExpenseReportState.Temporary)
			{
				throw new PcaBusinessException("申請状態に仮登録を指定して更新できません。");
			}
			if (expenseReportHeader.ExpenseReportType != "SuspensePayments" &&
				expenseReportHeader.ExpenseReportType != "TravelingExpenses")
			{
				throw new PcaBusinessException("指定されたパターン種別は存在しません。");
			}

			//バリデート（日付部）
			if (expenseReportHeader.BodyList.Count == 0)
			{
				throw new PcaBusinessException("経費申請内容が含まれていないため、更新できません。");
			}
			// Together with the previous check, the body count must be from 1 to 30 inclusive.
			if (expenseReportHeader.BodyList.Count > 30)
			{
				throw new PcaBusinessException("経費申請内容が30件を超えているため、更新できません。");
			}
			// The bounds are inclusive, so a Date equal to StartDate or to EndDate passes.
			if (comp.StartDate > expenseReportHeader.Date || comp.EndDate < expenseReportHeader.Date)
			{
				throw new PcaBusinessException("申請日に会計期間外の日付が指定されています。");
			}

			// When the company data version is 3.8 or later, the lock check goes through
			// Tool.IsBeforeJournalLockDate with the Normal journal class. Older data compares
			// against JournalLockDate directly, and a date equal to the lock date is rejected
			// because the test uses >=.
			if (PcaBaseFrameworkVersion.Compare(comp.DataVersion, "3.8") >= 0)
			{
				if (Tool.IsBeforeJournalLockDate(expenseReportHeader.Date, JournalClass.Normal, comp))
				{
					throw new PcaBusinessException("申請日に仕訳締切されている日付が指定されています。");
				}
			}
			else
			{
				if (comp.JournalLockDate >= expenseReportHeader.Date)
				{
					throw new PcaBusinessException("申請日に仕訳締切日以前の日付が指定されています。");
				}
			}
			// The user-level forbidden-date check runs whatever the data version is.
			if (Tool.IsForbiddenJournalInputDate(expenseReportHeader.Date, areaUser))
			{
				throw new PcaBusinessException("申請日に許可されていない日付が指定されています。");
			}

			if (!ExpenseReportTools.ValidateCombination(expenseReportHeader.ExpenseReportType, expenseReportHeader.BodyList))
			{
				throw new PcaBusinessException("経費申請ヘッダーのパターン種別名と、経費申請内容の内容種別名の組み合わせに誤りがあります。");
			}

			//経費申請内容に入っている、仮払金申請の参照情報がある場合、そのdbインスタンスを取得する
			ExpenseReportHeader refExpenseReportHeader = null;
			ExpenseReportBody paymentsIdBody = null;
			// Only travel-expense reports carry a SuspensePaymentsId body. A missing one is passed
			// to ExpenseReportTools.ThrowError_205. A Value of 0 means no suspense payment is
			// referenced. Any other value must resolve to exactly one header through GetHeader.
			if (expenseReportHeader.ExpenseReportType == "TravelingExpenses")
			{
				paymentsIdBody = expenseReportHeader.BodyList.Find((b) => b.BodyType == "SuspensePaymentsId");
				if (paymentsIdBody == null)
				{
					ExpenseReportTools.ThrowError_205();
				}
				int paymentsId = (int)paymentsIdBody.Value;
				if (paymentsId != 0)
				{
					refExpenseReportHeader = GetHeader(parentScope, paymentsId);
					if (refExpenseReportHeader == null)
					{
						throw new PcaBusinessException("指定された経費申請データが存在しません。");
					}
				}
			}

			//バリデート（明細部）
			ValidateBodyAndDetail(expenseReportHeader, refExpenseReportHeader);

			// refExpenseReportHeader is non-null only inside the travel-expense branch, and
			// paymentsIdBody was set in that same branch, so the body is available whenever
			// ValidateRefHeader goes past its null check.
			ValidateRefHeader(parentScope, refExpenseReportHeader, paymentsIdBody);

			//データの更新
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// UpdateWrapperCore commits by itself. The returned header is the same object
					// the caller passed in, now carrying updated child Ids and ImageCount.
					UpdateWrapperCore(scope, expenseReportHeader, updateWithImageList);
				}
			}
			catch (Exception)
			{
				throw;
			}

			return expenseReportHeader;
		}

		/// <summary>
		/// For travel expenses, each body's detail list is validated first, then the whole body
		/// list is validated against the referenced header. An AccBusinessException is rethrown as
		/// a PcaBusinessException with the same message.
		/// </summary>
		private static void ValidateBodyAndDetail(ExpenseReportHeader expenseReportHeader, ExpenseReportHeader refExpenseReportHeader)
		{
			try
			{
				if (expenseReportHeader.ExpenseReportType == "TravelingExpenses")
				{
					expenseReportHeader.BodyList.ForEach(body =>
						ExpenseReportTools.ValidateDetailList(body.BodyType, body.DetailList));
				}
				ExpenseReportTools.ValidateBodyList(expenseReportHeader.ExpenseReportType, expenseReportHeader.BodyList, refExpenseReportHeader);
			}
			catch (AccBusinessException e)
			{
				throw new PcaBusinessException(e.Message);
			}
			// Here a true result signals a violation: detail rows are present on a body type that
			// may not have them.
			if (ExpenseReportTools.ValidateNotSettingDetail(expenseReportHeader.BodyList))
			{
				throw new PcaBusinessException("詳細を設定できない経費申請内容に、詳細が設定されています。");
			}
		}

		/// <summary>
		/// Returns at once when there is no referenced report. Otherwise the referenced suspense
		/// payment must already be submitted, meaning neither Temporary nor Unknown. It also must
		/// not be claimed by another report: the query leaves out bodies of the report being saved
		/// through ExpenseReportId &lt;&gt;, so saving the same report again passes. Example:
		/// report 12 references 5, and report 9 already has a SuspensePaymentsId of 5, so the list
		/// has one row and the update is refused.
		/// </summary>
		private void ValidateRefHeader(SqliteScope parentScope, ExpenseReportHeader refExpenseReportHeader, ExpenseReportBody paymentsIdBody)
		{
			if (refExpenseReportHeader == null)
			{
				return;
			}
			if (refExpenseReportHeader.State == ExpenseReportState.Temporary ||
				refExpenseReportHeader.State == ExpenseReportState.Unknown)
			{
				throw new PcaBusinessException("参照先の仮払金申請データは、未申請のため、出張旅費精算データからは参照できません。");
			}

			using (var scope = new SqliteScope(parentScope))
			{
				string query = " AND ExpenseReportId <> @ExpenseReportId AND BodyType = 'SuspensePaymentsId' AND Value = @SuspensePaymentsId";
				var list = new DAExpenseReportBody().Select(scope, query, new
					{
						ExpenseReportId = paymentsIdBody.ExpenseReportId,
						SuspensePaymentsId = (int)paymentsIdBody.Value
					});

				if (list.Count > 0)
				{
					throw new PcaBusinessException("参照先の仮払金申請データは、既に他の出張旅費精算データから使用されています。");
				}
			}
		}

		/// <summary>
		/// Child rows are replaced, not merged. All bodies and details of the header Id are
		/// deleted, and images too when updateWithImageList is set, then the rows are reinserted
		/// from the in-memory lists. Images are kept as they are when the flag is false.
		/// </summary>
		private void UpdateWrapperCore(SqliteScope scope, ExpenseReportHeader expenseReportHeader, bool updateWithImageList)
		{
			//経費申請内容のDelete
			new DAExpenseReportBody().Delete(scope, expenseReportHeader.Id);

			//経費申請内容詳細のDelete
			new DAExpenseReportBodyDetail().Delete(scope, expenseReportHeader.Id);

			//経費申請添付画像のDelete
			if (updateWithImageList)
			{
				new DAExpenseReportImage().Delete(scope, expenseReportHeader.Id);
			}

			//経費申請内容を格納
			expenseReportHeader.BodyList.ForEach(body => body.ExpenseReportId = expenseReportHeader.Id);
			new DAExpenseReportBody().Insert(scope, expenseReportHeader.BodyList);

			//経費申請内容詳細を格納
			var detailInsertList = new List<ExpenseReportBodyDetail>();
			// Details are flattened into one list. Each detail's BodyId is read from its parent
			// body's Id after the bodies have been inserted.
			expenseReportHeader.BodyList.ForEach(body => body.DetailList.ForEach(detail =>
			{
				detail.ExpenseReportId = expenseReportHeader.Id;
				detail.BodyId = body.Id;
				detailInsertList.Add(detail);
			}));
			new DAExpenseReportBodyDetail().Insert(scope, detailInsertList);

			//経費申請添付画像を登録
			if (updateWithImageList)
			{
				// ExpenseReportId is stamped onto each image so new images attach to this header.
				expenseReportHeader.ImageList.ForEach(image => image.ExpenseReportId = expenseReportHeader.Id);
				new DAExpenseReportImage().Insert(scope, expenseReportHeader.ImageList);
			}

			//経費申請ヘッダテーブルの影響
			expenseReportHeader.ImageCount = new DAExpenseReportImage().Select(scope, "AND ExpenseReportId = @ExpenseReportId", new { ExpenseReportId = expenseReportHeader.Id }).Count;

			//経費申請ヘッダ部
			new DAExpenseReportHeader().Update(scope, expenseReportHeader);

			// Before the header row is rewritten, ImageCount is recounted from the image rows now
			// stored. The stored count therefore matches the database whether or not the images
			// were replaced. The commit comes last, after the header update.
			scope.CommitIfNeed();
		}

		/// <summary>
		/// 申請状態のUpdate
		/// </summary>
		/// <param name="id">更新前に申請状態が確定しました状態に変更した場合、Idが必要</param>
		/// <param name="newState">新しい申請状態</param>
		/// <returns>ExpenseReportState</returns>
		public ExpenseReportState UpdateExpenseReportState(SqliteScope parentScope, int id, ExpenseReportState newState)
		{
			//バリデート
			if (id <= 0)
			{
				// An id of 0 or less is rejected as an ArgumentException before the entity-style
				// validation runs.
				throw new ArgumentException("id");
			}

			bool header = EntityValidator.ValidateHelper(false, () => EntityValidator.CheckGreater(id, 0, "経費申請ID"));
			// CheckEnum rejects a newState value outside the ExpenseReportState enum. Either
			// failing check gives the same business error.
			bool envelope = EntityValidator.ValidateHelper(false, () => EntityValidator.CheckEnum(newState, typeof(ExpenseReportState), "申請状態"));
			if (header == false || envelope == false)
			{
				throw new PcaBusinessException("指定した経費申請データの内容に誤りがあります。");
			}
			if (newState == ExpenseReportState.Temporary)
			{
				throw new PcaBusinessException("申請状態に仮登録を指定して更新できません。");
			}

			//データの更新
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// The method returns newState exactly as passed in. It does not read the state
					// back from the database.
					new DAExpenseReportHeader().UpdateExpenseReportState(scope, id, newState);

					scope.CommitIfNeed();
				}
			}
			catch (Exception)
			{
				throw;
			}

			return newState;
		}

		/// <summary>
		/// 経費申請テーブルを削除（DLではなくUpdate使用）
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="id">経費申請テーブルのPK</param>
		public void DeleteWrapper(SqliteScope parentScope, int id)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// An id of 0 skips both the existence check and the reference check and goes
					// straight to the deletes. Any other id must exist, and no SuspensePaymentsId
					// body may hold it as its Value.
					if (id != 0)
					{
						//存在チェック
						var entity = GetHeader(scope, id);
						if (entity == null)
						{
							throw new PcaBusinessException("指定された経費申請データが存在しません。");
						}

						//経費申請内容に参照先が存在するかどうか
						string query = string.Format(" AND BodyType = '{0}'  AND Value = {1} ", "SuspensePaymentsId", id);
						if (new DAExpenseReportBody().Select(parentScope, query).Count > 0)
						{
							throw new PcaBusinessException("出張旅費精算の申請内容から参照されているため、削除できません。");
						}
					}

					// Child tables are cleared before the header, with body, detail and image rows
					// all keyed by the header Id. Commit happens only after all four deletes.
					new DAExpenseReportBody().Delete(scope, id);
					new DAExpenseReportBodyDetail().Delete(scope, id);
					new DAExpenseReportImage().Delete(scope, id);
					new DAExpenseReportHeader().Delete(scope, id);

					scope.CommitIfNeed();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請を取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する経費申請配列 / 取得失敗：null</returns>
		/// <remarks>引数なしで呼ぶと、全件取得する</remarks>
		public List<ExpenseReportHeader> SelectWrapper(SqliteScope parentScope, bool withImageList, string phraseAfterSelect = null, object parameters = null)

		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Headers are loaded first. Their Ids are then joined into one IN list; for
					// example Ids 3 and 7 give " AND ExpenseReportId IN (3,7) ". That list fetches
					// all bodies, details and, optionally, images in one query per table instead
					// of one query per header.
					var result = new DAExpenseReportHeader().Select2(scope, phraseAfterSelect, parameters);

					string[] ids = result.Select(head => head.Id.ToString()).ToArray();
					string query = string.Format(" AND ExpenseReportId IN ({0}) ", string.Join(",", ids));
					var bodyResult = new DAExpenseReportBody().Select(scope, query);
					var detailResult = new DAExpenseReportBodyDetail().Select(scope, query);
					List<ExpenseReportImage> imageResult = null;
					if (withImageList)
					{
						imageResult = new DAExpenseReportImage().Select(scope, query);
					}

					// Each body receives the details whose BodyId matches its Id, sorted by
					// OrderNumber. AddRange appends to whatever the body's list already holds.
					bodyResult.ForEach(body =>
						body.DetailList.AddRange(
							detailResult.FindAll((detail) => detail.BodyId == body.Id)
								.OrderBy((d) => d.OrderNumber).ToList()
							));

					// Each header receives its bodies sorted by OrderNumber. Images are attached
					// in the order they were returned, with no sorting.
					result.ForEach(header =>
						{
							header.BodyList.AddRange(
								bodyResult.FindAll((body) => body.ExpenseReportId == header.Id)
									.OrderBy((b) => b.OrderNumber).ToList()
								);
							if (imageResult != null)
							{
								header.ImageList.AddRange(imageResult.FindAll((image) => image.ExpenseReportId == header.Id));
							}
						});

					return result;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public int InsertImage(SqliteScope parentScope, List<ExpenseReportImage> entites)
		{
			if (entites == null)
			{
				throw new ArgumentNullException("entites");
			}

			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// The header is taken from the first entity's ExpenseReportId, and the whole
					// inserted count is added to that one header.
					ExpenseReportHeader header = GetHeader(parentScope, entites[0].ExpenseReportId);
					if (header == null)
					{
						throw new PcaBusinessException("指定された経費申請添付画像の、経費申請ヘッダーが存在しません。");
					}
					// DB更新
					int count = new DAExpenseReportImage().Insert(scope, entites);
					// The count comes from Insert's return value. Example: ImageCount 2 plus 3
					// inserted rows gives 5.
					header.ImageCount += count;
					new DAExpenseReportHeader().Update(scope, header);
					scope.CommitIfNeed();
					return count;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void DeleteImage(SqliteScope parentScope, ExpenseReportImage expenseReportImage)
		{
			if (expenseReportImage == null)
			{
				throw new ArgumentNullException("expenseReportImage");
			}

			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					ExpenseReportHeader header = GetHeader(scope, expenseReportImage.ExpenseReportId);
					if (header == null)
					{
						throw new PcaBusinessException("指定された経費申請添付画像の、経費申請ヘッダーが存在しません。");
					}
					// DB更新
					int count = new DAExpenseReportImage().Delete(scope, expenseReportImage);
					// ImageCount is decremented only when exactly one row was deleted. If no row
					// matched, the header is left unchanged, but CommitIfNeed is still called.
					if (count == 1)
					{
						header.ImageCount -= 1;
						new DAExpenseReportHeader().Update(scope, header);
					}
					scope.CommitIfNeed();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請添付画像を取得する
		/// </summary>
		/// <param name="parentScope">親スコープ</param>
		/// <param name="phraseAfterSelect">取得条件フレーズ</param>
		/// <param name="parameters">SQLパラメータ</param>
		/// <returns>取得成功：指定した条件に一致する経費申請添付画像配列、取得失敗：null</returns>
		/// <remarks>引数なしで呼ぶと、全件取得する</remarks>
		public List<ExpenseReportImage> SelectImage(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var image = new DAExpenseReportImage();
					return image.Select(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 仕訳情報のアップデートを行う
		/// </summary>
		/// <param name="idCombinationList">経費申請Id毎の仕訳情報リスト</param>
		public void UpdateForJournalInformation(SqliteScope parentScope, List<ExpenseReportIdCombination> idCombinationList)
		{
			if (idCombinationList == null)
			{
				throw new ArgumentNullException("idCombinationList");
			}
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Each combination is applied in turn, and CommitIfNeed is called after each
					// header update inside the loop, not once at the end. A missing header throws
					// and stops the remaining items.
					idCombinationList.ForEach((combi) =>
						{
							var header = GetHeader(scope, combi.Id);

							if (header == null)
							{
								throw new PcaBusinessException("指定された経費申請ヘッダーが存在しません。");
							}

							//もし仕訳が削除されていたら、経費申請状態を確認待ちに。
							if (combi.JournalInformation == null)
							{
								// When the journal has been deleted, the header goes back to
								// Unapproved. A header still in Unknown state is left as it is and
								// not written.
								if (header.State != (ExpenseReportState.Unknown))
								{
									header.State = ExpenseReportState.Unapproved;
									new DAExpenseReportHeader().Update(scope, header);
									scope.CommitIfNeed();
								}
							}
							else
							{
								//もしStateが0だったら、初回仕訳作成だから、FirstJournalIdとFirstJournalIdUpdateTimeを入れる。2回目以降は、上書きしない。
								if (header.State == (ExpenseReportState.Unknown))
								{
									header.FirstJournalId = combi.JournalInformation.FirstJournalId;
									header.FirstJournalUpdateTime = combi.JournalInformation.UpdateTime;
								}

								//もし仕訳が承認されていたら、承認済みに代入
								if (combi.JournalInformation.Approval)
								{
									header.State = ExpenseReportState.Approval;
								}
								else
								{
									header.State = ExpenseReportState.Unapproved;
								}
								// The latest journal Id, number and update time are overwritten on
								// every call that carries journal information.
								header.JournalId = combi.JournalInformation.LatestJournalId;
								header.Number = combi.JournalInformation.LatestJournalNumber;
								header.JournalUpdateTime = combi.JournalInformation.UpdateTime;
								new DAExpenseReportHeader().Update(scope, header);
								scope.CommitIfNeed();
							}
						});
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 不重複値の詳細IDリストを取得
		/// </summary>
		public List<int> SelectDistinctDetailValueId(SqliteScope parentScope, List<string> expenseDetailTypeList, string phraseAfterSelect = null, object parameters = null)
		{
			if (expenseDetailTypeList == null)
			{
				throw new ArgumentNullException("expenseDetailTypeList");
			}
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var result = new List<int>();
					// Each detail type name is wrapped in single quotes with embedded quotes
					// doubled, and null becomes an empty string. Example: A and O'B become
					// 'A','O''B'. Rows whose Value is NULL or empty are dropped, and the rest are
					// grouped by Value with the lowest Id kept, so each distinct value returns one
					// detail Id.
					string query = string.Format("SELECT Id FROM (SELECT MIN(Id) AS Id, Value AS Value FROM ExpenseReportBodyDetail WHERE Value IS NOT NULL AND Value <> '' " + "AND ExpenseDetailType IN ({0}) GROUP BY Value) AS DistinctValueDetail WHERE 1 = 1 ",
						string.Join(",", expenseDetailTypeList.Select(s => "'" + (s ?? string.Empty).Replace("'", "''") + "'"))) + phraseAfterSelect;
					using (var reader = scope.ExecuteReader(query, parameters))
					{
						while (reader.Read())
						{
							result.Add(reader.GetInt32(0));
						}
					}
					return result;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 内容詳細
		/// </summary>
		public List<ExpenseReportBodyDetail> SelectDetail(SqliteScope parentScope, string phraseAfterSelect = null, object parameters = null)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					var detail = new DAExpenseReportBodyDetail();
					return detail.Select(scope, phraseAfterSelect, parameters);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 経費申請内容毎の金額計算
		/// TransportationCost交通費，IncidentalCost，雑費
		/// </summary>
		/// <param name="bodyType">経費申請内容種別名</param>
		/// <param name="detailList">内容詳細リスト</param>
		/// <returns>金額</returns>
		public static decimal CalcBodyMoney(string bodyType, List<ExpenseReportBodyDetail> detailList)
		{
			if (bodyType == null)
			{
				throw new ArgumentNullException("bodyType");
			}
			if (detailList == null)
			{
				throw new ArgumentNullException("detailList");
			}

			// The detail list is validated before any value is read. Error code 209, which the
			// message describes as a missing required detail, gets its own message. Other codes
			// pass their message through unchanged.
			try
			{
				ExpenseReportTools.ValidateDetailList(bodyType, detailList);
			}
			catch (AccBusinessException e)
			{
				if (e.ErrorCode == "209")
				{
					throw new PcaBusinessException("計算に必要な内容詳細が含まれていません。");
				}
				throw new PcaBusinessException(e.Message);
			}

			switch (bodyType)
			{
				case "TransportationCost":
				case "IncidentalCost":
					// Single throws when there is no Money detail or more than one.
					return (decimal)detailList.Single(d => d.ExpenseDetailType == "Money").Value;
				case "DailyAllowance":
					var unitPrice = (decimal)detailList.Single(d => d.ExpenseDetailType == "UnitPrice").Value;
					var dayCount = (decimal)detailList.Single(d => d.ExpenseDetailType == "DayCount").Value;
					// The product is rounded down at 0 places by Tool.RoundDown. Example: a
					// UnitPrice of 2500.5 and a DayCount of 3 give 7501.5, stored as 7501.
					return Tool.RoundDown(unitPrice * dayCount, 0);
				case "LodgingCost":
					var unitPriceLodging = (decimal)detailList.Single(d => d.ExpenseDetailType == "UnitPrice").Value;
					var nightCountLodging = (decimal)detailList.Single(d => d.ExpenseDetailType == "NightCount").Value;
					return Tool.RoundDown(unitPriceLodging * nightCountLodging, 0);
				default:
					throw new PcaBusinessException("計算対象外の経費申請内容です。");
			}
		}

		/// <summary>
		/// 経費申請内容から合計金額を計算する
		/// </summary>
		/// <param name="expenseReportType">パターン種別名</param>
		/// <param name="bodyList">経費申請内容リスト</param>
		/// <param name="refExpenseReportHeader">参照先となる経費申請ヘッダー</param>
		/// <returns>金額</returns>
		public static decimal CalcTotalMoney(string expenseReportType, List<ExpenseReportBody> bodyList, ExpenseReportHeader refExpenseReportHeader)
		{
			if (expenseReportType == null)
			{
				throw new ArgumentNullException("expenseReportType");
			}
			if (bodyList == null)
			{
				throw new ArgumentNullException("bodyList");
			}

			// The body list is validated before any amount is summed, so invalid input never
			// produces a total.
			ExpenseReportTools.ValidateBodyList(expenseReportType, bodyList, refExpenseReportHeader);

			//経費申請内容から取得する
			if (expenseReportType == "SuspensePayments")
			{
				// For a suspense payment, the total is simply the value of its single
				// SuspensePayments body.
				return (decimal)bodyList.Single(b => b.BodyType == "SuspensePayments").Value;
			}
			if (expenseReportType == "TravelingExpenses")
			{
				decimal transportationCost = GetTotalMoney("TransportationCost", bodyList);
				decimal incidentalCost = GetTotalMoney("IncidentalCost", bodyList);
				decimal dailyAllowance = GetTotalMoney("DailyAllowance", bodyList);
				decimal lodgingCost = GetTotalMoney("LodgingCost", bodyList);
				decimal refTotalMoney = 0;
				if (refExpenseReportHeader != null)
				{
					refTotalMoney = refExpenseReportHeader.TotalMoney;
				}
				// The total is the referenced advance minus the four cost categories. Example: an
				// advance of 50000 against costs of 12000, 3000, 6000 and 20000 gives 9000.
				// Without a referenced header, the advance counts as 0 and the result is -41000.
				return refTotalMoney - (transportationCost + incidentalCost + dailyAllowance + lodgingCost);
			}
			throw new PcaArgumentException("ExpenseReportTypeが不正");
		}

		private static decimal GetTotalMoney(string bodyType, List<ExpenseReportBody> bodyList)
		{
			// Returns 0 when no body of that type is present.
			return bodyList.Where(body => body.BodyType == bodyType).Sum(b => (decimal)b.Value);
		}

		/// <summary>
		/// 経費申請内容種別名から、経費申請内容を作成する
		/// </summary>
		/// <param name="bodyType">経費申請内容種別名</param>
		/// <returns>ExpenseReportBodyインスタンス</returns>
		public static ExpenseReportBody CreateBody(string bodyType)
		{
			// SuspensePayments and SuspensePaymentsId bodies are created with no details. Every
			// other known type gets a fixed, ordered set of default details ending in Remarks, and
			// an unknown type throws.
			switch (bodyType)
			{
				case "SuspensePayments":
				case "SuspensePaymentsId":
					return ExpenseReportTools.CreateDefaultBody(bodyType, 0, 0);
				case "TransportationCost":
					var body = ExpenseReportTools.CreateDefaultBody(bodyType, 0, 0);
					var date = ExpenseReportTools.CreateDefauultDetail("Date", 0, 0, 0);
					var placeFrom = ExpenseReportTools.CreateDefauultDetail("PlaceFrom", 0, 0, 0);
					var placeThrogh = ExpenseReportTools.CreateDefauultDetail("PlaceThrough", 0, 0, 0);
					var placeTo = ExpenseReportTools.CreateDefauultDetail("PlaceTo", 0, 0, 0);
					var money = ExpenseReportTools.CreateDefauultDetail("Money", 0, 0, 0);
					var remarks = ExpenseReportTools.CreateDefauultDetail("Remarks", 0, 0, 0);
					body.DetailList.AddRange(new List<ExpenseReportBodyDetail> { date, placeFrom, placeThrogh, placeTo, money, remarks });
					return body;
				case "IncidentalCost":
					{
						var bodyInci = ExpenseReportTools.CreateDefaultBody(bodyType, 0, 0);
						var dateInci = ExpenseReportTools.CreateDefauultDetail("Date", 0, 0, 0);
						var moneyInci = ExpenseReportTools.CreateDefauultDetail("Money", 0, 0, 0);
						var remarksInci = ExpenseReportTools.CreateDefauultDetail("Remarks", 0, 0, 0);
						bodyInci.DetailList.AddRange(new List<ExpenseReportBodyDetail> { dateInci, moneyInci, remarksInci });
						return bodyInci;
					}
				case "DailyAllowance":
					{
						var bodyDai = ExpenseReportTools.CreateDefaultBody(bodyType, 0, 0);
						var dateDai = ExpenseReportTools.CreateDefauultDetail("Date", 0, 0, 0);
						var unitPrice = ExpenseReportTools.CreateDefauultDetail("UnitPrice", 0, 0, 0);
						var dayCount = ExpenseReportTools.CreateDefauultDetail("DayCount", 0, 0, 0);
						var remarksDai = ExpenseReportTools.CreateDefauultDetail("Remarks", 0, 0, 0);
						bodyDai.DetailList.AddRange(new List<ExpenseReportBodyDetail> { dateDai, unitPrice, dayCount, remarksDai });
						return bodyDai;
					}
				case "LodgingCost":
					{
						var bodyLodging = ExpenseReportTools.CreateDefaultBody(bodyType, 0, 0);
						var dateLodging = ExpenseReportTools.CreateDefauultDetail("Date", 0, 0, 0);
						var unitPriceLodging = ExpenseReportTools.CreateDefauultDetail("UnitPrice", 0, 0, 0);
						var nightCountLodging = ExpenseReportTools.CreateDefauultDetail("NightCount", 0, 0, 0);
						var remarksLodging = ExpenseReportTools.CreateDefauultDetail("Remarks", 0, 0, 0);
						bodyLodging.DetailList.AddRange(new List<ExpenseReportBodyDetail> { dateLodging, unitPriceLodging, nightCountLodging, remarksLodging });
						return bodyLodging;
					}
				default:
					throw new PcaArgumentException("bodyType");
			}
		}

		//#############################
		//## 内部で使用されるメソッド
		//#############################
		#region private method


		/// <summary>
		/// 経費申請を取得するロジック
		/// 受け取ったIDに対して、経費申請データの存在確認を行う。
		/// </summary>
		internal ExpenseReportHeader GetHeader(SqliteScope parentScope, int id)
		{
			try
			{
				using (var scope = new SqliteScope(parentScope))
				{
					// Returns null unless exactly one header has the Id, so a missing Id and a
					// duplicated Id look the same to callers, which treat null as not found.
					var query = string.Format(" AND Id = {0} ", id);
					var list = new DAExpenseReportHeader().Select(scope, query);
					if (list.Count != 1)
					{
						return null;
					}
					return list[0];
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion
	}
}
