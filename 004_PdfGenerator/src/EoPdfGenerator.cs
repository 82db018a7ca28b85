/*
 * Builds a PDF report with the EO.Pdf layout engine and can also convert a URL or an HTML string
 * to a PDF. Callers build the report in order: construct with the page settings, call AddChapter,
 * then the AddSection/AddSubSection/content methods, which append to the chapter and section held
 * in the Current* fields, and finally call SavePdf. SavePdf renders the cover page (if any) and
 * all chapter contents into one document. BeforeRenderPage then draws the footer and header on
 * each new page. Bookmarks are linked after rendering, and when a table of contents is wanted it
 * is rendered into a second document and merged in front. The public static flags and counters
 * belong to the type, not to an instance, so every generator in the process shares them.
 */
using EO.Pdf;
using EO.Pdf.Acm;
using EO.Pdf.Contents;
using eBalanceKitResources.Localisation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Utils;

namespace PdfGenerator
{
    /// <summary>
    /// Collects chapters and renders them, with page headers, footers, bookmarks and an optional
    /// cover page and table of contents, into a PDF file.
    /// </summary>
    public class EoPdfGenerator
    {


        #region  properties
        /// <summary>
        /// Static, so shared by all instances; SavePdf resets it to 0 after rendering.
        /// </summary>
        public static int PdfPageCount = 0;
        /// <summary>
        /// Static row counter shared by all instances; SavePdf resets it to 0 after rendering.
        /// </summary>
        public static int PageRowCount = 0;
        /// <summary>
        /// Static flag shared by all instances; SavePdf clears it after rendering. It is one of the
        /// three flags behind SteuerbilanzwertOrHandeksbilanzwert.
        /// </summary>
        public static bool IsBilanz = false;
        public static int HeaderRowCount = 0;
        public static bool IsUeberleitung = false;
        public static bool IsReconciliation = false;
        /// <summary>
        /// Static flag shared by all instances; SavePdf clears it after rendering, and
        /// SteuerbilanzwertOrHandeksbilanzwert reads it.
        /// </summary>
        public static bool IsTaxBValue = false;
        public static bool IsGermanTaxBalanceSheet = false;
        /// <summary>
        /// Static defaults shared by all instances: 19, 17 and 19 rows per page.
        /// </summary>
        public static int RowPerPageAccount = 19;
        public static int RowPerPageHypercube = 17;
        public static int RowPerPageReconciliation = 19;
        /// <summary>
        /// Static flag shared by all instances; SavePdf clears it after rendering.
        /// </summary>
        public static bool IsReconciliationHeader = false;
        public static bool IsAppropriationProfit = false;
        public static bool IsAppendix = false;
        /// <summary>
        /// Main report document. The constructor creates it; SavePdf fills it and either saves it
        /// or merges it behind the TOC document.
        /// </summary>
        private readonly PdfDocument _document;
        /// <summary>
        /// Separate document that takes the table of contents and, with a cover page, the cover in
        /// front of it; it is only used when a TOC is requested.
        /// </summary>
        private readonly PdfDocument _documentTOC;
        private readonly AcmRender _render;
        private readonly AcmRender _renderTOC;
        /// <summary>
        /// Top-level content queue handed to _render in one call: an optional cover, then TOC
        /// placeholder page breaks, then each chapter's content.
        /// </summary>
        private readonly List<AcmContent> _contents;

        /// <summary>
        /// Two-column TOC table: 75% of the page width for the entry text and 25% for the page
        /// number.
        /// </summary>
        private readonly AcmTable _toc;
        /// <summary>
        /// Created lazily by the first AddChapter call; null until then, which makes SavePdf throw.
        /// </summary>
        private List<EoPdfChapter> _chapters;
        public EoPdfChapter CurrentEoPdfChapter;
        public EoSection CurrentEoSection;
        public EoSection CurrentSubEoSection;
        /// <summary>
        /// Content of the current chapter; in the shown code it is only declared and never
        /// assigned.
        /// </summary>
        public AcmContent CurrentChapter { get; protected set; }

        /// <summary>
        /// Pages that already have a header and footer. Both renderers add to this one list, so
        /// each PdfPage is decorated only once even if the event fires again for it.
        /// </summary>
        private List<PdfPage> _renderPage;

        private AcmPadding _headerPadding;
        private AcmPadding _contentPadding;
        /// <summary>
        /// Distance of the footer from the bottom edge. The content padding adds 0.1 to it, so body
        /// text stops 0.5 above the bottom and stays clear of the footer.
        /// </summary>
        private float _footerPadding;

        private readonly EoPdfInformations _infos;

