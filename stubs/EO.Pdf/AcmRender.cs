// Stand-in for EO.Pdf (see Runtime.cs): AcmRender lays the content tree out on pages from top to
// bottom (text wrapped in lines, tables row by row, blocks, line and page breaks) and puts what is
// to be drawn on the pages; PdfDocument.Save draws it with PdfSharpCore, and a page image draws it
// with System.Drawing (PageCanvas.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;

namespace EO.Pdf.Acm
{
    public class AcmRender
    {
        private readonly PdfDocument _document;
        private readonly AcmPageLayout _layout;
        private PdfPage _page;
        private float _y;

        /// <summary>Renders into the document, adding pages as the content needs them.</summary>
        public AcmRender(PdfDocument document, AcmPageLayout layout)
        {
            _document = document;
            _layout = layout;
        }

        /// <summary>Renders onto this one page from y (inches below the top margin) on.</summary>
        public AcmRender(PdfPage page, float y, AcmPageLayout layout)
        {
            _page = page;
            _y = y;
            _layout = layout;
        }

        internal AcmRender(PdfDocument document, PdfPage firstPage, AcmPageLayout layout) : this(firstPage, 0, layout)
        {
            _document = document;
        }

        /// <summary>Raised once for each page this renderer added, when the render's pages are all there.</summary>
        public event EventHandler<AcmPageEventArgs> BeforeRenderPage;

        /// <summary>Lays the contents out below what was rendered before.</summary>
        public void Render(params AcmContent[] contents)
        {
            List<PdfPage> newPages = new List<PdfPage>();
            if (_page == null)
                NewPage(newPages);
            AcmPadding margins = _layout.Margins;
            List<object> flow = new List<object>();
            foreach (AcmContent content in contents)
                Layout.Flow(content, _page.Size.Width - margins.Left - margins.Right, TextStyle.Default, flow);
            List<AcmContent> marks = new List<AcmContent>();
            foreach (object item in flow)
            {
                Box box = item as Box;
                if (item == Layout.PageBreak)
                {
                    if (_document != null)
                        NewPage(newPages);
                }
                else if (box == null)
                {
                    marks.Add((AcmContent)item);
                }
                else
                {
                    if (!box.Top.HasValue && _document != null && _y > 0 && _y + box.Height > _page.Size.Height - margins.Top - margins.Bottom)
                        NewPage(newPages);
                    float y = box.Top ?? _y;
                    foreach (PdfContentItem drawn in box.Items)
                        _page.Contents.Add(drawn.MovedBy(margins.Left, margins.Top + y));
                    foreach (AcmContent content in marks.Concat(box.Marks))
                        content.Page = _page;
                    marks.Clear();
                    if (!box.Top.HasValue)
                        _y += box.Height + box.After;
                }
            }
            foreach (AcmContent content in marks)
                content.Page = _page;
            foreach (PdfPage page in newPages)
                if (BeforeRenderPage != null)
                    BeforeRenderPage(this, new AcmPageEventArgs(page));
        }

        private void NewPage(List<PdfPage> newPages)
        {
            _page = new PdfPage();
            if (_layout.PageSize.HasValue)
                _page.Size = new PdfSize(_layout.PageSize.Value.Width, _layout.PageSize.Value.Height);
            _document.Pages.Add(_page);
            newPages.Add(_page);
            _y = 0;
        }
    }

    /// <summary>The style a content's text gets: its own where set, else that of the content around.</summary>
    internal sealed class TextStyle
    {
        internal static readonly TextStyle Default = new TextStyle();
        internal string FontName = "Arial";
        internal float FontSize = 10;
        internal FontStyle FontStyle = FontStyle.Regular;
        internal FontStyle Tags = FontStyle.Regular;
        internal Color Color = Color.Black;
        internal AcmHorizontalAlign HorizontalAlign = AcmHorizontalAlign.Left;
        internal AcmVerticalAlign VerticalAlign = AcmVerticalAlign.Top;

        internal TextStyle With(AcmContent content)
        {
            TextStyle style = With(content.Style);
            if (content is AcmBold)
                style.Tags |= FontStyle.Bold;
            if (content is AcmItalic)
                style.Tags |= FontStyle.Italic;
            return style;
        }

