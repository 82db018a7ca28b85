/*
 * Binds the native tax-filing library through P/Invoke and exposes each entry point as an instance
 * method. Each method stores the returned code in ResultMessage before handing it back, so the
 * outcome of the latest call can be read afterwards. Strings cross the boundary as UTF-8 pointers
 * in both directions. The two sequential-layout classes at the end mirror native parameter
 * structures passed to the encryption and processing calls. Certificate handles come from
 * GetHandleToCertificate and are released through CloseHandleToCertificate.
 */
using System;
using System.Runtime.InteropServices;

namespace EricWrapper
{
    /// <summary>
    /// Managed model over the native tax-filing library (libericapi). Each call returns the
    /// library's code and keeps it in ResultMessage; the texts of the codes come from
    /// EricFehlerCodesToTexts, which the constructor fills.
    /// </summary>
    public class Eric
    {
        /// <summary>
        /// Library name shared by every DllImport. The runtime adds the platform's prefix and
        /// extension when it probes, e.g. ericapi.dll or libericapi.so.
        /// </summary>
        private const string Bibliothek = "ericapi";

        /// <summary>
        /// Code of the most recent wrapped call. The check methods set it too, so after a false
        /// result it holds the reason.
        /// </summary>
        public EricFehlerCodes ResultMessage { get; private set; }

        public Eric()
        {
            EricFehlerCodesToTexts.Instance.InitEricFehlerCodesTexts();
        }

        /// <summary>Writes the text of a failed call and returns true only for ERIC_OK.</summary>
        public static bool PruefeFehler(EricFehlerCodes code, string functionName)
        {
            // Any code other than ERIC_OK counts as a failure. Its text goes to standard error,
            // and ResultMessage is not touched here.
            if (code == EricFehlerCodes.ERIC_OK) return true;
            Console.Error.WriteLine(functionName + ": " + EricFehlerCodesToTexts.Instance.GetTextForCode(code));
            return false;
        }

        public string HoleFehlerText(EricFehlerCodes code)
        {
            return EricFehlerCodesToTexts.Instance.GetTextForCode(code);
        }

        public EricFehlerCodes GetHandleToCertificate(out uint handle, out uint pinSupport, string path)
        {
            // The handle stays open until it is passed to CloseHandleToCertificate.
            return ResultMessage = EricGetHandleToCertificate(out handle, out pinSupport, path);
        }

        public EricFehlerCodes CloseHandleToCertificate(uint handle)
        {
            return ResultMessage = EricCloseHandleToCertificate(handle);
        }

        public EricFehlerCodes HoleZertifikatEigenschaften(uint handle, string pin, out string properties)
        {
            return ResultMessage = EricHoleZertifikatEigenschaften(handle, pin, out properties);
        }

        /// <summary>The Base64 public key of the certificate in the parameters; null without one.</summary>
        public string GetPublicKey(Eric_Verschluesselungs_Parameter parameter)
        {
            // Without parameters no native call is made, and ResultMessage keeps its previous
            // code.
            if (parameter == null) return null;
            string key;
            ResultMessage = EricGetPublicKey(parameter, out key);
            // On any code other than ERIC_OK the key is discarded and null is returned, while the
            // code stays in ResultMessage.
            return ResultMessage == EricFehlerCodes.ERIC_OK ? key : null;
        }

        public EricFehlerCodes CreateTH(string xml, string verfahren, string datenart, string vorgang, string testmerker,
            string herstellerId, string datenLieferant, string versionClient, string publicKey, out string th)
        {
            return ResultMessage = EricCreateTH(xml, verfahren, datenart, vorgang, testmerker, herstellerId,
                datenLieferant, versionClient, publicKey, out th);
        }

        /// <summary>Validates (flag 2) and sends (flag 4) a data set; the transfer handle is passed only when setzeTransferHandle.</summary>
        public EricFehlerCodes BearbeiteVorgang(string xml, string datenartVersion, uint flags, EricDruckParameter druckParameter,
            Eric_Verschluesselungs_Parameter verschluesselungsParameter, ref uint transferHandle, out string rueckgabe,
            out string serverantwort, bool setzeTransferHandle)
        {
            // The native side takes the handle by pointer. A one-element array marshals as that
            // pointer, and null marshals as a null pointer when setzeTransferHandle is false.
            var handle = setzeTransferHandle ? new[] { transferHandle } : null;
            ResultMessage = EricBearbeiteVorgang(xml, datenartVersion, flags, druckParameter, verschluesselungsParameter,
                handle, out rueckgabe, out serverantwort);
            // The array is copied back after the call, so a value the library wrote there reaches
            // the caller's ref argument. Without the array, transferHandle is left as it was.
            if (handle != null) transferHandle = handle[0];
            return ResultMessage;
        }

