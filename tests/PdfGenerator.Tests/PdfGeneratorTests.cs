/*
 * Runs the PDF generator end to end: each test builds a report through the chapter, section and
 * content calls, saves it into its own temporary directory, and reads the file back with the
 * Poppler tools pdftotext and pdfimages. Text extracts laid-out text, optionally for a page range,
 * and pages are told apart by the form feeds it writes. OverlappingWords parses word boxes to find
 * text drawn over other text. The generator keeps its page state and chapter-kind flags in static
 * fields, so the constructor clears the row count before each test, and the flags are read
 * statically after AddChapter or SavePdf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using eBalanceKitResources.Localisation;
using PdfGenerator;
using Xunit;

namespace PdfGenerator.Tests
{
    /// <summary>One class: the generator keeps its page state in static fields.</summary>
    public class PdfGeneratorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test writes into a fresh directory
        /// and no two tests share an output path.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("pdfgen").FullName;

        public PdfGeneratorTests()
        {
            // Only SavePdf resets the row count; a test that stops before it would give the next
            // report a page break in front.
            EoPdfGenerator.PageRowCount = 0;
        }

        /// <summary>
        /// Runs after each test, pass or fail, and removes the directory together with every PDF
        /// written into it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Passing true turns on cover page, table of contents, bookmarks, header and footer
        /// together; the target file always lies in the test's directory.
        /// </summary>
        private EoPdfInformations Infos(bool all)
        {
            return new EoPdfInformations
            {
                Name = "Muster GmbH", SubName = "Jahresabschluss", FinancialYear = "2024", Creator = "Erika Mustermann",
                ProgramVersion = "Version 1.0", FileName = "bericht.pdf", FilePath = Path.Combine(_dir, "bericht.pdf"),
                CoverPage = all, TableOfContacts = all, Bookmark = all, Header = all, Footer = all
            };
        }

        /// <summary>
        /// Builds two account chapters, balance then income statement, each with one section and a
        /// row of three values; the balance also gets a subsection. The tests rely on this shape:
        /// numbers 1.1. and 1.1.1. on the balance, and with cover and contents four pages in all.
        /// </summary>
        private static EoPdfGenerator Report(EoPdfInformations infos)
        {
            EoPdfGenerator generator = new EoPdfGenerator(infos);
            generator.AddChapter(ResourcesExport.Balance, true);
            generator.AddSection("Aktiva", new[] { "125.000,00 EUR" });
            generator.AddSubSection("Anlagevermögen", new[] { "80.000,00 EUR" });
            generator.AddSectionContant("Grundstücke", new[] { "50.000,00", "48.000,00", "2.000,00" });
            generator.AddChapter(ResourcesExport.IncomeStatement, true);
            generator.AddSection("Umsatzerlöse", new[] { "300.000,00 EUR" });
            generator.AddSectionContant("Warenverkauf", new[] { "200.000,00", "190.000,00", "10.000,00" });
            return generator;
        }

        /// <summary>The text of the PDF's pages (all when first is 0), as pdftotext lays it out.</summary>
        private static string Text(string path, int first = 0, int last = 0)
        {
            // For Text(path, 3, 3) the arguments become "-f 3 -l 3 -layout" plus the path; with
            // first at 0 no range is passed and every page is read, and the trailing dash sends
            // the text to standard output.
            string pages = first > 0 ? string.Format("-f {0} -l {1} ", first, last) : "";
            return Poppler("pdftotext", pages + "-layout \"" + path + "\" -");
        }

        /// <summary>Pairs of words drawn over each other (by more than a point) on a page, as pdftotext boxes them.</summary>
        private static List<string> OverlappingWords(string path)
        {
            // The -bbox output has a page element for each page and a word element with xMin,
            // yMin, xMax and yMax for each word.
            var words = new List<(int Page, double[] Box, string Text)>();
            int page = 0;
            foreach (string line in Poppler("pdftotext", "-bbox \"" + path + "\" -").Split('\n'))
            {
                // The page tag comes before its words, so words on the first page get page 1.
                page += line.Contains("<page ") ? 1 : 0;
                Match word = Regex.Match(line, "<word xMin=\"(.*?)\" yMin=\"(.*?)\" xMax=\"(.*?)\" yMax=\"(.*?)\">(.*)</word>");
                // Coordinates are parsed with the invariant culture, so the decimal point does not
                // depend on the machine's locale.
                if (word.Success)
                    words.Add((page, Enumerable.Range(1, 4).Select(g => double.Parse(word.Groups[g].Value, CultureInfo.InvariantCulture)).ToArray(), word.Groups[5].Value));
            }
            // Each word is compared only with the words after it, so a pair is reported once;
            // boxes overlap when both intersections, the smaller maximum minus the larger minimum,
            // exceed one point. Example: x ranges 10–20 and 19.5–30 intersect by 0.5 and are not
            // reported.
            return words.SelectMany((a, i) => words.Skip(i + 1)
                    .Where(b => a.Page == b.Page && Math.Min(a.Box[2], b.Box[2]) - Math.Max(a.Box[0], b.Box[0]) > 1 && Math.Min(a.Box[3], b.Box[3]) - Math.Max(a.Box[1], b.Box[1]) > 1)
                    .Select(b => a.Text + " / " + b.Text))
                .ToList();
        }

        private static string Poppler(string tool, string arguments)
        {
            // Reads all output before waiting for exit, so a full output pipe cannot stall the
            // tool, and fails the test on any non-zero exit code.
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return text;
            }
        }

        [Fact]
        public void SavePdf_WithCoverTocAndHeader_WritesChaptersValuesAndPageNumbers()
        {
            EoPdfInformations infos = Infos(true);
            // Cover and table of contents take pages 1 and 2, so the chapters land on 3 and 4.
            Assert.True(Report(infos).SavePdf());

            // Cover, table of contents, one page for each chapter.
            Assert.Contains("Erstellt von: Erika Mustermann", Text(infos.FilePath, 1, 1));
            string toc = Text(infos.FilePath, 2, 2);
            // Each entry is number, label and page, and the trailing whitespace keeps 3 from
            // matching the start of a longer number.
            Assert.Matches(new Regex(@"1\.\s+" + ResourcesExport.Balance + @"\s+3\s"), toc);
            Assert.Matches(new Regex(@"2\.\s+" + ResourcesExport.IncomeStatement + @"\s+4\s"), toc);
            string balance = Text(infos.FilePath, 3, 3);
            // The chapter page carries the name in capitals with a colon, the page as
            // current/total and the file name.
            Assert.Contains("MUSTER GMBH:", balance);
            Assert.Contains("3/4", balance);
            Assert.Contains("bericht.pdf", balance);
            Assert.Matches(new Regex(@"1\.1\.\s+-\s+Aktiva\s+125\.000,00 EUR"), balance);
            Assert.Matches(new Regex(@"50\.000,00\s+48\.000,00\s+2\.000,00"), balance);
            Assert.Contains("4/4", Text(infos.FilePath, 4, 4));
            // Counts /Dest keys in the raw file: two, as many as there are chapters.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(infos.FilePath), "/Dest ").Count);
        }

        [Fact]
        public void SavePdf_Plain_StartsEachChapterOnItsOwnPageWithoutHeader()
        {
            EoPdfInformations infos = Infos(false);
            EoPdfGenerator generator = Report(infos);
            // The HTML break splits the value over two lines, and the label stands beside the
            // second line, as the regex below requires.
            generator.AddSectionContant("Notiz", new[] { "Erste<br>Zweite" });
            Assert.True(generator.SavePdf());

            // Without cover or contents, page 1 is the balance and page 2 the income statement.
            string first = Text(infos.FilePath, 1, 1), second = Text(infos.FilePath, 2, 2);
            Assert.Contains("1.1.1.", first);
            Assert.Contains("Anlagevermögen", first);
            Assert.DoesNotContain("MUSTER GMBH", first);
            Assert.Contains("2.", second);
            Assert.Contains(ResourcesExport.IncomeStatement, second);
            Assert.Matches(new Regex(@"200\.000,00\s+190\.000,00\s+10\.000,00"), second);
            Assert.Matches(new Regex(@"Erste\n(.*\n)?.*Notiz\s+Zweite"), second);
            // Although an account chapter for the income statement sets IsBilanz, as the last test
            // shows, both statics read false and zero once SavePdf has run.
            Assert.False(EoPdfGenerator.IsBilanz);
            Assert.Equal(0, EoPdfGenerator.PageRowCount);
        }

        [Fact]
        public void SavePdf_WithoutChapters_Throws()
        {
            // With no chapter added, SavePdf throws an IOException rather than returning false.
            Assert.Throws<IOException>(() => new EoPdfGenerator(Infos(false)).SavePdf());
        }

        [Fact]
        public void SavePdf_WithLogoAndDeepSections_DrawsTheLogoAndNoTextOverOtherText()
        {
            EoPdfInformations infos = Infos(true);
            // A blank 96 by 24 bitmap: pdfimages reports these dimensions, which is how the logo
            // is told apart from other images.
            infos.Logo = new Bitmap(96, 24);
            EoPdfGenerator generator = Report(infos);
            EoSection section = generator.AddSection("Passiva", new[] { "125.000,00 EUR" });
            // Each pass nests a section under the previous one; Passiva is the second section of
            // chapter 2, so the deepest number is 2.2.1.1.1.
            for (int level = 0; level < 3; level++)
                section = generator.AddSection(section, "Verbindlichkeiten", new[] { "1.000,00 EUR" }, 0);
            Assert.True(generator.SavePdf());

            // The logo has no resolution of its own under libgdiplus: one on each page, at 96 dpi on the
            // cover, shrunk to its cell in the header.
            string[] logos = Poppler("pdfimages", "-list \"" + infos.FilePath + "\"").Split('\n').Where(l => Regex.IsMatch(l, @"^\s*\d+\s+\d+\s+image\s+96\s+24\s")).ToArray();
            // The page count is the number of form-feed pieces minus the empty last one; logo page
            // numbers must run from 1 to that count, exactly one per page.
            Assert.Equal(Enumerable.Range(1, Text(infos.FilePath).Split('\f').Length - 1), logos.Select(l => int.Parse(l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0])));
            // The last columns of the list are x and y resolution, then size and ratio; the first
            // logo, on the cover, is 96 by 96.
            Assert.Matches(@"\s96\s+96\s+\S+\s+\S+$", logos[0]);
            // The backreference requires every logo's x and y resolution to be equal, so shrinking
            // into the header cell keeps its proportions.
            Assert.All(logos, l => Assert.Matches(@"\s(\d+)\s+\1\s+\S+\s+\S+$", l));
            Assert.Contains("2.2.1.1.1.", Text(infos.FilePath));
            // Numbers and arrows wrap inside their cells instead of running over the labels.
            Assert.Empty(OverlappingWords(infos.FilePath));
        }

        [Fact]
        public void ConvertHtmlToPdf_WritesTheText_TableCellsApart()
        {
            string target = Path.Combine(_dir, "html.pdf");
            // The anchored regex admits nothing else, so the title stays out of the text and the
            // entity comes out decoded.
            Assert.True(new EoPdfGenerator(Infos(false)).ConvertHtmlToPdf("<html><head><title>T</title></head><body><h1>Bericht &amp; Anhang</h1><p>Erste<br>Zweite</p>"
                + "<table><tr><td>Zelle A1</td><td>Zelle B1</td></tr></table></body></html>", target));
            Assert.Matches(new Regex(@"^Bericht & Anhang\s+Erste\s+Zweite\s+Zelle A1\s+Zelle B1\s*$"), Text(target));
        }

        [Fact]
        public void ConvertHtmlToImageArray_DrawsEachPage()
        {
            // Pages 3 x 1 inches, half-inch margins: a page for each line.
            Image[] images = Infos(false).ConvertHtmlToImageArray("<p>Erste</p><p>Zweite</p>", 3);
            Assert.Equal(2, images.Length);
            foreach (Bitmap image in images)
            {
                // Pixel size divided by resolution gives the page size in inches, which must be 3
                // by 1.
                Assert.Equal(new SizeF(3, 1), new SizeF(image.Width / image.HorizontalResolution, image.Height / image.VerticalResolution));
                // Looks for any pixel with a red channel below 128, so a page with no dark pixel
                // fails.
                Assert.Contains(Enumerable.Range(0, image.Width * image.Height), i => image.GetPixel(i % image.Width, i / image.Width).R < 128);
            }
        }

        [Fact]
        public void ConvertUrlToPdf_ReadsFileUrls_AndGivesFalseForAMissingOne()
        {
            string html = Path.Combine(_dir, "page.html"), target = Path.Combine(_dir, "url.pdf");
            File.WriteAllText(html, "<ul><li>Punkt eins</li><li>Punkt zwei</li></ul>");
            EoPdfGenerator generator = new EoPdfGenerator(Infos(false));
            // A file URL built from the local path converts and returns true; a missing file gives
            // false instead of an exception.
            Assert.True(generator.ConvertUrlToPdf(new Uri(html).AbsoluteUri, target));
            Assert.Matches(new Regex(@"Punkt eins\s+Punkt zwei"), Text(target));
            Assert.False(generator.ConvertUrlToPdf(new Uri(Path.Combine(_dir, "missing.html")).AbsoluteUri, Path.Combine(_dir, "none.pdf")));
        }

        [Fact]
        public void SavePdf_TocWithoutCoverPage_PutsTheTocFirstAndPointsAtTheChapterPages()
        {
            EoPdfInformations infos = Infos(true);
            infos.CoverPage = false;
            Assert.True(Report(infos).SavePdf());

            // pdftotext ends each page with a form feed, so three pages split into four pieces,
            // the last empty.
            string[] pages = Text(infos.FilePath).Split('\f');
            Assert.Equal(4, pages.Length);
            Assert.DoesNotContain("Erstellt von", pages[0]);
            // With the contents first, the chapters point at pages 2 and 3.
            Assert.Matches(new Regex(@"1\.\s+" + ResourcesExport.Balance + @"\s+2\s"), pages[0]);
            Assert.Matches(new Regex(@"2\.\s+" + ResourcesExport.IncomeStatement + @"\s+3\s"), pages[0]);
            Assert.Contains("Aktiva", pages[1]);
            Assert.Contains("Warenverkauf", pages[2]);
        }

        [Theory]
        [InlineData("<ol start=\"2\"><li>Zweite</li></ol>")]
        [InlineData("<ol start=\"2\"><li><b>Zweite</b></ol>")]
        public void AddChapter_ValueWithAnOrderedListThatStartsLater_IsWritten(string list)
        {
            EoPdfInformations infos = Infos(false);
            EoPdfGenerator generator = new EoPdfGenerator(infos);
            // Runs on a task with a ten-second limit, so a hang while converting the list fails
            // the test instead of blocking the run.
            Task add = Task.Run(() => generator.AddChapter(ResourcesExport.Notes, false, value: "<ol><li>Erste</li></ol>Mitte" + list));
            Assert.True(add.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(generator.SavePdf());
            // The second list keeps its start attribute and reads 2., also in the case where its
            // item is not closed.
            Assert.Matches(new Regex(@"1\. Erste\s+Mitte\s+2\. Zweite"), Text(infos.FilePath));
        }

        [Fact]
        public void AddSectionContant_BlankRowsAndRowsWithoutValues_AreWritten()
        {
            EoPdfInformations infos = Infos(false);
            EoPdfGenerator generator = new EoPdfGenerator(infos);
            generator.AddChapter(ResourcesExport.Balance, true);
            generator.AddSection("Aktiva", new[] { "125.000,00 EUR" });
            // With a null value array the label is still written.
            generator.AddSectionContant("Kasse", null);
            // Enough blank rows for a page break: the next page starts with the column header.
            for (int i = 0; i < EoPdfGenerator.RowPerPageAccount; i++)
                generator.AddEmptyContant();
            generator.AddSectionContant("Bank", new[] { "1.000,00" });
            Assert.True(generator.SavePdf());

            string[] pages = Text(infos.FilePath).Split('\f');
            Assert.Contains("Kasse", pages[0]);
            // With all whitespace removed, page two holds only the two column titles joined by a
            // slash, a dash, then the label and its value.
            Assert.Equal(ResourcesExport.Handeksbilanzwert + "/" + ResourcesExport.Steuerbilanzwert + "-Bank1.000,00", Regex.Replace(pages[1], @"\s", ""));
        }

        [Theory]
        [InlineData("Balance", true, true, false, false, false)]
        [InlineData("IncomeStatement", true, true, false, false, false)]
        [InlineData("DeterminationOfTaxableIncome", true, true, false, true, false)]
        [InlineData("Balance", false, false, false, false, false)]
        [InlineData("Notes", false, false, true, false, false)]
        [InlineData("AppropriationProfit", false, false, false, false, true)]
        public void AddChapter_SetsTheChapterKindFromItsLabel(string key, bool isAccount, bool isBilanz, bool isAppendix, bool isTaxBValue, bool isAppropriationProfit)
        {
            // The label is read from the localised resource, so the kind is decided from the
            // displayed text, not from a key.
            string label = (string)typeof(ResourcesExport).GetProperty(key).GetValue(null);
            new EoPdfGenerator(Infos(false)).AddChapter(label, isAccount);
            // Only the account flag decides IsBilanz for balance, income statement and taxable
            // income; the tax-value, appendix and appropriation flags follow the label alone.
            Assert.Equal(isBilanz, EoPdfGenerator.IsBilanz);
            Assert.Equal(isAppendix, EoPdfGenerator.IsAppendix);
            Assert.Equal(isTaxBValue, EoPdfGenerator.IsTaxBValue);
            Assert.Equal(isAppropriationProfit, EoPdfGenerator.IsAppropriationProfit);
        }
    }
}