        /// <summary>
        /// Set to DimGray here but replaced in the constructor; used for the cover page's subname
        /// and financial year.
        /// </summary>
        private readonly Color _lightcolor = Color.DimGray;

        private int _emptyRowCounter;

        private string _createDate;

        protected Dictionary<string, bool> DontShowInToc = new Dictionary<string, bool>();

        public static bool SteuerbilanzwertOrHandeksbilanzwert
        {
            // True when any of IsBilanz, IsTaxBValue or IsAppropriationProfit is set; all three
            // are static, so the result is the same for every instance.
            get { return IsBilanz || IsTaxBValue || IsAppropriationProfit; }
        }
        #endregion

        #region ordinary methods

        /// <summary>
        /// Get all needet values
        /// </summary>
        /// <param name="infos">all infos</param>
        public EoPdfGenerator(EoPdfInformations infos)
        {

            // With null infos the constructor returns before anything is created. All readonly
            // fields stay null, and later calls such as SavePdf or BeforeRenderPage would fail or
            // do nothing.
            if (infos == null)
                return;
            Licence.AddLicence();
            _infos = infos;
            _toc = new AcmTable(_infos.PageWidth * 0.75f, _infos.PageWidth * 0.25f);
            _document = new PdfDocument();
            _documentTOC = new PdfDocument();
            _renderPage = new List<PdfPage>();
            _createDate = StringUtils.GetFormattedDateString(DateTime.Now);
            _headerPadding = new AcmPadding(0.8f, 0.1f, 0.8f, 0);
            _footerPadding = 0.4f;
            // Left 0.8, top 1.15, right 0.8, bottom 0.5. The 1.15 top leaves room for the header
            // block that BeforeRenderPage draws inside _headerPadding (top 0.1, height 1).
            _contentPadding = new AcmPadding(0.8f, 1.15f, 0.8f, _footerPadding + 0.1f);
            _render = new AcmRender(_document, new AcmPageLayout(new SizeF(_infos.PageWidth, _infos.PageHeigt), _contentPadding));
            // Both renderers share the same handler, so the TOC document gets the same header and
            // footer as the report.
            _render.BeforeRenderPage += BeforeRenderPage;
            _renderTOC = new AcmRender(_documentTOC, new AcmPageLayout(new SizeF(_infos.PageWidth, _infos.PageHeigt), _contentPadding));
            _renderTOC.BeforeRenderPage += BeforeRenderPage;
            _contents = new List<AcmContent>();
            // BaseColor is overwritten here whatever the caller set; it colors cover texts and TOC
            // page numbers.
            _infos.BaseColor = ColorByHexaCode("#282828");
            _lightcolor = ColorByHexaCode("#646464");

            // The cover goes into the main content only when there is no TOC. With a TOC,
            // RenderTableOfContants puts the cover into the TOC document instead, and SavePdf
            // reserves placeholder pages for it.
            if (_infos.CoverPage && !_infos.TableOfContacts)
            {
                _contents.Add(CreateCoverPage());
            }
        }

