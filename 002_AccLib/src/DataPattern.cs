/*
 * Holds one data pattern: its number, name, title, description and the file names of five SQL
 * scripts that seed the trial balance layout, the financial statement layout, edit and notes, and
 * the cash flow layout. Every property has only a getter, so the constructor is the only place
 * values are set and a DataPattern cannot change afterwards.
 */
namespace AccLib
{
	/// <summary>
	/// データパターン（科目体系と帳票レイアウトの初期データの組）を表現する、エンティティのインスタンスです。
	/// </summary>
	public class DataPattern
	{
		/// <summary>
		/// データパターンを作成します。
		/// </summary>
		public DataPattern(int pattern, string name, string title, string trialBalanceLayoutSql, string financialStatementsLayoutSql,
			string financialStatementsEditSql, string financialStatementsNotesSql, string cashFlowLayoutSql, string description)
		{
			// Arguments are stored as given, with no null or range checks, so an empty or null
			// file name passes through unchanged.
			Pattern = pattern;
			Name = name;
			Title = title;
			TrialBalanceLayoutSql = trialBalanceLayoutSql;
			FinancialStatementsLayoutSql = financialStatementsLayoutSql;
			FinancialStatementsEditSql = financialStatementsEditSql;
			FinancialStatementsNotesSql = financialStatementsNotesSql;
			CashFlowLayoutSql = cashFlowLayoutSql;
			Description = description;
		}

		/// <summary>データパターン番号</summary>
		public int Pattern { get; }

		/// <summary>名称</summary>
		public string Name { get; }

		/// <summary>表題</summary>
		public string Title { get; }

		/// <summary>残高試算表レイアウトの初期データSQLファイル名</summary>
		public string TrialBalanceLayoutSql { get; }

		/// <summary>決算書レイアウトの初期データSQLファイル名</summary>
		public string FinancialStatementsLayoutSql { get; }

		/// <summary>決算書編集の初期データSQLファイル名</summary>
		public string FinancialStatementsEditSql { get; }

		/// <summary>決算書注記の初期データSQLファイル名</summary>
		public string FinancialStatementsNotesSql { get; }

		/// <summary>キャッシュフローレイアウトの初期データSQLファイル名</summary>
		public string CashFlowLayoutSql { get; }

		/// <summary>説明</summary>
		public string Description { get; }
	}
}
