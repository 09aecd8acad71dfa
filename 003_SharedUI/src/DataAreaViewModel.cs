/*
 * Wraps a DataAreaInfo for data binding, and groups and orders these wrappers for display. Setting
 * Model raises change notifications for the company code, company name, database name and detail
 * properties, because all of them read Model. With no Model they return fallback text.
 * CreateGroups splits the items by CompanyChainId, sorts each group, then sorts the groups. Each
 * group takes its header values from its last item. CreateGroups needs
 * PcaAppContext.Instance.DataAreaInfoComparison to be set first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TORMETO.CloudLib;
using Xamarin.Forms;

namespace SharedUI
{
	/// <summary>
	/// <see cref="DataAreaInfo"/> の Model/View を連携させる ViewModel クラスです。
	/// </summary>
	[DebuggerDisplay("CompanyCode = {CompanyCode}, CompanyName = {CompanyName}, DatabaseName = {DatabaseName}, CompanyDetail = {CompanyDetail}")]
	public class DataAreaViewModel : ViewModelBase
	{
		// プロパティストレージ
		private DataAreaInfo m_Model;
		private string m_IconSource;

		/// <summary>
		/// ViewModel 型の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="model"></param>
		public DataAreaViewModel(DataAreaInfo model)
		{
			this.Model = model;
		}


		/// <summary>
		/// Model クラスを取得または設定します。
		/// </summary>
		public DataAreaInfo Model
		{
			get => this.m_Model;
			set
			{
				if (this.m_Model == value)
				{
					return;
				}
				this.m_Model = value;
				this.OnPropertyChanged(nameof(this.Model));
				// These properties have no storage of their own and read Model, so bound views
				// learn of their change only through these calls.
				this.OnPropertyChanged(nameof(this.CompanyCode));
				this.OnPropertyChanged(nameof(this.DatabaseName));
				this.OnPropertyChanged(nameof(this.CompanyName));
				this.OnPropertyChanged(nameof(this.CompanyDetail));
			}
		}

		/// <summary>
		/// 会社コードを取得します。
		/// </summary>
		public string CompanyCode
		{
			get
			{
				if (this.Model == null)
				{
					return string.Empty;
				}
				return this.Model.CompanyCode;
			}
		}

		/// <summary>
		/// データベース名を取得します。
		/// </summary>
		public string DatabaseName
		{
			get
			{
				if (this.Model == null)
				{
					return string.Empty;
				}
				return this.Model.Name;
			}
		}

		/// <summary>
		/// 会社名を取得します。
		/// </summary>
		public string CompanyName
		{
			get
			{
				if (this.Model == null)
				{
					// With no data area chosen, a prompt to tap and select one is shown in place
					// of a name.
					return "タップしてデータ領域を選択";
				}

				return this.Model.CompanyName;
			}
		}

		/// <summary>
		/// データ領域の詳細情報を取得します。
		/// </summary>
		public string CompanyDetail
		{
			get
			{
				// The converter is read on each get, so it can be set after construction. Setting
				// it later raises no change notification.
				var converter = PcaAppContext.Instance.DataAreaInfoDetailConverter;
				if (this.Model == null || converter == null)
				{
					return string.Empty;
				}
				return converter(this.Model);
			}
		}

		/// <summary>
		/// アイコンのソースを取得または設定します。
		/// </summary>
		public string IconSource
		{
			get => this.m_IconSource;
			set
			{
				if (this.m_IconSource == value)
				{
					return;
				}
				this.m_IconSource = value;
				this.OnPropertyChanged(nameof(this.IconSource));
			}
		}
	}

	/// <summary>
	/// <see cref="DataAreaViewModel"/> のコレクションクラスです。
	/// </summary>
	[DebuggerDisplay("CompanyChainId = {CompanyChainId}, CompanyCode = {CompanyCode}, CompanyName = {CompanyName}")]
	public class DataAreaGroupViewModel : List<DataAreaViewModel>
	{
		/// <summary>
		/// <see cref="DataAreaGroupViewModel"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="companyChainId">会社グループ ID</param>
		/// <param name="companyCode">会社コード</param>
		/// <param name="companyName">会社名</param>
		public DataAreaGroupViewModel(string companyChainId, string companyCode, string companyName)
		{
			this.CompanyChainId = companyChainId;
			this.CompanyCode = companyCode;
			this.CompanyName = companyName;
		}

		/// <summary>
		/// 会社グループ ID を取得または設定します。
		/// </summary>
		public string CompanyChainId { get; set; }

		/// <summary>
		/// 会社コードを取得します。
		/// </summary>
		public string CompanyCode { get; private set; }

		/// <summary>
		/// 会社名を取得します。
		/// </summary>
		public string CompanyName { get; private set; }


		/// <summary>
		/// 会社グループのコレクションを作成します。
		/// </summary>
		/// <param name="items">データ領域のコレクション</param>
		/// <returns><see cref="DataAreaGroupViewModel"/> のコレクション</returns>
		public static IEnumerable<DataAreaGroupViewModel> CreateGroups(
			IEnumerable<DataAreaViewModel> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}
			// The check runs before any grouping, so a missing comparison fails at once rather
			// than inside a sort.
			if (PcaAppContext.Instance.DataAreaInfoComparison == null)
			{
				throw new NotImplementedException(
					"TormetoAppContext.DataAreaInfoComparison が未設定 (null) です。");
			}
			// GroupBy yields only non-empty groups, which is why Last() below is safe to call.
			var departedGroup = items
				.GroupBy(item => item.Model.CompanyChainId)
				.Select(g => g.ToList())
				.ToList();
			foreach (var list in departedGroup)
			{
				// Within a group, items are ordered by the app-supplied comparison, then by
				// CompanyTerm, then by Name. For example, if the comparison returns 0 and the
				// terms are 3 and 5, the result is 3 - 5 = -2, so the item with term 3 comes
				// first.
				list.Sort((item1, item2) =>
				{
					var m1 = item1.Model;
					var m2 = item2.Model;
					var q = PcaAppContext.Instance.DataAreaInfoComparison(m1, m2);
					if (q == 0)
					{
						q = m1.CompanyTerm - m2.CompanyTerm;
						if (q == 0)
						{
							q = string.Compare(m1.Name, m2.Name);
						}
					}
					return q;
				});
			}
			// Groups are ordered by the CompanyCode, then CompanyName, then Name of their last
			// item. This depends on the sorts inside each group having already run.
			departedGroup.Sort((g1, g2) =>
			{
				var m1 = g1.Last().Model;
				var m2 = g2.Last().Model;
				var q = string.Compare(m1.CompanyCode, m2.CompanyCode);
				if (q == 0)
				{
					q = string.Compare(m1.CompanyName, m2.CompanyName);
					if (q == 0)
					{
						q = string.Compare(m1.Name, m2.Name);
					}
				}
				return q;
			});
			var newGroups = new List<DataAreaGroupViewModel>();
			foreach (var list in departedGroup)
			{
				// The header copies its chain ID, code and name from the last item after sorting.
				var lastModel = list.Last().Model;
				var group = new DataAreaGroupViewModel(lastModel.CompanyChainId,
					lastModel.CompanyCode, lastModel.CompanyName);
				group.AddRange(list);
				newGroups.Add(group);
			}
			return newGroups;
		}
	}
}