        /// <summary>
        /// Handler for BeforeRenderPage on both renderers. It draws the footer (date left and file
        /// name right; on the cover page a centered date, file name and logo) and, except on the
        /// cover page, a header with titles, page number, program version and logo.
        /// </summary>
        void BeforeRenderPage(object sender, AcmPageEventArgs e)
        {
            PdfPage p = e.Page;
            AcmImage logo = null;
            // A new AcmImage is built for each call, even when the page is skipped below.
            if (_infos.Logo != null)
            {
                logo = new AcmImage(_infos.Logo);
            }
            // Skips pages already handled, so repeated events for the same PdfPage do not stack
            // headers and footers.
            if (!_renderPage.Contains(p))
            {
                _renderPage.Add(p);
            }
            else
            {
                return;
            }


            if (_infos != null)
            {
                // Renders directly onto this page inside _headerPadding, outside the content
                // layout of the main renderer.
                AcmRender tablerender = new AcmRender(p, 0f, new AcmPageLayout(_headerPadding));
                if (_infos.Footer)
                {
                    // Page index 0 counts as the cover in both documents whenever CoverPage is
                    // set. In the main report with a TOC, that page is a placeholder that SavePdf
                    // later removes.
                    if (_infos.CoverPage && p.Index == 0)
                    {

                        // The last 1.7 units of width are kept for the logo; the first column
                        // holds the date.
                        AcmTable tableFooterCoverpage = new AcmTable(new float[] { p.Size.Width - 1.7f, 1.7f });
                        AcmTableRow rowDate = new AcmTableRow();
                        tableFooterCoverpage.Rows.Add(rowDate);
                        AcmTableRow rowFileName = new AcmTableRow();
                        rowFileName.Style.HorizontalAlign = AcmHorizontalAlign.Center;
                        tableFooterCoverpage.Rows.Add(rowFileName);

                        AcmText creationDate = new AcmText(_createDate);
                        creationDate.Style.FontName = _infos.DefaultFontName;
                        creationDate.Style.FontSize = 9;
                        creationDate.Style.FontStyle = FontStyle.Italic;
                        creationDate.Style.HorizontalAlign = AcmHorizontalAlign.Center;

                        AcmTableCell cellDate = new AcmTableCell(creationDate);
                        cellDate.Style.HorizontalAlign = AcmHorizontalAlign.Center;
                        rowDate.Cells.Add(cellDate);

                        if (logo != null)
                        {
                            AcmTableCell cellLogo = new AcmTableCell(logo);
                            rowDate.Cells.Add(cellLogo);
                            // Right-aligns the logo just added; it is the second cell of the date
                            // row.
                            rowDate.Cells[1].Style.HorizontalAlign = AcmHorizontalAlign.Right;
                        }

                        AcmText fileFilename = new AcmText(_infos.FileName);
                        fileFilename.Style.FontName = _infos.DefaultFontName;
                        fileFilename.Style.FontSize = 9;
                        fileFilename.Style.FontStyle = FontStyle.Italic;
                        fileFilename.Style.HorizontalAlign = AcmHorizontalAlign.Center;
                        fileFilename.Style.VerticalAlign = AcmVerticalAlign.Top;

                        AcmTableCell cellFileName = new AcmTableCell(fileFilename);
                        rowFileName.Cells.Add(cellFileName);

                        AcmBlock blockFile = new AcmBlock(tableFooterCoverpage);
                        // Sits 0.3 higher than the normal footer because this table has two rows
                        // (date/logo, then file name).
                        blockFile.Style.Top = _infos.PageHeigt - _footerPadding - 0.3f;
                        tablerender.Render(blockFile);

                    }
                    else
                    {
                        // A fixed 0.8 first column for the date; the rest of the width holds the
                        // right-aligned file name.
                        AcmTable tableFooter = new AcmTable(new float[] { 0.8f, p.Size.Width - 0.8f });
                        tableFooter.Columns[1].Style.HorizontalAlign = AcmHorizontalAlign.Right;
                        AcmTableRow rowFooter = new AcmTableRow();
                        tableFooter.Rows.Add(rowFooter);

                        AcmText creationDate = new AcmText(_createDate);
                        creationDate.Style.FontName = _infos.DefaultFontName;
                        creationDate.Style.FontSize = 9;
                        creationDate.Style.FontStyle = FontStyle.Italic;
                        AcmTableCell cellDate = new AcmTableCell(creationDate);
                        rowFooter.Cells.Add(cellDate);

                        AcmText fileFilename = new AcmText(_infos.FileName);
                        fileFilename.Style.FontName = _infos.DefaultFontName;
                        fileFilename.Style.FontSize = 9;
                        fileFilename.Style.FontStyle = FontStyle.Italic;
                        fileFilename.Style.HorizontalAlign = AcmHorizontalAlign.Right;
                        AcmTableCell cellFileName = new AcmTableCell(fileFilename);
                        rowFooter.Cells.Add(cellFileName);

                        AcmBlock blockFile = new AcmBlock(tableFooter);
                        blockFile.Style.Top = _infos.PageHeigt - _footerPadding;
                        tablerender.Render(blockFile);

                    }
                }
                // The cover page gets a footer but never a header.
                if (_infos.CoverPage && p.Index == 0)
                    return;
                if (_infos.Header)
                {
                    AcmTable tableHeader = new AcmTable(new float[] { -1.0f, 0.5f });
                    AcmTableRow rowHeader = new AcmTableRow();
                    tableHeader.Rows.Add(rowHeader);

                    AcmTableCell cellTitle = new AcmTableCell();
                    rowHeader.Cells.Add(cellTitle);

                    if (!string.IsNullOrEmpty(_infos.Name))
                    {
                        // Name is upper-cased and followed by a colon, e.g. "Report" becomes
                        // "REPORT:", then the subname and financial year follow in the same cell.
                        AcmText actualName = _infos.GetText(_infos.Name.ToUpper() + @":", 14,
                            verAlign: AcmVerticalAlign.Middle, style: FontStyle.Bold);
                        cellTitle.Children.Add(actualName);
                    }

                    if (!string.IsNullOrEmpty(_infos.SubName))
                    {
                        AcmText actualSubName = _infos.GetText(@" " + _infos.SubName, 14,
                            verAlign: AcmVerticalAlign.Middle, style: FontStyle.Regular);
                        cellTitle.Children.Add(actualSubName);
                    }
                    if (!string.IsNullOrEmpty(_infos.FinancialYear))
                    {
                        AcmText actualFinancialYear = new AcmText(string.Format(@" ( " + ResourcesExport.Geschaftsjahr + @" {0} )", _infos.FinancialYear));
                        actualFinancialYear.Style.FontName = _infos.DefaultFontName;
                        actualFinancialYear.Style.FontSize = 14;
                        actualFinancialYear.Style.FontStyle = FontStyle.Italic;

                        cellTitle.Children.Add(actualFinancialYear);
                    }

                    // Shows the 1-based page index over the main document's page count at the
                    // moment the event fires, e.g. index 2 of a 10-page document gives "3/10"; the
                    // main _document is used even for pages of the TOC document.
                    AcmTableCell cellPageNumber = new AcmTableCell(new AcmText(string.Format(@"{0}/{1}", p.Index + 1, _document.Pages.Count)));
                    cellPageNumber.Style.FontName = _infos.DefaultFontName;
                    cellPageNumber.Style.FontSize = 10;
                    cellPageNumber.Style.FontStyle = FontStyle.Regular;
                    cellPageNumber.Style.HorizontalAlign = AcmHorizontalAlign.Right;
                    rowHeader.Cells.Add(cellPageNumber);
                    // A second header row appears only when a program version is set, so without a
                    // version the logo is not shown in the header either.
                    if (!string.IsNullOrEmpty(_infos.ProgramVersion))
                    {
                        AcmTableRow rowPVersion = new AcmTableRow();
                        tableHeader.Rows.Add(rowPVersion);
                        AcmTableCell cellVersion = new AcmTableCell(new AcmText(_infos.ProgramVersion));

                        cellVersion.Style.FontName = _infos.DefaultFontName;
                        cellVersion.Style.FontSize = 9;
                        cellVersion.Style.FontStyle = FontStyle.Regular;
                        rowPVersion.Cells.Add(cellVersion);

                        if (logo != null)
                        {
                            AcmTableCell cellLogo = new AcmTableCell(logo);
                            cellLogo.Style.HorizontalAlign = AcmHorizontalAlign.Right;


                            rowPVersion.Cells.Add(cellLogo);
                        }
                    }
                    tableHeader.Style.VerticalAlign = AcmVerticalAlign.Middle;
                    // A 1-unit-high block with a thin double bottom border; it frames the header
                    // table and separates it from the page content.
                    AcmBlock b = new AcmBlock();
                    b.Style.Height = 1f;
                    b.Style.VerticalAlign = AcmVerticalAlign.Middle;
                    b.Style.Border.Bottom = new AcmLineInfo(AcmLineStyle.Double, Color.Black, 0.005f);

                    b.Children.Add(tableHeader);
                    tablerender.Render(b);
                }
            }
        }

