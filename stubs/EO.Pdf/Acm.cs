// Stand-in for EO.Pdf (see Runtime.cs): the content tree that AcmRender lays out. Sizes are in
// inches; styles that are not set are taken from the content around.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EO.Pdf.Acm
{
    public enum PdfOrientation { Portrait, Landscape }

    public enum AcmHorizontalAlign { Default, Left, Center, Right }

    public enum AcmVerticalAlign { Default, Top, Middle }

    public enum AcmGridLineType { None, All }

    public enum AcmLineStyle { Solid, Double }

    public class AcmContent
    {
        /// <summary>The first page the content was laid out on.</summary>
        internal PdfPage Page;

        public AcmContent()
        {
            Children = new List<AcmContent>();
            Style = new AcmStyle();
        }

        public AcmContent(params AcmContent[] children) : this()
        {
            Children.AddRange(children);
        }

        public List<AcmContent> Children { get; private set; }

        public AcmStyle Style { get; private set; }

        /// <summary>
        /// Points at the first page of the content; it must have been rendered.
        /// </summary>
        public PdfDestination CreateDestination()
        {
            if (Page == null)
                throw new InvalidOperationException("The content has not been rendered.");
            return new PdfDestination(Page);
        }
    }

    public class AcmText : AcmContent
    {
        public AcmText()
        {
            AutoTrim = true;
        }

        public AcmText(string text) : this()
        {
            Text = text;
        }

        public string Text { get; set; }

        /// <summary>Whether spaces at both ends of the text are dropped.</summary>
        public bool AutoTrim { get; set; }
    }

    public class AcmLineBreak : AcmContent
    {
    }

    public class AcmPageBreak : AcmContent
    {
    }

    public class AcmBold : AcmContent
    {
        public AcmBold(params AcmContent[] children) : base(children)
        {
        }
    }

    public class AcmItalic : AcmContent
    {
        public AcmItalic(params AcmContent[] children) : base(children)
        {
        }
    }

    /// <summary>Content that starts on a line of its own.</summary>
    public class AcmParagraph : AcmContent
    {
        public AcmParagraph(params AcmContent[] children) : base(children)
        {
        }
    }

    /// <summary>A box around its content, with Height, Border and, if Top is set, a fixed place.</summary>
    public class AcmBlock : AcmContent
    {
        public AcmBlock(params AcmContent[] children) : base(children)
        {
        }
    }

    public class AcmImage : AcmContent
    {
        public AcmImage(Image image)
        {
            Image = image;
        }

        public Image Image { get; private set; }
    }

    public class AcmTable : AcmContent
    {
        /// <summary>
        /// Column widths in inches; a negative width takes its share of what the others leave.
        /// </summary>
        public AcmTable(params float[] columnWidths)
        {
            Rows = new List<AcmTableRow>();
            Columns = columnWidths.Select(width => new AcmTableColumn(width)).ToList();
        }

        public List<AcmTableRow> Rows { get; private set; }

        public List<AcmTableColumn> Columns { get; private set; }

        public AcmGridLineType GridLineType { get; set; }

        public AcmLineInfo GridLineInfo { get; set; }
    }

    public class AcmTableColumn
    {
        internal AcmTableColumn(float width)
        {
            Width = width;
            Style = new AcmStyle();
        }

        public float Width { get; private set; }

        public AcmStyle Style { get; private set; }
    }

    public class AcmTableRow : AcmContent
    {
        public AcmTableRow(params AcmTableCell[] cells) : base(cells)
        {
            Cells = new AcmTableCellCollection(Children);
        }

        /// <summary>The row's Children, seen as cells.</summary>
        public AcmTableCellCollection Cells { get; private set; }
    }

    public class AcmTableCellCollection : IEnumerable<AcmTableCell>
    {
        private readonly List<AcmContent> _children;

        internal AcmTableCellCollection(List<AcmContent> children)
        {
            _children = children;
        }

        public AcmTableCell this[int index]
        {
            get { return (AcmTableCell)_children[index]; }
        }

        public void Add(AcmTableCell cell)
        {
            _children.Add(cell);
        }

        public IEnumerator<AcmTableCell> GetEnumerator()
        {
            return _children.Cast<AcmTableCell>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AcmTableCell : AcmContent
    {
        public AcmTableCell(params AcmContent[] children) : base(children)
        {
            ColSpan = 1;
        }

        public int ColSpan { get; set; }
    }

    public class AcmStyle
    {
        public AcmStyle()
        {
            Padding = new AcmPadding(0, 0, 0, 0);
            Border = new AcmBorder();
        }

        public string FontName { get; set; }

        public float? FontSize { get; set; }

        public FontStyle? FontStyle { get; set; }

        public AcmHorizontalAlign HorizontalAlign { get; set; }

        public AcmVerticalAlign VerticalAlign { get; set; }

        public Color ForegroundColor { get; set; }

        public float? Width { get; set; }

        public float? Height { get; set; }

        public float? Top { get; set; }

        public AcmPadding Padding { get; private set; }

        public AcmBorder Border { get; private set; }

        public void SetFontStyle(FontStyle fontStyle)
        {
            FontStyle = fontStyle;
        }

        public void SetFontSize(float fontSize)
        {
            FontSize = fontSize;
        }

        public void SetHorizontalAlign(AcmHorizontalAlign align)
        {
            HorizontalAlign = align;
        }

        public void SetVerticalAlign(AcmVerticalAlign align)
        {
            VerticalAlign = align;
        }
    }

    public class AcmPadding
    {
        public AcmPadding(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class AcmBorder
    {
        /// <summary>
        /// Only the bottom side is offered here; EO.Pdf's AcmBorder also has Top, Left and Right.
        /// </summary>
        public AcmLineInfo Bottom { get; set; }
    }

    public class AcmLineInfo
    {
        public AcmLineInfo(Color color, float width) : this(AcmLineStyle.Solid, color, width)
        {
        }

        public AcmLineInfo(AcmLineStyle style, Color color, float width)
        {
            Style = style;
            Color = color;
            Width = width;
        }

        public AcmLineStyle Style { get; private set; }
        public Color Color { get; private set; }
        public float Width { get; private set; }
    }

    public class AcmPageLayout
    {
        /// <summary>Pages of this size (in inches) with these margins.</summary>
        public AcmPageLayout(SizeF pageSize, AcmPadding margins) : this(margins)
        {
            PageSize = pageSize;
        }

        /// <summary>Margins on pages of the size they have.</summary>
        public AcmPageLayout(AcmPadding margins)
        {
            Margins = margins;
        }

        internal SizeF? PageSize { get; private set; }

        internal AcmPadding Margins { get; private set; }
    }

    public class AcmPageEventArgs : EventArgs
    {
        internal AcmPageEventArgs(PdfPage page)
        {
            Page = page;
        }

        public PdfPage Page { get; private set; }
    }
}
