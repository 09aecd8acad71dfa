using System;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 資金繰資金科目のIDを表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class FinancingItem : ICloneable
	{
		#region プロパティ

		/// <summary>
		/// [ID]の値
		/// </summary>
		public int Id
		{
			get { return m_Id; }
			set { m_Id = value;}
		}

		/// <summary>
		/// [資金繰科目タイプ]の値
		/// </summary>
		public FnUniqueItemType UniqueItemType
		{
			// m_UniqueItemType has no initializer and holds FnUniqueItemType's zero value until
			// set.
			get { return m_UniqueItemType; }
			set { m_UniqueItemType = value;}
		}

		/// <summary>
		/// [更新時間]の値
		/// </summary>
		public DateTime UpdateTime
		{
			get { return m_UpdateTime; }
			set { m_UpdateTime = value;}
		}


		#endregion プロパティ

		#region 実装

		/// <summary>
		/// Clone goes through Extentions.CloneBySerializer, so fields added here should keep to
		/// serializable types.
		/// </summary>
		public object Clone()
		{
			return Extentions.CloneBySerializer(this);

		}
		#endregion 実装
		#region プライベートメンバの変数


		/// <summary>
		/// [ID]のプライベートな変数です。
		/// </summary>
		private int					m_Id;

		/// <summary>
		/// [資金繰科目タイプ]のプライベートな変数です。
		/// </summary>
		private FnUniqueItemType	m_UniqueItemType;

		/// <summary>
		/// [更新時間]のプライベートな変数です。
		/// </summary>
		private DateTime			m_UpdateTime;


		#endregion
	}
}