        /// <summary>
        /// Builds the six-row cover table: full page width, centered, and a top padding of 1.2 for
        /// long headers or 1.5 otherwise. The rows are handed back through out parameters in their
        /// fixed cover order.
        /// </summary>
        private void InitTableParts(out AcmTable table, out AcmTableRow row1, out AcmTableRow row2,
            out AcmTableRow row3, out AcmTableRow row4, out AcmTableRow row5, out AcmTableRow row6)
        {
            table = new AcmTable(_infos.PageWidth);
            table.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            table.Style.Padding.Top = _infos.IsHeaderLong ? 1.2f : 1.5f;
            row1 = new AcmTableRow();
            row2 = new AcmTableRow();
            row3 = new AcmTableRow();
            row4 = new AcmTableRow();
            row5 = new AcmTableRow();
            row6 = new AcmTableRow();
            table.Rows.Add(row1);
            table.Rows.Add(row2);
            table.Rows.Add(row3);
            table.Rows.Add(row4);
            table.Rows.Add(row5);
            table.Rows.Add(row6);
            row1.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            row2.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            row3.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            row4.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            row5.Style.HorizontalAlign = AcmHorizontalAlign.Center;
            row6.Style.HorizontalAlign = AcmHorizontalAlign.Center;


        }
        /// <summary>
        /// Builds the cover as a six-row table: main title, name, subname, financial year, creator
        /// and program version. It ends with a page break so that the following content starts on a
        /// new page.
        /// </summary>
        private AcmContent CreateCoverPage()
        {
            AcmTable table; AcmTableRow row1; AcmTableRow row2; AcmTableRow row3; AcmTableRow row4; AcmTableRow row5; AcmTableRow row6;
            InitTableParts(out table, out row1, out row2, out row3, out row4, out row5, out row6);

            AcmText titleText = new AcmText() { Text = ResourcesExport.MainTitle };
            titleText.Style.FontName = _infos.DefaultFontName;
            titleText.Style.FontSize = 24;
            titleText.Style.FontStyle = FontStyle.Bold;
            AcmTableCell titleCell = new AcmTableCell(titleText);
            row1.Cells.Add(titleCell);

            AcmText nameText = _infos.GetText(_infos.Name, 18, verAlign: AcmVerticalAlign.Middle, style: FontStyle.Bold);
            AcmTableCell nameCell = new AcmTableCell(nameText);
            row2.Cells.Add(nameCell);

            AcmText subNameText = new AcmText();
            subNameText.Style.FontName = _infos.DefaultFontName;
            // The cell is added even when there is no subname, so the text stays empty and the
            // later rows keep their row positions.
            if (!string.IsNullOrEmpty(_infos.SubName)) subNameText.Text = _infos.SubName;
            subNameText.Style.FontSize = 14;
            subNameText.Style.FontStyle = FontStyle.Bold;
            subNameText.Style.ForegroundColor = _lightcolor;
            AcmTableCell subNameCell = new AcmTableCell(subNameText);
            row3.Cells.Add(subNameCell);

            AcmText financialYearText = new AcmText();
            financialYearText.Style.FontName = _infos.DefaultFontName;
            if (!string.IsNullOrEmpty(_infos.FinancialYear)) financialYearText.Text = string.Format(@"( " + ResourcesExport.Geschaftsjahr + @" {0} )", _infos.FinancialYear);
            financialYearText.Style.FontSize = 9;
            financialYearText.Style.FontStyle = FontStyle.Bold;
            financialYearText.Style.FontStyle = FontStyle.Italic;
            financialYearText.Style.ForegroundColor = _lightcolor;
            AcmTableCell financialYearCell = new AcmTableCell(financialYearText);
            // The extra space before the financial year is 2 in portrait and 0.5 in landscape,
            // where the page has less height.
            financialYearCell.Style.Padding.Top = _infos.Orientation == PdfOrientation.Portrait ? 2 : 0.5f;
            row4.Cells.Add(financialYearCell);

            AcmText creatorText = new AcmText();
            creatorText.Style.FontName = _infos.DefaultFontName;
            if (!string.IsNullOrEmpty(_infos.Creator)) creatorText.Text = ResourcesExport.Created_by + @": " + _infos.Creator;
            creatorText.Style.FontSize = 12;
            creatorText.Style.FontStyle = FontStyle.Regular;

            AcmTableCell creatorCell = new AcmTableCell(creatorText);
            // Portrait leaves 2.8 above the creator line, landscape 0.8.
            creatorCell.Style.Padding.Top = _infos.Orientation == PdfOrientation.Portrait ? 2.8f : .8f;
            creatorText.Style.ForegroundColor = _infos.BaseColor;
            row5.Cells.Add(creatorCell);
            AcmText versionText = new AcmText();
            versionText.Style.FontName = _infos.DefaultFontName;
            if (!string.IsNullOrEmpty(_infos.ProgramVersion)) versionText.Text = _infos.ProgramVersion;
            versionText.Style.FontSize = 9;
            versionText.Style.FontStyle = FontStyle.Regular;
            versionText.Style.ForegroundColor = _infos.BaseColor;
            AcmTableCell versionCell = new AcmTableCell(versionText);
            row6.Cells.Add(versionCell);
            AcmContent tablePage = new AcmContent(table);
            return new AcmContent(tablePage, new AcmPageBreak());
        }