        internal TextStyle With(AcmStyle own)
        {
            TextStyle style = (TextStyle)MemberwiseClone();
            style.FontName = own.FontName ?? FontName;
            style.FontSize = own.FontSize ?? FontSize;
            style.FontStyle = own.FontStyle ?? FontStyle;
            style.Color = own.ForegroundColor.IsEmpty ? Color : own.ForegroundColor;
            if (own.HorizontalAlign != AcmHorizontalAlign.Default)
                style.HorizontalAlign = own.HorizontalAlign;
            if (own.VerticalAlign != AcmVerticalAlign.Default)
                style.VerticalAlign = own.VerticalAlign;
            return style;
        }

        internal XFont Font
        {
            get { return Fonts.Get(FontName, FontSize, FontStyle | Tags); }
        }
    }

    /// <summary>
    /// A part of the layout that is not split over pages (a line, a table row, a block), in inches.
    /// After is the space below it (a row's bottom padding); a row takes the larger of its own and
    /// that of the rows nested in its cells, rather than both.
    /// </summary>
    internal sealed class Box
    {
        internal float Height;
        internal float After;
        internal float? Top;
        internal readonly List<PdfContentItem> Items = new List<PdfContentItem>();
        internal readonly List<AcmContent> Marks = new List<AcmContent>();

        internal void Add(Box box, float x, float y)
        {
            Items.AddRange(box.Items.Select(item => item.MovedBy(x, y)));
            Marks.AddRange(box.Marks);
        }

        internal void Line(Color color, float width, float x, float y, float dx, float dy)
        {
            Items.Add(new PdfContentItem { X = x, Y = y, Width = dx, Height = dy, Color = color, LineWidth = width });
        }
    }

    internal static class Layout
    {
        internal static readonly object PageBreak = new object();

        /// <summary>
        /// Adds the content to the flow: page breaks, marks (the content begins here) and boxes, top to bottom.
        /// </summary>
        internal static void Flow(AcmContent content, float width, TextStyle around, List<object> flow)
        {
            TextStyle style = around.With(content);
            flow.Add(content);
            if (content is AcmPageBreak)
                flow.Add(PageBreak);
            else if (content is AcmTable)
                Table((AcmTable)content, width, style, flow);
            else if (content is AcmBlock)
                flow.Add(Block((AcmBlock)content, width, style));
            else if (content is AcmImage)
                flow.Add(Image(((AcmImage)content).Image, width, style));
            else if (IsInline(content))
                Lines(new List<AcmContent> { content }, width, around, flow);
            else
                Children(content, width, style, flow);
        }

        /// <summary>Runs of inline children are set in lines; other children go below them.</summary>
        private static void Children(AcmContent content, float width, TextStyle style, List<object> flow)
        {
            List<AcmContent> run = new List<AcmContent>();
            foreach (AcmContent child in content.Children)
            {
                if (IsInline(child))
                {
                    run.Add(child);
                    continue;
                }
                Lines(run, width, style, flow);
                run.Clear();
                Flow(child, width, style, flow);
            }
            Lines(run, width, style, flow);
        }

        private static bool IsInline(AcmContent content)
        {
            return content is AcmText || content is AcmLineBreak
                || !(content is AcmTable || content is AcmBlock || content is AcmImage || content is AcmParagraph
                     || content is AcmPageBreak || content is AcmTableRow || content is AcmTableCell)
                   && content.Children.TrueForAll(IsInline);
        }

        private static Box Stack(List<object> flow)
        {
            Box stack = new Box();
            foreach (object item in flow)
            {
                Box box = item as Box;
                if (box != null)
                {
                    stack.Add(box, 0, box.Top ?? stack.Height + stack.After);
                    if (!box.Top.HasValue)
                    {
                        stack.Height += stack.After + box.Height;
                        stack.After = box.After;
                    }
                }
                else if (item != PageBreak)
                {
                    stack.Marks.Add((AcmContent)item);
                }
            }
            return stack;
        }

        private sealed class Word
        {
            internal string Text;
            internal XFont Font;
            internal Color Color;
            internal float Indent;
            internal float Width;
            internal float Space;
            internal AcmHorizontalAlign Align;
            internal bool Break;
            internal bool Trim;

