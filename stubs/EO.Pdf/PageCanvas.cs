// Stand-in for EO.Pdf (see Runtime.cs): what AcmRender put on a page is drawn through one canvas
// interface, onto the PDF page (PdfSharpCore) or onto a page image (System.Drawing over libgdiplus).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using EO.Pdf.Acm;
using PdfSharpCore.Drawing;

namespace EO.Pdf.Contents
{
    /// <summary>
    /// One thing drawn on a page: a text, a line (from X, Y by Width, Height) or an image, in
    /// inches from the page's top left corner.
    /// </summary>
    public sealed class PdfContentItem
    {
        internal float X, Y, Width, Height, LineWidth;
        internal string Text;
        internal XFont Font;
        internal Color Color;
        internal Image Image;

        internal PdfContentItem MovedBy(float x, float y)
        {
            PdfContentItem moved = (PdfContentItem)MemberwiseClone();
            moved.X += x;
            moved.Y += y;
            return moved;
        }

        internal void Draw(IPageCanvas canvas)
        {
            if (Text != null)
                canvas.Text(Text, Font, Color, X, Y);
            else if (Image != null)
                canvas.Image(Image, X, Y, Width, Height);
            else
                canvas.Line(Color, LineWidth, X, Y, X + Width, Y + Height);
        }
    }

    /// <summary>What a page is drawn on; inches from the page's top left corner, a text placed by the top of its line.</summary>
    internal interface IPageCanvas
    {
        void Text(string text, XFont font, Color color, float x, float y);

        void Image(Image image, float x, float y, float width, float height);

        void Line(Color color, float width, float x1, float y1, float x2, float y2);
    }

    /// <summary>A page of the PDF, in points.</summary>
    internal sealed class PdfCanvas : IPageCanvas
    {
        private readonly XGraphics _graphics;

        internal PdfCanvas(XGraphics graphics)
        {
            _graphics = graphics;
        }

        private static XColor ToX(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public void Text(string text, XFont font, Color color, float x, float y)
        {
            _graphics.DrawString(text, font, new XSolidBrush(ToX(color)), x * 72, y * 72, XStringFormats.TopLeft);
        }

        public void Image(Image image, float x, float y, float width, float height)
        {
            using (MemoryStream png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                using (XImage drawn = XImage.FromStream(() => new MemoryStream(png.ToArray())))
                    _graphics.DrawImage(drawn, x * 72, y * 72, width * 72, height * 72);
            }
        }

        public void Line(Color color, float width, float x1, float y1, float x2, float y2)
        {
            _graphics.DrawLine(new XPen(ToX(color), width * 72), x1 * 72, y1 * 72, x2 * 72, y2 * 72);
        }
    }

    /// <summary>A page image: a white bitmap of the page's size, in pixels.</summary>
    internal sealed class ImageCanvas : IPageCanvas
    {
        /// <summary>Pixels per inch of the page images.</summary>
        internal const float Resolution = 150;

        private readonly Graphics _graphics;
        private readonly Dictionary<XFont, Font> _fonts = new Dictionary<XFont, Font>();

        private ImageCanvas(Graphics graphics)
        {
            _graphics = graphics;
        }

        internal static Image Draw(PdfPage page)
        {
            Bitmap image = new Bitmap((int)Math.Ceiling(page.Size.Width * Resolution), (int)Math.Ceiling(page.Size.Height * Resolution));
            image.SetResolution(Resolution, Resolution);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                ImageCanvas canvas = new ImageCanvas(graphics);
                page.Draw(canvas);
                foreach (Font font in canvas._fonts.Values)
                    font.Dispose();
            }
            return image;
        }

        public void Text(string text, XFont font, Color color, float x, float y)
        {
            Font drawn;
            if (!_fonts.TryGetValue(font, out drawn))
                _fonts[font] = drawn = new Font(Fonts.Family(font.Name), (float)font.Size * Resolution / 72, (FontStyle)(int)font.Style, GraphicsUnit.Pixel);
            using (SolidBrush brush = new SolidBrush(color))
                _graphics.DrawString(text, drawn, brush, x * Resolution, y * Resolution, StringFormat.GenericTypographic);
        }

        public void Image(Image image, float x, float y, float width, float height)
        {
            _graphics.DrawImage(image, x * Resolution, y * Resolution, width * Resolution, height * Resolution);
        }

        public void Line(Color color, float width, float x1, float y1, float x2, float y2)
        {
            using (Pen pen = new Pen(color, width * Resolution))
                _graphics.DrawLine(pen, x1 * Resolution, y1 * Resolution, x2 * Resolution, y2 * Resolution);
        }
    }
}
