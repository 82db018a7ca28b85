/*
 * Parses the command line into AufrufParameter. It takes -s and -t as switches and -c, -p and -o
 * each followed by a value, and it requires exactly two positional arguments: the data set file
 * and the data type version. Any other input prints the usage text and exits with 1. Otherwise the
 * result of EricVorgang.ausfuehren becomes the exit code.
 */
using System;

namespace EricWrapper
{
    /// <summary>Console start: validates or sends a data set file through EricVorgang.ausfuehren.</summary>
    internal static class Program
    {
        private const string Aufruf = "Aufruf: EricWrapper [-s] [-t] [-c Zertifikat] [-p PIN] [-o Ausgabedatei] Datensatzdatei Datenartversion\n"
            + "  -s  senden statt nur validieren   -t  mit Transferhandle\n"
            + "  -c  Zertifikatsdatei (PKCS#12)    -p  PIN des Zertifikats\n"
            + "  -o  Datei für das Ergebnis bzw. die Serverantwort";

        private static int Main(string[] args)
        {
            var parameter = new AufrufParameter();
            var dateien = new System.Collections.Generic.List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                // The value for the options that take one. At the last argument it is null, so a
                // trailing "-o" falls to default and is recorded as null.
                var wert = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "-s": parameter.SendeDaten = true; break;
                    case "-t": parameter.HatTransferHandle = true; break;
                    case "-c" when wert != null: parameter.ZertifikatPfad = wert; i++; break;
                    case "-p" when wert != null: parameter.ZertifikatPin = wert; i++; break;
                    case "-o" when wert != null: parameter.SpeicherDatei = wert; i++; break;
                    // Unknown options are added as null, so the check below rejects them with the
                    // usage text.
                    default: dateien.Add(args[i].StartsWith("-") ? null : args[i]); break;
                }
            }
            if (dateien.Count != 2 || dateien.Contains(null))
            {
                Console.WriteLine(Aufruf);
                return 1;
            }
            parameter.DatensatzDatei = dateien[0];
            parameter.DatenartVersion = dateien[1];
            return (int)EricVorgang.ausfuehren(new Eric(), parameter);
        }
    }
}
