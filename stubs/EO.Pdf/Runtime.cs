// Stand-in for EO.Pdf, the commercial PDF renderer that 004_PdfGenerator was written against and that
// no registry serves. It holds only the members 004 calls: AcmRender lays the content tree out on
// pages itself, and PdfDocument.Save writes the PDF through PdfSharpCore.
using System;

namespace EO.Pdf
{
    public static class Runtime
    {
        /// <summary>
        /// The stand-in has no licences to give: every key is refused.
        /// </summary>
        public static void AddLicense(string license)
        {
            throw new InvalidOperationException("The licence key was refused.");
        }
    }
}
