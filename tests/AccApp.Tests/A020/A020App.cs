/*
 * Base class for the travel-expense settlement tests. Its constructor passes extra seed SQL to
 * LoggedInApp. Its helpers run SQL in the data area, open the list and wait for it to load, and
 * start an advance-payment entry. They also write a receipt PNG and point ACCAPP_PHOTO_FILE at it,
 * and capture toasts written to the console.
 */
using System;
using System.IO;

namespace AccApp.Tests.A020Tests
{
	/// <summary>
	/// 出張旅費精算のテストの操作。user1 は A210 を更新の権限で実行でき、仮払金 (リンク番号 11150090) が申請に使える科目。
	/// 旅費交通費は販売費および一般管理費の科目。
	/// </summary>
	public abstract class A020App : LoggedInApp
	{
		/// <summary>
		/// Seeds two accounts with their link numbers: code 160 for advance payments and code 616
		/// for travel expenses. It also gives user1 update rights on A210.
		/// </summary>
		protected A020App()
			: base("INSERT INTO KmkAttribute VALUES (6, 11150090, 0, 1, '2024-04-01 09:00:00'), (7, 61160100, 9011597301252096, 1, '2024-04-01 09:00:00');"
				+ "INSERT INTO Kmk VALUES (70, 11150090, '160', '仮払金', 'ｶﾘﾊﾞﾗｲｷﾝ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00'),"
				+ " (90, 61160100, '616', '旅費交通費', 'ﾘｮﾋｺｳﾂｳﾋ', 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, '2024-04-01 09:00:00');"
				+ "INSERT INTO Common_App_ProgramLevelPerm VALUES ('user1', 'A210', 'update');")
		{
		}

		/// <summary>サーバーのデータ領域で SQL を実行し、最初の列の値を返す。</summary>
		protected object Server(string sql) => this.Sql($"SET search_path TO {DataArea}; {sql}");

		/// <summary>メニューと同じく出張旅費精算の一覧を開いて読み込む。</summary>
		protected static A020MainListViewModel Open()
		{
			var main = Push<A020MainListViewModel>(new A020MainListPage());
			main.Init();
			// Unlike the A010 Open, this waits until the list has finished loading.
			Until(() => !main.IsBusy);
			return main;
		}

		/// <summary>仮払金のタブで新規作成し、用件と金額 (電卓) を入れる。</summary>
		protected static A020KaribaraikinInputViewModel NewAdvance(A020MainListViewModel main, string business, string money)
		{
			main.NewCommand.Execute(null);
			var input = Shown<A020KaribaraikinInputViewModel>();
			input.Business = business;
			input.ShowInputMoneyCommand.Execute(null);
			Calculate(money);
			Until(() => Shown<object>() == input);
			return input;
		}

		/// <summary>ACCAPP_PHOTO_FILE に小さな PNG を置く (カメラの代役が返す写真)。</summary>
		protected static void Photo()
		{
			// ACCAPP_DATA_DIR must be set, because a null value makes Path.Combine throw
			// ArgumentNullException.
			var path = Path.Combine(Environment.GetEnvironmentVariable("ACCAPP_DATA_DIR"), "receipt.png");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
			using (var file = File.Create(path))
			{
				bitmap.Erase(SkiaSharp.SKColors.OrangeRed);
				bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
			}
			// The variable is set for the whole process, so later tests in the same process see
			// the same path.
			Environment.SetEnvironmentVariable("ACCAPP_PHOTO_FILE", path);
		}

		/// <summary>コンソールへ出たトースト。</summary>
		protected static string Toasts(Action action)
		{
			var original = Console.Out;
			var writer = new StringWriter();
			// Console.Out is replaced only while action runs and is restored in finally, even if
			// action throws. Toasts written after action returns are not captured.
			Console.SetOut(writer);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(original);
			}
			return writer.ToString();
		}
	}
}
