// Stand-in for EO.Pdf (see Runtime.cs): HTML is converted by laying out its text, line by line;
// page images are drawn of the laid-out pages.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using EO.Pdf.Acm;
using EO.Pdf.Contents;

namespace EO.Pdf
{
    public class HtmlToPdfOptions
    {
        public bool GeneratePageImages { get; set; }

        public int JpegQualityLevel { get; set; }
    }

    public class HtmlToPdfResult
    {
        internal HtmlToPdfResult(PdfDocument document)
        {
            PdfDocument = document;
        }

        public PdfDocument PdfDocument { get; private set; }

        /// <summary>One image of each page, of the page's size (150 pixels an inch), when the options asked for them.</summary>
        public Image[] PageImages { get; internal set; }
    }

    public static class HtmlToPdf
    {
        /// <summary>
        /// Reads the URL (file URLs too), then converts what it read as ConvertHtml does.
        /// </summary>
        public static HtmlToPdfResult ConvertUrl(string url, Stream stream)
        {
            Uri uri = new Uri(url);
            string html;
            if (uri.IsFile)
                html = File.ReadAllText(uri.LocalPath);
            else
                using (HttpClient client = new HttpClient())
                    html = client.GetStringAsync(uri).GetAwaiter().GetResult();
            return ConvertHtml(html, stream);
        }

        /// <summary>
        /// Lays the text out on letter pages and writes the PDF into the stream.
        /// </summary>
        public static HtmlToPdfResult ConvertHtml(string html, Stream stream)
        {
            HtmlToPdfResult result = ConvertHtml(html, new PdfPage(), new HtmlToPdfOptions());
            result.PdfDocument.Save(stream);
            return result;
        }

        /// <summary>
        /// Lays the text out from the given page on, on pages of its size, with an image of each
        /// page if the options ask for them (JpegQualityLevel is not used: the images are bitmaps).
        /// </summary>
        public static HtmlToPdfResult ConvertHtml(string html, PdfPage page, HtmlToPdfOptions options)
        {
            PdfDocument document = new PdfDocument();
            document.Pages.Add(page);
            AcmPageLayout layout = new AcmPageLayout(new SizeF(page.Size.Width, page.Size.Height), new AcmPadding(0.5f, 0.5f, 0.5f, 0.5f));
            new AcmRender(document, page, layout).Render(TextOf(html));
            HtmlToPdfResult result = new HtmlToPdfResult(document);
            if (options.GeneratePageImages)
                result.PageImages = document.Pages.Select(ImageCanvas.Draw).ToArray();
            return result;
        }

        /// <summary>
        /// The HTML's text: head, scripts and styles dropped, a line for each break or closed block,
        /// the cells of a table row apart by a gap of three spaces.
        /// </summary>
        private static AcmContent TextOf(string html)
        {
            string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/h[1-6]|/li|/tr|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @" *<t[dh]\b[^>]*> *", "   ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            AcmContent content = new AcmContent();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length == 0)
                    continue;
                content.Children.Add(new AcmText(WebUtility.HtmlDecode(line)));
                content.Children.Add(new AcmLineBreak());
            }
            return content;
        }
    }
}
