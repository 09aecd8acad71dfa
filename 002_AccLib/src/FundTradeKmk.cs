namespace AccLib
{
	/// <summary>
	/// 資金繰入科目と資金繰資金科目の結合を表現する、エンティティのインスタンスです。
	/// </summary>
	public class FundTradeKmk
	{
		#region プロパティ

		/// <summary>
		/// [CF優先モード]の値
		/// </summary>
		public CfPriorityMode CfPriorityMode
		{
			// m_CfPriorityMode starts at its enum's zero value. KmkId and HojoId start at 0, and
			// this class neither validates them nor is marked [Serializable].
			get { return m_CfPriorityMode; }
			set { m_CfPriorityMode = value;}
		}

		/// <summary>
		/// [科目ID].[資金繰入科目]の値
		/// </summary>
		public int KmkId
		{
			get { return m_KmkId; }
			set { m_KmkId = value;}
		}

		/// <summary>
		/// [補助ID].[資金繰入科目]の値
		/// </summary>
		public int HojoId
		{
			get { return m_HojoId; }
			set { m_HojoId = value;}
		}
		#endregion プロパティ

		#region プライベートメンバの変数

		/// <summary>
		/// [CF優先モード]のプライベートな変数です。
		/// </summary>
		private CfPriorityMode	m_CfPriorityMode;

		/// <summary>
		/// [科目ID]のプライベートな変数です。
		/// </summary>
		private int				m_KmkId;

		/// <summary>
		/// [補助ID]のプライベートな変数です。
		/// </summary>
		private int				m_HojoId;

		#endregion
	}
}
