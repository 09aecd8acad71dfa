// 代役 (stand-in): PCA.CloudLib のサーブレットに渡すパラメーター、採番と運用記録の指定。
using System;
using System.Collections.Generic;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace PCA.CloudLib
{
	/// <summary>
	/// パラメーターの型 (java.sql.Types の名前と値)。
	/// </summary>
	public enum JavaSqlTypes
	{
		NUMERIC = 2,
		INTEGER = 4,
		VARCHAR = 12,
		TIMESTAMP = 93,
		NVARCHAR = -9,
	}

	/// <summary>
	/// SQL 文の @名前 に渡す値。
	/// </summary>
	public class ServletParameter
	{
		public ServletParameter(JavaSqlTypes type, string name, object value)
		{
			this.Type = type;
			this.Name = name;
			this.Value = value;
		}

		/// <param name="size">文字列の最大長 (サーバー側の列の長さが決めるので使わない)。</param>
		public ServletParameter(JavaSqlTypes type, string name, object value, int size)
			: this(type, name, value)
		{
		}

		public JavaSqlTypes Type { get; }

		public string Name { get; }

		public object Value { get; }

		/// <summary>
		/// 型に合わせて値を変換した Npgsql のパラメーターを作ります。null と DBNull は NULL です。
		/// </summary>
		internal NpgsqlParameter ToNpgsql()
		{
			var isNull = this.Value == null || this.Value is DBNull;
			var inv = CultureInfo.InvariantCulture;
			switch (this.Type)
			{
				case JavaSqlTypes.INTEGER:
					return Create(NpgsqlDbType.Integer, isNull ? null : Convert.ToInt32(this.Value, inv));
				case JavaSqlTypes.NUMERIC:
					return Create(NpgsqlDbType.Numeric, isNull ? null : Convert.ToDecimal(this.Value, inv));
				case JavaSqlTypes.TIMESTAMP:
					return Create(NpgsqlDbType.Timestamp, isNull ? null : DateTime.SpecifyKind(Convert.ToDateTime(this.Value, inv), DateTimeKind.Unspecified));
				default:
					return Create(NpgsqlDbType.Varchar, isNull ? null : Convert.ToString(this.Value, inv));
			}
		}

		private NpgsqlParameter Create(NpgsqlDbType type, object value)
		{
			return new NpgsqlParameter(this.Name, type) { Value = value ?? DBNull.Value };
		}
	}

	/// <summary>
	/// ServletParameter の並び。
	/// </summary>
	public class ServletParameterCollection : List<ServletParameter>
	{
	}

	/// <summary>
	/// GetNewMaxId で払い出す Id の表と件数。
	/// </summary>
	public class MaxIdParameter
	{
		public string TableName { get; set; }

		public int NewIdCount { get; set; }
	}

	public enum OperationLogLevel
	{
		Normal,
	}

	public enum OperationLogType
	{
		Insert,
		Delete,
		EraseExpenseReport,
	}

	/// <summary>
	/// 運用記録の 1 行 (InsertOpLogs)。
	/// </summary>
	public class OpLogEntry
	{
		public string DataAreaName { get; set; }

		public OperationLogLevel Level { get; set; }

		public string ProgramId { get; set; }

		public string ProgramName { get; set; }

		public OperationLogType Type { get; set; }

		public string Summary { get; set; }
	}
}
