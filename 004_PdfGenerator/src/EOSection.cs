/*
 * Lays out one section of a PDF built with EO.Pdf's ACM content model, as label rows with their
 * value cells, and breaks pages as rows accumulate. AddContent turns a label and its values into
 * tables and appends them to this section's Children. A blank label becomes a spacer row; any
 * other label gets an italic row with an arrow glyph, followed by value cells either beside it or
 * in their own rows. Page state lives in static fields on EoPdfGenerator that every call reads and
 * updates: PageRowCount, PdfPageCount, the row limits, and the IsBilanz, IsReconciliationHeader
 * and IsAppendix flags. When a limit is reached, the current table is flushed, an AcmPageBreak
 * follows, and a fresh table, usually headed by AddColumnHeader, takes over.
 */
using System.Drawing;
using EO.Pdf;
using EO.Pdf.Acm;
using eBalanceKitResources.Localisation;
using System;


#pragma warning disable SA1601 // DocumentationElementsMustHaveValidXml

/// <summary>
/// Provides classes for generating PDF using EO.Pdf SDK
/// </summary>
namespace PdfGenerator
#pragma warning restore SA1601 // DocumentationElementsMustHaveValidXml
{
    /// <summary>
    /// EoSection
    /// </summary>
    /// <seealso cref="EO.Pdf.Acm.AcmContent" />
    public class EoSection : AcmContent
    {
        /// <summary>
        /// The number
        /// </summary>
        public string Number;

        /// <summary>
        /// The current level
        /// </summary>
        public int CurrentLevel;

        /// <summary>
        /// The total level
        /// </summary>
        public int TotalLevel;

        /// <summary>
        /// The displaytext
        /// </summary>
        public string Displaytext;

        /// <summary>
        /// The bookmark
        /// </summary>
        public PdfBookmark BookMark;

        /// <summary>
        /// The Sublevel
        /// </summary>
        public int SubLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="EoSection"/> class.
        /// </summary>
        public EoSection()
            : base()
        {
        }

        /// <summary>
        /// Adds the content.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="value">The value.</param>
        /// <param name="parentEoPdfChapter">The parent eo pdf chapter.</param>
        /// <param name="isDifferentRow">if set to <c>true</c> [is different row].</param>
        /// <param name="isLastItem">if set to <c>true</c> [is last item].</param>
        #pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
        public void AddContent(string label, string[] value, EoPdfChapter parentEoPdfChapter, bool isDifferentRow = false, bool isLastItem = false)
        {
            // Trim runs before the emptiness test, so a label made only of spaces also takes this
            // spacer branch.
            if (string.IsNullOrEmpty(label.Trim()))
            {
                // One-column table holding a single blank text row, which adds vertical space and
                // counts as one row toward the page limit.
                AcmTable table = new AcmTable(new float[] { -5f });
                AcmTableRow tableRow;
                AcmText text = new AcmText(" ");
                text.Style.FontSize = 8.5f;

                tableRow = new AcmTableRow(new AcmTableCell[] { new AcmTableCell(text), });
                tableRow.Style.Padding.Bottom = 0.3f;
                table.Rows.Add(tableRow);
                // The spacer counts as one row on the shared page counter, exactly like a labelled
                // row.
                EoPdfGenerator.PageRowCount++;

                // Spacer rows can force a page break only in Bilanz mode, and only against
                // RowPerPageAccount.
                if (EoPdfGenerator.IsBilanz && EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
                {
                    // The spacer table is flushed before the break so its row stays on the page
                    // that is ending.
                    if (table.Rows.Count > 0)
                    {
                        this.Children.Add(table);
                    }

                    // Create Page break-
                    this.Children.Add(new AcmPageBreak());
                    // Five empty strings give the continuation table a blank header, so no label
                    // values are repeated at the top of the new page.
                    string[] headerValue = new string[5];
                    for (int i = 0; i < 5; i++)
                    {
                        headerValue[i] = string.Empty;
                    }

                    // From here on, table refers to the new, empty continuation table; the flushed
                    // table is already in Children.
                    table = parentEoPdfChapter.Infos.CreateTable(headerValue);

                    // add column header to new table
                    if (!isLastItem)
                    {
                        table.Rows.Add(this.AddColumnHeader(true));
                    }

                    // Each page break adds one to the page count and starts the row count again
                    // from zero for the new page.
                    EoPdfGenerator.PdfPageCount++;
                    EoPdfGenerator.PageRowCount = 0;
                }

                // After a break, table is the continuation table, and it is added only when it has
                // rows, such as the column header.
                if (table.Rows.Count > 0)
                {
                    this.Children.Add(table);
                }
            }
            else
            {
                label = label ?? string.Empty;
                AcmText text = new AcmText();
                // The fourth value is shown only when value has exactly four entries. For example,
                // label "Cash" and value[3] "1200" give the text "Cash - (1200)".
                if (value != null && value.Length == 4 && !string.IsNullOrEmpty(value[3]))
                {
                    text.Text = label + " - (" + value[3] + ")";
                }
                else
                {
                    text.Text = label;
                }

                text.Style.FontName = parentEoPdfChapter.Infos.DefaultFontName;
                text.Style.FontSize = 8.5f;
                text.Style.FontStyle = FontStyle.Italic;
                text.Style.Padding.Left = 0.2f;

                // Two columns, a narrow one for the arrow glyph and a wider one for the label
                // text.
                AcmTable itemTable = new AcmTable(new float[] { 0.5f, -3 });
                AcmTableRow itemRow;
                // The arrow is sized to the label's font size so the glyph lines up with the 8.5
                // pt text.
                AcmTableCell arrowCell = new AcmTableCell(parentEoPdfChapter.Infos.AddAccountArrow(text.Style.FontSize.Value));
                arrowCell.Style.VerticalAlign = AcmVerticalAlign.Middle;
                AcmTableCell itemCell = new AcmTableCell(text);
                itemRow = new AcmTableRow(new AcmTableCell[] { arrowCell, itemCell });
                itemRow.Style.Padding.Bottom = 0.3f;
                itemTable.Rows.Add(itemRow);

                // Number is placed before the label, separated by one space. For example, Number
                // "1.2" and label "Assets" give "1.2 Assets".
                this.Displaytext = this.Number + " " + label;
                // The label row is added to a table built from value. Value cells added to
                // tableRow later still land in this row, even after a page break replaces
                // infoTable, because the row was already added to the flushed table.
                AcmTable infoTable = parentEoPdfChapter.Infos.CreateTable(value);
                AcmTableRow tableRow = new AcmTableRow(new AcmTableCell[] { new AcmTableCell(itemTable) });

                tableRow.Style.Padding.Bottom = 0.3f;
                tableRow.Style.VerticalAlign = AcmVerticalAlign.Middle;
                infoTable.Rows.Add(tableRow);
                // The counter is increased after the row is added, so the limit checks below count
                // the current row.
                EoPdfGenerator.PageRowCount++;
                /// [DATENFORMATE-121.1]
                if (EoPdfGenerator.IsReconciliationHeader)
                {
                    // The reconciliation limit is checked one row early. With
                    // RowPerPageReconciliation at 40, the break comes when the counter reaches 39.
                    if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation - 1)
                    {
                        if (infoTable.Rows.Count > 0)
                        {
                            this.Children.Add(infoTable);
                        }

                        // Create Page break-
                        this.Children.Add(new AcmPageBreak());
                        string[] headerValue = new string[5];
                        for (int i = 0; i < 5; i++)
                        {
                            headerValue[i] = string.Empty;
                        }

                        infoTable = parentEoPdfChapter.Infos.CreateTable(headerValue);

                        // add column header to new table
                        if (!isLastItem)
                        {
                            infoTable.Rows.Add(this.AddColumnHeader(true));
                        }

                        EoPdfGenerator.PdfPageCount++;
                        EoPdfGenerator.PageRowCount = 0;
                    }
                }
                else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix && EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
                {
                    if (infoTable.Rows.Count > 0)
                    {
                        this.Children.Add(infoTable);
                    }

                    // Create Page break-
                    this.Children.Add(new AcmPageBreak());
                    string[] headerValue = new string[5];
                    for (int i = 0; i < 5; i++)
                    {
                        headerValue[i] = string.Empty;
                    }

                    infoTable = parentEoPdfChapter.Infos.CreateTable(headerValue);

                    // add column header to new table
                    infoTable.Rows.Add(this.AddColumnHeader(true));
                    EoPdfGenerator.PdfPageCount++;
                    EoPdfGenerator.PageRowCount = 0;
                }

                // Without values, the row gets a single formatted empty cell. It is right-aligned
                // in account chapters so it lines up with the numeric columns.
                if (value == null)
                {
                    AcmTableCell cell = new AcmTableCell(parentEoPdfChapter.Infos.ValueFormater(string.Empty));
                    tableRow.Cells.Add(cell);
                    cell.Style.FontName = parentEoPdfChapter.Infos.DefaultFontName;
                    cell.Style.FontStyle = FontStyle.Italic;
                    cell.Style.FontSize = 8.5f;
                    cell.Style.VerticalAlign = AcmVerticalAlign.Middle;
                    cell.Style.HorizontalAlign = parentEoPdfChapter.IsAccount ? AcmHorizontalAlign.Right : AcmHorizontalAlign.Default;
                }
                else
                {
                    // A separate EoPdfInformations instance handles the HTML step and builds any
                    // continuation tables inside the loop, instead of parentEoPdfChapter.Infos.
                    EoPdfInformations defaultInfos = new EoPdfInformations();

                    // Convert the HTML tag in string to words
                    defaultInfos.RemoveHtmlContant(value, false);

                    // Each value entry becomes one cell. Without isDifferentRow, the cells sit
                    // beside the label in tableRow; with it, each entry gets its own row below.
                    foreach (string information in value)
                    {
                        AcmTableCell cell = new AcmTableCell();

                        // Create Cell
                        if (!isDifferentRow)
                        {
                            tableRow.Cells.Add(cell);
                        }

                        cell.Style.FontName = parentEoPdfChapter.Infos.DefaultFontName;
                        cell.Style.FontStyle = FontStyle.Italic;
                        cell.Style.FontSize = 8.5f;
                        cell.Style.HorizontalAlign = parentEoPdfChapter.IsAccount
                            ? AcmHorizontalAlign.Right
                            : AcmHorizontalAlign.Default;

                        AcmText textItem = new AcmText(information);
                        textItem.Style.HorizontalAlign = parentEoPdfChapter.IsAccount
                            ? AcmHorizontalAlign.Right
                            : AcmHorizontalAlign.Default;

                        // Each entry here becomes its own row: an empty leading cell, then the
                        // value cell spanning three columns. Every such row adds one to the page
                        // counter.
                        if (isDifferentRow)
                        {
                            tableRow = new AcmTableRow();
                            tableRow.Style.Padding.Bottom = 0.3f;
                            cell.ColSpan = 3;
                            tableRow.Children.Add(new AcmTableCell());
                            tableRow.Children.Add(cell);
                            cell.Children.Add(textItem);
                            infoTable.Rows.Add(tableRow);
                            EoPdfGenerator.PageRowCount++;

                            // [DATENFORMATE-121.1]
                            if (EoPdfGenerator.IsReconciliationHeader)
                            {
                                // Inside the loop, the full RowPerPageReconciliation limit
                                // applies, one row later than the check made for the label row.
                                if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageReconciliation)
                                {
                                    if (infoTable.Rows.Count > 0)
                                    {
                                        this.Children.Add(infoTable);
                                    }

                                    // Create Page break-
                                    this.Children.Add(new AcmPageBreak());
                                    string[] headerValue = new string[5];
                                    for (int i = 0; i < 5; i++)
                                    {
                                        headerValue[i] = string.Empty;
                                    }

                                    // The continuation table comes from defaultInfos and always
                                    // gets a column header, whatever isLastItem is.
                                    infoTable = defaultInfos.CreateTable(headerValue);

                                    // add column header to new table
                                    infoTable.Rows.Add(this.AddColumnHeader(true));

                                    EoPdfGenerator.PdfPageCount++;
                                    EoPdfGenerator.PageRowCount = 0;
                                }
                            }
                            else if (EoPdfGenerator.IsBilanz && !EoPdfGenerator.IsReconciliationHeader && !EoPdfGenerator.IsAppendix && EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
                            {
                                if (infoTable.Rows.Count > 0)
                                {
                                    this.Children.Add(infoTable);
                                }

                                // Create Page break-
                                this.Children.Add(new AcmPageBreak());
                                string[] headerValue = new string[5];
                                for (int i = 0; i < 5; i++)
                                {
                                    headerValue[i] = string.Empty;
                                }

                                infoTable = defaultInfos.CreateTable(headerValue);

                                // add column header to new table
                                infoTable.Rows.Add(this.AddColumnHeader(true));
                                EoPdfGenerator.PdfPageCount++;
                                EoPdfGenerator.PageRowCount = 0;
                            }
                        }
                        else
                        {
                            // Side-by-side cells do not add to the counter. This check compares
                            // RowPerPageAccount without testing IsBilanz or the other flags, and
                            // it can fire only when the label row pushed the counter to the limit.
                            // Because the break resets the counter to zero, it fires at most once
                            // per call.
                            if (EoPdfGenerator.PageRowCount >= EoPdfGenerator.RowPerPageAccount)
                            {
                                if (infoTable.Rows.Count > 0)
                                {
                                    this.Children.Add(infoTable);
                                }

                                // Create Page break-
                                this.Children.Add(new AcmPageBreak());
                                string[] headerValue = new string[5];
                                for (int i = 0; i < 5; i++)
                                {
                                    headerValue[i] = string.Empty;
                                }

                                infoTable = defaultInfos.CreateTable(headerValue);

                                // add column header to new table
                                infoTable.Rows.Add(this.AddColumnHeader(true));
                                EoPdfGenerator.PdfPageCount++;
                                EoPdfGenerator.PageRowCount = 0;
                            }

                            // The text is attached after any page break, but the cell already
                            // belongs to tableRow, which sits in the flushed table.
                            cell.Children.Add(textItem);
                        }
                    }
                }

                // Final flush of whichever table is current: the original one, or the last
                // continuation table if a break happened.
                if (infoTable.Rows.Count > 0)
                {
                    this.Children.Add(infoTable);
                }
            }
        }

        /// <summary>
        /// Add the content.
        /// </summary>
        /// <param name="cont">The cont.</param>
        public void AddContent(AcmContent cont)
        {
            // A null argument is ignored, so nothing is added to Children.
            if (!(cont is null))
            {
                this.Children.Add(cont);
            }
        }

        /// <summary>
        /// create the column header for table.
        /// </summary>
        /// <param name="isAccountDetail">To Check the Tworow balances need acquisition value column header</param>
        /// <returns>Row</returns>
        #pragma warning restore S3776 // Cognitive Complexity of methods should not be too high
        public AcmTableRow AddColumnHeader(bool isAccountDetail = true)
        {
            // This instance is used only for its DefaultFontName in the header labels.
            EoPdfInformations defaultInfos = new EoPdfInformations();

            // Outside Bilanz mode the header is just two empty cells and carries no labels.
            if (!EoPdfGenerator.IsBilanz)
            {
                AcmTableRow row = new AcmTableRow(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());

                return row;
            }

            // A non-reconciliation Bilanz header has five empty leading cells and one
            // right-aligned label cell, six cells in all.
            if (!(EoPdfGenerator.IsReconciliationHeader))
            {
                AcmTableRow row = new AcmTableRow(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());

                // With IsTaxBValue set and IsGermanTaxBalanceSheet clear, both labels are stacked
                // in one cell, separated by a line break.
                if (EoPdfGenerator.IsTaxBValue && !EoPdfGenerator.IsGermanTaxBalanceSheet)
                {
                    AcmText handelksbilanz = new AcmText(ResourcesExport.Handeksbilanzwert + " /")
                    {
                        Style =
                        {
                            FontSize = 8.5f,
                            FontName = defaultInfos.DefaultFontName,
                            FontStyle = FontStyle.Bold,
                        },
                    };

                    AcmText steuerBilanz = new AcmText(ResourcesExport.Steuerbilanzwert)
                    {
                        Style =
                        {
                            FontSize = 8.5f,
                            FontName = defaultInfos.DefaultFontName,
                            FontStyle = FontStyle.Bold,
                        },
                    };
                    // The cell takes the two labels and a line break in order, so
                    // Handeksbilanzwert with its trailing slash sits above Steuerbilanzwert.
                    AcmTableCell handelksbilanzCell = new AcmTableCell(handelksbilanz, new AcmLineBreak(), steuerBilanz)
                    {
                        Style =
                        {
                            HorizontalAlign = AcmHorizontalAlign.Right,
                        }
                    };
                    row.Cells.Add(handelksbilanzCell);
                }
                else
                {
                    // Otherwise a single label is shown: Steuerbilanzwert when
                    // SteuerbilanzwertOrHandeksbilanzwert is true, and Handeksbilanzwert when it
                    // is false.
                    AcmText textContent = new AcmText(EoPdfGenerator.SteuerbilanzwertOrHandeksbilanzwert ? ResourcesExport.Steuerbilanzwert : ResourcesExport.Handeksbilanzwert)
                    {
                        Style =
                        {
                            FontSize = 8.5f,
                            FontName = defaultInfos.DefaultFontName,
                            FontStyle = FontStyle.Bold,
                        },
                    };
                    AcmTableCell cell = new AcmTableCell(textContent)
                    {
                        Style =
                        {
                            HorizontalAlign = AcmHorizontalAlign.Right,
                        },
                    };
                    row.Cells.Add(cell);
                }

                return row;
            }
            else
            {
                // The reconciliation header stacks Überleitung_aktuell and Vorperloden in one
                // cell, then gives Handeksbilanzwert and Steuerbilanzwert a column each.
                AcmText currentPeriod = new AcmText(ResourcesExport.Überleitung_aktuell + " / ")
                {
                    Style =
                    {
                        FontSize = 8.5f,
                        FontName = defaultInfos.DefaultFontName,
                        FontStyle = FontStyle.Bold,
                    },
                };

                AcmText prevPeriod = new AcmText(ResourcesExport.Vorperloden)
                {
                    Style =
                    {
                        FontSize = 8.5f,
                        FontName = defaultInfos.DefaultFontName,
                        FontStyle = FontStyle.Bold,
                    },
                };
                AcmTableCell periodCell = new AcmTableCell(currentPeriod, new AcmLineBreak(), prevPeriod)
                {
                    Style =
                    {
                        HorizontalAlign = AcmHorizontalAlign.Right,
                    }
                };
                AcmText textContent = new AcmText(ResourcesExport.Handeksbilanzwert)
                {
                    Style =
                    {
                        FontSize = 8.5f,
                        FontName = defaultInfos.DefaultFontName,
                        FontStyle = FontStyle.Bold,
                    },
                };
                AcmTableCell handelksbilanzCell = new AcmTableCell(textContent)
                {
                    Style =
                    {
                        HorizontalAlign = AcmHorizontalAlign.Right,
                    }
                };

                AcmText steuerBilanz = new AcmText(ResourcesExport.Steuerbilanzwert)
                {
                    Style =
                    {
                        FontSize = 8.5f,
                        FontName = defaultInfos.DefaultFontName,
                        FontStyle = FontStyle.Bold,
                    },
                };
                AcmTableCell steuerBilanzCell = new AcmTableCell(steuerBilanz)
                {
                    Style =
                    {
                        HorizontalAlign = AcmHorizontalAlign.Right,
                    }
                };

                // Three empty leading cells and three label cells give six cells, the same count
                // as the non-reconciliation Bilanz header.
                AcmTableRow row = new AcmTableRow(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());
                row.Cells.Add(new AcmTableCell());
                row.Cells.Add(periodCell);
                row.Cells.Add(handelksbilanzCell);
                row.Cells.Add(steuerBilanzCell);
                return row;
            }
        }
    }
}