        /// <summary>
        /// Does nothing unless Bookmark is set. It must run after the main document is rendered,
        /// because CreateDestination needs the content's rendered position.
        /// </summary>
        private void CreateBookmarks()
        {
            if (_infos.Bookmark)
                foreach (EoPdfChapter eoPdfChapter in _chapters)
                {
                    foreach (
                        KeyValuePair<AcmContent, PdfBookmark> keyValuePair in
                            eoPdfChapter.BookmarkElements)
                    {
                        // Points each bookmark at the rendered location of its content element.
                        keyValuePair.Value.Destination = keyValuePair.Key.CreateDestination();
                    }
                    // The Contains check keeps a chapter bookmark from being added twice to the
                    // document's bookmark list.
                    if (!_document.Bookmarks.Contains(eoPdfChapter.BookMark))
                    {
                        _document.Bookmarks.Add(eoPdfChapter.BookMark);
                    }
                }
        }
        /// <summary>
        /// Fills _toc from each chapter's TOC rows with the page number of the row's bookmark
        /// destination, then renders the table into the TOC document. It relies on those
        /// destinations already being set from the rendered main document.
        /// </summary>
        private void RenderTableOfContants()
        {
            foreach (EoPdfChapter eoPdfChapter in _chapters)
            {
                foreach (
                    KeyValuePair<AcmTableRow, PdfBookmark> keyValuePair in
                        eoPdfChapter.TableOfContants)
                {

                    // The destination page index is 0-based and is counted in the main document,
                    // whose leading pages are the TOC placeholders.
                    int index = keyValuePair.Value.Destination.Page.Index;
                    // SavePdf calls this method only when TableOfContacts is set, so the index is
                    // always raised by one, e.g. page index 4 is printed as "5".
                    if (_infos.TableOfContacts)
                        index++;

                    AcmText t = new AcmText(index.ToString(CultureInfo.InvariantCulture));
                    t.Style.FontSize = 9;
                    t.Style.ForegroundColor = _infos.BaseColor;
                    // The number goes into the second, 25%-wide column of the entry row.
                    keyValuePair.Key.Cells[1].Children.Add(t);
                    _toc.Rows.Add(keyValuePair.Key);
                }
            }
            // With a cover page the TOC document starts with it. The constructor leaves out the
            // cover when a TOC is requested, which prevents a second cover.
            if (_infos.CoverPage)
                _renderTOC.Render(CreateCoverPage());
            _renderTOC.Render(new AcmContent(_toc));
        }

