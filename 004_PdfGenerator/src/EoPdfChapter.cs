/*
 * Builds the numbered chapter and section content of a PDF document with the EO.Pdf ACM layout
 * classes. AddChapter starts a chapter: it resets and then sets the shared mode flags on
 * EoPdfGenerator from the chapter label, builds the heading, and records the bookmark and
 * table-of-contents rows. AddChildSection then appends numbered sections, either straight into the
 * chapter or under a parent section, and inserts manual page breaks whenever the shared
 * EoPdfGenerator.PageRowCount reaches a per-page limit, repeating the column header on the new
 * page. Value strings holding a small HTML subset become ACM content through
 * GenerateFomattedContent, GetPart, FormatLines and CreateFormattedContent. AddChapter must run
 * before AddChildSection and AddColumnHeader, because they read _chapter, Number and Label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EO.Pdf;
using EO.Pdf.Acm;
using Localisation = eBalanceKitResources.Localisation;
using System.Drawing;
using System.Net;

namespace PdfGenerator
{
    /// <summary>
    /// The class derives from AcmContent, but the content it builds is collected in the separate
    /// _chapter container, which callers reach through ChapterContent.
    /// </summary>
    public class EoPdfChapter : AcmContent
    {
        /// <summary>
        /// Level passed to the latest AddChapter call; it becomes the leading digit of Number.
        /// </summary>
        private int _level;
        /// <summary>
        /// Container for the current chapter, replaced on every AddChapter call. It receives the
        /// heading, page breaks, the column header table and every section that has no parent.
        /// </summary>
        private AcmContent _chapter;
        /// <summary>
        /// Dotted prefix such as "3." that top-level section numbers extend, for example to "3.1.".
        /// </summary>
        public string Number;
        public string Label;
        /// <summary>
        /// Chapter number and label joined by a space. It is the bookmark title, and
        /// AddChildSection checks it for the Notes label when it styles values.
        /// </summary>
        public string Displaytext;
        public EoPdfInformations Infos;
        /// <summary>
        /// Maps each chapter container to its bookmark. It is created on first use in AddChapter,
        /// and each call adds a fresh _chapter key.
        /// </summary>
        public Dictionary<AcmContent, PdfBookmark> BookmarkElements;
        public PdfBookmark BookMark;
        /// <summary>
        /// Second table-of-contents map, filled in the same step as TableOfContants but with its
        /// own row object built by a separate AddContentToToc call.
        /// </summary>
        public Dictionary<AcmTableRow, PdfBookmark> TableOfContantsNumbers;
        /// <summary>
        /// For account chapters, value cells are right-aligned and the first section emits a header
        /// row with value column titles.
        /// </summary>
        public bool IsAccount;
        /// <summary>
        /// Count of top-level sections numbered so far in the current chapter. AddChapter resets
        /// it, and AddChildSection raises it only for sections that show a head number.
        /// </summary>
        int SectionCount = 0;
        public bool IsComment;
        public bool IsAccountDetail = false;
        /// <summary>
        /// Backing field for TableOfContants; it stays null until AddContentToToc creates it.
        /// </summary>
        private Dictionary<AcmTableRow, PdfBookmark> _tableofcontants;

        /// <summary>
        /// Table-of-contents rows mapped to the bookmark of their chapter. The setter assigns only
        /// when the new reference differs from the stored one.
        /// </summary>
        public Dictionary<AcmTableRow, PdfBookmark> TableOfContants
        {
            get { return _tableofcontants; }
            set
            {
                if (_tableofcontants != value)
                {
                    _tableofcontants = value;
                }
            }
        }
        private int _TOCMaxDeep = 2;

        /// <summary>
        /// Only the informations object is stored here. It supplies fonts, colours, widths, number
        /// formatting and the table factory; all chapter state is set later by AddChapter.
        /// </summary>
        public EoPdfChapter(EoPdfInformations infos) : base()
        {
            Infos = infos;
        }

        /// <summary>
        /// Null until AddChapter has run; after that it is the container built by the most recent
        /// call.
        /// </summary>
        public AcmContent ChapterContent
        {
            get { return _chapter; }
        }

        /// <summary>
        /// Starts a new chapter and returns this instance so that sections can be added next. It
        /// sets the shared EoPdfGenerator mode flags, builds the heading and any value text,
        /// applies the page-row bookkeeping, and registers the bookmark and the table-of-contents
        /// entry.
        /// </summary>
        public EoPdfChapter AddChapter(int level, string label, bool isAccount, string comment = null,
            string value = null)
        {
            // Holds the optional comment; it shares the label's table cell, so the comment sits
            // right after the label.
            AcmContent paragraph = new AcmContent();
            _chapter = new AcmContent();

            // All mode flags are cleared first, so a label that matches none of the cases below
            // runs in plain mode instead of keeping the mode of the previous chapter.
            EoPdfGenerator.IsBilanz = false;
            EoPdfGenerator.IsAppendix = false;
            EoPdfGenerator.IsReconciliationHeader = false;
            EoPdfGenerator.IsAppropriationProfit = false;
            EoPdfGenerator.IsTaxBValue = false;

            // A chapter that starts with rows already counted on the current page begins on a new
            // page. The counter restarts at zero and the page count goes up by one.
            if (EoPdfGenerator.PageRowCount > 0)
            {
                _chapter.Children.Add(new AcmPageBreak());
                EoPdfGenerator.PageRowCount = 0;
                EoPdfGenerator.PdfPageCount++;
            }

            // Balance and income statement labels must match exactly, with or without the
            // WithBalances suffix, and only for account chapters. In those cases the
            // reconciliation header follows the global IsReconciliation setting.
            if (label == Localisation.ResourcesExport.Balance + Localisation.ResourcesPdfExport.WithBalances && isAccount)
            {
                EoPdfGenerator.IsBilanz = true;
                EoPdfGenerator.IsReconciliationHeader = EoPdfGenerator.IsReconciliation;
            }
            else if (label == Localisation.ResourcesExport.Balance && isAccount)
            {
                EoPdfGenerator.IsBilanz = true;
                EoPdfGenerator.IsReconciliationHeader = EoPdfGenerator.IsReconciliation;
            }
            else if (label == Localisation.ResourcesExport.IncomeStatement + Localisation.ResourcesPdfExport.WithBalances && isAccount ||
                       label == Localisation.ResourcesExport.IncomeStatement && isAccount ||
                       label == Localisation.ResourcesExport.IncomeStatement1 + Localisation.ResourcesPdfExport.WithBalances && isAccount ||
                       label == Localisation.ResourcesExport.IncomeStatement1 && isAccount)
            {

                EoPdfGenerator.IsBilanz = true;
                EoPdfGenerator.IsReconciliationHeader = EoPdfGenerator.IsReconciliation;
            }
            else if (label.Contains(Localisation.ResourcesExport.DeterminationOfTaxableIncome) && isAccount ||
                        label.Contains(Localisation.ResourcesExport.DeterminationOfTaxableIncome) && isAccount ||
                        label.Contains(Localisation.ResourcesExport.DeterminationOfTaxableIncomeBusinessPartnership) && isAccount ||
                        label.Contains(Localisation.ResourcesExport.DeterminationOfTaxableIncomeSpecialCases) && isAccount)
            {
                EoPdfGenerator.IsBilanz = true;
                EoPdfGenerator.IsReconciliationHeader = false;
                EoPdfGenerator.IsTaxBValue = true;
            }
            else if (label.Contains(Localisation.ResourcesExport.Notes))
            {
                EoPdfGenerator.IsAppendix = true;
            }
            else if (label.Contains(Localisation.ResourcesExport.AppropriationProfit + Localisation.ResourcesPdfExport.WithBalances) ||
                    label.Contains(Localisation.ResourcesExport.AppropriationProfit))
            {
                EoPdfGenerator.IsAppropriationProfit = true;
                EoPdfGenerator.IsReconciliationHeader = EoPdfGenerator.IsReconciliation;
            }

            // Section numbering restarts for every chapter. With level 3, Number becomes "3." and
            // the first top-level section becomes "3.1.".
            SectionCount = 0;
            _level = level;
            IsAccount = isAccount;
            Label = label;
            // Invariant culture keeps the digits free of culture-specific formatting, because
            // these numbers are later split on '.' to find the depth.
            Number = _level.ToString(CultureInfo.InvariantCulture) + ".";
            AcmText number = new AcmText(level.ToString(CultureInfo.InvariantCulture) + ".");
            number.Style.FontName = Infos.DefaultFontName;
            number.Style.SetFontStyle(FontStyle.Bold);
            number.Style.SetFontSize(10);
            number.Style.ForegroundColor = Infos.BaseColor;
            AcmText currentLabel = new AcmText(label);
            currentLabel.Style.FontName = Infos.DefaultFontName;
            currentLabel.Style.SetFontStyle(FontStyle.Bold);
            currentLabel.Style.SetFontSize(10);

            if (!string.IsNullOrEmpty(comment))
            {
                AcmText lblComment = new AcmText(" (" + comment + ")");  
                lblComment.Style.FontName = Infos.DefaultFontName;
                lblComment.Style.SetFontStyle(FontStyle.Regular);
                lblComment.Style.SetFontSize(10);
                lblComment.Style.Padding.Left = 0.4f;
                paragraph.Children.Add(lblComment);
            }

            // Two-column heading table: the coloured bold number in the first cell, and the bold
            // label followed by the optional comment in the second.
            AcmTable table = new AcmTable(0.5f, -5);
            table.Style.Padding.Top = 0.1f;
            AcmTableRow row = new AcmTableRow(new AcmTableCell(number),
                new AcmTableCell(currentLabel, paragraph));
            table.Rows.Add(row);
            // The heading row counts as one row toward the page limit.
            EoPdfGenerator.PageRowCount++;

            // The optional value is HTML-decoded, turned into formatted content and placed in one
            // cell that spans both heading columns, left-aligned.
            if (!string.IsNullOrEmpty(value))
            {
                List<AcmContent> valuesToAdd = GenerateFomattedContent(WebUtility.HtmlDecode(value));
                AcmTableCell valueCell = new AcmTableCell() {ColSpan = 2};
                foreach (AcmContent valueToAdd in valuesToAdd)
                {
                    valueToAdd.Style.SetHorizontalAlign(AcmHorizontalAlign.Left);
                    valueCell.Children.Add(valueToAdd);
                }
                AcmTableRow valueRow = new AcmTableRow(valueCell);
                table.Rows.Add(valueRow);

                // Each "<br />"-separated piece of the raw value counts as one row. "a<br />b<br
                // />c" adds 3, and a value without breaks still adds 1, because Regex.Split
                // returns the whole string.
                var rowCounterForValue = Regex.Split(value, "<br />").Count();
                EoPdfGenerator.PageRowCount += rowCounterForValue;
            }

            // In IsBilanz mode, a heading that has already filled the page advances the page count
            // and clears the counter; no page break element is added here.
            if (EoPdfGenerator.IsBilanz && EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
            {
                EoPdfGenerator.PdfPageCount++;
                EoPdfGenerator.PageRowCount = 0;
            }

            Displaytext = Number + " " + label;
            // The heading table is wrapped in a single cell of a page-wide table, and that wrapper
            // counts as another row.
            AcmTable maintable = new AcmTable(Infos.PageWidth);
            AcmTableRow mainrow = new AcmTableRow(new AcmTableCell(new AcmParagraph(table)));
            maintable.Rows.Add(mainrow);
            EoPdfGenerator.PageRowCount++;

            // In reconciliation mode the limit is RowPerPageReconciliation. When it is reached,
            // the wrapper is flushed and a page break added, and maintable is replaced by a fresh
            // table whose first row is the repeated column header.
            if (EoPdfGenerator.IsReconciliationHeader)
            {
                if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                {
                    if (maintable.Rows.Count > 0) _chapter.Children.Add(maintable);

                    _chapter.Children.Add(new AcmPageBreak());

                    // Five blank titles are passed to Infos.CreateTable to get a new empty table
                    // after the break; the visible column titles come from AddColumnHeader.
                    var emptyHeader = new string[5];
                    for (int i = 0; i < 5; i++)
	                {
		                emptyHeader[i] = string.Empty;
	                }
                    maintable = Infos.CreateTable(emptyHeader);
                    
                    if (!EoPdfGenerator.IsAppendix)
                    {
                        maintable.Rows.Add(AddColumnHeader());
                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }
            }
            else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                     EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
            {
                if (maintable.Rows.Count > 0) _chapter.Children.Add(maintable);

                _chapter.Children.Add(new AcmPageBreak());
                var emptyHeader = new string[5];
                for (int i = 0; i < 5; i++)
                {
                    emptyHeader[i] = string.Empty;
                }
                maintable = Infos.CreateTable(emptyHeader);
                maintable.Rows.Add(AddColumnHeader());
                EoPdfGenerator.PdfPageCount++;
                EoPdfGenerator.PageRowCount = 0;
            }
            
            // maintable is either the heading wrapper or, after a break, the new table with the
            // column header; it is appended only when it has rows.
            if (maintable.Rows.Count > 0) _chapter.Children.Add(maintable);

            if (level == 1)
            {
                Number = level.ToString(CultureInfo.InvariantCulture) + ".";
            }

            // The bookmark is created only on the first AddChapter call of this instance. Later
            // calls reuse it, together with its first title, for the new chapter container.
            if (BookMark == null)
            {
                BookMark = new PdfBookmark(Displaytext);
            }

            if (BookmarkElements == null)
            {
                BookmarkElements = new Dictionary<AcmContent, PdfBookmark>();
            }
            BookmarkElements.Add(_chapter, BookMark);

            // AddContentToToc also creates both table-of-contents dictionaries when they are null,
            // which is why it runs before TableOfContants is read on the next line.
            AcmTableRow newRow = AddContentToToc(Number, Label);
            if (!TableOfContants.ContainsKey(newRow))
            {
                TableOfContants.Add(newRow, BookMark);
                TableOfContantsNumbers.Add(AddContentToToc(Number, Label), BookMark);
            }
            
            return this;
        }

        /// <summary>
        /// Builds one table-of-contents row for a dotted number and label. The depth is the count
        /// of non-empty parts between dots, so "3." has depth 1 and "3.2." has depth 2. Depth 1
        /// gets a bold 10pt number in the base colour and three cells; deeper entries get a 9pt
        /// label, an indented number with an arrow, and two cells.
        /// </summary>
        private AcmTableRow AddContentToToc(string pNumber, string pLabel)
        {
            if (TableOfContants == null)
            {
                TableOfContants = new Dictionary<AcmTableRow, PdfBookmark>();
            }
            if (TableOfContantsNumbers == null)
            {
                TableOfContantsNumbers = new Dictionary<AcmTableRow, PdfBookmark>();
            }
            AcmTableRow row = new AcmTableRow();
            string[] deep = pNumber.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
            // Top padding used only for top-level entries, to separate chapters in the contents;
            // deeper entries use 0.1.
            float padding = 0.3f;
            if (deep.Length == 1)
            {
                AcmText lblNumberTOC = new AcmText(pNumber);
                lblNumberTOC.Style.FontName = Infos.DefaultFontName;
                lblNumberTOC.Style.SetFontStyle(FontStyle.Bold);
                lblNumberTOC.Style.SetFontSize(10);
                lblNumberTOC.Style.ForegroundColor = Infos.BaseColor;
                AcmText lblLabelTOC = new AcmText(pLabel);
                lblLabelTOC.Style.FontName = Infos.DefaultFontName;
                lblLabelTOC.Style.SetFontStyle(FontStyle.Bold);
                lblLabelTOC.Style.Padding.Left = 0.6f;
                lblLabelTOC.Style.SetFontSize(10);

                AcmTableCell emptyCellTOCNumber = new AcmTableCell(lblNumberTOC);
                emptyCellTOCNumber.Style.SetHorizontalAlign(AcmHorizontalAlign.Left);
                emptyCellTOCNumber.Style.Padding.Top = padding;
                emptyCellTOCNumber.Style.Padding.Bottom = 0.2f;

                AcmTableCell emptyCellTOCLabel = new AcmTableCell(lblLabelTOC);
                emptyCellTOCLabel.Style.SetHorizontalAlign(AcmHorizontalAlign.Left);
                emptyCellTOCLabel.Style.Padding.Top = padding;
                emptyCellTOCLabel.Style.Padding.Bottom = 0.2f;

                // Right-aligned value cell, left empty by this method.
                AcmTableCell emptyCellTOCValue = new AcmTableCell();
                emptyCellTOCValue.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                emptyCellTOCValue.Style.Padding.Top = padding;
                emptyCellTOCValue.Style.Padding.Bottom = 0.2f;

                // The inner table's first column is sized from the number's text width at 10pt, so
                // the label follows right after the number.
                AcmTable table = new AcmTable(Infos.CalculateWidthByText(pNumber, 10f, false), -3);
                table.Rows.Add(new AcmTableRow(emptyCellTOCNumber, emptyCellTOCLabel));
                
                row.Cells.Add(new AcmTableCell(table));
                row.Cells.Add(emptyCellTOCValue);
                row.Cells.Add(new AcmTableCell());
            }
            else
            {
                AcmText lblLabelTOC = new AcmText(pLabel);
                lblLabelTOC.Style.FontName = Infos.DefaultFontName;
                lblLabelTOC.Style.SetFontStyle(FontStyle.Bold);
                lblLabelTOC.Style.SetFontSize(9);
                lblLabelTOC.Style.Padding.Left = 0.2f;
                // The indent grows with depth: "3.2." has depth 2 and gets 2 × 0.07 = 0.14, and
                // "3.2.1." gets 0.21.
                AcmContent lblNumberTOC = Infos.FormattedNumber(pNumber, deep.Length * 0.07f, true, lblLabelTOC.Style.FontSize.Value);

                // The number cell holds the formatted number followed by the "-" arrow from
                // Infos.AddArrow, sized to the label's 9pt font.
                AcmTableCell emptyCellTOCNumber = new AcmTableCell(lblNumberTOC, Infos.AddArrow(lblLabelTOC.Style.FontSize.Value, "-"));

                emptyCellTOCNumber.Style.SetVerticalAlign(AcmVerticalAlign.Middle);
                emptyCellTOCNumber.Style.SetHorizontalAlign(AcmHorizontalAlign.Left);
                emptyCellTOCNumber.Style.Padding.Top = 0.1f;

                AcmTableCell emptyInnerParentNumber = new AcmTableCell(lblLabelTOC);
                emptyInnerParentNumber.Style.SetHorizontalAlign(AcmHorizontalAlign.Left);
                emptyInnerParentNumber.Style.Padding.Top = 0.1f;

                AcmTableCell emptyCellTOCValue = new AcmTableCell();
                emptyCellTOCValue.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                emptyCellTOCValue.Style.Padding.Top = 0.1f;

                AcmTable table = new AcmTable(Infos.CalculateWidthByText(pNumber, 9f, true), -3);
                table.Rows.Add(new AcmTableRow(emptyCellTOCNumber, emptyInnerParentNumber));
                row.Cells.Add(new AcmTableCell(table));
                row.Cells.Add(emptyCellTOCValue);
            }
            return row;
        }

        /// <summary>
        /// Adds one section and returns it. With no parent, the section goes straight into the
        /// chapter and is numbered from SectionCount. With a parent, it goes into the parent and is
        /// numbered from the parent's SubLevel. Both paths build a heading row that carries the
        /// value cells, an optional value2 row, and page breaks with repeated column headers.
        /// AddChapter must have run first, because _chapter and Number are read.
        /// </summary>
        public EoSection AddChildSection(EoSection parentEoSection,
            string label, 
            string[] value, 
            int spacingLevel = 0, 
            bool needTOC = true, 
            string[] value2 = null, 
            string comment = null, 
            string innerNumber = null, 
            bool isTaxBalanceValue = true, 
            bool needHeadNumber = true, 
            bool isHypercube = false, 
            bool isLastValue = false,
            bool postfixNumber = true,
            bool isHeaderRowHypercube = false)
        {
            // Top alignment is used only when the first value carries the "<ebk>" marker and the
            // row is not a hypercube; a null or empty value array gives Middle.
            AcmVerticalAlign verticalAlign = value != null 
                && value.Count() > 0 
                && value[0] != null 
                && value[0].Contains("<ebk>") 
                && !isHypercube ? AcmVerticalAlign.Top : AcmVerticalAlign.Middle;

            // For hypercube rows the comment carries the values, separated by semicolons: "1;2;3"
            // gives three values. The comment is then cleared, so it does not also appear after
            // the label.
            if (isHypercube && !string.IsNullOrEmpty(comment))
            {
                value = comment.Split(';');
                comment = null;
            }

            // This test limits the column header table to the start of an account chapter, while
            // the chapter holds only its heading, possibly with a page break before it.
            if (_chapter.Children.Count == 1 || _chapter.Children.Count == 2)
            {
                if (IsAccount)
                {
                    var headerColumns = new string[5];
                    for (int i = 0; i < 5; i++)
                    {
                        headerColumns[i] = string.Empty;
                    }
                    AcmTable headerTable = Infos.CreateTable(headerColumns);
                    // The caller's flag overwrites the IsTaxBValue set by AddChapter;
                    // AddColumnHeader reads it again whenever it repeats the header after a page
                    // break.
                    EoPdfGenerator.IsTaxBValue = isTaxBalanceValue;

                    // Used for no value or a single value outside AppropriationProfit mode: four
                    // empty cells, then one right-aligned title cell.
                    if ((value == null || value.Length == 1) && !EoPdfGenerator.IsAppropriationProfit)
                    {
                        AcmTableRow valueHeaderRow = new AcmTableRow(new AcmTableCell());
                        valueHeaderRow.Style.Padding.Bottom = 0.3f;
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        // The two-line Handeksbilanzwert / Steuerbilanzwert title is shown only
                        // for tax balance values that are not on the German tax balance sheet.
                        // Otherwise SteuerbilanzwertOrHandeksbilanzwert picks one of the two
                        // titles.
                        if (isTaxBalanceValue && !EoPdfGenerator.IsGermanTaxBalanceSheet)
                        {
                            AcmText commercialValue = new AcmText(Localisation.ResourcesExport.Handeksbilanzwert + " /");
                            commercialValue.Style.SetFontSize(8.5f);
                            commercialValue.Style.FontName = Infos.DefaultFontName;
                            commercialValue.Style.SetFontStyle(FontStyle.Bold);
                            AcmText taxValue = new AcmText(Localisation.ResourcesExport.Steuerbilanzwert);
                            taxValue.Style.SetFontSize(8.5f);
                            taxValue.Style.FontName = Infos.DefaultFontName;
                            taxValue.Style.SetFontStyle(FontStyle.Bold);
                            AcmTableCell valueHeaderCell = new AcmTableCell(commercialValue, new AcmLineBreak(), taxValue);
                            valueHeaderCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                            valueHeaderRow.Cells.Add(valueHeaderCell);
                        }
                        else
                        {
                            AcmText valueText = new AcmText(EoPdfGenerator.SteuerbilanzwertOrHandeksbilanzwert ? Localisation.ResourcesExport.Steuerbilanzwert : Localisation.ResourcesExport.Handeksbilanzwert);
                            valueText.Style.SetFontSize(8.5f);
                            valueText.Style.FontName = Infos.DefaultFontName;
                            valueText.Style.SetFontStyle(FontStyle.Bold);
                            AcmTableCell valueHeaderCell = new AcmTableCell(valueText);
                            valueHeaderCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                            valueHeaderRow.Cells.Add(valueHeaderCell);
                        }
                        headerTable.Rows.Add(valueHeaderRow);
                        EoPdfGenerator.PageRowCount++;
                    }
                    else if (EoPdfGenerator.IsReconciliationHeader)
                    {
                        AcmText currentPeriod = new AcmText(Localisation.ResourcesExport.Überleitung_aktuell + " / ");
                        currentPeriod.Style.SetFontSize(8.5f);
                        currentPeriod.Style.FontName = Infos.DefaultFontName;
                        currentPeriod.Style.SetFontStyle(FontStyle.Bold);
                        AcmText previousPeriod = new AcmText(Localisation.ResourcesExport.Vorperloden);
                        previousPeriod.Style.SetFontSize(8.5f);
                        previousPeriod.Style.FontName = Infos.DefaultFontName;
                        previousPeriod.Style.SetFontStyle(FontStyle.Bold);
                        AcmTableCell periodCell = new AcmTableCell(currentPeriod, new AcmLineBreak(), previousPeriod);
                        periodCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                        AcmText commercialValue = new AcmText(Localisation.ResourcesExport.Handeksbilanzwert);
                        commercialValue.Style.SetFontSize(8.5f);
                        commercialValue.Style.FontName = Infos.DefaultFontName;
                        commercialValue.Style.SetFontStyle(FontStyle.Bold);
                        AcmTableCell commercialValueCell = new AcmTableCell(commercialValue);
                        commercialValueCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                        AcmText taxValue = new AcmText(Localisation.ResourcesExport.Steuerbilanzwert);
                        taxValue.Style.SetFontSize(8.5f);
                        taxValue.Style.FontName = Infos.DefaultFontName;
                        taxValue.Style.SetFontStyle(FontStyle.Bold);
                        AcmTableCell taxValueCell = new AcmTableCell(taxValue);
                        taxValueCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                        AcmTableRow reconciliationHeaderRow = new AcmTableRow(new AcmTableCell(), new AcmTableCell(), new AcmTableCell(),
                            periodCell,
                            commercialValueCell,
                            taxValueCell);
                        headerTable.Rows.Add(reconciliationHeaderRow);
                        reconciliationHeaderRow.Style.Padding.Bottom = 0.3f;
                        EoPdfGenerator.PageRowCount++;

                        // When the header row reaches the reconciliation limit, the table is
                        // flushed, a page break added, and a new table started, with the column
                        // header unless this is a hypercube header row.
                        if (EoPdfGenerator.IsReconciliationHeader && EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                        {
                            if (headerTable.Rows.Count > 0) _chapter.Children.Add(headerTable);
                            _chapter.Children.Add(new AcmPageBreak());

                            headerTable = Infos.CreateTable(headerColumns);

                            if (!isHeaderRowHypercube)
                            {
                                headerTable.Rows.Add(AddColumnHeader());
                            }

                            EoPdfGenerator.PdfPageCount++;
                            EoPdfGenerator.PageRowCount = 0;
                        }
                    }
                    else
                    {
                        AcmTableRow valueHeaderRow = new AcmTableRow(new AcmTableCell());
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        valueHeaderRow.Cells.Add(new AcmTableCell());
                        valueHeaderRow.Style.Padding.Bottom = 0.3f;
                        if (isTaxBalanceValue && !EoPdfGenerator.IsGermanTaxBalanceSheet)
                        {
                            AcmText commercialValue = new AcmText(Localisation.ResourcesExport.Handeksbilanzwert + " /");
                            commercialValue.Style.SetFontSize(8.5f);
                            commercialValue.Style.FontName = Infos.DefaultFontName;
                            commercialValue.Style.SetFontStyle(FontStyle.Bold);
                            AcmText taxValue = new AcmText(Localisation.ResourcesExport.Steuerbilanzwert);
                            taxValue.Style.SetFontSize(8.5f);
                            taxValue.Style.FontName = Infos.DefaultFontName;
                            taxValue.Style.SetFontStyle(FontStyle.Bold);
                            AcmTableCell valueHeaderCell = new AcmTableCell(commercialValue, new AcmLineBreak(), taxValue);
                            valueHeaderCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                            valueHeaderRow.Cells.Add(valueHeaderCell);
                        }
                        else
                        {
                            AcmText valueText = new AcmText(EoPdfGenerator.SteuerbilanzwertOrHandeksbilanzwert ? Localisation.ResourcesExport.Steuerbilanzwert : Localisation.ResourcesExport.Handeksbilanzwert);
                            valueText.Style.SetFontSize(8.5f);
                            valueText.Style.FontName = Infos.DefaultFontName;
                            valueText.Style.SetFontStyle(FontStyle.Bold);
                            AcmTableCell valueHeaderCell = new AcmTableCell(valueText);
                            valueHeaderCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                            valueHeaderRow.Cells.Add(valueHeaderCell);
                        }
                        headerTable.Rows.Add(valueHeaderRow);
                        EoPdfGenerator.PageRowCount++;

                        if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader &&
                            EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
                        {
                            if (headerTable.Rows.Count > 0) _chapter.Children.Add(headerTable);
                            _chapter.Children.Add(new AcmPageBreak());

                            headerTable = Infos.CreateTable(headerColumns);

                            if (!isHeaderRowHypercube)
                            {
                                headerTable.Rows.Add(AddColumnHeader());
                            }

                            EoPdfGenerator.PdfPageCount++;
                            EoPdfGenerator.PageRowCount = 0;
                        }
                    }

                    // The header table, or the new one after a break, is appended to the chapter
                    // only when it has rows.
                    if (headerTable.Rows.Count > 0) _chapter.Children.Add(headerTable);
                }
            }

            // The label text is bold 8.5pt with a small left padding.
            EoSection section = new EoSection();
            AcmText sectioncontent = new AcmText(label);
            sectioncontent.AutoTrim = false;
            sectioncontent.Style.FontName = Infos.DefaultFontName;
            sectioncontent.Style.SetFontSize(8.5f);
            sectioncontent.Style.SetFontStyle(FontStyle.Bold);
            sectioncontent.Style.Padding.Left = 0.05f;
            bool isNeedHeadNumber = needHeadNumber;

            // Top-level path. The number is Number plus the next section count, so "3." with
            // SectionCount 1 gives "3.2.". With innerNumber "a)" it gives "3.a)", and with an
            // empty chapter number just "a)".
            if (parentEoSection == null)
            {
                section.CurrentLevel = SectionCount + 1;
                section.TotalLevel = 1;

                if (string.IsNullOrEmpty(innerNumber))
                {
                    section.Number = Number + section.CurrentLevel.ToString(CultureInfo.InvariantCulture) + ".";
                }
                else
                {
                    if (string.IsNullOrEmpty(Number))
                    {
                        section.Number = innerNumber;
                    }
                    else
                    {
                        section.Number = Number + innerNumber;
                    }
                }

                section.Displaytext = section.Number + " " + label;
                // The indent is (TotalLevel + spacingLevel) × 0.07: 0.07 with no extra spacing,
                // 0.21 with spacingLevel 2.
                AcmContent numbersectioncontent = Infos.FormattedNumber(section.Number, (section.TotalLevel + spacingLevel) * 0.07f, isNeedHeadNumber, sectioncontent.Style.FontSize.Value);
                // ptable is the values table built from the value array; its column count sets how
                // long a label can be before it is counted as wrapping.
                AcmTable ptable = Infos.CreateTable(value);
                AcmTable ptable3 = null;
                // A label over 100 characters in a table of at most two columns, or over 70
                // characters in a wider table, adds one extra row to the page counter; an
                // 85-character label in a four-column table counts one extra row.
                if(ptable.Columns.Count <= 2)
                {
                    if(label.Length > 100)
                    {
                        EoPdfGenerator.PageRowCount++;
                    }
                } 
                else if (label.Length > 70)
                {
                    EoPdfGenerator.PageRowCount++;
                }
                AcmContent commentContent = new AcmContent();
                if (!string.IsNullOrEmpty(comment))
                {
                    AcmText lblComment = new AcmText(" (" + comment + ")");
                    lblComment.Style.FontName = Infos.DefaultFontName;
                    lblComment.Style.SetFontSize(8.5f);
                    lblComment.Style.SetFontStyle(FontStyle.Regular);
                    lblComment.Style.Padding.Left = 0.1f;
                    commentContent.Children.Add(lblComment);
                }
                AcmText emptyNumber = new AcmText(section.Number);
                emptyNumber.Style.FontName = Infos.DefaultFontName;
                emptyNumber.Style.SetFontSize(8.5f);
                emptyNumber.Style.SetFontStyle(FontStyle.Regular);

                // The heading table's first column is sized from the formatted number plus its
                // indent. With an inner number, a second column is sized to that number's text.
                AcmTable heaederTable = null;
                if (string.IsNullOrEmpty(innerNumber))
                {
                    heaederTable = new AcmTable(
                            Infos.CalculateCellWidth(numbersectioncontent, (section.TotalLevel + spacingLevel) * 0.07f),
                            -5);
                }
                else
                {
                    heaederTable = new AcmTable(
                            Infos.CalculateCellWidth(numbersectioncontent, (section.TotalLevel + spacingLevel) * 0.07f),
                            Infos.CalculateCellWidth(emptyNumber, 0),
                            -5);
                }
                heaederTable.Style.SetVerticalAlign(verticalAlign);
                // The number cell holds the formatted number and the "-" arrow; its vertical
                // alignment follows the value's Top or Middle choice.
                var emptyCell1 = new AcmTableCell(numbersectioncontent, Infos.AddArrow(sectioncontent.Style.FontSize.Value, "-"));
                emptyCell1.Style.SetVerticalAlign(verticalAlign);
                emptyCell1.Style.Padding.Left = 0.15f;
                AcmTableCell numberCell = new AcmTableCell(sectioncontent, commentContent);
               
                if (string.IsNullOrEmpty(innerNumber))
                {
                    AcmTableRow rHeader = new AcmTableRow(
                        emptyCell1, numberCell);
                    rHeader.Style.Padding.Bottom = 0.3f;
                    heaederTable.Rows.Add(rHeader);

                    // Page check before the heading row is counted. Reconciliation breaks one row
                    // before its limit, so with a limit of 40 a count of 39 already breaks; other
                    // IsBilanz pages use the account or hypercube limit.
                    if (EoPdfGenerator.IsReconciliationHeader)
                    {
                        if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation - 1)
                        {
                            // Rows already in ptable stay before the break, in the section; ptable
                            // is then replaced by a new table that starts with the repeated column
                            // header.
                            if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                            section.Children.Add(new AcmPageBreak());

                            var emptyHeader = new string[5];
                            for (int i = 0; i < 5; i++)
                            {
                                emptyHeader[i] = string.Empty;
                            }
                            ptable = Infos.CreateTable(emptyHeader);

                            if (!isHeaderRowHypercube)
                            {
                                ptable.Rows.Add(AddColumnHeader());
                            }

                            EoPdfGenerator.PdfPageCount++;
                            EoPdfGenerator.PageRowCount = 0;
                        }
                    }
                    else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                        EoPdfGenerator.PageRowCount >= rowPerPageCountSelect(isHeaderRowHypercube))
                    {
                        if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                        section.Children.Add(new AcmPageBreak());

                        var emptyHeader = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            emptyHeader[i] = string.Empty;
                        }
                        ptable = Infos.CreateTable(emptyHeader);

                        if (!isHeaderRowHypercube)
                        {
                            ptable.Rows.Add(AddColumnHeader());
                        }
                        
                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                    
                }
                else
                {
                    // With an inner number, that number leads the row, right-aligned, before the
                    // arrow cell and the label cell.
                    var emptyNumberCell = new AcmTableCell(emptyNumber);
                    emptyNumberCell.Style.Padding.Left = 0.15f;
                    emptyNumberCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);

                    AcmTableRow rHeader = new AcmTableRow(emptyNumberCell, emptyCell1, numberCell);
                    rHeader.Style.Padding.Bottom = 0.3f;
                    heaederTable.Rows.Add(rHeader);

                    if (EoPdfGenerator.IsReconciliationHeader)
                    {
                        if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation - 1)
                        {
                            if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                            section.Children.Add(new AcmPageBreak());

                            var emptyHeader = new string[5];
                            for (int i = 0; i < 5; i++)
                            {
                                emptyHeader[i] = string.Empty;
                            }
                            // In this branch the table created after the break is kept in ptable3,
                            // which is later placed in the content ahead of ptable.
                            ptable3 = Infos.CreateTable(emptyHeader);

                            if (!isHeaderRowHypercube)
                            {
                                ptable3.Rows.Add(AddColumnHeader());
                            }

                            EoPdfGenerator.PdfPageCount++;
                            EoPdfGenerator.PageRowCount = 0;
                        }
                    }
                    else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                        EoPdfGenerator.PageRowCount >= rowPerPageCountSelect(isHeaderRowHypercube))
                    {
                        if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                        section.Children.Add(new AcmPageBreak());

                        var emptyHeader = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            emptyHeader[i] = string.Empty;
                        }
                        ptable = Infos.CreateTable(emptyHeader);

                        if (!isHeaderRowHypercube)
                        {
                            ptable.Rows.Add(AddColumnHeader());
                        }

                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }

                // The heading table goes into a single cell of the row that will also carry the
                // value cells. When ptable already has rows, that cell spans three columns.
                AcmTableCell verticalAlignmentCell = new AcmTableCell(heaederTable);
                verticalAlignmentCell.Style.SetVerticalAlign(verticalAlign);
                AcmTableRow verticalAlignmentRow = new AcmTableRow(verticalAlignmentCell);
                verticalAlignmentRow.Style.Padding.Bottom = 0.3f;

                if (ptable.Rows.Count > 0)
                {
                    verticalAlignmentRow.Cells.First().ColSpan = 3;
                }


                // The heading and values row counts as one row, and the page is checked again
                // after adding it.
                ptable.Rows.Add(verticalAlignmentRow);
                EoPdfGenerator.PageRowCount++;

                if (EoPdfGenerator.IsReconciliationHeader)
                {
                    if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation - 1)
                    {
                        if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                        section.Children.Add(new AcmPageBreak());

                        var emptyHeader = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            emptyHeader[i] = string.Empty;
                        }
                        ptable = Infos.CreateTable(emptyHeader);

                        // In reconciliation mode the repeated column header is also skipped when
                        // this section carries the last value.
                        if (!isHeaderRowHypercube && !isLastValue)
                        {
                            ptable.Rows.Add(AddColumnHeader());
                        }

                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }
                else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                     EoPdfGenerator.PageRowCount >= rowPerPageCountSelect(isHeaderRowHypercube))
                {
                    if (ptable.Rows.Count > 0) section.Children.Add(ptable);
                    section.Children.Add(new AcmPageBreak());

                    var emptyHeader = new string[5];
                    for (int i = 0; i < 5; i++)
                    {
                        emptyHeader[i] = string.Empty;
                    }
                    ptable = Infos.CreateTable(emptyHeader);

                    if (!isHeaderRowHypercube)
                    {
                        ptable.Rows.Add(AddColumnHeader());
                    }

                    EoPdfGenerator.PdfPageCount++;
                    EoPdfGenerator.PageRowCount = 0;
                }

                // Collects the tables and page breaks of this section in order. Breaks on the
                // value2 row also go here, so everything is added to the section in one step.
                AcmContent content = new AcmContent();
                // Without values the row gets one empty bold cell: right-aligned for accounts,
                // centred otherwise.
                if (value == null)
                {
                    AcmText emptyValue = new AcmText(string.Empty);
                    emptyValue.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Left);
                    AcmTableCell valueCell = new AcmTableCell(emptyValue);
                    verticalAlignmentRow.Cells.Add(valueCell);
                    valueCell.Style.SetVerticalAlign(verticalAlign);
                    valueCell.Style.FontName = Infos.DefaultFontName;
                    valueCell.Style.SetFontStyle(FontStyle.Bold);
                    valueCell.Style.SetFontSize(8.5f);
                    valueCell.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Center);
                }
                else
                {
                    // Each value becomes one cell. A null or empty value is replaced by a single
                    // space, so GenerateFomattedContent still returns a blank text and a line
                    // break instead of an empty list.
                    foreach (string val in value)
                    {
                        string valueLine = string.IsNullOrEmpty(val) ? " " : val;
                        AcmTableCell valueCell = new AcmTableCell();
                        verticalAlignmentRow.Cells.Add(valueCell);
                        valueCell.Style.FontName = Infos.DefaultFontName;
                        valueCell.Style.SetFontSize(8.5f);
                        valueCell.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Left);
                        
                        // HtmlDecode turns entities such as "&amp;" back into characters before
                        // the markup is parsed into text, lists and tables.
                        List<AcmContent> list = GenerateFomattedContent(WebUtility.HtmlDecode(valueLine));

                        foreach (var l in list)
                        {
                            l.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Left);
                            valueCell.Children.Add(l);
                        }
                    }

                    // The second row is added only when at least one value2 entry is non-empty:
                    // {"", null} is skipped, while {"", "5"} is shown.
                    if (value2 != null)
                    {
                        bool isValidValue = false;
                        for (int i = 0; i < value2.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(value2[i]))
                            {
                                isValidValue = true;
                                break;
                            }
                        }

                        if(isValidValue)
                        {
                            var emptyRow = new AcmTableRow();
                            emptyRow.Style.Padding.Bottom = 0.3f;
                            
                            // The row is added and counted before its cells exist. If the page
                            // breaks here, the row stays in the flushed table, and the cells added
                            // below still appear there because the same row object is filled.
                            ptable.Rows.Add(emptyRow);
                            EoPdfGenerator.PageRowCount++;

                            if (EoPdfGenerator.IsReconciliationHeader)
                            {
                                if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                                {
                                    if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                                    content.Children.Add(new AcmPageBreak());

                                    var emptyHeader = new string[5];
                                    for (int i = 0; i < 5; i++)
                                    {
                                        emptyHeader[i] = string.Empty;
                                    }
                                    ptable = Infos.CreateTable(emptyHeader);

                                    if (!isHeaderRowHypercube)
                                    {
                                        ptable.Rows.Add(AddColumnHeader());
                                    }

                                    EoPdfGenerator.PdfPageCount++;
                                    EoPdfGenerator.PageRowCount = 0;
                                }
                            }
                            else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                                     EoPdfGenerator.PageRowCount >= rowPerPageCountSelect(isHeaderRowHypercube))
                            {
                                if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                                content.Children.Add(new AcmPageBreak());

                                var emptyHeader = new string[5];
                                for (int i = 0; i < 5; i++)
                                {
                                    emptyHeader[i] = string.Empty;
                                }
                                ptable = Infos.CreateTable(emptyHeader);

                                if (!isHeaderRowHypercube)
                                {
                                    ptable.Rows.Add(AddColumnHeader());
                                }

                                EoPdfGenerator.PdfPageCount++;
                                EoPdfGenerator.PageRowCount = 0;
                            }

                            // One empty leading cell, then one bold cell per value2 entry, aligned
                            // like the first value row.
                            emptyRow.Cells.Add(new AcmTableCell(new AcmText("")));

                            foreach (string val in value2)
                            {
                                AcmText emptyValue =new AcmText(val);
                                emptyValue.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Left);
                                AcmTableCell emptyCell = new AcmTableCell(emptyValue);
                                emptyRow.Cells.Add(emptyCell);
                                emptyCell.Style.FontName = Infos.DefaultFontName;
                                emptyCell.Style.SetFontStyle(FontStyle.Bold);
                                emptyCell.Style.SetFontSize(8.5f);
                                emptyCell.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Center);
                            }
                        }
                       
                    }
                }

                if (ptable3 != null)
                {
                    content.Children.Add(ptable3);
                }
                // The current ptable, either the original or the one started after the last break,
                // closes the section.
                if (ptable.Rows.Count > 0) content.Children.Add(ptable);

                section.Children.Add(content);
                _chapter.Children.Add(section);

                // Sections without a head number do not use up a number, so the next numbered
                // sibling keeps the sequence.
                if(isNeedHeadNumber)
                {
                    SectionCount++;
                }
            }
            else
            {
                // Child path. CurrentLevel comes from the parent's SubLevel only for
                // table-of-contents, non-hypercube rows; otherwise it keeps the value the new
                // EoSection starts with.
                if(needTOC && !isHypercube)
                {
                    section.CurrentLevel = parentEoSection.SubLevel + 1;
                }
                
                // The child number extends the parent's number: parent "3.2." with SubLevel 0
                // gives "3.2.1.". With postfixNumber false, the child keeps the parent's number
                // unchanged.
                section.Number = parentEoSection.Number;
                if(postfixNumber)
                {
                    section.Number += section.CurrentLevel.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".";
                }
                section.Displaytext = section.Number + " " + label;
                // TotalLevel counts the non-empty dotted parts: "3.2.1." gives 3 and an indent of
                // 3 × 0.09 = 0.27. Hypercube rows show neither a number nor an arrow.
                section.TotalLevel = section.Number.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length;
                var numberContent = Infos.FormattedNumber(isHypercube ? "" : section.Number, section.TotalLevel * 0.09f,
                    isNeedHeadNumber, sectioncontent.Style.FontSize.Value);
                AcmTable ptable = Infos.CreateTable(value);
                if (ptable.Columns.Count <= 2)
                {
                    if (label.Length > 100)
                    {
                        EoPdfGenerator.PageRowCount++;
                    }
                }
                else if (label.Length > 70)
                {
                    EoPdfGenerator.PageRowCount++;
                }
                AcmContent content = new AcmContent();
                AcmContent ccomment = new AcmContent();
                if (!string.IsNullOrEmpty(comment))
                {
                    AcmText lblComment = new AcmText(" (" + comment + ")");
                    lblComment.Style.FontName = Infos.DefaultFontName;
                    lblComment.Style.SetFontSize(8.5f);
                    lblComment.Style.SetFontStyle(FontStyle.Regular);
                    lblComment.Style.Padding.Left = 0.1f;
                    ccomment.Children.Add(lblComment);
                }
                AcmText emptyNumber = new AcmText(innerNumber);
                emptyNumber.Style.FontName = Infos.DefaultFontName;
                emptyNumber.Style.SetFontSize(8.5f);
                emptyNumber.Style.SetFontStyle(FontStyle.Regular);
                AcmTableCell emptyCell = new AcmTableCell(numberContent, Infos.AddArrow(sectioncontent.Style.FontSize.Value, isHypercube ? "" : "-"));
                emptyCell.Style.SetVerticalAlign(AcmVerticalAlign.Top);


                AcmTableCell numberCell = new AcmTableCell(sectioncontent, ccomment);
                AcmTable ptable3 = null;
                if (string.IsNullOrEmpty(innerNumber))
                {
                    // Without an inner number, the heading table's first column is sized from the
                    // number's text width at the label's font size.
                    ptable3 = new AcmTable(Infos.CalculateWidthByText(section.Number, sectioncontent.Style.FontSize.Value, true), -3);
                }
                else
                {
                    // With an inner number, the widths come from the arrow cell with its indent
                    // and from the inner number text, giving three columns.
                    ptable3 = new AcmTable(Infos.CalculateCellWidth(emptyCell, (section.TotalLevel + spacingLevel) * 0.07f), Infos.CalculateCellWidth(emptyNumber, 0), -5);
                }
                AcmTableRow headerRow = null;
                if(string.IsNullOrEmpty(innerNumber))
                {
                    headerRow = new AcmTableRow(emptyCell, numberCell);
                }
                else
                {
                    headerRow = new AcmTableRow(emptyCell, new AcmTableCell(emptyNumber), numberCell);
                }
                headerRow.Style.Padding.Bottom = 0.3f;
                ptable3.Rows.Add(headerRow);

                // The heading table sits in the first cell of htr, and the value cells are
                // appended to the same row afterwards.
                var htr = new AcmTableRow(new AcmTableCell(ptable3));
                htr.Style.Padding.Bottom = 0.3f;
                ptable.Rows.Add(htr);
                EoPdfGenerator.PageRowCount++;

                // Reconciliation breaks when the limit is reached. IsBilanz and
                // AppropriationProfit pages break only when the count exceeds the limit and this
                // is not the last value: with a limit of 40, a count of 40 does not break here,
                // while 41 does.
                if (EoPdfGenerator.IsReconciliationHeader)
                {
                    if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                    {
                        if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                        content.Children.Add(new AcmPageBreak());

                        var emptyHeader = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            emptyHeader[i] = string.Empty;
                        }
                        ptable = Infos.CreateTable(emptyHeader);

                        if (!isHeaderRowHypercube)
                        {
                            ptable.Rows.Add(AddColumnHeader());
                        }

                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }
                else if (EoPdfGenerator.IsBilanz || EoPdfGenerator.IsAppropriationProfit)
                {
                    if(!EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix &&
                        !isLastValue && EoPdfGenerator.PageRowCount > rowPerPageCountSelect(isHeaderRowHypercube))
                    {
                        if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                        content.Children.Add(new AcmPageBreak());

                        var emptyHeader = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            emptyHeader[i] = string.Empty;
                        }
                        ptable = Infos.CreateTable(emptyHeader);

                        // Here the column header is repeated only for postfixed numbers outside
                        // hypercube header rows.
                        if (postfixNumber && !isHeaderRowHypercube)
                        {
                            ptable.Rows.Add(AddColumnHeader());
                        }

                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }

                // Without values, one empty cell is added. A parent below level 2 (TotalLevel
                // under 2) gives a bold label and cell; deeper parents, such as "3.1." with
                // TotalLevel 2, give italic ones.
                if (value == null)
                {
                    AcmTableCell valueCell = new AcmTableCell(new AcmText(string.Empty));
                    htr.Cells.Add(valueCell);
                    valueCell.Style.FontName = Infos.DefaultFontName;
                    valueCell.Style.SetFontStyle(FontStyle.Bold);
                    valueCell.Style.SetFontSize(8.5f);
                    if (parentEoSection.TotalLevel < 2)
                    {
                        sectioncontent.Style.SetFontStyle(FontStyle.Bold);
                        valueCell.Style.SetFontStyle(FontStyle.Bold);
                    }
                    else
                    {
                        sectioncontent.Style.SetFontStyle(FontStyle.Italic);
                        valueCell.Style.SetFontStyle(FontStyle.Italic);
                    }
                    sectioncontent.Style.Padding.Left = 0.1f;
                    valueCell.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Center);
                }
                else
                {
                    // The value array goes through Infos.RemoveHtmlContant before the loop. Unlike
                    // the top-level path, each value here becomes plain text through
                    // BreakLongWordsToPieces, not parsed markup.
                    Infos.RemoveHtmlContant(value, false);
                    foreach (string val in value)
                    {
                        AcmTableCell valueCell = new AcmTableCell();
                        htr.Cells.Add(valueCell);
                        valueCell.Style.FontName = Infos.DefaultFontName;
                        // In chapters whose display text contains the Notes label, values are
                        // 7.5pt regular and centred; elsewhere they are 8.5pt, right-aligned for
                        // accounts and centred otherwise.
                        if (Displaytext.Contains(Localisation.ResourcesExport.Notes))
                        {
                            valueCell.Style.SetFontStyle(FontStyle.Regular);
                            valueCell.Style.SetFontSize(7.5f);
                            valueCell.Style.Padding.Left = 0.05f;
                            valueCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Center);
                        }
                        else
                        {
                            valueCell.Style.SetFontSize(8.5f);
                            valueCell.Style.SetHorizontalAlign(IsAccount
                                ? AcmHorizontalAlign.Right
                                : AcmHorizontalAlign.Center);
                        }
                        AcmText breakedText = new AcmText(BreakLongWordsToPieces(val));
                        breakedText.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Center);
                        valueCell.Children.Add(breakedText);
                    }

                    // Unlike the top-level path, any non-null value2 adds the row, even when every
                    // entry is empty.
                    if (value2 != null)
                    {
                        // This row starts with one empty cell and gets a second one below, so the
                        // value2 cells begin in the third column.
                        var emptyRow = new AcmTableRow(new AcmTableCell());
                        
                        ptable.Rows.Add(emptyRow);
                        EoPdfGenerator.PageRowCount++;
                        emptyRow.Style.Padding.Bottom = 0.3f;

                        if (EoPdfGenerator.IsReconciliationHeader)
                        {
                            if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                            {
                                if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                                content.Children.Add(new AcmPageBreak());

                                var emptyHeader = new string[5];
                                for (int i = 0; i < 5; i++)
                                {
                                    emptyHeader[i] = string.Empty;
                                }
                                ptable = Infos.CreateTable(emptyHeader);

                                if (!isHeaderRowHypercube)
                                {
                                    ptable.Rows.Add(AddColumnHeader());
                                }

                                EoPdfGenerator.PdfPageCount++;
                                EoPdfGenerator.PageRowCount = 0;
                            }
                        }
                        else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix && EoPdfGenerator.PageRowCount > rowPerPageCountSelect(isHeaderRowHypercube))
                        {
                            if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                            content.Children.Add(new AcmPageBreak());

                            var emptyHeader = new string[5];
                            for (int i = 0; i < 5; i++)
                            {
                                emptyHeader[i] = string.Empty;
                            }
                            ptable = Infos.CreateTable(emptyHeader);

                            if (!isHeaderRowHypercube)
                            {
                                ptable.Rows.Add(AddColumnHeader());
                            }

                            EoPdfGenerator.PdfPageCount++;
                            EoPdfGenerator.PageRowCount = 0;
                        }

                        emptyRow.Cells.Add(new AcmTableCell(new AcmText("")));

                        foreach (string val in value2)
                        {
                            AcmTableCell valueCell = new AcmTableCell(new AcmText(val));
                            emptyRow.Cells.Add(valueCell);
                            valueCell.Style.FontName = Infos.DefaultFontName;
                            valueCell.Style.SetFontStyle(FontStyle.Bold);
                            valueCell.Style.SetFontSize(8.5f);
                            // The parent's level also restyles the label: bold under a top-level
                            // parent, italic deeper.
                            if (parentEoSection.TotalLevel < 2)
                            {
                                sectioncontent.Style.SetFontStyle(FontStyle.Bold);
                                valueCell.Style.SetFontStyle(FontStyle.Bold);
                            }
                            else
                            {
                                sectioncontent.Style.SetFontStyle(FontStyle.Italic);
                                valueCell.Style.SetFontStyle(FontStyle.Italic);
                            }
                            sectioncontent.Style.Padding.Left = 0.1f;
                            valueCell.Style.SetHorizontalAlign(IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Center);
                        }
                    }
                }
                
                if (ptable.Rows.Count > 0) content.Children.Add(ptable);
                section.Children.Add(content);
                // The child goes into its parent, not into the chapter. Raising the parent's
                // SubLevel gives the next non-hypercube sibling the next number.
                parentEoSection.Children.Add(section);
                if (!isHypercube)
                {
                    parentEoSection.SubLevel++;
                }
                
            }
            return section;
        }

        /// <summary>
        /// Picks the per-page row limit: RowPerPageHypercube for hypercube header rows,
        /// RowPerPageAccount otherwise.
        /// </summary>
        private int rowPerPageCountSelect(bool isHypercube)
        {
            if(!isHypercube)
            {
                return EoPdfGenerator.RowPerPageAccount;
            }
            else
            {
                return EoPdfGenerator.RowPerPageHypercube;
            }
        }

        /// <summary>
        /// Splits each space-separated word longer than 12 characters once, after its 12th
        /// character, so narrow value cells can wrap: "ABCDEFGHIJKLMNOPQRST" becomes "ABCDEFGHIJKL
        /// MNOPQRST". Only one split is made, so a 30-character word ends with an 18-character
        /// piece. Null gives an empty string.
        /// </summary>
        private string BreakLongWordsToPieces(string text)
        {
            var breakedText = string.Empty;
            if(text != null)
            {
                string[] splittedWords = text.Split(' ');
                if (splittedWords.Any())
                {
                    for (int i = 0; i < splittedWords.Length; i++)
                    {
                        string word = splittedWords[i];
                        if(word.Length > 12)
                        {
                            breakedText += word.Substring(0, 12) + " " + word.Substring(12, word.Length - 12); 
                        }
                        else
                        {
                            breakedText += word;
                        }
                        if(i < splittedWords.Length - 1)
                        {
                            breakedText += " ";
                        }
                    }
                }
            }
            return breakedText;
        }

        /// <summary>
        /// Turns one "&lt;table&gt;…&lt;/table&gt;" fragment into a gridded ACM table with equal
        /// column widths. Total width 6 is divided by the largest cell count of any row: 2 cells
        /// give 3.0 each, and 7 cells give 0.857. The table is returned between blank lines.
        /// </summary>
        public List<AcmContent> GenerateTableContent(string tmpPart)
        {
            List<AcmContent> list = new List<AcmContent>();
            tmpPart = tmpPart.Replace("<table>", "").Replace("</table>", "").Replace("</tr>", "");
            // remove trs
            tmpPart = tmpPart.Substring(tmpPart.IndexOf('>') + 1);
            // For "<table><tr><td>a</td><td>b</td></tr><tr><td>c</td></tr></table>", the steps
            // above leave "<td>a</td><td>b</td><tr><td>c</td>", and this split yields the rows
            // "<td>a</td><td>b</td>" and "<td>c</td>".
            string[] tableRows = Regex.Split(tmpPart, "<tr>");
            int maxCellCounter = 0;
            foreach (string row in tableRows)
            {
                // Counts the "<td>" occurrences: the length lost by removing them, divided by the
                // tag's 4 characters. The rows above give 2 and 1.
                int cellCounter = (row.Length - row.Replace("<td>", "").Length) / 4;
                if (cellCounter > maxCellCounter)
                {
                    maxCellCounter = cellCounter;
                }
            }

            // Without any "<td>" there is nothing to lay out, and the caller gets an empty list.
            if (maxCellCounter == 0) return list;
            float cellWith = (float) Math.Round(6f / maxCellCounter, 3);

            float[] cellWiths = new float[maxCellCounter];
            for (int i = 0; i < maxCellCounter; i++)
            {
                cellWiths[i] = cellWith;
            }

            AcmTable t = new AcmTable(cellWiths);
            t.GridLineType = AcmGridLineType.All;
            t.GridLineInfo = new AcmLineInfo(AcmLineStyle.Solid, Color.Black, 0.01f);
            AcmTableRow r = new AcmTableRow();
            r.Style.Padding.Bottom = 0.3f;
            AcmTableCell cell = new AcmTableCell();
            // Rows with fewer cells than the widest row simply get fewer cells; no padding cells
            // are added.
            foreach (string newRow in tableRows)
            {
                string tmp = newRow.Replace("</td>", "");
                //get row contents
                string[] rowContents = tmp.Substring(tmp.IndexOf('>') + 1).Split(new[] {"<td>"},
                    StringSplitOptions.None);
                foreach (string rowContent in rowContents)
                {
                    cell = new AcmTableCell();
                    // Within a cell, "<br />" separates lines. An empty part adds an empty text,
                    // and a line break follows it only when the cell's last part is non-empty,
                    // because the strings are compared by value.
                    string[] parts = Regex.Split(rowContent, "<br />");
                    foreach (string part in parts)
                    {
                        if (part == "")
                        {
                            cell.Children.Add(new AcmText(part));
                            if (parts[parts.Length - 1] != part)
                            {
                                cell.Children.Add(new AcmLineBreak());
                            }
                        }
                        else
                        {
                            // The self-closing "<u />", "<b />" and "<i />" tags are removed
                            // before the remaining inline markup is formatted.
                            List<AcmContent> partContents =
                                GenerateFomattedContent(part.Replace("<u />", "").Replace("<b />", "")
                                    .Replace("<i />", ""));
                            foreach (AcmContent p in partContents)
                            {
                                cell.Children.Add(p);
                            }
                        }
                    }

                    // Cell text is 6.2pt and centred both ways so that wide tables fit the page.
                    cell.Style.SetFontSize(6.2f);
                    cell.Style.SetVerticalAlign(AcmVerticalAlign.Middle);
                    cell.Style.SetHorizontalAlign(AcmHorizontalAlign.Center);
                    r.Cells.Add(cell);
                }

                t.Rows.Add(r);
                r = new AcmTableRow();
                r.Style.Padding.Bottom = 0.3f;
            }

            list.Add(new AcmContent(new AcmText(" ")));
            list.Add(new AcmLineBreak());
            list.Add(t);
            list.Add(new AcmContent(new AcmText(" ")));
            list.Add(new AcmLineBreak());
            return list;
        }

        /// <summary>
        /// Converts a value with limited HTML into a list of ACM content. The markers "&lt;ebk&gt;"
        /// and "&lt;/ebk&gt;" are removed, then GetPart takes off one part per loop (a table, a
        /// list or plain text) until nothing is left. A value of just "-" yields an empty list, and
        /// a null value throws on the first Replace.
        /// </summary>
        public List<AcmContent> GenerateFomattedContent(string value)
        {
            List<AcmContent> list = new List<AcmContent>();

            value = value.Replace("<ebk>", "").Replace("</ebk>", "");
            string[] lines;
            string tmpValue = value;
            string tmp = "";
            // Ordered-list counter shared by all lists in this value, so a second list continues
            // the numbering: two lists of two items are numbered 1, 2, 3, 4.
            int aktuell = 0;
            while (tmpValue != "" && tmpValue != "-")
            {
                tmp = GetPart(ref tmpValue);
                if (tmp.Contains("<table>"))
                {
                    list.AddRange(GenerateTableContent(tmp));
                }
                else
                {
                    if (tmp.Contains("<ul>"))
                    {
                        // Every "</li>" becomes a line break, and each "<li>" in turn is replaced,
                        // first occurrence only, by the bullet character and a space, giving one
                        // line per item.
                        tmp = tmp.Replace("<ul>", "").Replace("</ul>", "");
                        tmp = tmp.Replace("</li>", "<br />");
                        char bullet = (char) 9679;
                        while (tmp.IndexOf("<li>") > -1)
                        {
                            Regex rgx = new Regex(Regex.Escape("<li>"));
                            tmp = rgx.Replace(tmp, bullet + " ", 1);
                        }

                        lines = Regex.Split(tmp, "<br />");
                    }
                    else if (tmp.Contains("<ol>"))
                    {
                        tmp = tmp.Replace("<ol>", "").Replace("</ol>", "");
                        tmp = tmp.Replace("</li>", "<br />");

                        while (tmp.IndexOf("<li>") > -1)
                        {
                            aktuell = aktuell + 1;
                            Regex rgx = new Regex(Regex.Escape("<li>"));
                            tmp = rgx.Replace(tmp, aktuell.ToString() + ". ", 1);
                        }

                        lines = Regex.Split(tmp, "<br />");
                    }
                    else if (tmp.IndexOf("<ol start=") > -1)
                    {
                        //<ol start="2">
                        Regex rgx1 = new Regex("<ol start=\"\\d*\">");
                        // The start attribute is removed without being read; the numbers continue
                        // from the shared counter.
                        tmp = rgx1.Replace(tmp, "");
                        tmp = tmp.Replace("</ol>", "");
                        tmp = tmp.Replace("</li>", "<br />");
                        while (tmp.IndexOf("<li>") > -1)
                        {
                            aktuell = aktuell + 1;
                            Regex rgx = new Regex(Regex.Escape("<li>"));
                            tmp = rgx.Replace(tmp, aktuell.ToString() + ". ", 1);
                        }

                        lines = Regex.Split(tmp, "<br />");
                    }
                    else
                    {
                        lines = Regex.Split(tmp, "<br />");
                        for (int i = 0; i < lines.Length; i++)
                        {

                            // A line that is only a short opening tag, such as "<b>" left over
                            // from a split on "<br />", is merged into the next line: ["<b>",
                            // "Text</b>"] becomes ["", "<b>Text</b>"].
                            if (lines[i].StartsWith("<") && lines[i].Length <= 4 && !lines[i].StartsWith("</"))
                            {
                                if (i + 1 < lines.Length)
                                {
                                    lines[i + 1] = lines[i] + lines[i + 1];
                                }

                                lines[i] = string.Empty;
                            }
                        }
                    }

                    list.AddRange(FormatLines(lines));
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the next part of line and, through ref, leaves only the rest in line. For
        /// "intro&lt;table&gt;…&lt;/table&gt;rest", the first call returns "intro", the next
        /// returns the table, and the last returns "rest" and sets line to "".
        /// </summary>
        public string GetPart(ref string line)
        {
            var tmpValue = line;
            int index = -1;
            // Tags are removed from a one-element copy array, so the table test ignores markup in
            // front of the table while the cuts below still use indices in the raw line.
            string[] cleanedLine = new[] { line };
            Infos.RemoveHtmlContant(cleanedLine, true);
            if (cleanedLine.First().Trim().StartsWith("<table>"))
            {
                int start = line.IndexOf("<table>");
                // The 8 added is the length of "</table>", so the cut ends right after the closing
                // tag.
                index = line.IndexOf("</table>") + 8;
                tmpValue = tmpValue.Substring(start,index - start);
                line = line.Substring(index, line.Length - index);
            }
            else if (line.Contains("<table>"))
            {
                index = line.IndexOf("<table>");
                tmpValue = line.Substring(0, index);
                // When a list lies between the text and the table, the part ends at that list.
                // When the text starts with a list, the whole list up to its closing tag (+5 for
                // "</ul>" or "</ol>") is returned at once.
                if (!tmpValue.StartsWith("<ul>") && tmpValue.Contains("<ul>"))
                {
                    index = line.IndexOf("<ul>");
                    tmpValue = line.Substring(0, index);
                }
                else if (tmpValue.StartsWith("<ul>"))
                {
                    index = tmpValue.IndexOf("</ul>") + 5;
                    line = line.Substring(index, line.Length - index);
                    return tmpValue.Substring(0, index);
                }
                else if (!tmpValue.StartsWith("<ol>") && !tmpValue.StartsWith("<ul>") && tmpValue.Contains("<ol>"))
                {
                    index = line.IndexOf("<ol>");
                    tmpValue = line.Substring(0, index);
                }
                else if (tmpValue.StartsWith("<ol>"))
                {
                    index = tmpValue.IndexOf("</ol>") + 5;
                    line = line.Substring(index, line.Length - index);
                    return tmpValue.Substring(0, index);
                }
                line = line.Substring(index, line.Length - index);
            }
            else if (tmpValue.StartsWith("<ul>"))
            {
                // A part that starts with a list runs through its closing tag, so each list is
                // parsed as one unit.
                index = tmpValue.IndexOf("</ul>") + 5;
                tmpValue = tmpValue.Substring(0, index);
                line = line.Substring(index, line.Length - index);
            }
            else if (tmpValue.StartsWith("<ol>") || tmpValue.StartsWith("<ol start="))
            {
                index = tmpValue.IndexOf("</ol>") + 5;
                tmpValue = tmpValue.Substring(0, index);
                line = line.Substring(index, line.Length - index);
            }
            else
            {
                // The part ends where the first opening list tag ("<ul>", "<ol>" or "<ol start=")
                // begins. For "abc<ul>" the list starts at 3. When no list tag exists, the index
                // is negative and the whole remaining line is taken as one part.
                Match listStart = Regex.Match(tmpValue, "<ul>|<ol>|<ol start=");
                index = listStart.Success ? listStart.Index : -1;
                if (index > -1)
                {
                    tmpValue = tmpValue.Substring(0, index);
                    line = line.Substring(index, line.Length - index);
                }
                else
                {
                    line = "";
                }
            }

            return tmpValue;
        }

        /// <summary>
        /// Formats plain lines into ACM content, one line at a time. Blank lines become a space and
        /// a line break. Other lines have stray tags at their edges trimmed or balanced, leading
        /// and trailing plain text split off, and the tagged middle passed to
        /// CreateFormattedContent.
        /// </summary>
        public List<AcmContent> FormatLines(string[] lines)
        {
            List<AcmContent> list = new List<AcmContent>();
            foreach (string s in lines)
            {
                if (!string.IsNullOrEmpty(s) && s != " ")
                {
                    bool isLastPartExist = false;
                    string currentHtmlTag = s;
                    // A line that starts with a closing tag, or has a '/' within its first four
                    // characters, loses everything up to the first '>': "</b>Text" becomes "Text".
                    if (s.StartsWith("</") || s.IndexOf("/") <= 3 && s.IndexOf("/") > -1)
                    {
                        currentHtmlTag = s.Substring(s.IndexOf(">") + 1);
                    }

                    // An odd count of '<' marks an unbalanced tag. A leading closing tag is cut
                    // off by its 4 characters; an opening one gets its closing tag added:
                    // "<b>Text" becomes "<b>Text</b>".
                    if (currentHtmlTag.Count(c => c == '<')%2 == 1)
                    {
                        if (currentHtmlTag[1] == '/')
                        {
                            currentHtmlTag = currentHtmlTag.Substring(4, currentHtmlTag.Length - 4);
                        }
                        else if (currentHtmlTag.StartsWith("<"))
                        {
                            if (!currentHtmlTag.EndsWith("</" + currentHtmlTag[1] + ">"))
                            {
                                currentHtmlTag += ("</" + currentHtmlTag[1] + ">");
                            }
                        }
                    }

                   AcmContent acmContent = new AcmContent();

                    int firstTagStart = currentHtmlTag.IndexOf("<");
                    // Plain text before the first tag is emitted on its own: "Sum <b>x</b>" yields
                    // "Sum " and then "<b>x</b>". A '<' followed by a space, as in "a < b", counts
                    // as text.
                    if (firstTagStart + 1 < currentHtmlTag.Length && firstTagStart > 0 && currentHtmlTag[firstTagStart + 1] != ' ')
                    {
                       list.Add(new AcmContent(
                            new AcmContent( new AcmText(currentHtmlTag.Substring(0, firstTagStart)))));
                        currentHtmlTag = currentHtmlTag.Substring(firstTagStart, currentHtmlTag.Length - firstTagStart);
                    }
                    // LastIndexOf is always below the length, so this is the position of the last
                    // '>' (or -1). Text after it is kept as a trailing part: "<b>x</b> tail" keeps
                    // " tail".
                    int firstTagEnd = currentHtmlTag.LastIndexOf(">") < currentHtmlTag.Length
                        ? currentHtmlTag.LastIndexOf(">")
                        : currentHtmlTag.LastIndexOf(">") + 1;
                    if (firstTagEnd > 0 && firstTagEnd < currentHtmlTag.Length - 1)
                    {
                        // A trailing part suppresses the line break that CreateFormattedContent
                        // would add for an empty rest; the break is added after the trailing part
                        // instead.
                        isLastPartExist = true;
                        acmContent = new AcmContent( new AcmText( currentHtmlTag.Substring(firstTagEnd + 1, currentHtmlTag.Length - firstTagEnd - 1)));
                        currentHtmlTag = currentHtmlTag.Substring(0, firstTagEnd + 1);
                    }

                    // Whatever is left that is only a short tag, such as "<b>" or "</i>", is
                    // dropped so that no markup shows as text.
                    if (currentHtmlTag.StartsWith("<") && currentHtmlTag.EndsWith(">") && currentHtmlTag.Length <= 5)
                    {
                        currentHtmlTag = string.Empty;
                    }

                    list.AddRange(CreateFormattedContent(currentHtmlTag, isLastPartExist));

                    if (acmContent.Children.Count > 0)
                    {
                        list.Add(acmContent);
                        list.Add(new AcmLineBreak());
                    }
                }
                else
                {
                    list.Add(new AcmContent(new AcmText(" ")));
                    list.Add(new AcmLineBreak());
                }
            }
            return list;
        }

        /// <summary>
        /// Reads leading "&lt;b&gt;", "&lt;i&gt;" or "&lt;u&gt;" spans one after another and wraps
        /// their text in bold, italic or underline content. A tag nested inside a span chooses the
        /// combination, and any other text before a tag is emitted plain. Whatever remains is
        /// emitted as text with a line break, or as a bare line break when it is empty and no
        /// trailing part follows.
        /// </summary>
        public List<AcmContent> CreateFormattedContent(string line, bool isLastPartExist = false)
        {
            List<AcmContent> list = new List<AcmContent>();
            line = line.Replace("<u />", "").Replace("<b />", "").Replace("<i />", "");
            int start;
            while (line.Contains("<"))
            {
                if (line[0] == '<' && line[1] == 'b')
                {
                    // The span's text lies between the 3-character opening tag and the first
                    // "</b"; the rest after the 4-character closing tag stays in line for the next
                    // loop.
                    int indexOfEndBTag = line.IndexOf("</" + line[1]);
                    string stringWithoutBTags = line.Substring(3, indexOfEndBTag - 3);  
                    line = line.Substring(indexOfEndBTag + 4, line.Length - (indexOfEndBTag + 4));
                    indexOfEndBTag = stringWithoutBTags.IndexOf("<");
                    // A nested tag decides the style. In "<b><i>x</i></b>" the inner "<i>x</i>" is
                    // stripped to "x" and wrapped as italic bold; a nested "<u>" gives bold with
                    // underline.
                    if (indexOfEndBTag > -1 && indexOfEndBTag + 1 < stringWithoutBTags.Length && stringWithoutBTags[indexOfEndBTag + 1] != ' ')
                    {
                        if(stringWithoutBTags[indexOfEndBTag + 1] == 'i')
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutBTags = stringWithoutBTags.Replace("<i>", "").Replace("</i>", "");
                            if (stringWithoutBTags.Contains("<"))
                            {
                                stringWithoutBTags = stringWithoutBTags.Replace("<u>", "").Replace("</u>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutBTags))
                                   )
                               );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                  new AcmItalic(
                                      new AcmBold(new AcmText(stringWithoutBTags))
                                  )
                              );
                            }
                           
                            list.Add(acmContent);
                        }
                        else
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutBTags = stringWithoutBTags.Replace("<u>", "").Replace("</u>", "");
                            if(stringWithoutBTags.Contains("<"))
                            {
                                stringWithoutBTags = stringWithoutBTags.Replace("<i>", "").Replace("</i>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutBTags))
                                   )
                               );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                  new AcmBold(new AcmText(stringWithoutBTags))
                                 
                              );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }

                           
                            list.Add(acmContent);
                        }
                        
                    }
                    else
                    {
                        // A span without nested tags, such as "<b>x</b>", becomes bold text only.
                        AcmContent acmContent = new AcmContent(
                            new AcmBold(new AcmText(stringWithoutBTags))
                           
                        );
                        list.Add(acmContent);
                    }
                   
                }
                else if (line[0] == '<' && line[1] == 'i')
                {
                    int indexOfEndTag = line.IndexOf("</" + line[1]);
                    string stringWithoutITags = line.Substring(3, indexOfEndTag - 3);
                    line = line.Substring(indexOfEndTag + 4, line.Length - (indexOfEndTag + 4));
                    indexOfEndTag = stringWithoutITags.IndexOf("<");
                    if (indexOfEndTag > -1 && indexOfEndTag + 1 < stringWithoutITags.Length && stringWithoutITags[indexOfEndTag + 1] != ' ')
                    {
                        // In an italic span, a nested "<b>" alone gives italic bold without
                        // underline; any other nested tag leads to underline as well.
                        if(stringWithoutITags[indexOfEndTag + 1] == 'b')
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutITags = stringWithoutITags.Replace("<b>", "").Replace("</b>", "");
                            if (stringWithoutITags.Contains("<"))
                            {
                                stringWithoutITags = stringWithoutITags.Replace("<u>", "").Replace("</u>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutITags))
                                   )
                               );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                  new AcmItalic(
                                      new AcmBold(new AcmText(stringWithoutITags))
                                  )
                              );
                            }
                           
                            list.Add(acmContent);
                        }
                        else
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutITags = stringWithoutITags.Replace("<u>", "").Replace("</u>", "");
                            if (stringWithoutITags.Contains("<"))
                            {
                                stringWithoutITags = stringWithoutITags.Replace("<b>", "").Replace("</b>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutITags))
                                   )
                               );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                      new AcmItalic(
                                          new AcmText(stringWithoutITags)
                                      )
                                  );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }

                           
                            list.Add(acmContent);
                        }
                        
                    }
                    else
                    {
                        AcmContent acmContent = new AcmContent(
                            new AcmItalic(
                                new AcmText(stringWithoutITags)
                            )
                        );
                        
                        list.Add(acmContent);
                    }
                }
                else if (line[0] == '<' && line[1] == 'u')
                {
                    int indexOfEndTag = line.IndexOf("</" + line[1]);
                    string stringWithoutUTags = line.Substring(3, indexOfEndTag - 3);
                    line = line.Substring(indexOfEndTag + 4, line.Length - (indexOfEndTag + 4));
                    indexOfEndTag = stringWithoutUTags.IndexOf("<");
                    // Every underline span ends with the underline style, whatever tags are nested
                    // in it.
                    if (indexOfEndTag > -1 && indexOfEndTag + 1 < stringWithoutUTags.Length && stringWithoutUTags[indexOfEndTag + 1] != ' ')
                    {
                        if(stringWithoutUTags[indexOfEndTag + 1] == 'b')
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutUTags = stringWithoutUTags.Replace("<b>", "").Replace("</b>", "");
                            if (stringWithoutUTags.Contains("<"))
                            {
                                stringWithoutUTags = stringWithoutUTags.Replace("<i>", "").Replace("</i>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutUTags))
                                   )
                               );
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                  new AcmBold(new AcmText(stringWithoutUTags))
                              );
                            }
                            acmContent.Style.SetFontStyle(FontStyle.Underline);
                            list.Add(acmContent);
                        }
                        else
                        {
                            AcmContent acmContent = new AcmContent();
                            stringWithoutUTags = stringWithoutUTags.Replace("<i>", "").Replace("</i>", "");
                            if (stringWithoutUTags.Contains("<"))
                            {
                                stringWithoutUTags = stringWithoutUTags.Replace("<b>", "").Replace("</b>", "");
                                acmContent = new AcmContent(
                                   new AcmItalic(
                                       new AcmBold(new AcmText(stringWithoutUTags))
                                   )
                               );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            else
                            {
                                acmContent = new AcmContent(
                                      new AcmItalic(
                                          new AcmText(stringWithoutUTags)
                                      )
                                  );
                                acmContent.Style.SetFontStyle(FontStyle.Underline);
                            }
                            list.Add(acmContent);
                        }
                    }
                    else
                    {
                        AcmContent acmContent = new AcmContent(
                            new AcmText(stringWithoutUTags)
                        );
                        acmContent.Style.SetFontStyle(FontStyle.Underline);
                        list.Add(acmContent);
                    }
                }
                else if (line.IndexOf("<") > 0)
                {
                    // Plain text before the next tag becomes its own content, and the tag stays at
                    // the start of line for the next loop.
                    int indexOfStartTag = line.IndexOf("<");
                    string tmpString = line.Substring(0, indexOfStartTag);
                    line = line.Substring(indexOfStartTag, line.Length - indexOfStartTag);
                    AcmContent acmContent = new AcmContent(
                         new AcmText(tmpString)
                        
                    );
                    list.Add(acmContent);
                }
                else
                {
                    // A '<' at the start that opens none of the three handled tags ends the loop,
                    // leaving the rest for the checks below.
                    break;
                }
            }

            start = line.IndexOf("<");
            if (line == "" && !isLastPartExist)
            {
                list.Add(new AcmLineBreak());
            }
            else if (line != "" && (!line.Contains("<") || start + 1 < line.Length && start > -1 && line[start + 1] == ' '))
            {
                list.Add(new AcmContent(
                    new AcmText(line)
                ));
                list.Add(new AcmLineBreak());
            }
            else if(start > -1 && line.IndexOf(">") != start + 2)
            {
                list.Add(new AcmContent(
                   new AcmText(line)
               ));
                list.Add(new AcmLineBreak());
            }
            return list;
        }

        /// <summary>
        /// Builds the column header row that is repeated after page breaks. The reconciliation
        /// layout has three empty cells and three titles. The other layout has four empty cells and
        /// at most one title cell; labels containing ManagementReportWithBalances or
        /// AppendixWithBalances get no title cell. Label is read here, so AddChapter must have run
        /// first.
        /// </summary>
        public AcmTableRow AddColumnHeader()
        {
            AcmTableRow row;
            if (EoPdfGenerator.IsReconciliationHeader)
            {
                AcmText currentPeriod = new AcmText(Localisation.ResourcesExport.Überleitung_aktuell + " / ");
                currentPeriod.Style.SetFontSize(8.5f);
                currentPeriod.Style.FontName = Infos.DefaultFontName;
                currentPeriod.Style.SetFontStyle(FontStyle.Bold);
                AcmText previousPeriod = new AcmText(Localisation.ResourcesExport.Vorperloden);
                previousPeriod.Style.SetFontSize(8.5f);
                previousPeriod.Style.FontName = Infos.DefaultFontName;
                previousPeriod.Style.SetFontStyle(FontStyle.Bold);
                AcmTableCell headerCellPeriod = new AcmTableCell(currentPeriod, new AcmLineBreak(), previousPeriod);
                headerCellPeriod.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                AcmText commercialValue = new AcmText(Localisation.ResourcesExport.Handeksbilanzwert);
                commercialValue.Style.SetFontSize(8.5f);
                commercialValue.Style.FontName = Infos.DefaultFontName;
                commercialValue.Style.SetFontStyle(FontStyle.Bold);
                AcmTableCell headerCellCommercialValue = new AcmTableCell(commercialValue);
                headerCellCommercialValue.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                AcmText steuerbilanz = new AcmText(Localisation.ResourcesExport.Steuerbilanzwert);
                steuerbilanz.Style.SetFontSize(8.5f);
                steuerbilanz.Style.FontName = Infos.DefaultFontName;
                steuerbilanz.Style.SetFontStyle(FontStyle.Bold);
                AcmTableCell headerCellSteuerbilanz = new AcmTableCell(steuerbilanz);
                headerCellSteuerbilanz.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                row = new AcmTableRow(new AcmTableCell(), new AcmTableCell(), new AcmTableCell(),
                    headerCellPeriod,
                    headerCellCommercialValue,
                    headerCellSteuerbilanz);
            }
            else
            {
                row = new AcmTableRow(new AcmTableCell(), new AcmTableCell(), new AcmTableCell(), new AcmTableCell());
                // The same title choice as the first section's header row: two lines for tax
                // balance values not on the German tax balance sheet, otherwise one title picked
                // by SteuerbilanzwertOrHandeksbilanzwert.
                if (EoPdfGenerator.IsTaxBValue && !EoPdfGenerator.IsGermanTaxBalanceSheet)
                {
                    AcmText commercialValue = new AcmText(Localisation.ResourcesExport.Handeksbilanzwert + " /");
                    commercialValue.Style.SetFontSize(8.5f);
                    commercialValue.Style.FontName = Infos.DefaultFontName;
                    commercialValue.Style.SetFontStyle(FontStyle.Bold);
                    AcmText steuerbilanzvalue = new AcmText(Localisation.ResourcesExport.Steuerbilanzwert);
                    steuerbilanzvalue.Style.SetFontSize(8.5f);
                    steuerbilanzvalue.Style.FontName = Infos.DefaultFontName;
                    steuerbilanzvalue.Style.SetFontStyle(FontStyle.Bold);
                    AcmTableCell headerCellValues = new AcmTableCell(commercialValue, new AcmLineBreak(), steuerbilanzvalue);
                    headerCellValues.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                    row.Cells.Add(headerCellValues);
                }
                else if(!Label.Contains(Localisation.ResourcesCommon.ManagementReportWithBalances) && !Label.Contains(Localisation.ResourcesCommon.AppendixWithBalances))
                {
                    AcmText valueText = new AcmText(EoPdfGenerator.SteuerbilanzwertOrHandeksbilanzwert ? Localisation.ResourcesExport.Steuerbilanzwert : Localisation.ResourcesExport.Handeksbilanzwert);
                    valueText.Style.SetFontSize(8.5f); 
                    valueText.Style.FontName = Infos.DefaultFontName;
                    valueText.Style.SetFontStyle(FontStyle.Bold);
                    AcmTableCell headerCell = new AcmTableCell(valueText);
                    headerCell.Style.SetHorizontalAlign(AcmHorizontalAlign.Right);
                    row.Cells.Add(headerCell);
                }
                
                return row;
            }

            return row;
        }
    }
}
