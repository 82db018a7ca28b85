using System;

namespace EricWrapper
{
    /// <summary>
    /// Klasse zur Nutzung eines bestimmten Zertifikates, welches beim Konstruktionsaufruf spezifiziert wird.
    /// </summary>
    class EricZertifikat : IDisposable
    {
        private Eric eric;
        private string pfad;
        private string pin;

        /// <summary>Repräsentiert den Pfad zum Zertifikat.</summary>
        public string Pfad => pfad;

        /// <summary>Repräsentiert die Pin zum Zertifikat. Ergibt null, falls kein PIN notwendig ist.</summary>
        public string Pin => pin;

        /// <summary>Das Zertifikat-Handle für spätere Signatur- und Verschlüsselungsvorgänge.</summary>
        public uint Handle => verschluesselung.zertfikatHandle;

        public Eric_Verschluesselungs_Parameter VerschluesselungsParameter => verschluesselung;

        /// <summary>Hilfsmittel zur UTF-8-Übersetzung der Pin.</summary>
        private EricString utf8Pin = new EricString(null);

        /// <summary>Beinhaltet Informationen zur Verschlüsselung.</summary>
        private Eric_Verschluesselungs_Parameter verschluesselung = new Eric_Verschluesselungs_Parameter();

        private bool disposed;

        /// <summary>
        /// Untersucht das Zertifikat und speichert relevante Informationen in der Klasse ab.
        /// </summary>
        /// <param name="eric">Die zu benutzende EricCl-Instanz.</param>
        /// <param name="pin">Der Pin des Zertifikats oder "_NULL", falls kein PIN nötig ist.</param>
        /// <param name="pfad">Der Pfad des Zertifikats oder "_NULL".</param>
        public EricZertifikat(Eric eric, string pin, string pfad)
        {
            // "_NULL" marks an absent value: the path becomes empty and the pin becomes null. With
            // a null pin, utf8Pin keeps a zero pointer.
            this.pfad = pfad == "_NULL" ? "" : pfad;
            // The handle is opened with that path. The PruefeFehler result is not used,
            // so a failed open leaves the handle at 0 and Bearbeite then passes no parameters.
            uint pinSupport = 0;
            uint zertifikatsHandle = 0;
            Eric.PruefeFehler(
                eric.GetHandleToCertificate(out zertifikatsHandle, out pinSupport, this.pfad),
                "EricGetHandleToCertificate (\"" + this.pfad + "\")");
            this.eric = eric;
            this.pin = pin == "_NULL" ? null : pin;
            if (this.pin != null)
            {
                utf8Pin.assign(this.pin);
            }
            // The pin pointer stays owned by utf8Pin, so the parameters are only usable while this
            // object lives.
            verschluesselung.version = 2;// Konstante 2 für encodedPin oder im Klartext lassen
            verschluesselung.pin = utf8Pin.Utf8;
            verschluesselung.zertfikatHandle = zertifikatsHandle;
            verschluesselung.abrufCode = IntPtr.Zero;
        }

        ~EricZertifikat()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                // The handle is reset to 0 only after a successful close.
                if (verschluesselung.zertfikatHandle != 0
                    && Eric.PruefeFehler(eric.CloseHandleToCertificate(verschluesselung.zertfikatHandle),
                        "EricCloseHandleToCertificate"))
                {
                    verschluesselung.zertfikatHandle = 0;
                }
            }
        }

        /// <summary>
        /// Liest die Eigenschaften eines durch den ERiC geöffneten Zertifikats aus.
        /// </summary>
        /// <returns>Die Zertifikatseigenschaften.</returns>
        public string HoleEigenschaften()
        {
            string eigenschaften;
            // Passes the pin as a plain string rather than the UTF-8 buffer.
            Eric.PruefeFehler(eric.HoleZertifikatEigenschaften(Handle, pin, out eigenschaften),
                "EricHoleZertifikatEigenschaften");
            return eigenschaften;
        }

    }
}
