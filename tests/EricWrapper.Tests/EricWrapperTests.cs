/*
 * Drives the EricWrapper assembly's console entry point and the EricOperation class with data
 * sets, a self-signed PKCS#12 certificate and number inputs, checking exit codes, console text,
 * result files, the Finished event and error texts. A static constructor writes the certificate
 * once into a temp directory that all tests share. Datei writes input files into that directory,
 * and Start invokes the entry point with Console.Out captured.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using eBalanceKitResources.Localisation;
using EricWrapper;
using Utils.ValidationHelper;
using Xunit;

namespace EricWrapper.Tests
{
    /// <summary>Drives 003 through its console start and EricOperation over the library stand-in.</summary>
    public class EricWrapperTests
    {
        private const string Pin = "geheim";
        /// <summary>
        /// Well-formed data set with an Elster root, used wherever a valid input is needed.
        /// </summary>
        private const string Gut = "<?xml version=\"1.0\"?>\n<Elster>\n<DatenTeil>\n<Bilanz><Summe>1</Summe></Bilanz>\n</DatenTeil>\n</Elster>\n";
        /// <summary>
        /// Static fields, so one directory and one certificate path serve every test in the class.
        /// </summary>
        private static readonly string Dir = Directory.CreateTempSubdirectory("eric").FullName;
        private static readonly string Zertifikat = Path.Combine(Dir, "zert.p12");

        static EricWrapperTests()
        {
            // Creates a 2048-bit RSA key and a certificate valid from now for one day, exported as
            // PKCS#12 protected by Pin.
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Max Muster", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)))
                    File.WriteAllBytes(Zertifikat, cert.Export(X509ContentType.Pkcs12, Pin));
            }
        }

        /// <summary>
        /// Writes into the shared directory, overwriting a file of the same name, so cases that
        /// must not collide build distinct names.
        /// </summary>
        private static string Datei(string name, string inhalt)
        {
            var pfad = Path.Combine(Dir, name);
            File.WriteAllText(pfad, inhalt);
            return pfad;
        }

        /// <summary>
        /// Runs Main by reflection and returns its int result as the exit code. The finally block
        /// restores Console.Out and takes the captured text even when Main throws, in which case
        /// reflection wraps the exception in a TargetInvocationException.
        /// </summary>
        private static int Start(out string ausgabe, params string[] args)
        {
            var alt = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                return (int)typeof(Eric).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(alt);
                ausgabe = text.ToString();
            }
        }

        [Theory]
        [InlineData(Gut, "Bilanz_6.7", EricFehlerCodes.ERIC_OK, "<Wurzelelement>Elster</Wurzelelement>")]
        [InlineData("<Elster>\n<DatenTeil>\n</Elster>", "Bilanz_6.7", EricFehlerCodes.ERIC_IO_PARSE_FEHLER, "<Text>Zeile 3:")]
        public void ConsoleValidatesDataSetAndWritesResultFile(string xml, string version, EricFehlerCodes code, string erwartet)
        {
            // The code is part of the file name, so the two cases write separate result files.
            var ergebnis = Path.Combine(Dir, "ergebnis" + code + ".xml");
            Assert.Equal((int)code, Start(out var ausgabe, "-o", ergebnis, Datei("d" + code + ".xml", xml), version));
            Assert.Contains("Validierungstatus", ausgabe);
            Assert.Contains(erwartet, File.ReadAllText(ergebnis));
        }

        [Theory]
        [InlineData(true, "<Inhaber>CN=Max Muster</Inhaber>")]
        [InlineData(false, "Sende ohne Zertifikat")]
        public void ConsoleSendsWithAndWithoutCertificate(bool mitZertifikat, string erwartet)
        {
            // The collection expression spreads the optional -c/-p pair between the flags and the
            // data file.
            string[] zertifikat = mitZertifikat ? ["-c", Zertifikat, "-p", Pin] : [];
            // Both cases end with the server-connect error code, and the output shows which
            // certificate, if any, was used.
            Assert.Equal((int)EricFehlerCodes.ERIC_TRANSFER_ERR_CONNECTSERVER,
                Start(out var ausgabe, ["-s", "-t", .. zertifikat, Datei("s.xml", Gut), "Bilanz_6.7"]));
            Assert.Contains(erwartet, ausgabe);
            Assert.Contains("Transferhandle: 0", ausgabe);
        }

        [Fact]
        public void ConsoleOpensTheNoPathMarkerAsAnEmptyPath()
        {
            // The certificate call is reported on Console.Error, which Start does not capture, so
            // this test redirects it itself.
            var alt = Console.Error;
            var fehler = new StringWriter();
            Console.SetError(fehler);
            try
            {
                // Given the _NULL marker, the program exits with 0 and the captured error text
                // shows the certificate call with an empty path.
                Assert.Equal(0, Start(out _, "-c", "_NULL", Datei("n.xml", Gut), "Bilanz_6.7"));
            }
            finally
            {
                Console.SetError(alt);
            }
            Assert.Contains("EricGetHandleToCertificate (\"\")", fehler.ToString());
        }

        /// <summary>
        /// The cases are a missing version argument, an unknown -x option, and -o with no value at
        /// the end; each exits with 1 and prints usage.
        /// </summary>
        [Theory]
        [InlineData("nur.xml")]
        [InlineData("-x", "a.xml", "Bilanz_6.7")]
        [InlineData("a.xml", "Bilanz_6.7", "-o")]
        public void ConsoleWithWrongArgumentsPrintsUsage(params string[] args)
        {
            Assert.Equal(1, Start(out var ausgabe, args));
            Assert.StartsWith("Aufruf:", ausgabe);
        }

        [Theory]
        [InlineData(Gut, true)]
        [InlineData("<Elster>\n<a></b>\n</Elster>", false)]
        public void ValidateRaisesFinishedAndReportsTheFault(string xml, bool gueltig)
        {
            var operation = new EricOperation(new Eric(), "de-gaap-ci-2023-04-01");
            var fertig = false;
            operation.Finished += (s, e) => fertig = true;
            // Finished is checked right after Validate returns, so the test relies on the event
            // being raised before the call ends.
            operation.Validate(new StringBuilder(xml));
            Assert.True(fertig);
            Assert.Equal(gueltig, operation.VerificationSucceed);
            Assert.Equal(gueltig, operation.LastError == null);
            if (!gueltig) Assert.Contains("Zeile 2: Opening and ending tag mismatch", operation.LastError);
        }

        [Fact]
        public void SendDataValidatesThenReportsTheUnreachableServerInItsLocalizedText()
        {
            var operation = new EricOperation(new Eric(), "2023") { IsTest = true };
            var fertig = 0;
            operation.Finished += (s, e) => fertig++;
            // SendData validates first and then fails to reach the server: Finished fires once,
            // validation succeeds, sending fails, and LastError holds the localized
            // ServerUnreachable text instead of the raw code text checked further down.
            operation.SendData("druck.pdf", new StringBuilder(Gut), Zertifikat, Pin, "Muster GmbH", "1.0");
            Assert.Equal(1, fertig);
            Assert.True(operation.VerificationSucceed);
            Assert.False(operation.SendSucceed);
            Assert.False(operation.UnknownErrorOccured);
            Assert.Contains(ResourcesSend.ServerUnreachable, operation.LastError);
            Assert.DoesNotContain("Zu den Servern", operation.LastError);
            // The certificate stays open after SendData until CompleteCertificate closes it.
            Assert.True(operation.haveCertificate);
            operation.CompleteCertificate();
            Assert.False(operation.haveCertificate);
        }

        [Fact]
        public void SendDataRaisesFinishedOnceWhenItFails()
        {
            var operation = new EricOperation(new Eric(), "2023");
            var fertig = 0;
            operation.Finished += (s, e) => fertig++;
            // A null data set counts as an unknown error, and Finished is still raised exactly
            // once.
            operation.SendData("druck.pdf", null, Zertifikat, Pin, "Muster GmbH", "1.0");
            Assert.Equal(1, fertig);
            Assert.True(operation.UnknownErrorOccured);
        }

        [Fact]
        public void CreateTransferHeaderBuildsTheHeaderFromItsValues()
        {
            var operation = new EricOperation(new Eric(), "2016");
            // The data set is read before the header is built, and the expected header ends with
            // the DatenTeil element.
            operation.LeseDatensatz(Datei("th.xml", Gut));
            Assert.Equal(EricFehlerCodes.ERIC_OK, operation.CreateTransferHeader("ElsterBilanz", "Bilanz_6.0", "send-Auth", "700000001", "74931",
                "Muster & Co", "1.0", "SCHLUESSEL", out var th));
            // The values appear in the order given, and the & in the supplier name is escaped as
            // &amp;.
            Assert.Contains("<Testmerker>700000001</Testmerker>\n<HerstellerID>74931</HerstellerID>\n<DatenLieferant>Muster &amp; Co</DatenLieferant>", th);
            Assert.Contains("<TransportSchluessel>SCHLUESSEL</TransportSchluessel>\n</Datei>\n<VersionClient>1.0</VersionClient>\n</TransferHeader>\n<DatenTeil>", th);
        }

        [Fact]
        public void SetCertificateKeepsItsPinAcrossGarbageCollection()
        {
            var eric = new Eric();
            var operation = new EricOperation(eric, "2015");
            operation.SetCertificate(Zertifikat, Pin);
            Assert.True(operation.haveCertificate);
            // The collection comes between SetCertificate and the use of the pin and handle, so
            // the pin stored on the operation must still be valid afterwards.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var schluessel = eric.GetPublicKey(new Eric_Verschluesselungs_Parameter { version = 2, zertfikatHandle = operation.certificate, pin = operation.certificatePin });
            Assert.Equal(EricFehlerCodes.ERIC_OK, eric.ResultMessage);
            Assert.False(string.IsNullOrEmpty(schluessel));
            var handle = operation.certificate;
            operation.CompleteCertificate();
            Assert.False(operation.haveCertificate);
            // Closing the handle again reports an invalid handle, which shows that
            // CompleteCertificate already closed it.
            Assert.Equal(EricFehlerCodes.ERIC_CRYPT_E_INVALID_HANDLE, eric.CloseHandleToCertificate(handle));
            // Opening a file that does not exist leaves haveCertificate false.
            operation.SetCertificate(Path.Combine(Dir, "fehlt.p12"), Pin);
            Assert.False(operation.haveCertificate);
        }

        /// <summary>
        /// The two numbers differ only in their last digit, and that alone decides the result.
        /// ResultMessage holds the code of the last library call.
        /// </summary>
        [Theory]
        [InlineData("2613081508150", true, EricFehlerCodes.ERIC_OK)]
        [InlineData("2613081508151", false, EricFehlerCodes.ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG)]
        public void TaxNumberCheck(string nummer, bool gueltig, EricFehlerCodes code)
        {
            var eric = new Eric();
            Assert.Equal(gueltig, new EricOperation(eric, "2014").IsPruefeSteuernummer(nummer));
            Assert.Equal(code, eric.ResultMessage);
        }

        /// <summary>
        /// Each identification pair differs only in its last digit, and each office pair only in
        /// its first two digits.
        /// </summary>
        [Theory]
        [InlineData(true, "65929970489", true)]
        [InlineData(true, "65929970488", false)]
        [InlineData(false, "2613", true)]
        [InlineData(false, "9913", false)]
        public void IdentificationAndTaxOfficeNumberChecks(bool idNummer, string nummer, bool gueltig)
        {
            var operation = new EricOperation(new Eric(), "2014");
            Assert.Equal(gueltig, idNummer ? operation.IsPruefeIdentifikationsMerkmal(nummer) : operation.IsPruefeBufa(nummer));
        }

        [Fact]
        public void CodesHaveTheirTextsAndMessagesTheirLocalizedText()
        {
            // Instance is the shared code-to-text table.
            var texte = EricFehlerCodesToTexts.Instance;
            Assert.Equal("Ungültige Steuernummer.", new Eric().HoleFehlerText(EricFehlerCodes.ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG));
            Assert.Equal("Zu den Servern konnte keine Verbindung aufgebaut werden.", texte.GetTextForCode(EricFehlerCodes.ERIC_TRANSFER_ERR_CONNECTSERVER));
            Assert.True(texte.ContainsFehlerText("eSigner: Falsche PIN."));
            // The text match is exact: without the final period the text is not found.
            Assert.False(texte.ContainsFehlerText("eSigner: Falsche PIN"));
            Assert.Equal(ResourcesValidationErrors.UngültigeSteuernummer, ValidationBase.CheckMessageInLocalizedFile("Ungültige Steuernummer."));
            // A known message maps to its localized resource string, while an unknown message
            // comes back unchanged.
            Assert.Equal("Kein Text dafür.", ValidationBase.CheckMessageInLocalizedFile("Kein Text dafür."));
        }
    }
}