            /// <summary>Keeps the first characters and gives the word of the others.</summary>
            internal Word Split(int at)
            {
                Word rest = (Word)MemberwiseClone();
                rest.Text = Text.Substring(at);
                rest.Indent = 0;
                rest.Width = Fonts.Width(rest.Text, Font);
                Text = Text.Substring(0, at);
                Width = Fonts.Width(Text, Font);
                Space = 0;
                return rest;
            }

            /// <summary>How many of the first characters fit in the room, fewer than the word has.</summary>
            internal int Fit(float room)
            {
                string visible = Text.TrimEnd();
                int count = 0;
                while (count + 1 < visible.Length && Fonts.Width(visible.Substring(0, count + 1), Font) <= room)
                    count++;
                return count;
            }
        }

        private static void Words(AcmContent content, TextStyle around, List<Word> words)
        {
            TextStyle style = around.With(content);
            AcmText text = content as AcmText;
            if (content is AcmLineBreak)
                words.Add(new Word { Text = "", Font = style.Font, Break = true });
            else if (text != null)
            {
                string value = text.Text ?? "";
                int first = words.Count;
                foreach (Match part in Regex.Matches(value.Length == 0 ? " " : value, @"\r?\n|\S+[^\S\r\n]*|[^\S\r\n]+"))
                {
                    bool lineEnd = part.Value.EndsWith("\n");
                    Word word = new Word { Text = value.Length == 0 || lineEnd ? "" : part.Value, Font = style.Font, Color = style.Color, Align = style.HorizontalAlign, Break = lineEnd };
                    word.Trim = text.AutoTrim && word.Text.Trim().Length == 0;
                    word.Width = Fonts.Width(word.Text, word.Font);
                    word.Space = word.Width - Fonts.Width(word.Text.TrimEnd(), word.Font);
                    words.Add(word);
                }
                words[first].Indent = content.Style.Padding.Left;
            }
            else
                foreach (AcmContent child in content.Children)
                    Words(child, style, words);
        }

        /// <summary>
        /// Sets the inline contents in lines as wide as given, each line a box. Lines break after
        /// spaces, and at a line break or a new line in a text; a word that is not after a space or
        /// is wider than the line is broken where the line is full, and a text's indent at the start
        /// of a line is made smaller where the word would not fit beside it, so no text runs past
        /// the width (but for one character where not even that fits). Spaces of an AutoTrim text
        /// are dropped at the start of a line.
        /// </summary>
        private static void Lines(List<AcmContent> run, float width, TextStyle style, List<object> flow)
        {
            if (run.Count == 0)
                return;
            flow.AddRange(run);
            List<Word> words = new List<Word>();
            foreach (AcmContent content in run)
                Words(content, style, words);
            List<List<Word>> lines = new List<List<Word>>();
            List<Word> line = new List<Word>();
            float x = 0;
            for (int i = 0; i < words.Count; i++)
            {
                Word word = words[i];
                if (word.Break)
                {
                    if (line.Count == 0)
                        line.Add(word);
                    lines.Add(line);
                    line = new List<Word>();
                    x = 0;
                    continue;
                }
                if (line.Count > 0 && line[line.Count - 1].Space > 0 && x + word.Indent + word.Width - word.Space > width)
                {
                    lines.Add(line);
                    line = new List<Word>();
                    x = 0;
                }
                if (word.Trim && line.Count == 0)
                    word.Width = word.Space = 0;
                if (line.Count == 0 && word.Width > word.Space)
                    word.Indent = Math.Max(0, Math.Min(word.Indent, width - word.Width + word.Space));
                if (x + word.Indent + word.Width - word.Space > width && word.Width > word.Space)
                {
                    int fit = word.Fit(width - x - word.Indent);
                    if (fit == 0 && line.Count > 0)
                    {
                        lines.Add(line);
                        line = new List<Word>();
                        x = 0;
                        i--;
                        continue;
                    }
                    if (Math.Max(fit, 1) < word.Text.TrimEnd().Length)
                        words.Insert(i + 1, word.Split(Math.Max(fit, 1)));
                }
                line.Add(word);
                x += word.Indent + word.Width;
            }
            if (line.Count > 0)
                lines.Add(line);
            foreach (List<Word> set in lines)
            {
                Box box = new Box { Height = set.Max(word => (float)word.Font.GetHeight() / 72f) };
                float used = set.Sum(word => word.Indent + word.Width) - set[set.Count - 1].Space;
                AcmHorizontalAlign align = set.Where(word => !word.Break).Select(word => word.Align).FirstOrDefault();
                x = align == AcmHorizontalAlign.Right ? width - used : align == AcmHorizontalAlign.Center ? (width - used) / 2 : 0;
                foreach (Word word in set)
                {
                    x += word.Indent;
                    float height = (float)word.Font.GetHeight() / 72f;
                    if (word.Width > 0)
                        box.Items.Add(new PdfContentItem { Text = word.Text, Font = word.Font, Color = word.Color, X = x, Y = box.Height - height, Width = word.Width, Height = height });
                    x += word.Width;
                }
                flow.Add(box);
            }
        }