        /// <summary>
        /// Finds how many pages the TOC will take by rendering a copy of the TOC rows into a
        /// throw-away document and counting its pages. SavePdf uses the result both to insert and
        /// to later remove that many placeholder pages.
        /// </summary>
        private int CalculateTOCSize()
        {
            // No chapters yet means no TOC pages.
            if (_chapters == null)
                return 0;
            AcmTable tocTemp = new AcmTable(_infos.PageWidth * 0.75f, _infos.PageWidth * 0.25f);
            foreach (EoPdfChapter eoPdfChapter in _chapters)
            {
                foreach (
                    KeyValuePair<AcmTableRow, PdfBookmark> keyValuePair in
                        eoPdfChapter.TableOfContantsNumbers)
                {
                    tocTemp.Rows.Add(keyValuePair.Key);
                    tocTemp.GridLineType = AcmGridLineType.All;
                    tocTemp.GridLineInfo = new AcmLineInfo(Color.Black, 0.01f);
                }
            }

            PdfDocument doctemp = new PdfDocument();
            // The trailing page break adds a page to the rendered count. Without a cover one page
            // is subtracted below; with a cover the full count is kept, so the extra page stands
            // for the cover that the TOC document puts in front. For example, 3 rendered pages
            // give 3 with a cover and 2 without.
            AcmContent page = new AcmContent(tocTemp, new AcmPageBreak());
            AcmRender rendertemp = new AcmRender(doctemp,
                new AcmPageLayout(new SizeF(_infos.PageWidth, _infos.PageHeigt), _contentPadding));
            rendertemp.Render(page);
            int max = doctemp.Pages.Count;
            if (!_infos.CoverPage)
                max = doctemp.Pages.Count - 1;
            return max;
        }

        /// <summary>
        /// Parses an HTML color string such as "#646464" with ColorTranslator.FromHtml.
        /// </summary>
        private Color ColorByHexaCode(string hexaCode)
        {
            return ColorTranslator.FromHtml(hexaCode);
        }

