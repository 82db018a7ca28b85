/*
 * Maps ERiC result codes from the EricFehlerCodes enum to fixed German message texts, and answers
 * two queries against that map: the text for a given code, and whether a given text occurs at all.
 * The map is one static dictionary shared by every instance. InitEricFehlerCodesTexts rebuilds and
 * fills it, while GetTextForCode and ContainsFehlerText only read it. The Instance property only
 * creates the object and leaves the map empty, so a caller must run InitEricFehlerCodesTexts
 * before querying. Both queries walk all entries one by one instead of using the dictionary's key
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EricWrapper
{
    /// <summary>
    /// Keeps no data of its own: the text table and the lazily created object are both static. Any
    /// instance, whether it comes from Instance or from new, therefore fills and reads the same
    /// table.
    /// </summary>
    public class EricFehlerCodesToTexts
    {
        /// <summary>
        /// Stays null until the first read of Instance creates the object. After that, every later
        /// read of Instance returns this same object.
        /// </summary>
        private static EricFehlerCodesToTexts instance = null;

        /// <summary>
        /// Holds the DatenTeil element name with a space inside each angle bracket, wrapped in
        /// double quotes, with one space padding each side. The same bracket spacing appears in the
        /// ERIC_TRANSFER_ERR_DATENTEILFEHLER text below.
        /// </summary>
        private const string datenTeil = " \"< DatenTeil >\" ";

        /// <summary>
        /// Starts as an empty dictionary, so lookups made before InitEricFehlerCodesTexts runs find
        /// nothing rather than failing on a null field. Keys are enum codes and values are
        /// messages. Keys are unique, but several codes share an identical message, so values are
        /// not.
        /// </summary>
        private static Dictionary<EricFehlerCodes, string> EricErrorCodesAndTexts = new Dictionary<EricFehlerCodes, string>();

        /// <summary>
        /// Builds the complete table. The new dictionary is assigned to the static field before any
        /// entry is added, so if an Add throws partway through, the table stays partly filled and
        /// later queries see only the entries added so far. Each call starts from a fresh
        /// dictionary, so running it a second time replaces the table instead of throwing on keys
        /// already present. Within one call every key must be distinct, because Dictionary.Add
        /// throws ArgumentException on a repeated key.
        /// </summary>
        public void InitEricFehlerCodesTexts()
        {
            EricFehlerCodesToTexts.EricErrorCodesAndTexts = new Dictionary<EricFehlerCodes, string>();

            // The success code has an entry too, so GetTextForCode returns a text for a successful
            // result as well as for failures.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_OK, "Verarbeitung fehlerfrei.");
            // This text is identical to those of ERIC_IO_FEHLER and ERIC_PRINT_INTERNER_FEHLER
            // further down. A caller holding only this message cannot tell which of the three
            // codes produced it.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UNKNOWN, "Verarbeitung fehlerhaft, keine genaueren Informationen vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_PRUEF_FEHLER, "Fehler während der Plausibilitätsprüfung, Datensatz nicht plausibel.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_FEHLERMELDUNG_NICHT_VORHANDEN, "Keine Klartextfehlermeldung vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_KEINE_DATEN_VORHANDEN, "Für den übergebenen Wert sind keine Daten vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_NICHT_GENUEGEND_ARBEITSSPEICHER, "Es ist nicht genügend Arbeitsspeicher vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN, "Datei nicht gefunden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG, "Ungültige Steuernummer.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ILLEGAL_STATE, "Ungültiger Zustand.");
            // This text has no closing period. ContainsFehlerText compares strings exactly, so a
            // query that adds a period would return false.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_FUNKTION_NICHT_ERLAUBT, "Die aufgerufene Funktion ist nicht erlaubt");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ECHTFALL_NICHT_ERLAUBT, "Für dieses Verfahren/diese Datenart/diese Test-HerstellerID sind Echtfälle nicht erlaubt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_NO_VERSAND_IN_BETA_VERSION, "Der Versand von Echtfällen (= Fällen ohne gesetzten Testmerker) ist mit dieser BETA-Version nicht möglich!");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_TESTMERKER_UNGUELTIG, "Der übergebene Testmerker ist für das angegebene Verfahren nicht zulässig.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_DATENSATZ_ZU_GROSS, "Der zu versendende Datensatz ist zu groß.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_VERSCHLUESSELUNGS_PARAMETER_NICHT_ERLAUBT, "Bei der angegebenen Versandart dürfen Verschlüsselungsparameter nicht angegeben werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_NUR_PORTALZERTIFIKAT_ERLAUBT, "Bei der angegebenen Versandart sind nur Portal-Zertifikate erlaubt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ERROR_XML_CREATE, "Es ist ein Fehler bei der Umwandlung nach XML aufgetreten.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_TEXTPUFFERGROESSE_FIX, "Die Größe des Textpuffers kann nicht verändert werden.");
            // The wording is identical to ERIC_CRYPT_E_INTERN, so the text alone does not show
            // whether the global group or the crypto group reported it.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_INTERNER_FEHLER, "Interner Fehler aufgetreten! Details stehen ggf. im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ARITHMETIKFEHLER, "Bei einer arithmetischen Operation ist ein Fehler aufgetreten! Details stehen im Logile (eric.log).");
            // The text states the expected length of 13 positions. The next entry covers the
            // digits-only rule, so together the two texts describe the format expected for a tax
            // number.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE, "Ungültige Steuernummer: Es werden 13 Stellen erwartet.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH, "Ungültige Steuernummer: Es werden nur Ziffern erwartet.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT, "Ungültige Landesnummer.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_BUFANR_UNBEKANNT, "Ungültige Bundesfinanzamtsnummer.");
            // Reuses the exact text of ERIC_GLOBAL_BUFANR_UNBEKANNT: two keys with one message.
            // ContainsFehlerText therefore finds this string twice.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_LANDESNUMMER_BUFANR, "Ungültige Bundesfinanzamtsnummer.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_PUFFER_ZUGRIFFSKONFLIKT, "Ein Puffer-Handle wurde mehrfach übergeben.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_PUFFER_UEBERLAUF, "Es wurde versucht, einen Puffer über die maximal mögliche Länge hinaus zu beschreiben.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT, "Die übergebene Datenartversion ist unbekannt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_DATENARTVERSION_XML_INKONSISTENT, "Die uebergebene Datenartversion passt nicht zum Eingangs-XML. Details stehen ggf. im Logfile (eric.log).");
            // Several texts, such as this one, point the user to eric.log for details. The table
            // holds only the fixed text; nothing here reads the log.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_COMMONDATA_NICHT_VERFUEGBAR, "Das Plugin 'commonData' konnte nicht geladen werden oder bietet einen benötigten Service nicht an. Details stehen im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_LOG_EXCEPTION, "Beim Schreiben in die Protokolldatei ist eine Ausnahme aufgetreten.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_VORSATZ_UNGUELTIG, "Das Element 'Vorsatz' enthält ungültige Werte, Details stehen im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UNKNOWN_PARAMETER_ERROR, "Unbekannter Parameterfehler.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_CHECK_CORRUPTED_NDS, "Defekter Nutzdatensatz.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_VERSCHLUESSELUNGS_PARAMETER_NICHT_ANGEGEBEN, "Verschlüsselter/authentifizierter Versand gewünscht, aber keine notwendigen Verschlüsselungsparameter angegeben.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_SEND_FLAG_MEHR_ALS_EINES, "Es ist mehr als ein Versandflag angegeben.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UNGUELTIGE_FLAG_KOMBINATION, "Die Kombination der Versandflags ist nicht möglich.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ERSTE_SEITE_DRUCK_NICHT_UNTERSTUETZT, "Der Erste-Seite-Druck ist nur für Steuerberater bei nicht-authentifizierten Einkommenssteuerfällen ab Veranlagungszeitraum 2010 ohne Versandanforderung erlaubt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UNGUELTIGER_PARAMETER, "Die angegebenen Parameter sind ungültig oder unvollständig.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_DRUCK_FUER_VERFAHREN_NICHT_ERLAUBT, "Für das angegebene Verfahren wird der Druck nicht unterstützt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_VERSAND_ART_NICHT_UNTERSTUETZT, "Die Versandart ist für das angegebene Verfahren nicht erlaubt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UNGUELTIGE_PARAMETER_VERSION, "Die angegebene Version des Parameters ist ungültig.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_TRANSFERHANDLE, "Für das Verfahren Datenabholung wurde ein illegaler Transferhandle angegeben.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_PLUGININITIALISIERUNG, "Die Initialisierung eines Plugins ist fehlgeschlagen.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UTI_COUNTRY_NOT_SUPPORTED, "Das Bundesland/Finanzamt mit der angegebenen Nummer nimmt bei der angegebenen Steuerart am ELSTER-Verfahren nicht teil.");
            // The text spells out the expected IBAN layout: a two-character country code, then two
            // check digits, then the Basic Bank Account Number. The three entries that follow
            // cover a bad country code, a bad country format and a check digit mismatch.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_IBAN_FORMALER_FEHLER, "Ungültige IBAN: IBAN muss aus zweistelligem Ländercode gefolgt von zweistelliger Prüfziffer gefolgt von der Basic Bank Account Number bestehen.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_IBAN_LAENDERCODE_FEHLER, "Ungültige IBAN: Der angegebene Ländercode ist ungültig oder wird aktuell im ELSTER-Verfahren nicht unterstützt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_IBAN_LANDESFORMAT_FEHLER, "Ungültige IBAN: Die angegebene IBAN entspricht nicht dem für das angegebene Land definierten formalen Aufbau der IBAN.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_IBAN_PRUEFZIFFER_FEHLER, "Ungültige IBAN: Die Prüfziffernberechnung zur angegebenen IBAN führt zu einer abweichenden Prüfziffer.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_BIC_FORMALER_FEHLER, "Ungültiger BIC: Der formale Aufbau des angegeben BIC ist ungültig.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_BIC_LAENDERCODE_FEHLER, "Ungültiger BIC: Der angegebene Ländercode ist ungültig oder wird aktuell im ELSTER-Verfahren nicht unterstützt.");
            // The text gives the upper bound for the approval number: at most 6 positions.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ZULASSUNGSNUMMER_ZU_LANG, "Die angegebene Zulassungsnummer entspricht nicht den Längenvorgaben. Es sind maximal 6 Stellen erlaubt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_UPDATE_NECESSARY, "Update des ERiC erforderlich. Starten Sie nun das Update.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_EINSTELLUNG_NAME_UNGUELTIG, "Ungültiger Name für Einstellung.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_EINSTELLUNG_WERT_UNGUELTIG, "Ungültiger Wert für Einstellung.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ERR_DEKODIEREN, "Fehler beim Dekodieren.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_FUNKTION_NICHT_UNTERSTUETZT, "Die aufgerufene Funktion wird nicht unterstützt.");
            // This entry and the three after it state rules for collective EDS-XML deliveries.
            // Each delivery needs one ticket per case and may use only one header version, one
            // federal state and one year.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_NUTZDATENTICKETS_NICHT_EINDEUTIG, "Fehler im übergebenen EDS-XML: In den Sammeldaten wurde ein Nutzdatenticket für mehrere Steuerfälle verwendet. Für jeden Steuerfall muss jedoch ein eigenes Nutzdatenticket angegeben werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_NUTZDATENHEADERVERSIONEN_UNEINHEITLICH, "Fehler im übergebenen EDS-XML: Bei den Sammeldaten wurden unterschiedliche Versionen des Nutzdaten-Headers verwendet. Innerhalb einer Datenlieferung ist jedoch nur eine Nutzdaten-Header-Version zulässig." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_BUNDESLAENDER_UNEINHEITLICH, "Fehler im übergebenen EDS-XML: Es wurden Fälle für mehrere Bundesländer angegeben. Innerhalb einer Datenlieferung dürfen jedoch nur Fälle für ein Bundesland angegeben werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_GLOBAL_ZEITRAEUME_UNEINHEITLICH, "Fehler im übergebenen EDS-XML: Es wurden Fälle für unterschiedliche Jahre angegeben. Innerhalb einer Datenlieferung dürfen jedoch nur Fälle für ein und dasselbe Jahr angegeben werden." );
            // Start of the transfer group (ERIC_TRANSFER_*). These messages cover communication
            // with the server and XML tags missing from the string passed in.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_COM_ERROR, "Allgemeiner Kommunikationsfehler." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_VORGANG_NICHT_UNTERSTUETZT, "Dieser Vorgang wird von der aufgerufenen Funktion nicht unterstützt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_XML_THEADER, "Fehler im Transferheader. Der ELSTER-Annahmeserver hat einen Fehler zurückgemeldet. Bitte werten Sie die Serverantwort aus.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_PARAM, "Es wurden ungültige Parameter übergeben.");
            // The escaped quotes put the literal closing tag inside double quotes in the message.
            // The text is identical to that of ERIC_IO_DATENTEILENDNOTFOUND in the IO group.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_DATENTEILENDNOTFOUND, "Im XML-String konnte der Text \"</DatenTeil>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_BEGINDATENLIEFERANT, "Im XML-String konnte der Text \"<DatenLieferant>\" nicht gefunden werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_ENDDATENLIEFERANT, "Im XML-String konnte der Text \"</DatenLieferant>\" nicht gefunden werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_BEGINTRANSPORTSCHLUESSEL, "Im XML-String konnte der Text \"<TransportSchluessel>\" nicht gefunden werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_ENDTRANSPORTSCHLUESSEL, "Im XML-String konnte der Text \"</TransportSchluessel>\" nicht gefunden werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_BEGINDATENGROESSE, "Im XML-String konnte der Text \"<DatenGroesse>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_ENDDATENGROESSE, "Im XML-String konnte der Text \"</DatenGroesse>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_SEND, "Beim Datenaustausch ist ein Fehler aufgetreten.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_NOTENCRYPTED, "Die Antwortdaten waren nicht PKCS#7-verschlüsselt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_PROXYCONNECT, "Verbindung zum ProxyServer konnte nicht aufgebaut werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_CONNECTSERVER, "Zu den Servern konnte keine Verbindung aufgebaut werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_NORESPONSE, "Von der Clearingstelle konnte keine Antwort empfangen werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_PROXYAUTH, "Der Proxyserver erwartet Anmeldedaten." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_SEND_INIT, "Fehler bei der Initialisierung des Versandsubsystems, Details stehen ggf. im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_TIMEOUT, "Bei der Kommunikation mit dem Server kam es zu einer Zeitüberschreitung.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_OTHER, "Sonstiger, nicht definierter Fehler aufgetreten." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_XML_NHEADER, "Fehler im NutzdatenHeader. Der ELSTER-Annahmeserver hat einen Fehler zurückgemeldet. Bitte werten Sie die Serverantwort aus. Bei Sammeldaten sind alle Nutzdatenblöcke zu prüfen, um den fehlerhaften Datensatz identifizieren zu können.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_XML_ENCODING, "Das XML liegt im falschen Encoding vor.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_ENDSIGUSER, "Im XML-String konnte der Text \"</SigUser>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_XMLTAG_NICHT_GEFUNDEN, "Im XML-String konnte ein Tag nicht gefunden werden." );
            // The tag here is written with spaces inside the angle brackets and in single quotes,
            // unlike the double-quoted, unspaced tags above. A text search must use this exact
            // spelling.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_TRANSFER_ERR_DATENTEILFEHLER, "Das XML-Element '< DatenTeil >' konnte nicht gelesen werden.");
            // Start of the crypto group (ERIC_CRYPT_*). This first entry carries no prefix, unlike
            // the ones that follow.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_ERROR_CREATE_KEY, "Fehler bei der Schlüsselerzeugung." );
            // Entries from here through ERIC_CRYPT_E_TOKEN_TYPE_MISMATCH begin with "eSigner: ".
            // The prefix is part of the stored text, so it must be included when matching with
            // ContainsFehlerText.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_INVALID_HANDLE, "eSigner: Ungültiges Token Handle." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_MAX_SESSION, "eSigner: Zu viele Sessions geöffnet." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_BUSY, "eSigner: Überlastung." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_OUT_OF_MEM, "eSigner: Speicherzuordnungsfehler." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_PSE_PATH, "eSigner: Ungültiger PSE Pfad." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_PIN_WRONG, "eSigner: Falsche PIN." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_PIN_LOCKED, "eSigner: PIN gesperrt." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P7_READ, "eSigner: Fehler beim Lesen des PKCS#7-Objekts." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P7_DECODE, "eSigner: Fehler beim PKCS#7 Dekodieren." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P7_RECIPIENT, "eSigner: Entschlüsselungszertifikat nicht in Empfängerliste enthalten." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P12_READ, "eSigner: Fehler beim Lesen des PKCS#12-Objekts." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P12_DECODE, "eSigner: Fehler beim Dekodieren des PKCS#12-Objekts." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P12_SIG_KEY, "eSigner: Fehler beim Zugriff auf Soft-PSE-Signaturschlüssel." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P12_ENC_KEY, "eSigner: Fehler beim Zugriff auf Soft-PSE Entschlüsselungsschlüssel." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P11_SIG_KEY, "eSigner: Fehler beim Zugriff auf Hard-Token Signaturschlüssel." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P11_ENC_KEY, "eSigner: Fehler beim Zugriff auf Hard-Token Entschlüsselungsschlüssel." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_XML_PARSE, "eSigner: Fehler beim Parsen der XML-Eingabedatei." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_XML_SIG_ADD, "eSigner: Fehler beim Erzeugen des XML-Signaturasts." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_XML_SIG_TAG, "eSigner: XML-Signaturtag nicht vorhanden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_XML_SIG_SIGN, "eSigner: Fehler bei XML-Signaturerzeugung." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_ENCODE_UNKNOWN, "eSigner: Parameter-Fehler, unbekanntes Encoding." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_ENCODE_ERROR, "eSigner: Encoding-Fehler." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_NO_SIG_ENC_KEY, "eSigner: Keine Signatur-/Verschlüsselungs-Zertifikate/-Schlüssel (PKCS#11)." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_P11_SLOT_EMPTY, "eSigner: Leere Slotliste, d.h. keine Karte gesteckt (PKCS#11)." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_DECRYPT, "eSigner: Fehler beim Entschlüsseln." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_ENCRYPT, "eSigner: Fehler beim Verschlüsseln." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_XML_INIT, "eSigner: XML Initialisierungsfehler." );
            // Like ERIC_GLOBAL_FUNKTION_NICHT_ERLAUBT, this text lacks a closing period. An
            // exact-match query must omit the period too.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_TOKEN_TYPE_MISMATCH, "eSigner: CA Tokentyp und interner Tokentyp stimmen nicht überein" );
            // The remaining crypto entries drop the "eSigner: " prefix.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_ZERTIFIKAT, "Fehler beim Zugriff auf Zertifikat." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_SIGNATUR, "Fehler bei Signaturerzeugung." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_NICHT_UNTERSTUETZTES_PSE_FORMAT, "Das Format der PSE wird nicht unterstützt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_ZERTIFIKATSDATEI_EXISTIERT_BEREITS, "Im angegebenen Verzeichnis existiert bereits ein Bestandteil eines ERiC-Zertifikats.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_ZERTIFIKATSPFAD_KEIN_VERZEICHNIS, "Der angegebene Zertifikatspfad ist kein Verzeichnis.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_PIN_STAERKE_NICHT_AUSREICHEND, "Die gewünschte PIN ist nicht sicher genug (z.B. zu kurz).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_PIN_BENOETIGT, "Für die ausgewählte Operation muss eine PIN angegeben werden.");
            // Same wording as ERIC_GLOBAL_INTERNER_FEHLER, so ContainsFehlerText matches this
            // string twice.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_E_INTERN, "Interner Fehler aufgetreten! Details stehen ggf. im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_CRYPT_PIN_ENTHAELT_UNGUELTIGE_ZEICHEN, "Die gewünschte PIN enthält ungültige Zeichen (z.B. Umlaute).");
            // Start of the input/output group (ERIC_IO_*). These messages mostly cover reading,
            // parsing and validating the input file or XML.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_UNBEKANNTE_DATENART, "Der Wert im Transferheader-Element \"Datenart\" wird vom verwendeten Reader nicht unterstützt." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_MEHRFACHE_NUTZDATENBLOCK_ELEMENTE, "Es wurde mehr als ein Nutzdatenblock in der Eingabedatei gefunden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_MEHRFACHE_NUTZDATEN_ELEMENTE, "Es wurde mehr als ein \"Nutzdaten\"-Element in der Eingabedatei gefunden." );
            // The text names ISO-8859-15 as the required input encoding. It also covers input that
            // declares no encoding at all.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_FALSCHES_ENCODING, "Die Eingabedaten lagen nicht im Encoding ISO-8859-15 vor, oder es war kein Encoding spezifiziert.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_FORMALE_FEHLER, "Es wurden formale Fehler in der Eingabedatei gefunden, Details stehen ggf. im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_UNERWARTETE_ELEMENTE, "Es wurden unerwartete Elemente in der Eingabedatei gefunden, Details stehen ggf. im Logfile (eric.log).");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_MEHRFACHE_STEUERFAELLE, "Es wurde mehr als ein Steuerfall in der Eingabedatei gefunden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_FALSCHES_VERFAHREN, "Der Wert im Transferheader-Element \"Verfahren\" wird vom verwendeten Reader nicht unterstützt.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_VERSIONSINFORMATIONEN_NICHT_GEFUNDEN, "Die Versionsinformationen der ERiC-Bibliotheken konnten nicht ausgelesen werden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_STEUERZEICHEN_IM_NDS, "Es wurden ungültige Steuerzeichen im Nutzdatensatz gefunden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_MASTERDATENSERVICE_NICHT_VERFUEGBAR, "Interner Fehler, der Masterdatenservice ist nicht verfügbar." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_NDS_GENERIERUNG_FEHLGESCHLAGEN, "Die Generierung des Nutzdatensatzes ist fehlgeschlagen." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_PARSE_FEHLER, "Fehler beim Parsen der Eingabedaten. Details stehen im Logfile (eric.log)." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_DATEI_INKORREKT, "Der Dateiaufbau ist nicht korrekt.");
            // Same text as ERIC_GLOBAL_UNKNOWN and the print entry on the next line, which makes
            // this the most widely shared message in the table.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_FEHLER, "Verarbeitung fehlerhaft, keine genaueren Informationen vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_UNTERSACHBEREICH_UNGUELTIG, "Ungültiger oder fehlender Wert für den Untersachbereich." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_ZU_VIELE_NUTZDATENBLOCK_ELEMENTE, "Es wurden zu viele Nutzdatenblöcke in der Eingabedatei gefunden." );
            // A print-group code placed among the IO entries. Where an entry sits in this list has
            // no effect on lookups; only its key matters.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_INTERNER_FEHLER, "Verarbeitung fehlerhaft, keine genaueren Informationen vorhanden.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_UEBERGABEPARAMETER_FEHLERHAFT, "Falsche Übergabeparameter für die Funktion." );
            // The text is identical to that of ERIC_TRANSFER_ERR_DATENTEILENDNOTFOUND, and the
            // next entry is its opening-tag counterpart. A text match cannot tell the IO and
            // transfer codes apart.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_DATENTEILENDNOTFOUND, "Im XML-String konnte der Text \"</DatenTeil>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_DATENTEILNOTFOUND, "Im XML-String konnte der Text \"<DatenTeil>\" nicht gefunden werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_UNBEKANNTE_XML_ENTITY, "Eine XML-Entity konnte nicht aufgelöst werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_SCHEMA_VALIDIERUNGSFEHLER, "Es traten Fehler beim Validieren des XML auf. Details stehen im Logfile (eric.log)." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_STEUERZEICHEN_IN_DEN_NUTZDATEN, "Es wurden ungültige Steuerzeichen im Nutzdaten-Element gefunden." ) ;
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_STEUERZEICHEN_IM_NUTZDATENHEADER, "Es wurden ungültige Steuerzeichen im NutzdatenHeader-Element gefunden." ) ;
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_IO_READER_STEUERZEICHEN_IM_TRANSFERHEADER, "Es wurden ungültige Steuerzeichen im TransferHeader-Element gefunden." ) ;

            // Remaining print-group entries (ERIC_PRINT_*), the last block of the table.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_FUSSTEXT_ZU_LANG, "Der übergebene Fußtext ist zu lang.");
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_STEUERFALL_NICHT_UNTERSTUETZT, "Die Kombination aus Unterfallart und Veranlagungszeitraum wird nicht unterstützt." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_ABBRUCH_GENERIERUNG, "Während der Ausgabe der Inhalte ist ein Fehler aufgetreten." ) ;
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_ABBRUCH_DRUCKVORBEREITUNG, "Der Beginn des Ausdruckprozesses schlug fehl. Eventuell konnten notwendige Ressourcen nicht allokiert werden." );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_AUSGABEZIEL_UNBEKANNT, "Das zu verwendende Format bzw. der Zielklient sind nicht bekannt." ) ;
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_INITIALISIERUNG_FEHLERHAFT, "ERiCPrint wurde nicht richtig initialisiert. Eventuell wurde ERiC nicht richtig initialisiert?" );
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_UNGUELTIGER_DATEI_PFAD, "Es wurde ein falscher Dateipfad angegeben oder es fehlen Zugriffsrechte." ) ;
            // Last entry. If every Add above succeeded, the table now holds one text for each code
            // listed in this method.
            EricFehlerCodesToTexts.EricErrorCodesAndTexts.Add(EricFehlerCodes.ERIC_PRINT_DRUCKVORLAGE_NICHT_GEFUNDEN, "Keine Druckvorlage für die angegebene Kombination aus Unterfallart und Veranlagungszeitraum gefunden. Bitte prüfen Sie die installierten Druckvorlagen." );
        }

        /// <summary>
        /// Creates the shared object on first access and returns that same object afterward. The
        /// getter does not call InitEricFehlerCodesTexts, so the table is filled only when a caller
        /// invokes it, for example Instance.InitEricFehlerCodesTexts() before the first
        /// Instance.GetTextForCode(...).
        /// </summary>
        public static EricFehlerCodesToTexts Instance
        {
            get
            {
                // This null check runs on every read. Creation happens only on the first read that
                // finds the field empty.
                if (instance == null)
                {
                    instance = new EricFehlerCodesToTexts();
                }

                return instance;
            }
        }

        /// <summary>
        /// returns a string containing the error message for the given ericfehlercode
        /// </summary>
        /// <param name="code">ericfehlercode</param>
        public string GetTextForCode(EricFehlerCodes code)
        {
            // The method returns this empty string only when the lookup below throws. A code
            // missing from the table does not leave it empty; see the next comment but one.
            string text = string.Empty;

            // SingleOrDefault throws InvalidOperationException when more than one pair matches,
            // but dictionary keys are unique, so at most one pair can match. The catch takes any
            // exception and leaves the text empty.
            try
            {
                // Walks every pair and keeps the one whose key equals code. For a code not in the
                // table, or for any code before InitEricFehlerCodesTexts has run, SingleOrDefault
                // returns default(KeyValuePair<EricFehlerCodes, string>), whose Value is null. The
                // method then returns null, not the empty string. Example: after init,
                // ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN finds one pair and returns "Datei nicht
                // gefunden.".
                text = EricErrorCodesAndTexts.SingleOrDefault(fc => fc.Key.Equals(code)).Value;
            }
            catch (Exception)
            {
            }

            // The result is a message, or null when the code has no entry, or empty when the
            // lookup threw.
            return text;
        }

        /// <summary>
        /// checks if an eric fehlertext is contained
        /// </summary>
        /// <param name="fehlerText">ericfehlertext</param>
        public bool ContainsFehlerText(string fehlerText)
        {
            // Compares every stored message with fehlerText using string.Equals, which is ordinal
            // and case-sensitive, then counts all matches. Example: "Ungültige
            // Bundesfinanzamtsnummer." matches two entries, so the count is 2 and the result is
            // true. The same text in lower case counts 0 and returns false. A null argument makes
            // each Equals return false, and an empty or uninitialised table also gives false. The
            // count is built even when one match would settle the answer.
            return EricErrorCodesAndTexts.Where(fc => fc.Value.Equals(fehlerText)).Count() > 0;
        }
    }
}
