/*
 * Builds an A4 expense-report PDF in the app's cache directory, then opens an Android send-mail
 * screen with that PDF attached. SendEmail is the only public entry that does work. It creates a
 * fresh PdfFixedDocument, chooses a drawing routine from the report's type key, and then composes
 * the mail. Both drawing routines write to a per-type path held in a lazily filled static field,
 * and the mail step reads the file back through the same property, so drawing must finish before
 * the mail is built. Only the two known type keys produce a PDF.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AccLib;
using AndroidX.Core.Content;
using PCA.CloudLib;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;
using Intent = Android.Content.Intent;
using File = Java.IO.File;
using DateTime = System.DateTime;

namespace AccApp
{
    /// <summary>
    /// Every member is static, so no instance state exists. The page-size fields are public and
    /// writable, so changing them changes every later page and the inner rectangle computed in
    /// SendEmail.
    /// </summary>
    public class A020PdfTools
    {
        /// <summary>
        /// The constructor does nothing; all work goes through the static members.
        /// </summary>
        public A020PdfTools()
        {

        }

        /// <summary>A4サイズると横方向のポイント数</summary>
        public static int PaperA4Width = 595;

        // A4 portrait
        /// <summary>A4サイズると縦方向のポイント数</summary>
        public static int PaperA4Height = 842;

        /// <summary>Cache の PDF で行うため、１つのパス</summary>
        private static string _PdfFullPathKaribaraikin;
        /// <summary>Cache の PDF で行うため、１つのパス</summary>
        private static string _PdfFullPathShutchoRyohi;

        /// <summary>PDFファイルの名前と拡張子を含むフルパス　仮払い</summary>
        public static string PdfFullPathKaribaraikin
        {
            // The first read fixes the path for as long as the static field lives.
            // Platform.CurrentActivity must be non-null at that first read, because its CacheDir
            // supplies the folder.
            get
            {
                // An empty field means the path has not been built yet. Later reads skip the
                // lookup and return the stored string, even if the current activity has changed.
                if (string.IsNullOrEmpty(_PdfFullPathKaribaraikin))
                {
                    // The document title doubles as the file name, so the advance form is stored
                    // as its Japanese title plus ".pdf" directly under the cache directory.
                    string Title = A020PdfTools.GetPdfTitle("SuspensePayments");
                    // Java's File(parent, child) joins the cache folder and the file name with the
                    // platform separator. Path returns that joined string; no file is created at
                    // this point.
                    _PdfFullPathKaribaraikin = new File(Platform.CurrentActivity.CacheDir,
                                                        Title + ".pdf").Path;
                }

                // CreateKaribariPdf writes to this path and CreateEmail attaches from it, so both
                // always agree on one file. Each new advance PDF overwrites the previous one.
                return _PdfFullPathKaribaraikin;
            }
        }

        /// <summary>PDFファイルの名前と拡張子を含むフルパス　出張旅費</summary>
        public static string PdfFullPathShutchoRyohi
        {
            // This getter follows the same lazy pattern as the advance-form path, but keys the
            // title and file name on the travel-expense type.
            get
            {
                if (string.IsNullOrEmpty(_PdfFullPathShutchoRyohi))
                {
                    // PDFファイルの作成前に、フルパスを生成しなければならない
                    string Title = A020PdfTools.GetPdfTitle("TravelingExpenses");
                    // The travel form gets its own cache file, so generating one report type never
                    // overwrites the other.
                    _PdfFullPathShutchoRyohi = new File(Platform.CurrentActivity.CacheDir,
                                                        Title + ".pdf").Path;
                }

                // CreateShutchoRyohiPdf and CreateEmail both read this property for the travel
                // report, which keeps the written file and the attachment identical.
                return _PdfFullPathShutchoRyohi;
            }
        }

        /// <summary>各申請書の名称</summary>
        /// <param name="expenseReportType"> 申請書の区分</param>
        /// <returns></returns>
        public static string GetPdfTitle(string expenseReportType)
        {
            // Any key other than the two handled below, including null, falls through the switch
            // and returns an empty string. That empty string then becomes an empty PDF title and
            // an empty mail subject.
            string ret = string.Empty;
            // The same two string keys are matched in SendEmail, CreateEmail and both path
            // getters. A new report type has to be added to each of these switches to get a title,
            // a drawing routine and an attachment.
            switch (expenseReportType)
            {
                case "SuspensePayments":   // 仮払金申請
                    ret = "仮払金申請書";
                    break;
                case "TravelingExpenses":    // 出張旅費申請
                    ret = "出張旅費精算書";
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Draws the PDF for the report, saves it, and then launches the mail screen. page must be
        /// non-null. entity is dereferenced without a check, so a null entity throws
        /// NullReferenceException. refEntity and comp are used only by the travel form, and a null
        /// areaUser just leaves the name blank.
        /// </summary>
        public static void SendEmail(ExpenseReportHeader entity,
                                     ExpenseReportHeader refEntity,
                                     AreaUser areaUser,
                                     Comp comp,
                                     Page page)
        {
            // This check runs before any document or file is created, so a missing page never
            // leaves a half-written PDF behind.
            if (page is null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // Document
            PdfFixedDocument document = new PdfFixedDocument();

            // Document Information
            PdfDocumentInformation info = new PdfDocumentInformation();
            // The metadata title matches the heading drawn on the page. An unknown type gives an
            // empty title here.
            info.Title = GetPdfTitle(entity.ExpenseReportType);
            document.DocumentInformation = info;

            // Rect
            // 各々をX・Y座標の位置と、高さ・幅を指定して、入力項目のあるエリアを指定する。
            PdfVisualRectangle innerRect = new PdfVisualRectangle(28, 36, PaperA4Width - 56, PaperA4Height - 36);


            // The inner rectangle built just above has left 28, top 36, width 539 (595 - 56) and
            // height 806 (842 - 36). Both drawing routines lay everything out from it, so its
            // right edge is at x = 567.
            switch (entity.ExpenseReportType)
            {
                // The advance form needs no reference report and no company settings, so only the
                // entity, the user and the layout box are passed.
                case "SuspensePayments":   // 仮払金申請
                    CreateKaribariPdf(entity, document, areaUser, innerRect);
                    break;
                // The travel form also receives refEntity, which supplies the advance amount and
                // its number, and comp, which controls whether that number is printed.
                case "TravelingExpenses":    // 出張旅費申請
                    // An unrecognised type matches neither case. No page is drawn and no file is
                    // written, but the mail step below still runs.
                    CreateShutchoRyohiPdf(entity, refEntity, document, areaUser, comp, innerRect);
                    break;
            }

            // The mail is composed only after the drawing call returns. A drawing exception
            // therefore propagates out of SendEmail before any mail screen opens.
            CreateEmail(entity, areaUser, page);
        }

        /// <summary>
        /// Builds the subject and body text and attaches the cached PDF if it exists. It then
        /// starts the system send activity from the current activity.
        /// </summary>
        private static void CreateEmail(ExpenseReportHeader entity, AreaUser areaUser, Page page)
        {
            // null の場合、名前部分が空白になる
            string name = (areaUser is null) ? string.Empty : areaUser.NameCache;

            // The title serves as both the mail subject and the first content line of the body.
            string expenseReportName = A020PdfTools.GetPdfTitle(entity.ExpenseReportType);

            // string.Format prints a null argument as empty, so missing business fields leave
            // blank lines rather than throwing. The "(ddd)" part is the abbreviated weekday of the
            // current culture, and "/" is replaced by the culture's date separator.
            string body = string.Format(
                   "\r\n" +
                   "----------------------------------------------------------\r\n" +
                   "Contoso Online スマートデバイスオプション から送信\r\n" +
                   "\r\n" +
                   "{0}\r\n" +
                   "\r\n" +
                   "(送信元) {1}\r\n" +
                   "(用件)   {2}\r\n" +
                   "(用務地) {3}\r\n" +
                   "(申請日) {4}\r\n" +
                   "(実施日) {5} ～ {6}\r\n" +
                   "\r\n" +
                   "----------------------------------------------------------",
                    expenseReportName,
                    name,
                    entity.Business,
                    entity.BusinessTo,
                    entity.DateText,
                    entity.FromDate.ToString("yyyy/MM/dd (ddd)"),
                    entity.EndDate.ToString("yyyy/MM/dd (ddd)")
                    );

            // The path is chosen with the same keys used to draw the PDF, so it points at the file
            // just written. For an unknown type it stays empty, and only the Exists check below
            // decides whether anything is attached.
            string fullwidthPath = string.Empty;
            switch (entity.ExpenseReportType)
            {
                case "SuspensePayments":   // 仮払金申請
                    fullwidthPath = PdfFullPathKaribaraikin;
                    break;
                case "TravelingExpenses":    // 出張旅費申請
                    fullwidthPath = PdfFullPathShutchoRyohi;
                    break;
            }

            // The try covers building and launching the intent. Only ActivityNotFoundException is
            // caught: when no app can handle the send, the method returns silently, and any other
            // exception propagates to the caller.
            try
            {
                // ActionSend with the message/rfc822 type asks Android for apps that can send
                // mail.
                Intent mail = new Intent(Intent.ActionSend);
                mail.SetType("message/rfc822");

                // The To, Cc and Bcc extras are set to empty strings, so the user picks recipients
                // in the mail app.
                mail.PutExtra(Intent.ExtraEmail, string.Empty);
                mail.PutExtra(Intent.ExtraCc, string.Empty);
                mail.PutExtra(Intent.ExtraBcc, string.Empty);
                // The subject is the form title, for example the Japanese travel-settlement title
                // for the travel type.
                mail.PutExtra(Intent.ExtraSubject, expenseReportName);
                // The plain-text body holds the summary block built above, including the start and
                // end dates of the trip or task.
                mail.PutExtra(Intent.ExtraText, body);

                // 添付ファイル
                File shareFile = new File(fullwidthPath);
                // The attachment is added only when the file exists, so an unknown type, or a PDF
                // that was never written, yields a mail without an attachment.
                if (shareFile.Exists())
                {
                    // SetReadable(true, false) grants read access to all users, not just the
                    // owner. The content URI that follows comes from a FileProvider whose
                    // authority must match a provider declared in the app's manifest.
                    shareFile.SetReadable(true, false);

                    // Android Nougat以上の場合 content://で指定しないと、ファイルにアクセスできない
                    Android.Net.Uri u = FileProvider.GetUriForFile(Platform.CurrentActivity,
                                                        "jp.pca.accapp.fileprovider",
                                                        shareFile);

                    // mail に u を渡しているので、ここで Dispose してはならない
                    mail.PutExtra(Intent.ExtraStream, u);
                }

                // The mail app is started with request code 1, so any result is delivered to the
                // current activity under that code.
                Platform.CurrentActivity
                        .StartActivityForResult(mail, 1);
            }
            // メールアプリがおいれていないなどで、起動に失敗した場合発生する
            // 一応
            catch (Android.Content.ActivityNotFoundException)
            {
            }
        }

        /// <summary>A4 PDF　仮払金申請書を作成</summary>
        /// <param name="entity"></param>
        /// <param name="areaUser"></param>
        private static void CreateKaribariPdf(ExpenseReportHeader entity,
                                              PdfFixedDocument document,
                                              AreaUser areaUser,
                                              PdfVisualRectangle innerRect)
        {
            // The heading text comes from the entity's own type key, so calling this routine with
            // a travel entity would print the travel title on the advance layout.
            string title = A020PdfTools.GetPdfTitle(entity.ExpenseReportType);

            // FileMode.Create truncates any existing file before drawing starts. If drawing
            // throws, the file stays truncated, the exception propagates, and the using block
            // still closes the stream.
            using (FileStream fs = new FileStream(PdfFullPathKaribaraikin,
                                                                  FileMode.Create,
                                                                  FileAccess.ReadWrite))
            {
                // Create Page 1
                PdfPage page_1 = document.Pages.Add();
                // The page is given the A4 point size explicitly, matching the 595 x 842 constants
                // used for the layout box.
                page_1.Width = PaperA4Width;
                page_1.Height = PaperA4Height;

                // Text Brush, Pen
                PdfBrush brush = new PdfBrush(PdfRgbColor.Black);

                // タイトル
                PdfStandardFont jtFont = new PdfStandardFont(PdfStandardFontFace.MSPGothic, 15);
                // The 15-point title is measured first so it can be centered and given a box
                // exactly its own size.
                PdfSize textSize = PdfTextEngine.MeasureString(title, jtFont);
                // x is half of the width left over beside the title, counted from the page edge.
                // For a title 120 points wide that gives (539 - 120) / 2 = 209.5. y is 46, that is
                // 36 + 10.
                PdfVisualRectangle titleRect =
                    new PdfVisualRectangle((innerRect.Width - textSize.Width) / 2,
                                           innerRect.Top + 10,
                                           textSize.Width,
                                           textSize.Height);
                // A single graphics object draws the whole advance form, which always fits on one
                // page.
                PdfGraphics graphics_1 = page_1.Graphics;
                graphics_1.DrawString(title, jtFont, brush, titleRect);

                // 各エリア
                PdfStandardFont smallFont = new PdfStandardFont(PdfStandardFontFace.MSPGothic, 9);

                // The height of one "W" in the 9-point font is the line height every row below
                // derives from. If it measures 10, each table row is 18 points tall.
                double textHeight = PdfTextEngine.MeasureString("W", smallFont).Height;

                // The application date shows first, using the same culture-dependent weekday
                // format as the other dates.
                string kihyoubiStr = "申請日  " + entity.Date.ToString("yyyy/MM/dd (ddd)");

                // The date starts 3 points inside the left edge at x = 31, 15 points below the
                // title, and gets half the inner width.
                PdfVisualRectangle kihyobiRect =
                    new PdfVisualRectangle(innerRect.Left + 3,
                                           titleRect.Top + titleRect.Height + 15,
                                           innerRect.Width / 2,
                                           textHeight);
                graphics_1.DrawString(kihyoubiStr, smallFont, brush, kihyobiRect);

                // The affiliation label starts at x = 269.5 (539 / 2) on the same line as the
                // date. Only the label text is drawn.
                PdfVisualRectangle shozokuRect =
                    new PdfVisualRectangle(innerRect.Width / 2,
                                           titleRect.Top + titleRect.Height + 15,
                                           innerRect.Width / 2,
                                           textHeight);
                graphics_1.DrawString("所属", smallFont, brush, shozokuRect);

                // The name line sits 5 points below the affiliation line, in the same right-hand
                // half.
                PdfVisualRectangle nameRect =
                    new PdfVisualRectangle(innerRect.Width / 2,
                                           shozokuRect.Top + shozokuRect.Height + 5,
                                           innerRect.Width / 2,
                                           textHeight);
                // A null user prints just the "氏名" label followed by spaces.
                string name = (areaUser is null) ? string.Empty : areaUser.NameCache;
                graphics_1.DrawString("氏名    " + name, smallFont, brush, nameRect);

                // 内枠テーブルの線
                PdfPen pen = new PdfPen(PdfRgbColor.Black, 1);

                // use_w_half is 269.5 and x_point is 28 + 269.5 = 297.5. The approval box below is
                // placed and sized from these two values.
                double use_w_half = innerRect.Width / 2;
                // x_point marks the horizontal middle of the inner area, 297.5 points from the
                // page edge.
                double x_point = innerRect.Left + innerRect.Width / 2;

                // 左の見出し・割り振りの列の幅
                int cellW = 90;
                // 行の高さ
                double cellH = textHeight + 8;
                // cellHCorrect is the vertical gap, 3 points less than a row, left between the
                // memo box and the approval box.
                double cellHCorrect = cellH - 3;

                // 内枠テーブル　（4行×2マス）作成
                PdfVisualRectangle contentsRect =
                    new PdfVisualRectangle(innerRect.Left,
                                           nameRect.Top + nameRect.Height + 5,
                                           innerRect.Width,
                                           cellH * 4);

                // A single path holds the outer frame, one divider at x = 118 (28 + 90), and row
                // lines at 1, 2 and 3 row heights. That forms four rows of label and value cells,
                // 72 points tall when a row is 18.
                PdfPath path = new PdfPath();
                path.AddRectangle(contentsRect.Left,
                                  contentsRect.Top,
                                  contentsRect.Width,
                                  contentsRect.Height);

                // verticalline_1_0 用途・縦線
                path.StartSubpath(contentsRect.Left + cellW,
                                    contentsRect.Top);
                path.AddLineTo(contentsRect.Left + cellW,
                                contentsRect.Top + cellH * 4);
                // Each line is a separate subpath, so the stroke does not join the end of one line
                // to the start of the next.
                path.CloseSubpath();

                // 横線（4行）
                path.StartSubpath(contentsRect.Left,
                                    contentsRect.Top + cellH);
                path.AddLineTo(contentsRect.Left + contentsRect.Width,
                                contentsRect.Top + cellH);
                path.CloseSubpath();

                path.StartSubpath(contentsRect.Left,
                                    contentsRect.Top + cellH * 2);
                path.AddLineTo(contentsRect.Left + contentsRect.Width,
                                contentsRect.Top + cellH * 2);
                path.CloseSubpath();

                path.StartSubpath(contentsRect.Left,
                                    contentsRect.Top + cellH * 3);
                path.AddLineTo(contentsRect.Left + contentsRect.Width,
                                contentsRect.Top + cellH * 3);
                path.CloseSubpath();

                // One 1-point black stroke draws all the table lines at once.
                graphics_1.DrawPath(pen, path);

                // (メモ) 左列のタイトルを入力
                PdfStringAppearanceOptions lAppearancefont = new PdfStringAppearanceOptions
                {
                    Font = smallFont,
                    Brush = brush
                };

                // 中央揃え
                PdfStringLayoutOptions lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // 左列の上から4行 - 用件
                graphics_1.DrawString("用件", lAppearancefont, lAppearanceL);

                // 左列の上から4行 - 左揃えにして、2行目以降でも10だけ空ける
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // Value cells start at x = 128 (28 + 10 + 90) and are 444 points wide (539 - 90 -
                // 5). They are centered vertically in a row of cellH height.
                graphics_1.DrawString(entity.Business, lAppearancefont, lAppearanceL);

                // 左列の上から4行 - 用務地
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top + cellH,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The second row's label cell starts one row height down and reuses the 90-point
                // label column.
                graphics_1.DrawString("用務地", lAppearancefont, lAppearanceL);
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top + cellH,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The destination is drawn in the second row, left-aligned like the business text
                // above it.
                graphics_1.DrawString(entity.BusinessTo, lAppearancefont, lAppearanceL);

                // 左列の上から4行 - 実施日
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top + cellH * 2,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                
                // The third row holds the period label.
                graphics_1.DrawString("実施日", lAppearancefont, lAppearanceL);
                
                // Options are rebuilt for each cell rather than adjusted, so every cell states its
                // own position and size.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top + cellH * 2,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // Both ends of the period use the culture's abbreviated weekday and are joined
                // with a full-width tilde.
                string fromDate = entity.FromDate.ToString("yyyy/MM/dd (ddd)");
                string endDate = entity.EndDate.ToString("yyyy/MM/dd (ddd)");
                graphics_1.DrawString(fromDate + " ～ " + endDate, lAppearancefont, lAppearanceL);

                // 左列の上から4行 - 仮払金額
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top + cellH * 3,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The fourth row holds the advance-amount label.
                graphics_1.DrawString("仮払金額", lAppearancefont, lAppearanceL);

                // The value cell of the fourth row matches the earlier value cells except for its
                // y position, which is three rows down.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top + cellH * 3,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // "#,##0" adds thousands separators and shows no decimals, so 150000 prints as
                // "150,000 円". Any fractional part would be rounded by the format.
                graphics_1.DrawString(entity.TotalMoney.ToString("#,##0") + " 円", lAppearancefont, lAppearanceL);


                // (メモ)
                // 行の高さ
                cellH = textHeight + 8;
                // These lines recompute the same values as before, so the memo row has the same
                // height as the table rows.
                cellHCorrect = cellH - 3;

                // The memo box starts one full row below the table, leaving an empty band of cellH
                // between them.
                PdfVisualRectangle memoRect =
                    new PdfVisualRectangle(innerRect.Left,
                                           contentsRect.Top + contentsRect.Height + cellH,
                                           innerRect.Width,
                                           cellH);

                // A new path is started so the table lines already drawn are not stroked a second
                // time.
                path = new PdfPath();
                path.AddRectangle(memoRect.Left,
                                  memoRect.Top,
                                  memoRect.Width,
                                  memoRect.Height);

                // verticalline_1_0 用途・縦線
                path.StartSubpath(memoRect.Left + cellW,
                                    memoRect.Top);
                path.AddLineTo(memoRect.Left + cellW,
                                memoRect.Top + cellH);
                path.CloseSubpath();

                // The memo frame and its divider at x = 118 are stroked together.
                graphics_1.DrawPath(pen, path);

                // The memo label cell starts at x = 31, 3 points right of the box edge, so the
                // centered label sits slightly right of the label column's center.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = innerRect.Left + 3,
                    Y = memoRect.Top,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                graphics_1.DrawString("メモ", lAppearancefont, lAppearanceL);

                // 左揃えにして、2行目以降でも10だけ空ける
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = memoRect.Left + 10 + cellW,
                    Y = memoRect.Top,
                    Width = memoRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // The memo is drawn in a single row of height cellH, centered vertically.
                graphics_1.DrawString(entity.Memo, lAppearancefont, lAppearanceL);

                // 承認欄
                double cellW_S = (use_w_half - 5) / 4;

                // cellW_S is (269.5 - 5) / 4 = 66.125. The box starts at 302.5, is 264.5 wide and
                // ends at 567, the inner right edge. Its height of 66.125 + cellH gives a header
                // row plus square stamp cells.
                PdfVisualRectangle approveRect =
                    new PdfVisualRectangle(x_point + 5,
                                           memoRect.Top + memoRect.Height + cellHCorrect,
                                           use_w_half - 5,
                                           cellW_S + cellH);

                // The approval path has one header line at cellH and verticals at 1, 2 and 3 times
                // 66.125, which makes four equal columns.
                path = new PdfPath();
                path.AddRectangle(approveRect.Left,
                                  approveRect.Top,
                                  approveRect.Width,
                                  approveRect.Height);

                // 横線
                path.StartSubpath(approveRect.Left,
                                    approveRect.Top + cellH);
                path.AddLineTo(approveRect.Left + approveRect.Width,
                                approveRect.Top + cellH);
                path.CloseSubpath();

                // 縦線（4分割）
                path.StartSubpath(approveRect.Left + cellW_S,
                                    approveRect.Top);
                path.AddLineTo(approveRect.Left + cellW_S,
                                approveRect.Top + approveRect.Height);
                path.CloseSubpath();

                path.StartSubpath(approveRect.Left + cellW_S * 2,
                                    approveRect.Top);
                path.AddLineTo(approveRect.Left + cellW_S * 2,
                                approveRect.Top + approveRect.Height);
                path.CloseSubpath();

                path.StartSubpath(approveRect.Left + cellW_S * 3,
                                    approveRect.Top);
                path.AddLineTo(approveRect.Left + cellW_S * 3,
                                approveRect.Top + approveRect.Height);
                path.CloseSubpath();

                // After this stroke the whole document is saved into the open stream. All pages
                // added to the document are written at that point.
                graphics_1.DrawPath(pen, path);

                // ここまで
                // PDF に保存
                document.Save(fs);

            } // using ここまで

        }

        /// <summary>A4 PDF　出張旅費精算書を作成</summary>
        /// <param name="entity"></param>
        /// <param name="refEntity"></param>
        /// <param name="areaUser"></param>
        private static void CreateShutchoRyohiPdf(ExpenseReportHeader entity,
                                                  ExpenseReportHeader refEntity,
                                                  PdfFixedDocument document,
                                                  AreaUser areaUser,
                                                  Comp comp,
                                                  PdfVisualRectangle innerRect)
        {
            // This routine follows the advance form for the title and header lines. It then adds a
            // three-row table, a three-column money summary, an itemised list that continues onto
            // extra pages after 12 items, and the memo and approval boxes.
            string title = A020PdfTools.GetPdfTitle(entity.ExpenseReportType);

            // The file is truncated and kept open while drawing. Only the document.Save at the end
            // writes the content.
            using (FileStream fs = new FileStream(PdfFullPathShutchoRyohi,
                                                FileMode.Create,
                                                FileAccess.ReadWrite))
            {
                // Create Page 1
                PdfPage page_1 = document.Pages.Add();
                // Every page of this form, including continuation pages, uses the same A4 point
                // size.
                page_1.Width = PaperA4Width;
                page_1.Height = PaperA4Height;

                // Text Brush, Pen
                PdfBrush brush = new PdfBrush(PdfRgbColor.Black);

                // タイトル
                PdfStandardFont jtFont = new PdfStandardFont(PdfStandardFontFace.MSPGothic, 15);
                // The 15-point title is measured so that it can be centered by the same formula
                // the advance form uses.
                PdfSize textSize = PdfTextEngine.MeasureString(title, jtFont);
                // The title is placed the same way as on the advance form: half the spare width
                // from the page edge, at y = 46.
                PdfVisualRectangle titleRect =
                    new PdfVisualRectangle((innerRect.Width - textSize.Width) / 2,
                                           innerRect.Top + 10,
                                           textSize.Width,
                                           textSize.Height);
                // graphics_1 starts on page 1, but the item loop below can reassign it to later
                // pages.
                PdfGraphics graphics_1 = page_1.Graphics;
                graphics_1.DrawString(title, jtFont, brush, titleRect);

                // 各エリア
                PdfStandardFont smallFont = new PdfStandardFont(PdfStandardFontFace.MSPGothic, 9);

                // Every row unit in this form derives from this one measured height, so it must be
                // computed before any table is laid out.
                double textHeight = PdfTextEngine.MeasureString("W", smallFont).Height;

                string kihyoubiStr = "申請日  " + entity.Date.ToString("yyyy/MM/dd (ddd)");

                PdfVisualRectangle kihyobiRect =
                    new PdfVisualRectangle(innerRect.Left + 3,
                                           titleRect.Top + titleRect.Height + 15,
                                           innerRect.Width / 2,
                                           textHeight);
                // The application date line starts 15 points below the title, as on the advance
                // form.
                graphics_1.DrawString(kihyoubiStr, smallFont, brush, kihyobiRect);

                PdfVisualRectangle shozokuRect =
                    new PdfVisualRectangle(innerRect.Width / 2,
                                           titleRect.Top + titleRect.Height + 15,
                                           innerRect.Width / 2,
                                           textHeight);
                // As on the advance form, only the affiliation label is drawn here.
                graphics_1.DrawString("所属", smallFont, brush, shozokuRect);

                PdfVisualRectangle nameRect =
                    new PdfVisualRectangle(innerRect.Width / 2,
                                           shozokuRect.Top + shozokuRect.Height + 5,
                                           innerRect.Width / 2,
                                           textHeight);
                // A null user leaves the name blank.
                string name = (areaUser is null) ? string.Empty : areaUser.NameCache;
                graphics_1.DrawString("氏名    " + name, smallFont, brush, nameRect);

                // 内枠テーブルの線
                PdfPen pen = new PdfPen(PdfRgbColor.Black, 1);

                // use_w_half and x_point place the approval box at the bottom, in the same spot as
                // on the advance form.
                double use_w_half = innerRect.Width / 2;
                double x_point = innerRect.Left + innerRect.Width / 2;

                // 左の見出し・割り振りの列の幅
                int cellW = 90;
                // 行の高さ
                double cellH = textHeight + 8;
                // cellHCorrect (cellH - 3) is the gap used above the money box and again below the
                // item list.
                double cellHCorrect = cellH - 3;

                // Rect - 上から3行
                PdfVisualRectangle contentsRect =
                    new PdfVisualRectangle(innerRect.Left,
                                           nameRect.Top + nameRect.Height + 5,
                                           innerRect.Width,
                                           cellH * 3);

                // This table has three rows: business, destination and period. Its frame is 3 *
                // cellH tall, with the same 90-point label column.
                PdfPath path = new PdfPath();
                path.AddRectangle(contentsRect.Left,
                                  contentsRect.Top,
                                  contentsRect.Width,
                                  contentsRect.Height);

                // verticalline_1_0 用途・縦線
                path.StartSubpath(contentsRect.Left + cellW,
                                    contentsRect.Top);
                path.AddLineTo(contentsRect.Left + cellW,
                                contentsRect.Top + cellH * 3);
                path.CloseSubpath();

                // 横線（3行）
                path.StartSubpath(contentsRect.Left,
                                    contentsRect.Top + cellH);
                path.AddLineTo(contentsRect.Left + contentsRect.Width,
                                contentsRect.Top + cellH);
                path.CloseSubpath();

                path.StartSubpath(contentsRect.Left,
                                    contentsRect.Top + cellH * 2);
                path.AddLineTo(contentsRect.Left + contentsRect.Width,
                                contentsRect.Top + cellH * 2);
                path.CloseSubpath();

                // The three-row table lines are stroked before any text is drawn over them.
                graphics_1.DrawPath(pen, path);

                // 左列のタイトルを入力
                PdfStringAppearanceOptions lAppearancefont = new PdfStringAppearanceOptions
                {
                    Font = smallFont,
                    Brush = brush
                };

                // 中央揃え
                PdfStringLayoutOptions lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // 左列の上から3行 - 用件
                graphics_1.DrawString("用件", lAppearancefont, lAppearanceL);

                // 左列の上から3行 - 左揃えにして、2行目以降でも10だけ空ける
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The business text starts 10 points right of the label divider, as on the advance
                // form.
                graphics_1.DrawString(entity.Business, lAppearancefont, lAppearanceL);

                // 左列の上から3行 - 用務地
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top + cellH,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The destination label sits in the second row.
                graphics_1.DrawString("用務地", lAppearancefont, lAppearanceL);

                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top + cellH,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The destination value is left-aligned in the second row's value cell.
                graphics_1.DrawString(entity.BusinessTo, lAppearancefont, lAppearanceL);

                // 左列の上から3行 - 実施日
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left,
                    Y = contentsRect.Top + cellH * 2,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The third row's label is the period.
                graphics_1.DrawString("実施日", lAppearancefont, lAppearanceL);

                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = contentsRect.Left + 10 + cellW,
                    Y = contentsRect.Top + cellH * 2,
                    Width = contentsRect.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                string fromDate = entity.FromDate.ToString("yyyy/MM/dd (ddd)");
                string endDate = entity.EndDate.ToString("yyyy/MM/dd (ddd)");
                // The period text is built the same way as on the advance form.
                graphics_1.DrawString(fromDate + " ～ " + endDate, lAppearancefont, lAppearanceL);


                // 3分割
                double u_h_360 = innerRect.Width / 3;

                // 金額欄
                PdfVisualRectangle approveRect =
                    new PdfVisualRectangle(innerRect.Left,
                                           contentsRect.Top + contentsRect.Height + cellHCorrect,
                                           innerRect.Width,
                                           cellH * 2);

                // u_h_360 is 539 / 3 ≈ 179.67, so the dividers fall near x = 207.67 and x =
                // 387.33. The box is two rows tall, a label row over a value row, and starts cellH
                // - 3 below the table.
                path = new PdfPath();
                path.AddRectangle(approveRect.Left,
                                  approveRect.Top,
                                  approveRect.Width,
                                  approveRect.Height);

                path.StartSubpath(approveRect.Left + u_h_360,
                                    approveRect.Top);
                path.AddLineTo(approveRect.Left + u_h_360,
                                approveRect.Top + cellH * 2);
                path.CloseSubpath();

                // This divider uses innerRect.Left, which equals approveRect.Left (both 28), so it
                // lands two thirds across the box.
                path.StartSubpath(innerRect.Left + u_h_360 * 2,
                                    approveRect.Top);
                path.AddLineTo(innerRect.Left + u_h_360 * 2,
                                approveRect.Top + cellH * 2);
                path.CloseSubpath();

                // The horizontal line splits the three label cells from the three value cells.
                path.StartSubpath(approveRect.Left,
                                    approveRect.Top + cellH);
                path.AddLineTo(approveRect.Left + approveRect.Width,
                                approveRect.Top + cellH);
                path.CloseSubpath();

                graphics_1.DrawPath(pen, path);

                // 左上 - 仮払い金額
                decimal transportationCost =
                    A020Tools.GetTotalMoney("TransportationCost", entity.BodyList);
                // Each cost type is totalled by A020Tools.GetTotalMoney over the same BodyList
                // that the item list below iterates.
                decimal incidentalCost =
                    A020Tools.GetTotalMoney("IncidentalCost", entity.BodyList);
                decimal dailyAllowance =
                    A020Tools.GetTotalMoney("DailyAllowance", entity.BodyList);
                decimal lodgingCost =
                    A020Tools.GetTotalMoney("LodgingCost", entity.BodyList);

                // Without a reference report the advance counts as 0, so the difference becomes
                // the negative of the travel total.
                decimal suspensePayments =
                    (refEntity is null) ? 0M : refEntity.TotalMoney;
                // Only these four cost types go into the travel total. Rows of other types may
                // still appear in the list, but they are not summed here.
                decimal totalRyohi =
                    transportationCost + incidentalCost + dailyAllowance + lodgingCost;
                // The difference is the advance minus expenses. An advance of 50,000 against costs
                // of 42,500 gives 7,500, while costs of 58,000 give -8,000, printed as "-8,000 円".
                decimal shukkinKabarai =
                    suspensePayments - totalRyohi;
                // The printed document number comes from the reference report and is 0 when there
                // is none.
                int suspensePaymentsId =
                    (refEntity is null) ? 0 : refEntity.Number;

                // Left top
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left,
                    Y = approveRect.Top,
                    Width = u_h_360,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // 仮払金額(伝票番号)のテキストを作成
                ExpenseReportBody body = entity.BodyList.Find(
                    delegate (ExpenseReportBody i)
                    {
                        // List.Find returns the first body of this type, or null when none exists.
                        return i.BodyType == "SuspensePaymentsId";
                    });

                // The number is added to the label only when a non-zero id body exists, a company
                // is given, and its journal number mode is not Nothing. Otherwise the plain label
                // is drawn.
                if (!(body is null)
                    && (int)body.Value != 0
                    && !(comp is null)
                    && comp.JournalNumberMode != JournalNumberMode.Nothing)
                {
                    // The id body only gates whether a number is shown. The number itself is
                    // refEntity.Number.
                    graphics_1.DrawString("仮払金額 (伝票番号 " + suspensePaymentsId + ")",
                                            lAppearancefont,
                                            lAppearanceL);
                }
                else
                {
                    graphics_1.DrawString("仮払金額",
                                            lAppearancefont,
                                            lAppearanceL);
                }

                // Value cells are 3 points narrower than their column and right-aligned, which
                // keeps the digits off the divider.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left,
                    Y = approveRect.Top + cellH,
                    Width = u_h_360 - 3,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Right,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // 仮払金額を設定
                graphics_1.DrawString(suspensePayments.ToString("#,##0 円"),
                                        lAppearancefont,
                                        lAppearanceL);

                // Center top
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left + u_h_360,
                    Y = approveRect.Top,
                    Width = u_h_360,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // The middle column shows the travel total.
                graphics_1.DrawString("旅費合計",
                                        lAppearancefont,
                                        lAppearanceL);

                // The middle value cell starts at one third of the width, right-aligned with the
                // same 3-point margin.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left + u_h_360,
                    Y = approveRect.Top + cellH,
                    Width = u_h_360 - 3,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Right,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // With "#,##0 円" a total of 42500 prints as "42,500 円", with a space before the
                // yen sign.
                graphics_1.DrawString(totalRyohi.ToString("#,##0 円"),
                                        lAppearancefont,
                                        lAppearanceL);

                // Right top
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left + u_h_360 * 2,
                    Y = approveRect.Top,
                    Width = u_h_360,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // The right column shows the difference between the advance and the expenses.
                graphics_1.DrawString("差引過不足額",
                                        lAppearancefont,
                                        lAppearanceL);

                // The right value cell starts at two thirds of the width.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = approveRect.Left + u_h_360 * 2,
                    Y = approveRect.Top + cellH,
                    Width = u_h_360 - 3,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Right,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // Negative differences are printed with a leading minus sign under the same
                // format.
                graphics_1.DrawString(shukkinKabarai.ToString("#,##0 円"),
                                        lAppearancefont,
                                        lAppearanceL);

                // 行の高さ（再定義）
                cellH = textHeight + 8;

                // The list uses a unit 1 point shorter than a row. When cellH is 18 the unit is
                // 17, and the list frame is 17 * 25 = 425 points tall.
                double cellHCorrect_02 = cellH - 1;

                // This strip for the list heading sits directly under the money box. It has no
                // frame, and its text starts 3 points in.
                PdfVisualRectangle memoRect =
                    new PdfVisualRectangle(innerRect.Left + 3,
                                           approveRect.Top + approveRect.Height,
                                           innerRect.Width,
                                           cellH);

                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = memoRect.Left,
                    Y = memoRect.Top,
                    Width = memoRect.Width,
                    Height = memoRect.Height,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // Circuit statement
                graphics_1.DrawString("旅費明細",
                                        lAppearancefont,
                                        lAppearanceL);

                // (明細) リスト 日付・種類・摘要・金額
                PdfVisualRectangle listRect =
                    new PdfVisualRectangle(innerRect.Left,
                                           memoRect.Top + memoRect.Height,
                                           innerRect.Width,
                                           cellHCorrect_02 * 25);

                // The 25 units are one header unit plus 12 item rows of two units each. With a
                // 17-point unit that is 17 + 12 * 34 = 425.
                path = new PdfPath();
                path.AddRectangle(listRect.Left,
                                  listRect.Top,
                                  listRect.Width,
                                  listRect.Height);

                // 横線（25行）
                for (int i = 0; i < 12; i++)
                {
                    // For i = 0 the general formula below would give the same y. Lines fall at c,
                    // then at c + 2c * i for i up to 11 (the last at 23c), and the frame bottom at
                    // 25c closes the twelfth row.
                    if (i == 0)
                    {
                        path.StartSubpath(innerRect.Left,
                                            listRect.Top + cellHCorrect_02);
                        path.AddLineTo(innerRect.Left + innerRect.Width,
                                        listRect.Top + cellHCorrect_02);
                        path.CloseSubpath();
                    }
                    else
                    {
                        path.StartSubpath(innerRect.Left,
                                            listRect.Top + cellHCorrect_02 + (cellHCorrect_02 * i * 2));
                        path.AddLineTo(innerRect.Left + innerRect.Width,
                                        listRect.Top + cellHCorrect_02 + (cellHCorrect_02 * i * 2));
                        path.CloseSubpath();
                    }
                }

                // 縦線 - 左側
                float l_01 = 75;
                // The column widths are 75 for date, 45 for type and 70 for amount.
                float l_02 = 45;
                float l_03 = 70;
                // The description column takes the remaining 349 points (539 - 75 - 45 - 70).
                // Columns therefore start at 28, 103, 148 and 497 and end at 567.
                double l_04 = innerRect.Width - l_01 - l_02 - l_03;

                // Vertical lines run the full list height at x = 103, 148 and 497.
                path.StartSubpath(listRect.Left + l_01,
                                    listRect.Top);
                path.AddLineTo(listRect.Left + l_01,
                                listRect.Top + listRect.Height);
                path.CloseSubpath();

                path.StartSubpath(listRect.Left + l_01 + l_02,
                                    listRect.Top);
                path.AddLineTo(listRect.Left + l_01 + l_02,
                                listRect.Top + listRect.Height);
                path.CloseSubpath();

                // The last divider comes after the description width, so the 70-point amount
                // column sits at the right end.
                path.StartSubpath(listRect.Left + l_01 + l_02 + l_04,
                                    listRect.Top);
                path.AddLineTo(listRect.Left + l_01 + l_02 + l_04,
                                listRect.Top + listRect.Height);
                path.CloseSubpath();

                // This path holds the frame, the row lines and the column lines. It is kept, and
                // each continuation page redraws it unchanged.
                graphics_1.DrawPath(pen, path);

                // 文字入力・日付
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = listRect.Left,
                    Y = listRect.Top,
                    Width = l_01,
                    Height = cellHCorrect_02,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The header labels fill the single-unit header row, centered. They are drawn on
                // the first page only.
                graphics_1.DrawString("日付",
                                        lAppearancefont,
                                        lAppearanceL);

                // 種類
                lAppearanceL.X = listRect.Left + l_01;
                // The same options object is moved and resized for each header label instead of
                // being rebuilt.
                lAppearanceL.Width = l_02;
                graphics_1.DrawString("種類",
                                        lAppearancefont,
                                        lAppearanceL);

                // 摘要
                lAppearanceL.X = listRect.Left + l_01 + l_02;
                // The description header gets the 349-point width, so it stays centered over the
                // widest column.
                lAppearanceL.Width = l_04;
                graphics_1.DrawString("摘要",
                                        lAppearancefont,
                                        lAppearanceL);

                // 金額
                lAppearanceL.X = listRect.Left + l_01 + l_02 + l_04;
                // The amount header uses the last column's 70-point width.
                lAppearanceL.Width = l_03;
                graphics_1.DrawString("金額",
                                        lAppearancefont,
                                        lAppearanceL);

                // 日付・種類・摘要・金額を格納
                int i_temp = 0;
                // Bodies are listed in BodyList order. Advance and advance-id rows are skipped,
                // and skipped rows do not use up a list row.
                foreach (ExpenseReportBody i in entity.BodyList)
                {
                    // 0:仮払い金額 1: 仮払い金額の伝票番号
                    // ひとまず0,1を明細への出力から除外する
                    if (i.BodyType != "SuspensePayments"
                        && i.BodyType != "SuspensePaymentsId")
                    {
                        // 12行を超える明細は次のページの表に続ける
                        if (i_temp == 12)
                        {
                            // When the 12th row is used, a new page is added, the list grid is
                            // redrawn at the same coordinates, and the row counter resets. The
                            // 13th item therefore fills the first row on page 2.
                            PdfPage nextPage = document.Pages.Add();
                            nextPage.Width = PaperA4Width;
                            nextPage.Height = PaperA4Height;
                            // From here on every draw, including the memo and approval boxes after
                            // the loop, targets the most recently added page.
                            graphics_1 = nextPage.Graphics;
                            graphics_1.DrawPath(pen, path);
                            i_temp = 0;
                        }

                        // Only the first Date detail of an item is used.
                        ExpenseReportBodyDetail detailDate =
                            i.DetailList.Find(
                                delegate (ExpenseReportBodyDetail n)
                                {
                                    return n.ExpenseDetailType == "Date";
                                });

                        // An item without a Date detail keeps its date cell blank but still fills
                        // the rest of its row.
                        if (!(detailDate is null))
                        {
                            // 日付列　prefix (weekday)
                            string date =
                                ((IntDate)detailDate.Value).ToString("yyyy/MM/dd (ddd)");

                            // Row y is the list top + c + 2c * i_temp + 4. With c = 17, row 0
                            // starts 21 points down and row 3 starts 123 points down. Each cell is
                            // 2c tall, so text can use two lines under a 4-point top inset.
                            lAppearanceL = new PdfStringLayoutOptions
                            {
                                X = listRect.Left,
                                Y = listRect.Top + cellHCorrect_02 + cellHCorrect_02 * (i_temp * 2) + 4,
                                Width = l_01,
                                Height = cellHCorrect_02 * 2,
                                HorizontalAlign = PdfStringHorizontalAlign.Center,
                                VerticalAlign = PdfStringVerticalAlign.Top
                            };

                            graphics_1.DrawString(date, lAppearancefont, lAppearanceL);
                        }

                        string expenseType = string.Empty;
                        // Body types outside these four cases get an empty type cell.
                        switch (i.BodyType)
                        {
                            case "TransportationCost":
                                expenseType = "交通費";
                                break;
                            case "DailyAllowance":
                                expenseType = "日当";
                                break;
                            case "LodgingCost":
                                expenseType = "宿泊費";
                                break;
                            case "IncidentalCost":
                                expenseType = "雑費";
                                break;
                        }

                        // 種類列
                        lAppearanceL = new PdfStringLayoutOptions
                        {
                            X = listRect.Left + l_01,
                            Y = listRect.Top + cellHCorrect_02 + cellHCorrect_02 * (i_temp * 2) + 4,
                            Width = l_02,
                            Height = cellHCorrect_02 * 2,
                            HorizontalAlign = PdfStringHorizontalAlign.Center,
                            VerticalAlign = PdfStringVerticalAlign.Top
                        };
                        // The type name is centered in the 45-point type column.
                        graphics_1.DrawString(expenseType, lAppearancefont, lAppearanceL);

                        // 摘要列
                        // 日付・種類・摘要・金額
                        string typeContents =
                            RyohiMeisaiViewModel.CreateRyohiMeisaiRem(i);

                        // SingleOrDefault returns null for no Remarks detail and the detail for
                        // one. It throws InvalidOperationException when an item has more than one.
                        ExpenseReportBodyDetail detailTemp =
                            i.DetailList.FindAll(delegate (ExpenseReportBodyDetail n)
                            {
                                return n.ExpenseDetailType == "Remarks";
                            }).SingleOrDefault();

                        // Remarks are appended only when they are present and non-empty.
                        if (!(detailTemp is null)
                            && !string.IsNullOrEmpty((string)detailTemp.Value))
                        {
                            StringBuilder secText = new StringBuilder();

                            // 項目が1つでもデータあればセパレートを挟む
                            secText.Append(typeContents);
                            // The separator appears only after non-empty base text, so "A" plus
                            // remarks "B" gives "A、B", while an empty base gives just "B".
                            if (0 < secText.Length)
                            {
                                secText.Append("、");
                            }

                            secText.Append((string)detailTemp.Value);

                            typeContents = secText.ToString();
                        }

                        // Description text starts 3 points inside its column and is 349 points
                        // wide, so long text wraps within the two-unit row.
                        lAppearanceL = new PdfStringLayoutOptions
                        {
                            X = listRect.Left + l_01 + l_02 + 3,
                            Y = listRect.Top + cellHCorrect_02 + cellHCorrect_02 * (i_temp * 2) + 4,
                            Width = l_04,
                            Height = cellHCorrect_02 * 2,
                            HorizontalAlign = PdfStringHorizontalAlign.Left,
                            VerticalAlign = PdfStringVerticalAlign.Top
                        };
                        graphics_1.DrawString(typeContents, lAppearancefont, lAppearanceL);

                        // 金額列
                        // 右揃え
                        lAppearanceL = new PdfStringLayoutOptions
                        {
                            X = listRect.Left + l_01 + l_02 + l_04,
                            Y = listRect.Top + cellHCorrect_02 + cellHCorrect_02 * (i_temp * 2) + 4,
                            Width = l_03 - 3,
                            Height = cellHCorrect_02 * 2,
                            HorizontalAlign = PdfStringHorizontalAlign.Right,
                            VerticalAlign = PdfStringVerticalAlign.Top
                        };

                        // This format has no space, so 1234 prints as "1,234円", unlike the "#,##0
                        // 円" format in the money summary.
                        graphics_1.DrawString(((decimal)i.Value).ToString("#,##0円"),
                                                lAppearancefont,
                                                lAppearanceL);

                        // The counter advances only for items that were drawn, so it always equals
                        // the used rows on the current page.
                        i_temp++;
                    }
                }

                // (メモ)
                // Rect - 表の下の線
                PdfVisualRectangle memoRect_02 =
                    new PdfVisualRectangle(innerRect.Left,
                                           listRect.Top + listRect.Height + cellHCorrect,
                                           innerRect.Width,
                                           cellH);

                // The memo box sits cellH - 3 below the list frame, at the same place on whichever
                // page was added last.
                path = new PdfPath();
                path.AddRectangle(memoRect_02.Left,
                                  memoRect_02.Top,
                                  memoRect_02.Width,
                                  memoRect_02.Height);

                // verticalline_1_0 用途・縦線
                path.StartSubpath(memoRect_02.Left + cellW,
                                    memoRect_02.Top);
                path.AddLineTo(memoRect_02.Left + cellW,
                                memoRect_02.Top + cellH);
                path.CloseSubpath();

                graphics_1.DrawPath(pen, path);

                // As on the advance form, the memo label cell is shifted 3 points right of the box
                // edge.
                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = innerRect.Left + 3,
                    Y = memoRect_02.Top,
                    Width = cellW,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Center,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };

                // The memo label is centered in the 90-point label column.
                graphics_1.DrawString("メモ", lAppearancefont, lAppearanceL);

                lAppearanceL = new PdfStringLayoutOptions
                {
                    X = memoRect_02.Left + 10 + cellW,
                    Y = memoRect_02.Top,
                    Width = memoRect_02.Width - cellW - 5,
                    Height = cellH,
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    VerticalAlign = PdfStringVerticalAlign.Middle
                };
                // The memo gets a single row, as on the advance form.
                graphics_1.DrawString(entity.Memo, lAppearancefont, lAppearanceL);

                // (承認欄)
                double cellW_THALF = use_w_half - 5;
                // Each stamp column is (269.5 - 5) / 4 = 66.125 points wide, the same as on the
                // advance form.
                double cellW_TLH = cellW_THALF / 4;

                // Rect
                PdfVisualRectangle approveRect_02 =
                    new PdfVisualRectangle(x_point + 5,
                                           memoRect_02.Top + memoRect_02.Height + cellH - 3,
                                           cellW_THALF,
                                           cellW_TLH + cellH);

                // The approval box starts cellH - 3 below the memo box, and its header line and
                // three dividers form four stamp columns.
                path = new PdfPath();
                path.AddRectangle(approveRect_02.Left,
                                  approveRect_02.Top,
                                  approveRect_02.Width,
                                  approveRect_02.Height);

                // 横線
                path.StartSubpath(approveRect_02.Left,
                                    approveRect_02.Top + cellH);
                path.AddLineTo(approveRect_02.Left + approveRect_02.Width,
                                approveRect_02.Top + cellH);
                path.CloseSubpath();

                // 縦線（4分割）
                path.StartSubpath(approveRect_02.Left + cellW_TLH,
                                    approveRect_02.Top);
                path.AddLineTo(approveRect_02.Left + cellW_TLH,
                                approveRect_02.Top + approveRect_02.Height);
                path.CloseSubpath();

                path.StartSubpath(approveRect_02.Left + cellW_TLH * 2,
                                    approveRect_02.Top);
                path.AddLineTo(approveRect_02.Left + cellW_TLH * 2,
                                approveRect_02.Top + approveRect_02.Height);
                path.CloseSubpath();

                path.StartSubpath(approveRect_02.Left + cellW_TLH * 3,
                                    approveRect_02.Top);
                path.AddLineTo(approveRect_02.Left + cellW_TLH * 3,
                                approveRect_02.Top + approveRect_02.Height);
                path.CloseSubpath();

                // The approval lines are stroked on the last page. The save that follows writes
                // every page, including continuation pages, into the same file.
                graphics_1.DrawPath(pen, path);

                // ここまで
                // PDF に保存
                document.Save(fs);

            } // using ここまで

        }
    }
}