        /// <summary>
        /// Renders everything and writes the file to _infos.FilePath. The order matters: size the
        /// TOC, queue placeholders and chapters, render, reset statics, link bookmarks, then build
        /// the TOC and merge. It throws IOException when no chapter was added and otherwise returns
        /// true.
        /// </summary>
        public bool SavePdf()
        {
            // Calling SavePdf before any AddChapter, or after adding none, fails here rather than
            // writing an empty file.
            if (_chapters == null || _chapters.Count == 0)
                throw new IOException("no pages");
            int max = CalculateTOCSize();

            if (_infos.TableOfContacts)
            {
                // One empty page break per TOC page; these placeholders are cut off again after
                // rendering.
                for (int i = 0; i < max; i++)
                {

                    // A content holding only a page break yields a blank page in the main
                    // document.
                    AcmContent p = new AcmContent(new AcmPageBreak());
                    _contents.Add(p);
                }
            }
            foreach (EoPdfChapter eoPdfChapter in _chapters)
            {
                _contents.Add(eoPdfChapter.ChapterContent);
            }
            // All content is rendered in one pass; BeforeRenderPage fires for each new page during
            // this call.
            _render.Render(_contents.ToArray());
            // These statics are shared by every instance, so they are reset after each render;
            // IsUeberleitung, IsReconciliation and the other flags are left as they are.
            IsReconciliationHeader = false;
            IsBilanz = false;
            PageRowCount = 0;
            PdfPageCount = 0;
            IsTaxBValue = false;
            // Bookmarks are linked only now, after rendering has placed every element on a page.
            CreateBookmarks();
            if (_infos.TableOfContacts)
            {
                RenderTableOfContants();
                // The TOC document (with a cover page, its own cover) takes the place of the
                // leading placeholder pages, so they are removed from the report before merging.
                // Example: max = 2 removes pages 0 and 1.
                for (int i = 0; i < max; i++)
                    _document.Pages.RemoveAt(0);

                // When a table of contents is wanted, the TOC document (any cover page plus the
                // TOC table) goes in front of the report pages.
                PdfDocument.Merge(_documentTOC, _document).Save(_infos.FilePath);

            }
            else
            {
                _document.Save(_infos.FilePath);
            }

            return true;

        }

        /// <summary>
        /// Starts a new chapter, numbered by its position (the first call gives 1), and makes it
        /// the target of all later section calls. It also clears the current section and
        /// subsection, so AddSectionContant fails until a section has been added to the new
        /// chapter.
        /// </summary>
        public void AddChapter(string label, bool isAccount, string comment = null, bool isComment = false, bool isAccountDetail = false, string value = null)
        {
            if (_chapters == null)
                _chapters = new List<EoPdfChapter>();

            _emptyRowCounter = 0;
            CurrentEoSection = null;
            CurrentSubEoSection = null;
            EoPdfChapter chapter = new EoPdfChapter(_infos);
            // The chapter number is taken before the chapter is added to the list, e.g. with two
            // chapters already present the new one gets 3.
            chapter.AddChapter(_chapters.Count + 1, label, isAccount, comment, value);
            _chapters.Add(chapter);
            CurrentEoPdfChapter = chapter;
            chapter.IsComment = isComment;
            chapter.IsAccountDetail = isAccountDetail;
        }

        /// <summary>
        /// Adds a top-level section with no number to the current chapter and makes it the current
        /// section. AddChapter must have been called first, or CurrentEoPdfChapter is null.
        /// </summary>
        public EoSection AddSection(string label, string[] value = null, int spacing = 0, bool needToc = true,
            string[] value2 = null, string comment = null, bool isTaxBalanceValue = true, bool needHeadNumber = true)
        {
            CurrentEoSection = CurrentEoPdfChapter.AddChildSection(null, label, value, spacing, needToc, value2,
                comment, null, isTaxBalanceValue, needHeadNumber, false, false, true, false);
            return CurrentEoSection;
        }

        /// <summary>
        /// Like the first overload but with an explicit number, an optional parent section and the
        /// last-value flag.
        /// </summary>
        public EoSection AddSection(string number, string label, string[] value = null, int spacing = 0, bool needToc = true,
          string[] value2 = null, string comment = null, bool isTaxBalanceValue = true, bool needHeadNumber = true, EoSection parent = null, bool isLastValue = false)
        {
            CurrentEoSection = CurrentEoPdfChapter.AddChildSection(parent, label, value, spacing, needToc, value2,
                comment, number, isTaxBalanceValue, needHeadNumber, false, isLastValue, true, false);
            return CurrentEoSection;
        }

        /// <summary>
        /// Adds a child section that is always listed in the TOC with no spacing, and passes the
        /// hypercube and hypercube header-row flags through to the chapter.
        /// </summary>
        public EoSection AddSection(EoSection parent, string label, string[] value = null, string comment = null,
        bool isTaxBalanceValue = true, bool needHeadNumber = true, bool isHypercube = false, bool isLastValue = false, bool isHeaderRowHypercube = false)
        {
            CurrentEoSection = CurrentEoPdfChapter.AddChildSection(parent, label, value, 0, true, null, comment, null,
                isTaxBalanceValue, needHeadNumber, isHypercube, isLastValue, true, isHeaderRowHypercube);
            return CurrentEoSection;
        }
        /// <summary>
        /// Adds a child section with spacing and lets the caller turn off the postfix number that
        /// the other overloads always pass as true.
        /// </summary>
        public EoSection AddSection(EoSection parent, string label, string[] value = null, int spacing = 0,
        string comment = null, bool isTaxBalanceValue = true, bool needHeadNumber = true, bool postfixNumber = true)
        {
            CurrentEoSection = CurrentEoPdfChapter.AddChildSection(parent, label, value, spacing, true, null, comment, null,
                isTaxBalanceValue, needHeadNumber, false, false, postfixNumber, false);
            return CurrentEoSection;
        }

