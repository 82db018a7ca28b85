// Stand-in for EO.Pdf (see Runtime.cs): documents, pages and bookmarks. Pages keep what was drawn on
// them, so they can be removed and merged before Save writes them through PdfSharpCore (or a page
// image is drawn of them).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using EO.Pdf.Contents;
using EO.Pdf.Drawing;
using PdfSharpCore.Drawing;

namespace EO.Pdf
{
    /// <summary>
    /// Each page keeps a list of drawn items and a link to its document, which the page collection
    /// sets on insert and clears on removal only while it still points to that collection's
    /// document. Merge adds the same page objects to a new document, so their link moves to the
    /// merged one and its bookmarks keep their pages. Save draws every page through PdfSharpCore at
    /// its size in inches, and writes only the bookmarks whose destination page belongs to the
    /// document being saved.
    /// </summary>
    public class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
            Bookmarks = new PdfBookmarkCollection();
            Info = new PdfDocumentInfo();
        }

        public PdfPageCollection Pages { get; private set; }

        public PdfBookmarkCollection Bookmarks { get; private set; }

        public PdfDocumentInfo Info { get; private set; }

        /// <summary>
        /// A new document with the pages and bookmarks of the first, then those of the second.
        /// </summary>
        public static PdfDocument Merge(PdfDocument first, PdfDocument second)
        {
            PdfDocument merged = new PdfDocument();
            foreach (PdfDocument part in new[] { first, second })
            {
                foreach (PdfPage page in new List<PdfPage>(part.Pages))
                    merged.Pages.Add(page);
                foreach (PdfBookmark bookmark in part.Bookmarks)
                    merged.Bookmarks.Add(bookmark);
            }
            return merged;
        }

        public void Save(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
                Save(stream);
        }

        internal void Save(Stream stream)
        {
            PdfSharpCore.Pdf.PdfDocument pdf = new PdfSharpCore.Pdf.PdfDocument();
            if (Info.Title != null) pdf.Info.Title = Info.Title;
            if (Info.Subject != null) pdf.Info.Subject = Info.Subject;
            if (Info.Author != null) pdf.Info.Author = Info.Author;
            if (Info.Creator != null) pdf.Info.Creator = Info.Creator;
            if (Info.Producer != null) pdf.Info.Elements.SetString("/Producer", Info.Producer);
            if (Info.CreationDate != default(DateTime)) pdf.Info.CreationDate = Info.CreationDate;
            foreach (PdfPage page in Pages)
            {
                PdfSharpCore.Pdf.PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromInch(page.Size.Width);
                pdfPage.Height = XUnit.FromInch(page.Size.Height);
                using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                    page.Draw(new PdfCanvas(graphics));
            }
            foreach (PdfBookmark bookmark in Bookmarks)
                if (bookmark.Destination != null && bookmark.Destination.Page.Document == this)
                    pdf.Outlines.Add(bookmark.Text, pdf.Pages[bookmark.Destination.Page.Index]);
            pdf.Save(stream, false);
        }
    }

    public class PdfDocumentInfo
    {
        public DateTime CreationDate { get; set; }
        public string Creator { get; set; }
        public string Producer { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
    }

    public class PdfPage
    {
        internal readonly List<PdfContentItem> Contents = new List<PdfContentItem>();
        internal PdfDocument Document;

        public PdfPage()
        {
            Size = new PdfSize(8.5f, 11f);
        }

        /// <summary>
        /// The page's place in the document that holds it now (-1 when none does).
        /// </summary>
        public int Index
        {
            get { return Document == null ? -1 : Document.Pages.IndexOf(this); }
        }

        /// <summary>
        /// In inches.
        /// </summary>
        public PdfSize Size { get; set; }

        internal void Draw(IPageCanvas canvas)
        {
            foreach (PdfContentItem item in Contents)
                item.Draw(canvas);
        }
    }

    public class PdfPageCollection : Collection<PdfPage>
    {
        private readonly PdfDocument _document;

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
        }

        protected override void InsertItem(int index, PdfPage item)
        {
            base.InsertItem(index, item);
            item.Document = _document;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index].Document == _document)
                this[index].Document = null;
            base.RemoveItem(index);
        }
    }

    public class PdfBookmark
    {
        public PdfBookmark(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public PdfDestination Destination { get; set; }
    }

    public class PdfBookmarkCollection : Collection<PdfBookmark>
    {
    }

    public class PdfDestination
    {
        internal PdfDestination(PdfPage page)
        {
            Page = page;
        }

        public PdfPage Page { get; private set; }
    }
}

namespace EO.Pdf.Drawing
{
    public struct PdfSize
    {
        public PdfSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }

        public float Height { get; private set; }
    }
}
