using System;
using System.IO;

namespace EricWrapper
{
    /// <summary>
    /// Klasse zum Aufruf der Methoden zur Bearbeitung des Vorgangs-Modell.
    /// </summary>
    class EricVorgang: IDisposable
    {
        /// <summary>Speichert die EricModel-Instanz.</summary>
        private Eric eric;
        private CallbackHandler callbacks;
        /// <summary>Speichert die XML-Datei</summary>
        private string xmlDaten;
        private bool disposed;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="eric">Eine Instanz der EricModel-Klasse, welche die ERiC-Dll kapselt.</param>
        public EricVorgang(Eric eric)
        {
            this.eric = eric;
            callbacks = new CallbackHandler(this.eric);
        }

        ~EricVorgang()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                xmlDaten = null;
                callbacks.Dispose();
                callbacks = null;
            }
        }

        /// <summary>
        /// Führt einen Vorgang mit Hilfe des TransferHeader-Konstruktors von Elster durch.
        /// </summary>
        /// <param name="eric">Eine Instanz der EricModel-Klasse.</param>
        /// <param name="parameter">Parameter für den Aufruf.</param>
        /// <returns>Wurden die Daten erfolgreich verarbeitet?</returns>
        public static EricFehlerCodes ausfuehren(Eric eric, AufrufParameter parameter)
        {
            EricFehlerCodes result = EricFehlerCodes.ERIC_OK;
            string rueckgabeXml = "";
            string serverAntwortXml = "";

            // The certificate is opened only when a path is given; a null using resource is
            // allowed and disposes nothing. Both objects are disposed even when an exception
            // leaves the block.
            using (var vorgang = new EricVorgang(eric))
            using (var zertifikat = !string.IsNullOrEmpty(parameter.ZertifikatPfad)
                                    ? new EricZertifikat(eric, parameter.ZertifikatPin, parameter.ZertifikatPfad)
                                    : null)
            {
                uint transferHandle = 0;
                // zertifikat is non-null exactly when this condition holds.
                if (!string.IsNullOrEmpty(parameter.ZertifikatPfad))
                {
                    Console.WriteLine(zertifikat.HoleEigenschaften());
                }

                // The record must be loaded before Bearbeite, which reads it from xmlDaten.
                vorgang.LeseDatensatz(parameter.DatensatzDatei);

                if (parameter.SendeDaten)
                {
                    string s = "Sende ";
                    if (!parameter.HatTransferHandle) s += "und drucke ";
                    s += "den Datensatz";
                    if (!string.IsNullOrEmpty(parameter.ZertifikatPfad))
                        Console.WriteLine("Sende mit Zertifikat " + parameter.ZertifikatPfad);
                    else
                        Console.WriteLine("Sende ohne Zertifikat");

                    result = vorgang.Bearbeite(
                        parameter.DatenartVersion,
                        zertifikat,
                        out rueckgabeXml, out serverAntwortXml, true,
                        ref transferHandle, parameter.HatTransferHandle);
                    Console.WriteLine("\nSendestatus: " + eric.HoleFehlerText(result));
                    if (parameter.HatTransferHandle) Console.WriteLine("\nTransferhandle: " + transferHandle);
                    Console.WriteLine("\nRückgabe:");
                    Console.WriteLine(rueckgabeXml);
                    Console.WriteLine("\nServerantwort:");
                    Console.WriteLine(serverAntwortXml);
                }
                else
                {
                    // Validation passes no certificate, never sets the send flag and never
                    // requests a transfer handle.
                    result = vorgang.Bearbeite(parameter.DatenartVersion, null, out rueckgabeXml, out serverAntwortXml, false, ref transferHandle, false);
                    Console.WriteLine("\nValidierungstatus: " + eric.HoleFehlerText(result));
                    Console.WriteLine("\nRückgabe:");
                    Console.WriteLine(rueckgabeXml);
                }

                // SpeicherDatei must not be null, and an empty value means nothing is written. The
                // server answer is written when it is non-empty, otherwise the return XML.
                if (parameter.SpeicherDatei.Length > 0)
                {
                    using (var writer = new StreamWriter(parameter.SpeicherDatei))
                    {
                        writer.WriteLine(serverAntwortXml.Length > 0 ? serverAntwortXml : rueckgabeXml);
                        Console.WriteLine("\n" + (serverAntwortXml.Length > 0 ? "Die Serverantwort" : "Das Ergebnis")
                            + " wurde auch in die Datei \"" + parameter.SpeicherDatei + "\" geschrieben.");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lädt den Datensatz zur Bearbeitung aus der angegebenen Datei.
        /// </summary>
        /// <param name="datensatzDatei">Der Dateiname der XML-Datei mit dem Datensatz.</param>
        public void LeseDatensatz(string datensatzDatei)
        {
            // The whole file is read as text. Bearbeite and ErzeugeTransferheader both use this
            // content, so it must be loaded before them.
            xmlDaten = File.ReadAllText(datensatzDatei);
        }

        /// <summary>
        /// Erstellt die XML-Datei zur Signaturprüfung und die XML-Datei
        /// mit allen relevanten Informationen für den Elster-Transfer.
        /// </summary>
        /// <param name="verfahren">Verfahrenskennung.</param>
        /// <param name="datenart">Datenartkennung.</param>
        /// <param name="vorgang">Vorgangskennung.</param>
        /// <param name="testmerker">Angabe ob der Testmerker gesetzt werden soll.</param>
        /// <param name="herstellerId">Hersteller-ID.</param>
        /// <param name="datenLieferant">Vorname, Nachname, Firma, Strasse, Postleitzahl, Ort, Telefon des Datenlieferanten./>.</param>
        /// <param name="versionClient">Version des ERiC oder der Anwendungs-Software.</param>
        /// <param name="publicKey">Öffentlicher Teil des Schlüsselpaares; wird für den Aufruf ohne Verschlüsselung/Signatur nicht benötigt.</param>
        /// <param name="rueckgabeXml">Transferheader-XML.</param>
        /// <returns>Fehlercode.</returns>
        public EricFehlerCodes ErzeugeTransferheader(string verfahren, string datenart, string vorgang,
            string testmerker, string herstellerId, string datenLieferant, string versionClient, string publicKey,
            out string rueckgabeXml)
        {
            return eric.CreateTH(xmlDaten, verfahren, datenart, vorgang,
                testmerker, herstellerId, datenLieferant, versionClient,
                publicKey, out rueckgabeXml);
        }

        /// <summary>
        /// Führt den Transfervorgang aus, wahlweise mit Versendung der Daten an den Server.
        /// </summary>
        /// <param name="datenartVersion">DatenArt-Version.</param>
        /// <param name="zertifikat">Das zu benutzende Zertifikat oder null.</param>
        /// <param name="rueckgabeXml">Rückgabe-XML.</param>
        /// <param name="serverAntwortXml">XML mit Server-Antwort-Daten.</param>
        /// <param name="sende">true wenn der Vorgang versendet werden soll, andernfalls false.</param>
        /// <param name="transferHandle">In diesem Parameter wird das Transferhandle zurückgegeben</param>
        /// <param name="setzeTransferHandle">true, wenn das Transferhandle zurückgegeben werden soll</param>
        /// <returns>Fehlercode.</returns>
        public EricFehlerCodes Bearbeite(string datenartVersion, EricZertifikat zertifikat,
            out string rueckgabeXml, out string serverAntwortXml, bool sende, ref uint transferHandle,
            bool setzeTransferHandle)
        {
            var druckParam = HoleDruckeinstellungen();

            // Flag 2 is always set and 4 adds sending. 32 is added only when no transfer handle is
            // requested. Sending without a handle gives 38; with a handle it gives 6.
            uint flags = 2;
            if (sende)
            {
                flags |= 4;
                if (!setzeTransferHandle) flags |= 32; //Kein Druck durchführen
            }

            return eric.BearbeiteVorgang(xmlDaten, datenartVersion, flags,
                druckParam,
                zertifikat != null && zertifikat.Handle != 0 ? zertifikat.VerschluesselungsParameter : null,
                ref transferHandle,
                out rueckgabeXml,
                out serverAntwortXml, setzeTransferHandle);
        }

        /// <summary>
        /// Richtet die Einstellungen für den PDF-Druck ein.
        /// </summary>
        /// <returns>Die eingerichteten Druckeinstellungen.</returns>
        private static EricDruckParameter HoleDruckeinstellungen()
        {
            // Print output always goes to the relative name "ericprint.pdf".
            return new EricDruckParameter
            {
                version = 4,
                vorschau = 0,
                duplexDruck = 0,
                pdfName = "ericprint.pdf",
                fussText = IntPtr.Zero,
                pdfCallback = IntPtr.Zero,
                pdfCallbackBenutzerdaten = IntPtr.Zero
            };
        }
    }
}
