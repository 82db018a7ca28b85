/*
 * Builds a small balance sheet PDF in the temp folder through EoPdfGenerator. The options turn on
 * CoverPage, TableOfContacts, Bookmark, Header and Footer. One chapter, one section and one
 * AddSectionContant line are added before SavePdf writes the file, and its result is printed.
 */
using System;
using System.IO;
using eBalanceKitResources.Localisation;
using PdfGenerator;

namespace Example
{
    public static class PdfGeneratorExample
    {
        /// <summary>Writes a short balance sheet report with cover page, contents, header and footer.</summary>
        public static void Run()
        {
            string path = Path.Combine(Path.GetTempPath(), "PdfGeneratorExample.pdf");
            EoPdfInformations infos = new EoPdfInformations
            {
                Name = "Muster GmbH", FinancialYear = "2024", Creator = "Example", FileName = Path.GetFileName(path), FilePath = path,
                CoverPage = true, TableOfContacts = true, Bookmark = true, Header = true, Footer = true
            };
            EoPdfGenerator generator = new EoPdfGenerator(infos);
            generator.AddChapter(ResourcesExport.Balance, true);
            generator.AddSection("Aktiva", new[] { "125.000,00 EUR" });
            // Three values for a single line item.
            generator.AddSectionContant("Grundstücke", new[] { "50.000,00", "48.000,00", "2.000,00" });
            Console.WriteLine("PDF (004): {0} written: {1}", path, generator.SavePdf());
        }
    }
}
