// Stand-in for EO.Pdf (see Runtime.cs): HTML is converted by laying out its text, line by line.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using EO.Pdf.Acm;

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

        public Image[] PageImages { get; private set; }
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
        /// Lays the text out from the given page on, on pages of its size. Page images are drawn
        /// by no renderer this stand-in can reach, so asking for them throws.
        /// </summary>
        public static HtmlToPdfResult ConvertHtml(string html, PdfPage page, HtmlToPdfOptions options)
        {
            if (options.GeneratePageImages)
                throw new PlatformNotSupportedException("Page images cannot be made on this platform.");
            PdfDocument document = new PdfDocument();
            document.Pages.Add(page);
            new AcmRender(document, page, new AcmPageLayout(new AcmPadding(0.5f, 0.5f, 0.5f, 0.5f))).Render(TextOf(html));
            return new HtmlToPdfResult(document);
        }

        /// <summary>
        /// The HTML's text: head, scripts and styles dropped, a line for each break or closed block.
        /// </summary>
        private static AcmContent TextOf(string html)
        {
            string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/h[1-6]|/li|/tr|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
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
