using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using PCA.CloudLib;

namespace AccLib
{
	#region 消費税区分 ビジネスロジックコンポーネント
	/// <summary>
	/// 消費税区分のビジネスロジックコンポーネント
	/// </summary>
	public class BCTaxClass
{
        /// <summary>
        /// PriorIdが追加オプションとして利用可能になったバージョン
        /// </summary>
        public const string AddedPriorIdVersion = "2.0";

		/// <summary>
		/// 前回までの取込結果との差分を取得する
		/// </summary>
		/// <param name="targetSpec">実行対象の指定</param>
		/// <param name="target">実行対象</param>
		/// <param name="dataAreaVersion">データ領域のバージョン情報</param>
		/// <param name="syncLocalResult">ローカルDB取込結果</param>
		/// <returns>差分結果</returns>
		public DiffResult<TaxClass> FindDiff(ExecuteTargetSpecify targetSpec, string target, string dataAreaVersion, SyncLocalResult syncLocalResult)
		{
			// 引数チェック
			if (syncLocalResult == null)
			{
				throw new ArgumentNullException("syncLocalResult");
			}
			if (syncLocalResult.SyncLocal.TableName != "TaxClass")
			{
				throw new PcaArgumentException("syncLocalResult.SyncLocal.TableNameに指定したテーブル名がTaxClassではありません。");
			}
			if (syncLocalResult.SyncChanges.TableName != "TaxClass")
			{
				throw new PcaArgumentException("syncLocalResult.SyncChanges.TableNameに指定したテーブル名がTaxClassではありません。");
			}

			DiffResult<TaxClass> diffResult = new DiffResult<TaxClass>();
			List<SyncLocalLog> groupALog = new List<SyncLocalLog>();
			List<SyncLocalLog> groupBLog = new List<SyncLocalLog>();
			// 取込範囲を含めたローカル変更履歴の取得
			diffResult.SyncChangesList.Add(syncLocalResult.SyncChanges);
			if (syncLocalResult.SyncRangeType == SyncRangeType.None) {
				// 無し指定の場合は、戻り値にローカル変更履歴以外を含めない
				return diffResult;
			}

			// グループ毎にローカル取込ログを分ける
			syncLocalResult.SyncLocalLogList.ForEach(log =>
						{
							if (log.CommandType == SyncCommandType.Update
								|| log.CommandType == SyncCommandType.Erase)
							{
								groupALog.Add(log);
							}
							if (log.CommandType == SyncCommandType.NonExecute
								|| log.CommandType == SyncCommandType.Update)
							{
								groupBLog.Add(log);
							}
						});

			// 削除対象の設定
			diffResult.EraseCriteriaList.AddRange(groupALog.Distinct().ToList());

			// クラウド差分同期対象の取得
			// 全件指定時は、取込条件を指定しない
			if(syncLocalResult.SyncRangeType == SyncRangeType.All) {
				diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, new List<SyncLocalLog>()));
			}
			else if (groupBLog.Count > 0) // 一項目でも取込対象がある場合
			{
				diffResult.EntityList.AddRange(FindUpdateList(targetSpec, target, dataAreaVersion, groupBLog.Distinct().ToList()));
			}
			return diffResult;
		}

		/// <summary>
		/// 取込条件に合致した一覧を取得する
		/// </summary>
		/// <param name="targetSpec">実行対象の指定</param>
		/// <param name="target">実行対象</param>
		/// <param name="dataAreaVersion">データ領域のバージョン情報</param>
		/// <param name="groupBLog">ローカル取込ログ</param>
		/// <returns>取込条件に合致した一覧</returns>
		private List<TaxClass> FindUpdateList(ExecuteTargetSpecify targetSpec, string target, string dataAreaVersion, List<SyncLocalLog> groupBLog)
		{
			try
			{
				StringBuilder stb = new StringBuilder("SELECT Id, Code, Name, Caption, Rate, TargetKmkAttributeId, StartDate, EndDate, RevisedId, DisplayMode, RefGroupType, ItemizedDisplayMode, UpdateTime");
			    if (!string.IsNullOrEmpty(dataAreaVersion) && PcaBaseFrameworkVersion.Compare(dataAreaVersion, AddedPriorIdVersion) >= 0)
			    {
                    stb.Append(", PriorId");
			    }

				stb.Append(" FROM TaxClass");
				
				if (groupBLog.Count > 0)
				{
					stb.AppendFormat(" WHERE ({0}) ", string.Join(" OR ", groupBLog.Select(log => log.Criteria)));
				}

				List<string> classPathList = null;
				if (PcaServlet.Instance.IsDemoMode)
				{
					// デモデータの場合は、デモ用データファイル名を指定する
					classPathList = new List<string>() { "TaxClassList.txt" };
				}

				// 実行する
				using (ServletExecuter executer = PcaServlet.Instance.Execute(targetSpec, target, stb.ToString(), null, classPathList, ExecuterCloseMode.Discard)) {
#if !Mono
					System.Threading.Thread.Sleep(0);
#endif
					// 受信したデータがサーバから取込まれたことを示すものであるかの検査
					if (!ServletExecuter.DetectCanFetch(executer.ResponseText))
					{
						// 空のリストを戻す
						return new List<TaxClass>();
					}
					RecordCollection recordsResult = null;
					int fetchLimit = 200;
					List<TaxClass> updateList = new List<TaxClass>();

					// fetchメソッドで取込むデータがEndOfFetch指定（クラウド側で取込んだ最後のデータ）まで
					// データをダウンロードする亊が可能
					do {
#if !Mono
						System.Threading.Thread.Sleep(0);
#endif
						PostResult result = executer.Fetch(fetchLimit);
						if (recordsResult == null)
						{
							// 受信したレスポンスをRecordCollection型に変換して、レコードの解析を開始
							recordsResult = RecordCollection.Parse(result.ResponseText);
						}
						else  // 2回目以降は、前回取込んだデータの項目情報にAddする
						{
							recordsResult = recordsResult.CloneFieldInfo();
							recordsResult.Add(result.ResponseText);
						}
						foreach (Record record in recordsResult)
						{
							updateList.Add(CreateEntity(record));
						}			
					} while (!recordsResult.EndOfFetch);
					// データの返還
					return updateList;
				}
				}
				catch
				{
					throw;
				}
			}

			/// <summary>
			/// エンティティクラスのインスタンスを作成する
			/// </summary>
			/// <param name="record">レコード</param>
			/// <returns>エンティティクラスのインスタンス</returns>
			private TaxClass CreateEntity(Record record)
			{
				return new TaxClass()
				{
					Id = (int)record["Id", 0, false],
					Code = (string)record["Code", string.Empty, false],
					Name = (string)record["Name", string.Empty, false],
					Caption = (string)record["Caption", string.Empty, false],
					Rate = (decimal)record["Rate", 0, false],
					TargetKmkAttributeId = (int)record["TargetKmkAttributeId", 0, false],
					StartDate = (IntDate)(int)record["StartDate"],
					EndDate = (IntDate)(int)record["EndDate"],
					RevisedId = (int)record["RevisedId", 0, false],
					DisplayMode = Convert.ToBoolean(record["DisplayMode"]),
					RefGroupType = (RefGroupType)record["RefGroupType"],
					ItemizedDisplayMode = Convert.ToBoolean(record["ItemizedDisplayMode"]),
					UpdateTime = (DateTime)record["UpdateTime"],
					// PriorIdが取得できない場合は、Idと同じ値をセットする
		            PriorId = (int)record["PriorId", (int)record["Id"], true],
				};
			}
			}
		#endregion
		}
