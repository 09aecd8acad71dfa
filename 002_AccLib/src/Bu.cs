using System;
using TORMETO.CloudLib;

namespace AccLib
{
	/// <summary>
	/// 部門を表現する、エンティティのインスタンスです。
	/// </summary>
	[Serializable]
	public class Bu : ICloneable
	{
		#region プロパティ

		///	<summary>
		///	部門を一意に識別するためのプロパティです。
		///	</summary>
		///	<value>部門を一意に識別するID</value>
		public int Id
		{
			// Id stays 0 until assigned.
			get { return m_Id;     }
			set { m_Id = value;    }
		}

		///	<summary>
		///	[マスターロック種別]の値
		///	</summary>
		///	<value>[マスターロック種別]の値です。</value>
		public MasterLockType MasterLockType { get; set;}

		///	<summary>
		///	[部門コード]の値
		///	</summary>
		///	<value>[部門コード]の値です。</value>
		public string Code
		{
			// Code, Name and Kana start as String.Empty rather than null, but the setters accept
			// null unchecked.
			get { return m_Code;   }
			set { m_Code = value;  }
		}

		///	<summary>
		///	[正式部門名]の値
		///	</summary>
		///	<value>[正式部門名]の値です。</value>
		public string Name
		{
			get { return m_Name;   }
			set { m_Name = value;  }
		}

		///	<summary>
		///	[正式部門名(カナ)]の値
		///	</summary>
		///	<value>[正式部門名(カナ)]の値です。</value>
		public string Kana
		{
			get { return m_Kana;   }
			set { m_Kana = value;  }
		}

		///	<summary>
		///	[削除可フラグ]の値
		///	</summary>
		///	<value>[削除可フラグ]の値です。</value>
		public bool Deletable
		{
			// m_Deletable starts as true, so a newly built Bu counts as deletable until it is set
			// to false.
			get { return m_Deletable; }
			set { m_Deletable = value;}
		}

		///	<summary>
		///	[更新時間]の値
		///	</summary>
		///	<value>[更新時間]の値です。</value>
		public DateTime UpdateTime
		{
			get { return m_UpdateTime; }
			set { m_UpdateTime = value;}
		}

		#endregion プロパティ

		#region 実装

		/// <summary>
		/// Clone hands this instance to Extentions.CloneBySerializer. The class keeps its
		/// [Serializable] mark alongside that call, so any field added here should be of a
		/// serializable type.
		/// </summary>
		public object Clone()
		{
			return Extentions.CloneBySerializer(this);

		}
		#endregion 実装
		#region プライベートメンバの変数


		///	<summary>
		///	[ID]のプライベートな変数です。
		///	</summary>
		int		m_Id;
		///	<summary>
		///	[正式部門コード]のプライベートな変数です。
		///	</summary>
		string	m_Code = String.Empty;
		///	<summary>
		///	[部門正式名]のプライベートな変数です。
		///	</summary>
		string	m_Name = String.Empty;

		///	<summary>
		///	[部門正式名(カナ)]のプライベートな変数です。
		///	</summary>
		string	m_Kana = String.Empty;
		///	<summary>
		///	[削除可フラグ]のプライベートな変数です。
		///	</summary>
		bool m_Deletable = true;
		///	<summary>
		///	[更新時間]のプライベートな変数です。
		///	</summary>
		DateTime m_UpdateTime;

		#endregion
	}
}
