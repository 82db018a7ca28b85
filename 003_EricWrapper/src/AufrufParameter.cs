namespace EricWrapper
{
    /// <summary>The console start's arguments for EricVorgang.ausfuehren.</summary>
    public class AufrufParameter
    {
        public string DatensatzDatei { get; set; }
        public string DatenartVersion { get; set; }
        public string ZertifikatPfad { get; set; }
        /// <summary>"_NULL" when the certificate needs no PIN.</summary>
        public string ZertifikatPin { get; set; } = "_NULL";
        /// <summary>Never null; "" writes no file.</summary>
        public string SpeicherDatei { get; set; } = "";
        public bool SendeDaten { get; set; }
        public bool HatTransferHandle { get; set; }
    }
}
