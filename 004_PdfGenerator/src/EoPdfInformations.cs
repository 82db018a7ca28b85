/*
 * Holds the settings for one generated PDF report and provides helpers that build EO.Pdf ACM
 * content, tables and images from strings. The settings include names, financial year, file name
 * and path, feature flags, orientation, page size in inches, base color and font. The helpers read
 * those settings: GetText and FormattedNumber style text with DefaultFontName, GetText colors it
 * with BaseColor, and CreateTable and GetValueColumnWidth size columns from PageWidth. Setting
 * Orientation rewrites the page height and width, so set it before building tables. Other helpers
 * detect or strip HTML tags in string arrays in place, or render HTML strings through HtmlToPdf
 * into a PdfDocument or into page images.
 */
using EO.Pdf.Acm;
using EO.Pdf.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PdfGenerator
{
    public class EoPdfInformations
    {
        private string _name;
        private string _subname;
        private string _creator;
        private string _financalyear;
        private string _programVersion;
        private bool _coverpage;

        private string _filename;

        private string _filepath;

        private bool _header;

        private bool _footer;

        private bool _bookmark;

        private bool _tableofcontats;
        private bool _IsHeaderLong;

        /// <summary>
        /// Portrait is the default, so assigning Portrait to a new instance skips the Orientation
        /// setter's size update.
        /// </summary>
        private PdfOrientation _orientation = PdfOrientation.Portrait;
                                
        /// <summary>
        /// Until Orientation actually changes, the height stays 11.69; after any switch the setter
        /// uses 11.0 for portrait, so Landscape then Portrait gives 11.0, not 11.69.
        /// </summary>
        private float _pageH = 11.69f; //Height of the page in inch
        private float _pageW = 8.5f; //Width of the page in inch
        /// <summary>
        /// Default foreground color that GetText applies to every text it builds, unless a
        /// foreColor name is passed.
        /// </summary>
        private Color _basecolor = Color.Black;

        //Logo Image
        public System.Drawing.Image Logo { get; set; }

        //Name of Company
        public string Name
        {
            get { return _name; }
            set
            {
                // The inequality check only skips a no-op assignment; unlike Orientation, none of
                // these plain setters has any other effect.
                if (_name != value)
                {
                    _name = value;
                }
            }
        }

        public string SubName
        {
            get { return _subname; }
            set
            {
                if (_subname != value)
                {
                    _subname = value;
                }
            }
        }


        //Name of Company Creator
        public string Creator
        {
            get { return _creator; }
            set
            {
                if (_creator != value)
                {
                    _creator = value;
                }
            }
        }


        //Financial Year Of Reportling
        public string FinancialYear
        {
            get { return _financalyear; }
            set
            {
                if (_financalyear != value)
                {
                    _financalyear = value;
                }
            }
        }


        public string ProgramVersion
        {
            get { return _programVersion; }
            set
            {
                if (_programVersion != value)
                {
                    _programVersion = value;
                }
            }
        }


        //Generating of CoverPage
        public bool CoverPage
        {
            get { return _coverpage; }
            set
            {
                if (_coverpage != value)
                {
                    _coverpage = value;
                }
            }
        }

        // File Name to Generated Pdf
        public string FileName
        {
            get { return _filename; }
            set
            {
                if (_filename != value)
                {
                    _filename = value;
                }
            }
        }

        //Add Pdf FilePath (Realtive Path)
        public string FilePath
        {
            get { return _filepath; }
            set
            {
                if (_filepath != value)
                {
                    _filepath = value;
                }
            }
        }


        //Defines the Page Orientation 
        public PdfOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    // This only runs when the orientation really changes; it swaps the page
                    // dimensions, e.g. Landscape gives width 11.0 and height 8.5, which then feeds
                    // PageWidth for CreateTable and GetValueColumnWidth.
                    if (_orientation == PdfOrientation.Portrait)
                    {
                        _pageH = 11.0f; //Height of the page in inch
                        _pageW = 8.5f; //Width of the page in inch
                    }
                    else
                    {
                        _pageW = 11.0f; //Width of the page in inch
                        _pageH = 8.5f; //Height of the page in inch
                    }

                }
            }
        }


        //Add the Header to PDF
        public bool Header
        {
            get { return _header; }
            set
            {
                if (_header != value)
                {
                    _header = value;
                }
            }
        }

        //Add the Footer to PDF
        public bool Footer
        {
            get { return _footer; }
            set
            {
                if (_footer != value)
                {
                    _footer = value;
                }
            }
        }

        //Add the Bookmarks to PDF
        public bool Bookmark
        {
            get { return _bookmark; }
            set
            {
                if (_bookmark != value)
                {
                    _bookmark = value;
                }
            }
        }
        //Get page Heigt
        public float PageHeigt { get { return _pageH; } }

        //Get page Width
        public float PageWidth { get { return _pageW; } }

        /// <summary>
        /// Read by GetText as the default ForegroundColor of each AcmText.
        /// </summary>
        public Color BaseColor
        {
            get { return _basecolor; }
            set
            {
                if (_basecolor != value)
                {
                    _basecolor = value;
                }
            }
        }

        public string SetBaseColor
        {
            // Write-only; parses an HTML color string such as "#336699" or a known color name, and
            // assigns it without the equality check BaseColor uses.
            set { _basecolor = ColorTranslator.FromHtml(value); }
        }


        //Default Font
        private string _defaultfontname = "Arial";
        //Default Font
        public string DefaultFontName
        {
            // Font applied by GetText and FormattedNumber to the texts they create.
            get { return _defaultfontname; }
            set
            {
                if (_defaultfontname != value)
                {
                    _defaultfontname = value;
                }
            }
        }
        //Add Table of  Contents
        public bool TableOfContacts
        {
            get { return _tableofcontats; }
            set
            {
                if (_tableofcontats != value)
                {
                    _tableofcontats = value;
                }
            }
        }


        public bool IsHeaderLong
        {
            get
            {
                return _IsHeaderLong;
            }
            set
            {
                if (_IsHeaderLong != value)
                {
                    _IsHeaderLong = value;
                }
            }
        }

        //Add arrow key to left of the text
        public AcmContent AddArrow(float size, string separate = "-")
        {
            // Builds a fixed-width cell holding only the separator text, indented 0.2 from the
            // left, to sit before a label.
            AcmText arrow = new AcmText(separate);
            arrow.Style.Width = size;
            arrow.Style.Padding.Left = 0.2f;
            return new AcmContent(arrow);
        }

        //Add arrow key to left of the text for Accounts
        public AcmContent AddAccountArrow(float size)
        {
            // Same as AddArrow but always "-" and indented 0.6, so account rows sit further right
            // than plain arrows.
            AcmText arrow = new AcmText("-")
            {
                Style = { Width = size, Padding = { Left = 0.6f } }
            };
            return new AcmContent(arrow);
        }




        //Adds the space after the digits from left to rihgt
        public AcmContent FormattedNumber(string number, float leftPadding, bool needNumber, float fontSize)
        {
            // Splits on "." with empty parts dropped, then shows the first part in bold with a
            // trailing dot and the rest in regular text. E.g. "1.2.3" gives bold "1." and plain
            // "2.3."; "4..5" gives "4." and "5.".
            if (needNumber && !string.IsNullOrEmpty(number))
            {
                string[] part = number.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                AcmText text = new AcmText(part[0] + ".");
                text.Style.FontName = DefaultFontName;
                // The fontSize argument is used as the style width of both pieces, not as a font
                // size.
                text.Style.Width = fontSize;
                text.Style.FontStyle = FontStyle.Bold;
                text.Style.Padding.Left = leftPadding;
                AcmText showText = new AcmText();
                showText.Style.FontName = DefaultFontName;
                showText.Style.Width = fontSize;
                for (int j = 1; j < part.Length; j++)
                {
                    // Because RemoveEmptyEntries already drops empty parts, every later part is
                    // appended here with its own trailing dot.
                    if (!string.IsNullOrEmpty(part[j]))
                    {
                        showText.Text += part[j] + ".";
                    }
                }

                return new AcmContent(text, showText);
            }
            else
            {
                // With no number wanted, or an empty one, a single blank bold text is returned
                // with the same width and left padding as the numbered case.
                AcmText text = new AcmText(" ") { Style = { FontName = DefaultFontName } };
                text.Style.Width = fontSize;
                text.Style.FontStyle = FontStyle.Bold;
                text.Style.Padding.Left = leftPadding;
                return text;
            }
        }

        //Format content value including \n
        public AcmContent ValueFormater(string value)
        {
            // Only strings containing "\n" are split; others, including null or empty, become one
            // AcmText.
            if (!string.IsNullOrEmpty(value) && value.Contains("\n"))
            {

                string[] valusSplit = value.Split('\n');
                var formattedValue = new AcmContent();

                // Each piece is followed by a line break, including the last, so "a\nb" yields a,
                // break, b, break; a "\r\n" ending leaves "\r" at the end of each piece.
                for (int i = 0; i < valusSplit.Length; i++)
                {
                    formattedValue.Children.Add(new AcmText(valusSplit[i]));
                    formattedValue.Children.Add(new AcmLineBreak());
                }

                return formattedValue;
            }
            else
            {
                return new AcmText(value);
            }
        }


        //To Create New AcmTable for create the Rows And Columns
        public AcmTable CreateTable(string[] value)
        {
            // Column layout depends on how many values the row carries: null or one value, five or
            // more, or anything else.
            AcmTable table;
            //first column two col  table
            //first column width col   => one 
            if (value == null || value.Length == 1)
            {
                //Check if the overhang of the text than the width of the table width
                if (value != null && value[0] != null && value[0].Length > 200)
                {
                    // A single value longer than 200 characters gets the wide column second: on a
                    // portrait 8.5 inch page this is 2.55 then 5.95.
                    table = new AcmTable(PageWidth * 0.3f, (PageWidth * 0.7f));
                }
                else
                {
                    // Otherwise the label column is wide: 5.95 then 2.55 on an 8.5 inch page, 7.7
                    // then 3.3 on an 11 inch landscape page.
                    table = new AcmTable(PageWidth * 0.7f, PageWidth * 0.3f);
                }
            }
            else if (value.Length >= 5)
            {
                // The value columns share 6.5 evenly after a fixed 3.0 label column, e.g. five
                // values give six columns: 3.0 then five of 1.3.
                float cellsize = 6.5f / value.Length;
                var list = new List<float> { 3f };
                for (int i = 0; i < value.Length; i++)
                {
                    list.Add(cellsize);
                }
                table = new AcmTable(list.ToArray());
            }
            //first collum width and then column four        
            else
            {
                // Empty arrays and arrays of two to four values all get this same four-column
                // layout, whatever their actual count.
                table = new AcmTable(-4.4f, 1.2f, 1.2f, 1.2f);
            }
            return table;
        }

        //Gets the Witdh of the second or value column
        public float GetValueColumnWidth(string[] value)
        {
            // Mirrors CreateTable's single-value case: PageWidth 8.5 gives 8.5*0.4-0.9 = 2.5, and
            // 11 gives 3.5; multi-value rows get 1.0.
            if (value == null || value.Length == 1)
            {
                return PageWidth * 0.4f - 0.9f;
            }
            return 1.0f;
        }

        //Get New AcmText for Creating Rows and Columns
        public AcmText GetText(string text = null, float? size = null,
            float? paddingLeft = null, float? paddingRigth = null, float? paddingTop = null, float? paddingBottom = null,
            AcmHorizontalAlign horAlign = AcmHorizontalAlign.Left, AcmVerticalAlign verAlign = AcmVerticalAlign.Middle,
            FontStyle style = FontStyle.Regular, string foreColor = null)
        {
            // Every optional argument left null keeps the library's default for that style
            // property; only provided ones are applied below.
            AcmText value = new AcmText(text) { Style = { FontName = DefaultFontName, HorizontalAlign = horAlign, VerticalAlign = verAlign, FontStyle = style, ForegroundColor = BaseColor } };
            if (size != null)
            {
                value.Style.Width = size;
            }

            if (paddingLeft.HasValue)
            {
                value.Style.Padding.Left = paddingLeft.Value;
            }

            if (paddingRigth.HasValue)
            {
                value.Style.Padding.Right = paddingRigth.Value;
            }

            if (paddingTop.HasValue)
            {
                value.Style.Padding.Top = paddingTop.Value;
            }

            if (paddingBottom.HasValue)
            {
                value.Style.Padding.Bottom = paddingBottom.Value;
            }

            // A named color here, e.g. "Red" via Color.FromName, replaces the BaseColor set in the
            // initializer.
            if (!string.IsNullOrEmpty(foreColor))
            {
                value.Style.ForegroundColor = Color.FromName(foreColor);
            }
            return value;
        }



        //Calculates The Width of the Text By its fontSize
        public float CalculateWidthByText(string text, float size, bool HasArrow)
        {
            float t = 0.0f;
            // The size is truncated to an int, so 10.5 counts as 10. Each character is estimated
            // at 0.08 for sizes 7 and 8, 0.10 for 11 and 12, and 0.09 otherwise. E.g. "Total" at
            // 10 gives 0.45, or 0.75 with the 0.3 arrow allowance.
            switch ((int)size)
            {
                case 7: { t = text.Length * 0.08f; break; }
                case 8: { t = text.Length * 0.08f; break; }
                case 9: { t = text.Length * 0.09f; break; }
                case 10: { t = text.Length * 0.09f; break; }
                case 11: { t = text.Length * 0.10f; break; }
                case 12: { t = text.Length * 0.10f; break; }
                default: { t = text.Length * 0.09f; break; }
            }

            if (HasArrow)
            {
                return t + 0.3f;
            }
            return t;
        }



        //Calculate The Cell Width
        public float CalculateCellWidth(AcmContent number, float leftPadding = 0.0f)
        {
            float numberWidth = 0.0f;
            // The width is read back through its text; if it is unset or the text fails to parse,
            // TryParse leaves numberWidth at 0.
            float.TryParse(number.Style.Width.ToString(), out numberWidth);
            // Adds the left padding plus a fixed 0.8 margin; e.g. width 1.2 with padding 0.2 gives
            // 2.2.
            numberWidth += leftPadding + 0.7f + 0.1f;
            return numberWidth;
        }

        //Check the Content another column has a html content then return true
        private string[] htmlTags = { "<ul>", "<li>", "<h1>", "<h2>", "<h3>", "<b>", "<i>", "<table>", "<tr>", "<td>" };
        /// <summary>
        /// Only the opening tags in htmlTags are searched, case-sensitively, so "&lt;B&gt;" or a
        /// lone "&lt;/b&gt;" does not count. Null arrays and null elements give false.
        /// </summary>
        public bool ValueIsHtmlContant(string[] value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != null)
                    {
                        for (int j = 0; j < htmlTags.Length; j++)
                        {
                            if (value[i].Contains(htmlTags[j]))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each entry is replaced by a space, in this order; "&amp;amp;" comes before "amp;" and
        /// "&amp;amp", so "A&amp;amp;B" becomes "A B". Tags not listed here remain in the text.
        /// </summary>
        private string[] removeHtmlTags = {"<ebk>", "&amp;", "<ul>", "<li>", "<sup>","</sup>", "<br>", "amp;", "<h1>", "<h2>", "<h3>", "<b>", "<i>", "<table>",
                            "<tr>", "<td>", "</li>", "</ul>","</b>", "&amp", "<u>", "</u>", "</i>", "<b>" };
        /// <summary>
        /// The table variant adds "&lt;ol&gt;" and "&lt;/ol&gt;" and leaves "&lt;table&gt;",
        /// "&lt;tr&gt;" and "&lt;td&gt;" in place.
        /// </summary>
        private string[] removeHtmlTagsForTable = {"<ebk>", "&amp;", "<ul>", "<li>", "<ol>", "<sup>","</sup>", "<br>", "amp;", "<h1>", "<h2>", "<h3>", "<b>", "<i>",
                            "</li>", "</ul>", "</ol>","</b>", "&amp", "<u>", "</u>", "</i>", "<b>" };
        //Remove all Html Content
        public void RemoveHtmlContant(string[] value, bool checkForTable = false)
        {
            // Works in place on the caller's array. Line breaks become "\r\n" in normal mode but
            // are simply removed in table mode.
            string breakLine = string.Empty;
            if (!checkForTable)
            {
                breakLine = "\r\n";
            }
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != null)
                    {
                        // Breaks are converted first, so the later "<br>" entry in the removal
                        // lists finds nothing left to replace.
                        if (value[i].Contains("<br>") || value[i].Contains("<br />"))
                        {
                            value[i] = value[i].Replace("<br>", breakLine);
                            value[i] = value[i].Replace("<br />", breakLine);
                        }
                        if (checkForTable)
                        {
                            for (int j = 0; j < removeHtmlTagsForTable.Length; j++)
                            {
                                value[i] = value[i].Replace(removeHtmlTagsForTable[j], " ");
                            }

                        }
                        else
                        {
                            for (int j = 0; j < removeHtmlTags.Length; j++)
                            {
                                value[i] = value[i].Replace(removeHtmlTags[j], " ");
                            }
                        }
                    }
                }
            }
        }

        //Converts the HTMLstring to a Pdf Document
        public EO.Pdf.PdfDocument ConvertHtmlToPdf(string htmlString)
        {
            try
            {
                // Only the double-encoded "&amp;lt;" and "&amp;gt;" are turned back into angle
                // brackets. Other entities pass through unchanged.
                string HTML = htmlString.Replace("&amp;lt;", "<").Replace("&amp;gt;", ">");
                // The stream only receives the generated bytes; the caller gets the PdfDocument
                // object from the result, not this stream.
                System.IO.Stream output = new System.IO.MemoryStream();
                EO.Pdf.HtmlToPdfResult result = EO.Pdf.HtmlToPdf.ConvertHtml(HTML, output);
                return result.PdfDocument;
            }
            catch (Exception) { throw; }
        }

        //Converts the HTMLstring to Images Arrarys for all pages
        public System.Drawing.Image[] ConvertHtmlToImageArray(string htmlString, float colWidth)
        {
            try
            {
                // Uses the same unescaping as ConvertHtmlToPdf before rendering.
                string HTML = htmlString.Replace("&amp;lt;", "<").Replace("&amp;gt;", ">");
                EO.Pdf.PdfPage page = new EO.Pdf.PdfPage();
                // The page is colWidth wide and only 1 tall, so longer HTML flows onto further
                // pages, each yielding one image.
                page.Size = new EO.Pdf.Drawing.PdfSize(colWidth, 1);
                EO.Pdf.HtmlToPdfOptions options = new EO.Pdf.HtmlToPdfOptions();
                // Needed for result.PageImages to be filled; the returned array holds one image
                // per generated page.
                options.GeneratePageImages = true;
                options.JpegQualityLevel = int.MaxValue;
                EO.Pdf.HtmlToPdfResult result = EO.Pdf.HtmlToPdf.ConvertHtml(HTML, page, options);
                return result.PageImages;
            }
            catch (Exception) { throw; }
        }


    }
}