        /// <summary>
        /// Column widths: negative ones share what the others leave by their size, cells beyond the
        /// columns get the last column's width, and a table wider than the room is scaled to it.
        /// </summary>
        private static List<float> ColumnWidths(AcmTable table, float width)
        {
            List<float> widths = table.Columns.Select(column => column.Width).ToList();
            float rest = Math.Max(width - widths.Where(w => w > 0).Sum(), width / 2);
            float shares = -widths.Where(w => w < 0).Sum();
            widths = widths.Select(w => w < 0 ? rest * -w / shares : w).ToList();
            int count = table.Rows.Select(row => row.Cells.Sum(cell => Math.Max(1, cell.ColSpan))).DefaultIfEmpty(0).Max();
            while (widths.Count < count)
                widths.Add(widths.Count > 0 ? widths[widths.Count - 1] : width);
            float total = widths.Sum();
            return total > width ? widths.Select(w => w * width / total).ToList() : widths;
        }

        /// <summary>Each row becomes a box; its cells are laid out in their columns, side by side.</summary>
        private static void Table(AcmTable table, float width, TextStyle style, List<object> flow)
        {
            List<float> widths = ColumnWidths(table, width);
            if (table.Style.Padding.Top > 0)
                flow.Add(new Box { Height = table.Style.Padding.Top });
            foreach (AcmTableRow row in table.Rows)
            {
                TextStyle rowStyle = style.With(row);
                AcmPadding rowPadding = row.Style.Padding;
                Box box = new Box();
                box.Marks.Add(row);
                List<Box> contents = new List<Box>();
                List<float> lefts = new List<float>(), widthsOfCells = new List<float>();
                List<bool> middles = new List<bool>();
                int column = 0;
                float x = 0;
                foreach (AcmTableCell cell in row.Cells)
                {
                    int span = Math.Max(1, cell.ColSpan);
                    float cellWidth = widths.Skip(column).Take(span).Sum();
                    TextStyle columnStyle = column < table.Columns.Count ? rowStyle.With(table.Columns[column].Style) : rowStyle;
                    AcmPadding padding = cell.Style.Padding;
                    List<object> cellFlow = new List<object>();
                    Flow(cell, cellWidth - padding.Left - padding.Right, columnStyle, cellFlow);
                    Box content = Stack(cellFlow);
                    content.Height += padding.Top + padding.Bottom;
                    contents.Add(content);
                    lefts.Add(x);
                    widthsOfCells.Add(cellWidth);
                    middles.Add(columnStyle.With(cell).VerticalAlign == AcmVerticalAlign.Middle);
                    column += span;
                    x += cellWidth;
                }
                float height = contents.Select(content => content.Height).DefaultIfEmpty(0).Max();
                AcmLineInfo grid = table.GridLineType == AcmGridLineType.All ? table.GridLineInfo : null;
                for (int i = 0; i < contents.Count; i++)
                {
                    AcmPadding padding = row.Cells[i].Style.Padding;
                    float offset = middles[i] ? (height - contents[i].Height) / 2 : 0;
                    box.Add(contents[i], lefts[i] + padding.Left, rowPadding.Top + offset + padding.Top);
                    if (grid != null)
                    {
                        float top = rowPadding.Top;
                        box.Line(grid.Color, grid.Width, lefts[i], top, widthsOfCells[i], 0);
                        box.Line(grid.Color, grid.Width, lefts[i], top + height, widthsOfCells[i], 0);
                        box.Line(grid.Color, grid.Width, lefts[i], top, 0, height);
                        box.Line(grid.Color, grid.Width, lefts[i] + widthsOfCells[i], top, 0, height);
                    }
                }
                box.Height = rowPadding.Top + height;
                box.After = contents.Select(content => content.After).DefaultIfEmpty(0).Max();
                box.After = Math.Max(box.After, rowPadding.Bottom);
                flow.Add(box);
            }
            if (table.Style.Padding.Bottom > 0)
                flow.Add(new Box { Height = table.Style.Padding.Bottom });
        }