        /// <summary>
        /// Adds a section under the current section and stores it as the current subsection.
        /// CurrentEoSection itself stays unchanged, so further subsections attach to the same
        /// parent.
        /// </summary>
        public void AddSubSection(string label, string[] value = null, int spacing = 0, bool needToc = true, string comment = null, bool isTaxBalanceValue = true)
        {
            _emptyRowCounter = 0;
            CurrentSubEoSection = CurrentEoPdfChapter.AddChildSection(CurrentEoSection, label, value, spacing, needToc, null, comment, null, isTaxBalanceValue, true, false, false, true, false);
        }
        /// <summary>
        /// Same as the other overload, but with an explicit number and no comment.
        /// </summary>
        public void AddSubSection(string number, string label, string[] value = null, int spacing = 0, bool needToc = true, bool isTaxBalanceValue = true)
        {
            _emptyRowCounter = 0;
            CurrentSubEoSection = CurrentEoPdfChapter.AddChildSection(CurrentEoSection, label, value, spacing, needToc, null, null, number, isTaxBalanceValue, true, false, false, true, false);
        }

        /// <summary>
        /// Adds a row to the current section, not to the current subsection. It needs a prior
        /// AddSection after the latest AddChapter, or CurrentEoSection is null.
        /// </summary>
        public void AddSectionContant(string label, string[] value, bool isDifferentRow = false, bool isLastItem=false)
        {
            _emptyRowCounter = 0;
            CurrentEoSection.AddContent(label, value, CurrentEoPdfChapter, isDifferentRow, isLastItem);
        }

        /// <summary>
        /// Inserts a top-level section with a single-space label that is left out of the TOC. The
        /// new section is not stored, so the current section stays as it was.
        /// </summary>
        public void AddEmptySection()
        {
            CurrentEoPdfChapter.AddChildSection(null, " ", null, 0, false, null, null, null, true, true, false, false, true, false);
        }

        /// <summary>
        /// Adds a row with a single-space label and no values to the current section.
        /// </summary>
        public void AddEmptyContant()
        {
            CurrentEoSection.AddContent(" ", null, CurrentEoPdfChapter, false, false);
        }
        #endregion

        #region testconvert
        /// <summary>
        /// Converts the page at the URL through HtmlToPdf, stamps the metadata from AddPdfInfos and
        /// saves to targetPath. Any exception, including one from saving, is swallowed and reported
        /// as false.
        /// </summary>
        public bool ConvertUrlToPdf(string url, string targetPath)
        {
            try
            {
                Stream outputStream = new MemoryStream();
                HtmlToPdfResult res = HtmlToPdf.ConvertUrl(url, outputStream);
                AddPdfInfos(res.PdfDocument).Save(targetPath);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Same flow as ConvertUrlToPdf, but from an HTML string: true on success, false on any
        /// exception.
        /// </summary>
        public bool ConvertHtmlToPdf(string htmlString, string targetPath)
        {
            try
            {
                Stream outputStream = new MemoryStream();
                HtmlToPdfResult res = HtmlToPdf.ConvertHtml(htmlString, outputStream);
                AddPdfInfos(res.PdfDocument).Save(targetPath);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Writes the current time and any non-null name, subname, creator and program version into
        /// the document info. ProgramVersion goes into both Creator and Producer, and with null
        /// _infos only the document itself is returned, unchanged.
        /// </summary>
        private PdfDocument AddPdfInfos(PdfDocument doc)
        {
            if (_infos != null)
            {
                doc.Info.CreationDate = System.DateTime.Now;
                if (_infos.ProgramVersion != null)
                    doc.Info.Creator = _infos.ProgramVersion;
                if (_infos.ProgramVersion != null)
                    doc.Info.Producer = _infos.ProgramVersion;
                if (_infos.Name != null)
                    doc.Info.Title = _infos.Name;
                if (_infos.SubName != null)
                    doc.Info.Subject = _infos.SubName;
                if (_infos.Creator != null)
                    doc.Info.Author = _infos.Creator;
            }
            return doc;
        }
        #endregion
    }
}