        public bool IsPruefeSteuernummer(string steuernummer)
        {
            // The assignment inside the comparison records the code before testing it, so callers
            // can read the rejection reason from ResultMessage.
            return (ResultMessage = EricPruefeSteuernummer(steuernummer)) == EricFehlerCodes.ERIC_OK;
        }

        public bool IsPruefeIdentifikationsMerkmal(string steuerId)
        {
            return (ResultMessage = EricPruefeIdentifikationsMerkmal(steuerId)) == EricFehlerCodes.ERIC_OK;
        }

        public bool IsPruefeBufa(string nr)
        {
            return (ResultMessage = EricPruefeBufaNummer(nr)) == EricFehlerCodes.ERIC_OK;
        }

        /// <summary>
        /// Log messages arrive as UTF-8. benutzerdaten is the pointer given at registration, which
        /// is IntPtr.Zero in CallbackHandler.
        /// </summary>
        internal delegate void LogCallback([MarshalAs(UnmanagedType.LPUTF8Str)] string text, IntPtr benutzerdaten);

        [DllImport(Bibliothek)]
        internal static extern void EricRegistriereLogCallback(LogCallback callback, IntPtr benutzerdaten);

        /// <summary>
        /// Each import returns the library's code as EricFehlerCodes, so the enum's values must
        /// match the native codes.
        /// </summary>
        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricGetHandleToCertificate(out uint handle, out uint pinSupport,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricCloseHandleToCertificate(uint handle);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricHoleZertifikatEigenschaften(uint handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string pin,
            [MarshalAs(UnmanagedType.LPUTF8Str)] out string properties);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricGetPublicKey(Eric_Verschluesselungs_Parameter parameter,
            [MarshalAs(UnmanagedType.LPUTF8Str)] out string key);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricCreateTH([MarshalAs(UnmanagedType.LPUTF8Str)] string xml,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string verfahren, [MarshalAs(UnmanagedType.LPUTF8Str)] string datenart,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string vorgang, [MarshalAs(UnmanagedType.LPUTF8Str)] string testmerker,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string herstellerId, [MarshalAs(UnmanagedType.LPUTF8Str)] string datenLieferant,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string versionClient, [MarshalAs(UnmanagedType.LPUTF8Str)] string publicKey,
            [MarshalAs(UnmanagedType.LPUTF8Str)] out string th);

        /// <summary>
        /// The uint[] is passed as a pointer to its first element, so a null array passes a null
        /// pointer.
        /// </summary>
        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricBearbeiteVorgang([MarshalAs(UnmanagedType.LPUTF8Str)] string xml,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string datenartVersion, uint flags, EricDruckParameter druckParameter,
            Eric_Verschluesselungs_Parameter verschluesselungsParameter, uint[] transferHandle,
            [MarshalAs(UnmanagedType.LPUTF8Str)] out string rueckgabe, [MarshalAs(UnmanagedType.LPUTF8Str)] out string serverantwort);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricPruefeSteuernummer([MarshalAs(UnmanagedType.LPUTF8Str)] string steuernummer);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricPruefeIdentifikationsMerkmal([MarshalAs(UnmanagedType.LPUTF8Str)] string steuerId);

        [DllImport(Bibliothek)]
        private static extern EricFehlerCodes EricPruefeBufaNummer([MarshalAs(UnmanagedType.LPUTF8Str)] string nr);
    }

    /// <summary>Certificate handle and PIN (a UTF-8 buffer) for signing and encryption.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Eric_Verschluesselungs_Parameter
    {
        /// <summary>
        /// Field order and types reproduce the layout of the native structure. Reordering or
        /// resizing them shifts every later field.
        /// </summary>
        public uint version;
        public uint zertfikatHandle;
        /// <summary>
        /// Only the address is marshaled, so the buffer it points to must stay allocated until the
        /// native call returns.
        /// </summary>
        public IntPtr pin;
        public IntPtr abrufCode;
    }

    /// <summary>Print settings handed to BearbeiteVorgang.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EricDruckParameter
    {
        public uint version;
        public uint vorschau;
        public uint duplexDruck;
        /// <summary>
        /// Marshaled as a UTF-8 pointer that the marshaler creates for the call.
        /// </summary>
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string pdfName;
        /// <summary>
        /// These are raw pointers, and IntPtr.Zero passes a null pointer.
        /// </summary>
        public IntPtr fussText;
        public IntPtr pdfCallback;
        public IntPtr pdfCallbackBenutzerdaten;
    }
}
