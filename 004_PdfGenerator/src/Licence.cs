/*
 * Registers a licence key with the EO.Pdf runtime, discarding any exception the call throws.
 */
using EO.Pdf;
using System;

namespace PdfGenerator
{
    public static class Licence
    {
        public static void AddLicence()
        {
            try
            {
                Runtime.AddLicense("YOUR-EO-PDF-LICENSE-KEY");
            }
            catch (Exception) { }
        }
    }
}