        private static Box Block(AcmBlock block, float width, TextStyle style)
        {
            AcmPadding padding = block.Style.Padding;
            List<object> flow = new List<object>();
            Children(block, width - padding.Left - padding.Right, style, flow);
            Box content = Stack(flow);
            Box box = new Box { Top = block.Style.Top };
            box.Height = Math.Max(content.Height + padding.Top + padding.Bottom, block.Style.Height ?? 0);
            float offset = style.VerticalAlign == AcmVerticalAlign.Middle ? (box.Height - content.Height - padding.Top - padding.Bottom) / 2 : 0;
            box.Add(content, padding.Left, padding.Top + offset);
            AcmLineInfo bottom = block.Style.Border.Bottom;
            if (bottom != null)
            {
                box.Line(bottom.Color, bottom.Width, 0, box.Height, width, 0);
                if (bottom.Style == AcmLineStyle.Double)
                    box.Line(bottom.Color, bottom.Width, 0, box.Height - 4 * bottom.Width, width, 0);
            }
            return box;
        }

        /// <summary>
        /// The image at its size (at GDI+'s 96 dpi where it has no resolution), made smaller where it is
        /// wider than the room, placed by the alignment.
        /// </summary>
        private static Box Image(Image image, float room, TextStyle style)
        {
            float width = image.Width / (image.HorizontalResolution > 0 ? image.HorizontalResolution : 96);
            float height = image.Height / (image.VerticalResolution > 0 ? image.VerticalResolution : 96);
            if (width > room && room > 0)
            {
                height *= room / width;
                width = room;
            }
            float x = style.HorizontalAlign == AcmHorizontalAlign.Right ? room - width : style.HorizontalAlign == AcmHorizontalAlign.Center ? (room - width) / 2 : 0;
            Box box = new Box { Height = height };
            box.Items.Add(new PdfContentItem { Image = image, X = x, Width = width, Height = height });
            return box;
        }
    }

    /// <summary>Fonts by name, size and style; names the machine lacks are drawn in another (see FallbackFontResolver).</summary>
    internal static class Fonts
    {
        private static readonly Dictionary<string, XFont> Cache = new Dictionary<string, XFont>();
        private static readonly XGraphics Measure;

        static Fonts()
        {
            GlobalFontSettings.FontResolver = new FallbackFontResolver();
            Measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        internal static XFont Get(string name, float size, FontStyle style)
        {
            string key = name + "|" + size + "|" + style;
            XFont font;
            if (!Cache.TryGetValue(key, out font))
                Cache[key] = font = new XFont(name, size, (XFontStyle)(int)style);
            return font;
        }

        /// <summary>In inches.</summary>
        internal static float Width(string text, XFont font)
        {
            return (float)Measure.MeasureString(text, font).Width / 72f;
        }

        /// <summary>The family a font of this name is drawn in (see FallbackFontResolver).</summary>
        internal static string Family(string name)
        {
            return ((FallbackFontResolver)GlobalFontSettings.FontResolver).Family(name);
        }

        /// <summary>
        /// A font the machine has is drawn in itself; Arial, which it lacks, in Liberation Sans, made
        /// to Arial's widths (the widths 004 sizes its columns for), else in DejaVu Sans.
        /// </summary>
        private sealed class FallbackFontResolver : PdfSharpCore.Utils.FontResolver
        {
            private const string Fallback = "DejaVu Sans";

            public FallbackFontResolver()
            {
                NullIfFontNotFound = true;
            }

            public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return base.ResolveTypeface(Family(familyName), isBold, isItalic) ?? base.ResolveTypeface(Fallback, isBold, isItalic);
            }

            internal string Family(string familyName)
            {
                foreach (string family in new[] { familyName, familyName == "Arial" ? "Liberation Sans" : null })
                    if (family != null && base.ResolveTypeface(family, false, false) != null)
                        return family;
                return Fallback;
            }
        }
    }
}
