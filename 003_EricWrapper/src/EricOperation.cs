/*
 * Wraps an Eric instance to validate and send balance-sheet XML and to check tax identifiers,
 * recording outcomes in LastError and in status flags. The two-argument constructor turns a
 * taxonomy name into the data-type version that every later library call uses. SendData opens a
 * certificate, builds a transfer header, validates through the private Validate and only then
 * submits through Bearbeite; both public entry points raise Finished when they end. Any non-OK
 * result code goes through HandleException, which appends the library's error text and the first
 * <Text> line of the returned XML to LastError. EricString owns the unmanaged zero-terminated
 * buffers whose pointers are handed to the library.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using eBalanceKitResources.Localisation;
using Utils.ValidationHelper;

namespace EricWrapper
{
    /// <summary>
    /// Not thread-safe by construction: xmlData, the certificate fields and TransferHandle are
    /// shared instance state that SendData, Validate and Bearbeite all read or overwrite.
    /// </summary>
    public class EricOperation : IDisposable
    {
        private string _lastError;
        /// <summary>
        /// Assigned only by the two-argument constructor, so the other constructors leave it null
        /// for every later Validate and Bearbeite call.
        /// </summary>
        private readonly string taxonomyVersion;
        public readonly Eric ericModel;
        private CallbackHandler callbacks;

        public string xmlData;
        /// <summary>
        /// Certificate handle opened by SetCertificate; it is 0 whenever haveCertificate is false
        /// after CompleteCertificate.
        /// </summary>
        public uint certificate;
        public IntPtr certificatePin;
        /// <summary>
        /// Holds the EricString that owns the memory behind certificatePin, keeping that buffer
        /// alive for as long as the pointer is handed to the library.
        /// </summary>
        private EricString certificatePinString;

        public bool haveCertificate;
        public bool disposed;

        public event EventHandler Finished;

        public bool IsTest { get; set; }

        public bool UnknownErrorOccured { get; private set; }

        public bool SendSucceed { get; private set; }

        public string ResultMessage { get; private set; }

        public bool VerificationSucceed { get; private set; }

        public string LastError
        {
            get
            {
                // The getter swaps a fixed German connection-failure sentence for
                // ResourcesSend.ServerUnreachable, so every read returns the localized text even
                // when the library message was appended earlier.
                if (!string.IsNullOrEmpty(_lastError) && _lastError.Contains("Zu den Servern konnte keine Verbindung aufgebaut werden."))
                {
                    _lastError = _lastError.Replace("Zu den Servern konnte keine Verbindung aufgebaut werden.", ResourcesSend.ServerUnreachable);
                }

                return _lastError;
            }
            set
            {
                // Only a changed value is passed through the localized-message lookup, so
                // assigning the same text twice does not translate it twice.
                if (_lastError != value)
                {
                    _lastError = ValidationBase.CheckMessageInLocalizedFile(value);
                }
            }
        }

        private uint TransferHandle;

        /// <summary>
        /// Leaves ericModel and callbacks null; Dispose still works because CompleteCertificate
        /// returns early and callbacks is null-checked.
        /// </summary>
        public EricOperation()
        {
        }

        public EricOperation(Eric eric)
        {
            ericModel = eric;
            callbacks = new CallbackHandler(ericModel);
        }

        public EricOperation(Eric eric, string taxonomyVersion)
        {
            ericModel = eric;
            // Checks run in this order and the first match wins. For example,
            // "de-gaap-ci-2016-04-01" yields "Bilanz_6.0", and any name without a listed year
            // falls through to "Bilanz_5.0". A null argument throws NullReferenceException from
            // Contains.
            if (taxonomyVersion.Contains("2012"))
            {
                this.taxonomyVersion = "Bilanz_5.1";
            }
            else if (taxonomyVersion.Contains("2013"))
            {
                this.taxonomyVersion = "Bilanz_5.2";
            }
            else if (taxonomyVersion.Contains("2014"))
            {
                this.taxonomyVersion = "Bilanz_5.3";
            }
            else if (taxonomyVersion.Contains("2015"))
            {
                this.taxonomyVersion = "Bilanz_5.4";
            }
            else if (taxonomyVersion.Contains("2016"))
            {
                this.taxonomyVersion = "Bilanz_6.0";
            }
            else if (taxonomyVersion.Contains("2017"))
            {
                this.taxonomyVersion = "Bilanz_6.1";
            }
            else if (taxonomyVersion.Contains("2018"))
            {
                this.taxonomyVersion = "Bilanz_6.2";
            }
            else if (taxonomyVersion.Contains("2019"))
            {
                this.taxonomyVersion = "Bilanz_6.3";
            }
            else if (taxonomyVersion.Contains("2020"))
            {
                this.taxonomyVersion = "Bilanz_6.4";
            }
            else if (taxonomyVersion.Contains("2021"))
            {
                this.taxonomyVersion = "Bilanz_6.5";
            }
            else if (taxonomyVersion.Contains("2022"))
            {
                this.taxonomyVersion = "Bilanz_6.6";
            }
            else if (taxonomyVersion.Contains("2023"))
            {
                this.taxonomyVersion = "Bilanz_6.7";
            }
            else
            {
                this.taxonomyVersion = "Bilanz_5.0"; // E-Bilanzkit version 1
            }

            callbacks = new CallbackHandler(ericModel);
        }

        ~EricOperation()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before any cleanup, so a second call, for example the finalizer
                // after an explicit Dispose, does nothing.
                disposed = true;
                xmlData = null;
                CompleteCertificate();
                if (callbacks != null)
                {
                    callbacks.Dispose();
                }
                callbacks = null;
            }
        }

        /// <summary>
        /// Validates and sends the eBalance data to ERiC database.
        /// </summary>
        /// <param name="pdfFilename"></param>
        /// <param name="data"></param>
        /// <param name="certFile"></param>
        /// <param name="pin"></param>
        /// <param name="datenLieferant"></param>
        /// <param name="versionInfo"></param>
        public void SendData(string pdfFilename, StringBuilder data, string certFile, string pin, string datenLieferant,
            string versionInfo)
        {
            // Order: open the certificate, store its handle and pin, build the transfer header,
            // validate, and only then send. A failed validation returns before sending, but the
            // finally still closes the first handle, and Finished is raised once in every case.
            try
            {
                UnknownErrorOccured = false;
                SendSucceed = false;
                uint returnedHandle = 0;
                uint pinSupport = 0;
                try
                {
                    EricFehlerCodes result;
                    result = ericModel.GetHandleToCertificate(out returnedHandle, out pinSupport, certFile);
                    HandleException(result);
                    SetCertificate(certFile, pin);

                    // The round trip through UTF-8 returns the same text, except that unpaired
                    // surrogates come back as U+FFFD.
                    var utf8Bytes = Encoding.UTF8.GetBytes(data.ToString());
                    xmlData = Encoding.UTF8.GetString(utf8Bytes);
                    var eric_Par = new Eric_Verschluesselungs_Parameter
                    {
                        pin = certificatePin,
                        zertfikatHandle = certificate,
                        version = 2 //Konstante 2 für encodedPin oder im Klartext lassen
                    };
                    // Signing and encryption parameters are sent only when SetCertificate managed
                    // to open its own handle; otherwise null is passed.
                    var paraSigVerschl = haveCertificate ? eric_Par : null;
                    // The test switch picks both the manufacturer id and the test marker; outside
                    // test mode the marker is null.
                    var herstellerId = IsTest ? "74931" : "00855";
                    var testmerker = IsTest ? "700000001" : null;
                    var publicKey = ericModel.GetPublicKey(paraSigVerschl);
                    var th_ret = "";
                    // Builds the transfer header for the ElsterBilanz procedure with the
                    // "send-Auth" operation and the public key derived from the same parameters.
                    result = ericModel.CreateTH(
                        xmlData, /*Roh-Datensatz-Daten*/
                        "ElsterBilanz", /*Verfahren*/
                        taxonomyVersion, /*DatenartVersion*/
                        "send-Auth",
                        testmerker, //th_Testmerker
                        herstellerId, /*TH_Hersteller-ID*/
                        datenLieferant, //datenLieferant
                        versionInfo,
                        publicKey,
                        out th_ret);
                    HandleException(result);

                    // Validation runs only after the header call has succeeded, because
                    // HandleException throws or records the error before this point is reached.
                    VerificationSucceed = Validate(xmlData);
                    if (!VerificationSucceed)
                    {
                        return;
                    }
                    string returnXML;
                    string serverAnsweredXML;
                    // isSend true makes Bearbeite use flags 2|4|32 = 38 and signing version 3.
                    result = Bearbeite(pdfFilename, taxonomyVersion, out returnXML, out serverAnsweredXML, true);
                    HandleException(result, new StringBuilder(returnXML));
                    // A non-OK send code keeps SendSucceed false, and the details end up in
                    // LastError through the HandleException call above.
                    SendSucceed = result == EricFehlerCodes.ERIC_OK;
                }
                finally
                {
                    // Closes only the handle opened in this method; the one opened by
                    // SetCertificate stays open until CompleteCertificate or Dispose.
                    ericModel.CloseHandleToCertificate(returnedHandle);
                }
            }
            catch (Exception ex)
            {
                // LastError is not cleared at the start of SendData, so this message is appended
                // to or replaces whatever earlier calls left.
                LastError = ex.Message;
                UnknownErrorOccured = true;
            }
            finally
            {
                OnFinished();
            }
        }

        /// <summary>
        /// Validates the eBalance data.
        /// </summary>
        public void Validate(StringBuilder data)
        {
            try
            {
                var utf8Bytes = Encoding.UTF8.GetBytes(data.ToString());
                var validationData = Encoding.UTF8.GetString(utf8Bytes);
                // The data is validated without a certificate and without printing, and Finished
                // is still raised when this throws.
                VerificationSucceed = Validate(validationData);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                UnknownErrorOccured = true;
            }
            finally
            {
                OnFinished();
            }
        }

        private void OnFinished()
        {
            // Handlers run synchronously on the thread that called SendData or Validate.
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        private bool Validate(string xml)
        {
            string rueckgabeXml;
            string serveranwortXml;

            // Flag 2 alone means validate without sending; the print and signing parameters are
            // null, and TransferHandle is passed by reference, so the library may update the
            // shared field.
            EricFehlerCodes result = ericModel.BearbeiteVorgang(xml, taxonomyVersion, 2, /*DrcukenNichtMoeglich/EricValidate*/
                        null/*druckParam*/, null/*paraSigVerschl*/, ref TransferHandle, out rueckgabeXml, out serveranwortXml, /*DrcukenMoeglich*/false);
            HandleException(result, new StringBuilder(rueckgabeXml));
            return result == EricFehlerCodes.ERIC_OK;
        }

        private void HandleException(EricFehlerCodes errorCode, StringBuilder returnedXml = null)
        {
            // OK codes leave LastError untouched, so texts from earlier failures on this instance
            // remain.
            if (errorCode == EricFehlerCodes.ERIC_OK) return;

            var errorMsg = ericModel.HoleFehlerText(errorCode);
            // Error texts accumulate: each failing call appends its library message directly after
            // the existing LastError.
            LastError = LastError + errorMsg;

            if (string.IsNullOrEmpty(LastError))
            {
                UnknownErrorOccured = true;
            }

            if (returnedXml != null)
            {
                // Adds at most one line of detail taken from the returned XML.
                ExtractResultMessages(returnedXml.ToString());
            }

            if (string.IsNullOrEmpty(LastError))
            {
                throw new Exception(LastError);
            }

            // Runs after the XML detail has been appended, so the rewrite also reaches text that
            // came from the returned XML.
            LastError = ErrorMessageFix(LastError);
        }

        private void ExtractResultMessages(string returnedXml)
        {
            // Only the first line containing <Text> is used. For example, the line "  <Text>Wert
            // fehlt</Text>\r" becomes "Wert fehlt", because Trim also removes the trailing
            // carriage return.
            var lines = returnedXml.Split('\n');
            foreach (var l in lines)
            {
                if (l.Contains("<Text>"))
                {
                    var line = l.Replace("<Text>", "");
                    line = line.Replace("</Text>", "");
                    line = line.Trim();

                    LastError = LastError + Environment.NewLine + line;
                    break;
                }
            }
        }

        private string ErrorMessageFix(string text)
        {
            var newTxt = "";
            // Rewrites the message only when both fragments are present. The hypercube reference
            // is then replaced by the localized capital-accounts label in single quotes, and any
            // other message is returned unchanged.
            if (text.Contains("Gesellschafter mit dem Schlüsselwert") &&
                text.Contains("wurde keine Position des Hypercubes 'cube.equityAccounts'"))
            {
                var pattern = "des Hypercubes 'cube.equityAccounts'";
                newTxt = "der '" + ResourcesValidationErrors.CapitalAccounts + "'";
                // The dot in the pattern is a regex wildcard, which also matches the literal dot.
                var reg = new Regex(pattern);
                text = reg.Replace(text, newTxt);
            }
            return text;
        }

        /// <summary>
        /// Validates the tax number.
        /// </summary>
        /// <param name="steuernummer"></param>
        /// <returns></returns>
        public bool IsPruefeSteuernummer(string steuernummer)
        {
            // LastError is taken from the model's ResultMessage after this check runs.
            var gueltig = ericModel.IsPruefeSteuernummer(steuernummer);
            LastError = ericModel.HoleFehlerText(ericModel.ResultMessage);

            return gueltig;
        }

        /// <summary>
        /// Validates the identification number.
        /// </summary>
        /// <param name="steuerId"></param>
        /// <returns></returns>
        public bool IsPruefeIdentifikationsMerkmal(string steuerId)
        {
            var gueltig = ericModel.IsPruefeIdentifikationsMerkmal(steuerId);
            // As with the tax-number check, LastError is overwritten with the library text for the
            // model's last ResultMessage, even when the check succeeded.
            LastError = ericModel.HoleFehlerText(ericModel.ResultMessage);

            return gueltig;
        }

        /// <summary>
        /// Validates the bufa number.
        /// </summary>
        /// <param name="nr"></param>
        /// <returns></returns>
        public bool IsPruefeBufa(string nr)
        {
            // Unlike the other two checks, this one leaves LastError unchanged.
            return ericModel.IsPruefeBufa(nr);
        }

        /// <summary>
        /// Creates a certificate from the certificate pin.
        /// </summary>
        /// <param name="dateiname"></param>
        /// <param name="pin"></param>
        public void SetCertificate(string dateiname, string pin)
        {
            // Closing the previous handle first means repeated calls do not keep several handles
            // open through this instance.
            CompleteCertificate();
            uint pinSupport = 0;
            if (!Eric.PruefeFehler(ericModel.GetHandleToCertificate(out certificate, out pinSupport, dateiname), "EricGetHandleToCertificate"))
            {
                // On failure, haveCertificate stays false, so no pin is stored and later calls
                // send null signing parameters.
                return;
            }

            haveCertificate = true;
            // The library receives the pin as a zero-terminated UTF-8 buffer, kept alive with its EricString.
            certificatePinString = new EricString(pin);
            certificatePin = certificatePinString.Utf8;
        }

        /// <summary>
        /// Ends the use of the certificate.
        /// </summary>
        public void CompleteCertificate()
        {
            if (!haveCertificate)
            {
                return;
            }

            // If closing fails, the method returns with haveCertificate still true, so a later
            // call or Dispose tries to close the handle again.
            if (!Eric.PruefeFehler(ericModel.CloseHandleToCertificate(certificate), "EricCloseHandleToCertificate"))
            {
                return;
            }

            haveCertificate = false;
            // EricString(null) allocates nothing, so this sets certificatePin to IntPtr.Zero.
            certificatePin = new EricString(null).Utf8;
            certificate = 0;
        }

        public void LeseDatensatz(string inputXML)
        {
            // Replaces xmlData, which CreateTransferHeader and Bearbeite read; call this first
            // when SendData has not set the data.
            xmlData = File.ReadAllText(inputXML);
        }

        public EricFehlerCodes CreateTransferHeader(string verfahren, string dataType, string vorgang, string testmerker,
            string herstellerId, string datenLieferant, string versionClient, string publicKey, out string returnedXML)
        {
            return ericModel.CreateTH(xmlData, verfahren, dataType, vorgang, testmerker, herstellerId, datenLieferant,
                versionClient, publicKey, out returnedXML);
        }

        private EricFehlerCodes Bearbeite(string pdfFileName, string dataTypeVersion, out string returnedXML, out string serverAnsweredXML,
            bool isSend)
        {
            var druckParam = new EricDruckParameter
            {
                version = 4,
                vorschau = 0,
                duplexDruck = 0,
                pdfName = pdfFileName,
                fussText = IntPtr.Zero,
                pdfCallback = IntPtr.Zero,
                pdfCallbackBenutzerdaten = IntPtr.Zero
            };

            // Flag 2 is always set; a send adds 4 and 32, giving 38, while any other call uses 2.
            uint flags = 2;
            if (isSend)
            {
                flags |= 4;
                flags |= 32; //Kein Druck durchführen
            }

            var eric_Par = new Eric_Verschluesselungs_Parameter
            {
                pin = certificatePin,
                zertfikatHandle = certificate,
                version = 3
            };
            // Signing parameters use version 3 here and version 2 for the header in SendData.
            var paraSigVerschl = haveCertificate ? eric_Par : null;


            return ericModel.BearbeiteVorgang(xmlData, dataTypeVersion, flags,
                druckParam,
                paraSigVerschl,
                ref TransferHandle,
                out returnedXML,
                out serverAnsweredXML, true);
        }
    }

    /// <summary>
    /// Owns one unmanaged UTF-8 buffer, and Utf8 is IntPtr.Zero whenever no string is assigned.
    /// </summary>
    internal sealed class EricString : IDisposable
    {
        bool wasDisposed;
        private IntPtr utf8Buffer = IntPtr.Zero;

        public IntPtr Utf8 => utf8Buffer;

        public EricString(string utf16String)
        {
            assign(utf16String);
        }

        ~EricString()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void assign(string utf16String)
        {
            // Any earlier buffer is freed before a new string is assigned, so reassigning does not
            // leak it, but pointers read earlier from Utf8 become invalid.
            FreeBuffer();
            if (utf16String == null)
            {
                return;
            }

            var utf8Array = Encoding.UTF8.GetBytes(utf16String);
            // One extra byte holds the terminating zero. For example, "1234" needs 4 + 1 = 5
            // bytes, and "ä" needs 2 + 1 = 3.
            utf8Buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(utf8Array.Length + 1);
            System.Runtime.InteropServices.Marshal.Copy(utf8Array, 0, utf8Buffer, utf8Array.Length);
            System.Runtime.InteropServices.Marshal.WriteByte(utf8Buffer, utf8Array.Length, 0);
        }

        private void Dispose(bool disposing)
        {
            if (wasDisposed)
            {
                return;
            }

            // The disposing argument is not used, because the only resource is unmanaged memory
            // that is freed on both paths.
            FreeBuffer();
            wasDisposed = true;
        }

        private void FreeBuffer()
        {
            if (utf8Buffer == IntPtr.Zero)
            {
                return;
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(utf8Buffer);
            // Resetting the pointer to zero makes later FreeBuffer calls do nothing, so the buffer
            // cannot be freed twice.
            utf8Buffer = IntPtr.Zero;
        }
    }
}
