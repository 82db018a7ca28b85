/*
 * Prints three localised resource texts, then runs the four example classes one after another.
 */
using System;
using eBalanceKitResources.Localisation;

namespace Example
{
    /// <summary>A short caller of the back end's libraries.</summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Texts (002): {0} / {1} / {2}", ResourcesPdfExport.Amount, ResourcesCommon.ManagementReportWithBalances, ResourcesSend.ServerUnreachable);
            EricWrapperExample.Run();
            PdfGeneratorExample.Run();
            DbAccessExample.Run();
            DbMappingExample.Run();
        }
    }
}
