/*
 * Drives the business-trip expense screens end to end through view-model commands and properties,
 * the way a user would on screen. Each test opens the main list, then creates, applies, cancels or
 * deletes advance-payment and trip-settlement entries. It waits with Until for loading and
 * navigation that run in the background, then checks list rows, recorded alerts and server rows
 * read with Server. Shown returns the view model of whatever page is on top, so every navigating
 * step is followed by a Shown or Until before the next command. The PDF test decodes the generated
 * file itself with PdfText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AccLib;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.A020Tests
{
	/// <summary>
	/// 出張旅費精算 (A020) を、画面と同じく ViewModel のコマンドとプロパティで操作する。
	/// </summary>
	public class A020Tests : A020App
	{
		/// <summary>一覧から仮払金申請の詳細を開く。</summary>
		static A020KaribaraikinDetailViewModel Detail(A020MainListViewModel main)
		{
			// Waits for exactly one row because the list fills in the background; index 0 below
			// would throw on an empty list.
			Until(() => main.KaribaraikinItems.Count == 1);
			// Selecting the row navigates to the detail page, and Shown then polls until that
			// page's view model is on top.
			main.SelectedItem = main.KaribaraikinItems[0];
			return Shown<A020KaribaraikinDetailViewModel>();
		}

		/// <summary>
		/// Joins business, formatted total and display state with colons, e.g. "大阪出張:50,000円:未申請",
		/// so one string compare checks all three.
		/// </summary>
		static string Row(A020MainListCellViewModel item) => $"{item.Business}:{item.TotalMoney}:{item.DisplayState}";

		[Fact]
		public void 保存した仮払金を申請すると仕訳ができ取り消して削除できる()
		{
			var main = Open();
			var input = NewAdvance(main, "大阪出張", "50000");
			input.BusinessTo = "大阪支店";
			// Saves without applying, so the list shows the entry as not yet applied.
			input.SaveCommand.Execute(null);
			var detail = Detail(main);
			Assert.Equal("大阪出張:50,000円:未申請", Row(main.KaribaraikinItems[0]));

			// On an entry that is not yet applied, EditCommand reopens the input page, and apply
			// is run from there.
			detail.EditCommand.Execute(null);
			Shown<A020KaribaraikinInputViewModel>().ExecuteApplyCommand.Execute(null);
			// Applying posts the journal to the server in the background; waiting on State keeps
			// the SQL below from running before the rows exist.
			Until(() => detail.State == ExpenseReportState.Applying);
			// Two journal lines of 50,000 ordered by DrCrMode; account 34 is the seeded cash
			// account, on the DrCrMode 1 side.
			Assert.Equal("70:0:50000 34:1:50000", this.Server("SELECT string_agg(KmkId || ':' || DrCrMode || ':' || Money, ' ' ORDER BY DrCrMode) FROM JournalData"));
			// 摘要の実施日は MM/dd (申請した今日)
			var today = DateTime.Now.ToString("MM'/'dd");
			Assert.Contains($"、実施日 {today}～{today}、", (string)this.Server("SELECT Summary FROM JournalRem"));
			// The format item {6,5} right-aligns 6 in five characters, giving "    6".
			Assert.Equal($"伝票番号 {6,5}", detail.DenpyoNo);
			Until(() => main.KaribaraikinItems.Count == 1 && Row(main.KaribaraikinItems[0]) == "大阪出張:50,000円:申請中");

			// On an applied entry the same command asks to cancel the application, and the default
			// Choose answers with the first choice, which the wait on NotApply below relies on.
			detail.EditCommand.Execute(null);
			Until(() => detail.State == ExpenseReportState.NotApply);
			Assert.Contains("申請を取り消しますか？", this.Alerts);
			// After cancelling, the server keeps journal header number 6 with a changed State
			// rather than deleting it.
			Assert.Equal("6:2", this.Server("SELECT string_agg(Number || ':' || State, ' ' ORDER BY Id) FROM JournalHeader"));

			detail.DeleteCommand.Execute(null);
			Until(() => main.KaribaraikinItems.Count == 0);
			// Alerts keeps every message in order, so comparing the whole sequence shows that
			// delete asked exactly one more question.
			Assert.Equal(new[] { "申請を取り消しますか？", "削除しますか？" }, this.Alerts);
		}

		[Fact]
		public void 承認された仮払金は一覧で承認済みになり削除しても仕訳は残る()
		{
			var main = Open();
			NewAdvance(main, "名古屋出張", "30000").ExecuteApplyCommand.Execute(null);
			Until(() => main.KaribaraikinItems.Count == 1 && main.KaribaraikinItems[0].DisplayState == "申請中");
			// Sets the approval columns straight on the server, naming area user 2 as approver;
			// the device sees this only after reloading.
			this.Server("UPDATE JournalHeader SET ApprovalRank = 1, ApprovalAreaUserId1 = 2");

			// Init reloads the list; waiting for IsBusy to clear keeps Detail from looking at the
			// list before the reload ends.
			main.Init();
			Until(() => !main.IsBusy);
			var detail = Detail(main);
			Assert.Equal("名古屋出張:30,000円:承認済み", Row(main.KaribaraikinItems[0]));

			detail.DeleteCommand.Execute(null);
			Until(() => main.KaribaraikinItems.Count == 0);
			// Deleting an approved entry warns that the server journal stays, and the count below
			// confirms the header is still there.
			Assert.Contains("承認済みのためサーバーの仕訳は変更されません。\nよろしいですか？", this.Alerts);
			Assert.Equal(1L, this.Server("SELECT COUNT(*) FROM JournalHeader"));
		}

		[Fact]
		public void 出張旅費精算は交通費を仮払金から差し引いて保存される()
		{
			var main = Open();
			NewAdvance(main, "大阪出張", "50000").ExecuteApplyCommand.Execute(null);
			Until(() => main.KaribaraikinItems.Count == 1 && main.KaribaraikinItems[0].DisplayState == "申請中");

			// Switches the tab so NewCommand opens a trip settlement instead of an advance.
			main.ShowShutchoRyohiTabCommand.Execute(null);
			main.NewCommand.Execute(null);
			var trip = Shown<A020ShutchoRyohiInputViewModel>();
			trip.Business = "大阪出張";
			trip.ShowKaribaraikinRefCommand.Execute(null);
			var refs = Shown<A020RefKaribaraikinViewModel>();
			// The picker lists two items, one with entity Id 0; the saved advance is the one with
			// a nonzero Id, and selecting it returns to the trip page.
			Until(() => refs.Items.Count == 2);
			refs.SelectedItem = refs.Items.Single(i => i.Entity.Id != 0);
			Until(() => Shown<object>() == trip);

			trip.AddMeisaiCommand.Execute(null);
			var kotsuhi = Shown<A020KotsuhiViewModel>();
			kotsuhi.PlaceFrom = "東京";
			kotsuhi.PlaceTo = "新大阪";
			// Opens the calculator, where Calculate types the digits and confirms, returning to
			// the transport page.
			kotsuhi.ShowInputMoneyCommand.Execute(null);
			Calculate("14000");
			Until(() => Shown<object>() == kotsuhi);
			kotsuhi.FinishCommand.Execute(null);
			Until(() => Shown<object>() == trip);

			// The trip total is the advance minus transport: 50,000 - 14,000 = 36,000.
			Assert.Equal("50,000円 14,000円 36,000円", $"{trip.KaribaraikinMoney} {trip.RyohiTotalMoney} {trip.TotalMoney}");
			trip.SaveCommand.Execute(null);
			Until(() => main.ShutchoRyohiItems.Count == 1);
			Assert.Equal("大阪出張:36,000円:未申請", Row(main.ShutchoRyohiItems[0]));
			// The saved transport body keeps its places in the indexer and the plain unformatted
			// amount in Value.
			var body = main.ShutchoRyohiItems[0].Entity.BodyList.Single(b => b.BodyType == "TransportationCost");
			Assert.Equal("東京→新大阪:14000", $"{body["PlaceFrom"]}→{body["PlaceTo"]}:{body.Value}");
		}

		[Fact]
		public void 交通費科目の参照は販売費および一般管理費の科目を並べ現金を並べない()
		{
			Open().SettingCommand.Execute(null);
			var setting = Shown<A020SettingViewModel>();
			Assert.Equal("旅費交通費", setting.TransportationCostKmkName);
			// The argument picks which expense type's account picker opens.
			setting.ShowRyohiMeisaiKmkRefCommand.Execute("TransportationCost");
			var picker = Shown<A020RefKmkRyohiMeisaiViewModel>();
			Until(() => picker.Items.Count > 0);
			// Only the travel account is offered; the seeded cash account is left out.
			Assert.Equal(new[] { "旅費交通費" }, picker.Items.Select(i => i.Entity.Name));
		}

		[Fact]
		public void 仮払発生日は会計期間の中に収められる()
		{
			Open().NewCommand.Execute(null);
			var input = Shown<A020KaribaraikinInputViewModel>();
			// Takes the first DatePicker in the ScrollContent layout.
			var picker = ((Page)input.View).FindByName<StackLayout>("ScrollContent").Children.OfType<DatePicker>().First();
			Assert.Equal("2024/04/01-2025/03/31", $"{picker.MinimumDate:yyyy/MM/dd}-{picker.MaximumDate:yyyy/MM/dd}");
			// The DatePicker coerces a date past MaximumDate to the maximum, and the binding
			// passes that clamped value on to ReportDate.
			picker.Date = new DateTime(2030, 1, 1);
			Assert.Equal(new DateTime(2025, 3, 31), input.ReportDate);
		}

		[Theory]
		[InlineData("", "50000", "用件を入力してください。")]
		[InlineData("京都出張", "0", "仮払金額を入力してください。")]
		public void 必須の欄が空の仮払金は保存されない(string business, string money, string message)
		{
			var main = Open();
			var input = NewAdvance(main, business, money);
			// The message must be among the toast entries captured while saving.
			Assert.Contains("[Toast] " + message, Toasts(() => input.SaveCommand.Execute(null)));
			// A failed save leaves the input page on top.
			Assert.Same(input, Shown<object>());
			// Init reloads from storage, so an empty list shows nothing was stored.
			main.Init();
			Assert.Empty(main.KaribaraikinItems);
		}

		[Fact]
		public void 領収書の写真を撮って添付し削除できる()
		{
			Photo();
			var main = Open();
			var input = NewAdvance(main, "大阪出張", "50000");
			var thumbnails = ((Page)input.View).FindByName<A020ThumbnailLayout>("ThumbnailLayout");
			input.CameraCommand.Execute(null);
			// The capture finishes in the background; one thumbnail child means the image was
			// added.
			Until(() => thumbnails.Children.Count == 1);
			var image = input.Entity.ImageList.Single();
			// Both the full image and its thumbnail must be written to disk.
			Assert.True(File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName)));
			Assert.True(File.Exists(A020PhotoTools.GetThumbnailFullPath(A020PhotoTools.GetThumbnailName(image.ImageName))));

			((ThumbnailImage)thumbnails.Children[0]).Tapped();
			// Tapping the thumbnail opens the photo page; its delete removes the image entry and
			// the file.
			Shown<A020PhotoViewModel>().DeleteCommand.Execute(null);
			Until(() => thumbnails.Children.Count == 0);
			Assert.Empty(input.Entity.ImageList);
			Assert.False(File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName)));
		}

		[Fact]
		public void 申請が拒否された新しい仮払金をキャンセルで閉じても保存した写真は残る()
		{
			Photo();
			var main = Open();
			var input = NewAdvance(main, "大阪出張", "50000");
			input.CameraCommand.Execute(null);
			// Waits for the image entry and for CancelCommand to become executable before the
			// permission change.
			Until(() => input.Entity.ImageList.Count == 1 && input.CancelCommand.CanExecute(null));
			var image = input.Entity.ImageList.Single();
			// Lowers every permission row to view, so the apply request fails with the permission
			// alert awaited below.
			this.Server("UPDATE Common_App_ProgramLevelPerm SET Level = 'view'");

			input.ExecuteApplyCommand.Execute(null);
			Until(() => this.Alerts.Contains("出張旅費精算(スマートデバイスオプション) の実行権限がありません。申請できません。") && input.CancelCommand.CanExecute(null));
			input.CancelCommand.Execute(null);
			Until(() => Shown<object>() == main);
			// The photo stored for the new entry survives the cancel.
			Assert.True(File.Exists(A020PhotoTools.GetImageFullPath(image.ImageName)));
		}

		[Fact]
		public void 仮払金申請書のPDFに申請の内容が書かれてメールに添付される()
		{
			var main = Open();
			var input = NewAdvance(main, "大阪出張", "50000");
			input.BusinessTo = "大阪支店";
			input.SaveCommand.Execute(null);
			var detail = Detail(main);
			// Picks the PDF-mail option from the action sheet and the first choice for any other
			// prompt.
			this.Choose = choices => choices.Contains("申請書PDFをメール送信") ? "申請書PDFをメール送信" : choices[0];
			// Cleared so that Single below sees only the intent started by EtcCommand.
			Android.Content.Intent.Started.Clear();

			detail.EtcCommand.Execute(null);
			var mail = Android.Content.Intent.Started.Single();
			Assert.Equal("仮払金申請書", mail.Extras.Get(Android.Content.Intent.ExtraSubject));
			// The amount is drawn with a space before the yen sign, hence "50,000 円".
			var text = PdfText(A020PdfTools.PdfFullPathKaribaraikin);
			Assert.Contains("仮払金申請書", text);
			Assert.Contains("大阪出張", text);
			Assert.Contains("大阪支店", text);
			Assert.Contains("50,000 円", text);
		}

		/// <summary>
		/// PDF のページに描かれた文字列 (1 行に 1 つ)。ストリームを展開し、Tj で描くグリフ番号を
		/// フォントの ToUnicode (bfrange) で文字に戻す。
		/// </summary>
		static string PdfText(string path)
		{
			// Latin1 maps each byte to one char and back, so binary stream data survives the trip
			// through strings and regex; Singleline lets "." span newlines and the lazy ".*?"
			// stops at the first endstream.
			var streams = Regex.Matches(File.ReadAllText(path, Encoding.Latin1), @"stream\r?\n(.*?)endstream", RegexOptions.Singleline).Select(m =>
			{
				try
				{
					// Tries to inflate each stream as zlib data.
					using (var zlib = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(m.Groups[1].Value)), CompressionMode.Decompress))
					using (var reader = new StreamReader(zlib, Encoding.Latin1))
					{
						return reader.ReadToEnd();
					}
				}
				catch (InvalidDataException)
				{
					// A stream that is not zlib data is kept as it stands.
					return m.Groups[1].Value;
				}
			}).ToList();
			// Maps glyph id to character, filled from every bfrange triple in any stream; a later
			// range overwrites an earlier one for the same id.
			var glyphs = new Dictionary<int, char>();
			foreach (Match range in streams.SelectMany(s => Regex.Matches(s, "<(\\w{4})><(\\w{4})><(\\w{4})>")))
			{
				int first = Hex(range.Groups[1].Value), last = Hex(range.Groups[2].Value), unicode = Hex(range.Groups[3].Value);
				// Each glyph from first to last maps to the start code plus its offset, e.g. the
				// triple 0010, 0012, 0041 gives 0x10 to 'A', 0x11 to 'B', 0x12 to 'C'.
				for (var glyph = first; glyph <= last; glyph++)
				{
					glyphs[glyph] = (char)(unicode + glyph - first);
				}
			}
			// Each hex string followed by Tj becomes one output line.
			return string.Join("\n", streams.SelectMany(s => Regex.Matches(s, @"<([0-9A-F\s]+)>\s*Tj")).Select(shown =>
			{
				var hex = Regex.Replace(shown.Groups[1].Value, @"\s", "");
				// After removing whitespace the hex is read in groups of four digits, so a shorter
				// trailing group is dropped; a glyph missing from the map throws
				// KeyNotFoundException.
				return new string(Enumerable.Range(0, hex.Length / 4).Select(i => glyphs[Hex(hex.Substring(i * 4, 4))]).ToArray());
			}));
		}

		/// <summary>
		/// Parses base-16 text in either letter case.
		/// </summary>
		static int Hex(string hex) => Convert.ToInt32(hex, 16);
	}
}
