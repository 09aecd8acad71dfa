/*
 * Extension methods that turn a JournalClass value into its Japanese label: one method gives short
 * labels and the other gives longer ones. Both throw TormetoException for any value not listed.
 */
namespace AccLib
{
	/// <summary>
	/// <see cref="JournalClass"/>の拡張メソッドクラス
	/// </summary>
	public static class JournalClassEx
	{
		/// <summary>
		/// 文字列に変換
		/// </summary>
		/// <param name="journalClass"><see cref="JournalClass"/>オブジェクト</param>
		public static string ToStringEx(this JournalClass journalClass)
		{
			switch (journalClass)
			{
				case JournalClass.Zan:
					return "期首残高";
				case JournalClass.Begin:
					return "月初";
				case JournalClass.Normal:
					return "月次";
				case JournalClass.Close1:
					return "決算１";
				case JournalClass.Close2:
					return "決算２";
				case JournalClass.Close3:
					return "決算３";
				default:
					// Any JournalClass value added later has to be given a case here, or this
					// method will throw for it.
					throw new TORMETO.CloudLib.TormetoException("想定外の JournalClass が指定されました。");
			}
		}
		/// <summary>
		/// 文字列に変換(文字数制限無し)
		/// </summary>
		/// <param name="journalClass"><see cref="JournalClass"/>オブジェクト</param>
		public static string ToStringExLongText(this JournalClass journalClass)
		{
			switch (journalClass)
			{
				case JournalClass.Zan:
					return "期首残高";
				case JournalClass.Begin:
					return "月初仕訳";
				case JournalClass.Normal:
					return "月次仕訳";
				case JournalClass.Close1:
					return "決算整理１次";
				case JournalClass.Close2:
					return "決算整理２次";
				case JournalClass.Close3:
					return "決算整理３次";
				default:
					// Like the short form, this method has a case for each listed value; any other
					// value throws.
					throw new TORMETO.CloudLib.TormetoException("想定外の JournalClass が指定されました。");
			}
		}
	}
}
