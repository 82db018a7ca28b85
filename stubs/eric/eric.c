/*
 * Stand-in for the native tax-filing library that 003_EricWrapper calls through P/Invoke
 * (built as libericapi.so). Written for this project from the wrapper's calls, it does the work
 * that can be done here: it checks the data type version and that a data set is well-formed XML
 * (libxml2), builds the transfer header from the values passed in, checks tax numbers,
 * identification numbers and tax office numbers, and opens PKCS#12 certificates with their PIN
 * (OpenSSL) for their properties and public key. The tax authority's servers are not rebuilt,
 * so every send ends with ERIC_TRANSFER_ERR_CONNECTSERVER. The code values are those of
 * 003_EricWrapper/src/EricFehlerCodes.cs. Texts are returned in malloc'd UTF-8 buffers, which
 * the managed side frees.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <libxml/parser.h>
#include <openssl/bio.h>
#include <openssl/evp.h>
#include <openssl/pkcs12.h>
#include <openssl/x509.h>

enum {
    ERIC_OK = 0,
    ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN = 610001014,
    ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG = 610001034,
    ERIC_GLOBAL_TESTMERKER_UNGUELTIG = 610001025,
    ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE = 610001035,
    ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH = 610001036,
    ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT = 610001037,
    ERIC_GLOBAL_BUFANR_UNBEKANNT = 610001038,
    ERIC_GLOBAL_LANDESNUMMER_BUFANR = 610001039,
    ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT = 610001042,
    ERIC_GLOBAL_UNGUELTIGER_PARAMETER = 610001222,
    ERIC_TRANSFER_ERR_PARAM = 610101251,
    ERIC_TRANSFER_ERR_CONNECTSERVER = 610101278,
    ERIC_CRYPT_E_INVALID_HANDLE = 610201101,
    ERIC_CRYPT_E_MAX_SESSION = 610201102,
    ERIC_CRYPT_E_PIN_WRONG = 610201106,
    ERIC_CRYPT_E_P12_READ = 610201111,
    ERIC_CRYPT_E_P12_DECODE = 610201112,
    ERIC_IO_PARSE_FEHLER = 610301006,
    ERIC_IO_DATENTEILENDNOTFOUND = 610301253,
    ERIC_IO_DATENTEILNOTFOUND = 610301252
};

/* Flags of EricBearbeiteVorgang: 2 validates, 4 sends. */
#define ERIC_SENDE 4u

typedef struct {
    uint32_t version, zertifikatHandle;
    const char *pin, *abrufCode;
} EricVerschluesselungsParameter;

typedef void (*EricLogCallback)(const char *text, void *benutzerdaten);

static EricLogCallback logCallback;
static void *logBenutzerdaten;
static PKCS12 *zertifikate[16];

/* The versions the wrapper's EricOperation maps taxonomy years to. */
static const char *datenartVersionen[] = {
    "Bilanz_5.0", "Bilanz_5.1", "Bilanz_5.2", "Bilanz_5.3", "Bilanz_5.4", "Bilanz_6.0", "Bilanz_6.1",
    "Bilanz_6.2", "Bilanz_6.3", "Bilanz_6.4", "Bilanz_6.5", "Bilanz_6.6", "Bilanz_6.7", NULL
};

/* Two leading digits of a federal tax office number: the Land. */
static const char *landesnummern[] = {
    "10", "11", "21", "22", "23", "24", "26", "27", "28", "30", "31", "32", "40", "41",
    "51", "52", "53", "54", "55", "56", "91", "92", "93", NULL
};

static void protokolliere(const char *format, ...)
{
    char text[512];
    va_list args;
    if (!logCallback) return;
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    logCallback(text, logBenutzerdaten);
}

void EricRegistriereLogCallback(EricLogCallback callback, void *benutzerdaten)
{
    logCallback = callback;
    logBenutzerdaten = benutzerdaten;
}

static void schreibeEscaped(FILE *f, const char *s)
{
    for (; s && *s; s++) {
        switch (*s) {
        case '<': fputs("&lt;", f); break;
        case '>': fputs("&gt;", f); break;
        case '&': fputs("&amp;", f); break;
        case '"': fputs("&quot;", f); break;
        default: fputc(*s, f);
        }
    }
}

static void element(FILE *f, const char *name, const char *wert)
{
    fprintf(f, "<%s>", name);
    schreibeEscaped(f, wert);
    fprintf(f, "</%s>\n", name);
}

static int istZiffernfolge(const char *s, size_t laenge)
{
    if (!s || strlen(s) != laenge) return 0;
    for (size_t i = 0; i < laenge; i++)
        if (s[i] < '0' || s[i] > '9') return 0;
    return 1;
}

static int inListe(const char **liste, const char *wert, size_t laenge)
{
    for (; *liste; liste++)
        if (strncmp(*liste, wert, laenge) == 0 && (*liste)[laenge] == '\0') return 1;
    return 0;
}

/* A tax office number: four digits whose first two name a Land. */
int EricPruefeBufaNummer(const char *bufa)
{
    if (!istZiffernfolge(bufa, 4)) return ERIC_GLOBAL_BUFANR_UNBEKANNT;
    return inListe(landesnummern, bufa, 2) ? ERIC_OK : ERIC_GLOBAL_LANDESNUMMER_BUFANR;
}

/*
 * A tax number in its 13-digit form: the tax office number, then eight digits, then a check
 * digit. The check digit is 11 minus the sum of the first twelve digits weighted 2, 3, ..., 7
 * from the right (repeating), modulo 11; a remainder that leaves 10 makes no valid number.
 */
int EricPruefeSteuernummer(const char *steuernummer)
{
    int summe = 0, pruefziffer;
    if (!steuernummer || strlen(steuernummer) != 13) return ERIC_GLOBAL_STEUERNUMMER_FALSCHE_LAENGE;
    if (!istZiffernfolge(steuernummer, 13)) return ERIC_GLOBAL_STEUERNUMMER_NICHT_NUMERISCH;
    if (!inListe(landesnummern, steuernummer, 2)) return ERIC_GLOBAL_LANDESNUMMER_UNBEKANNT;
    for (int i = 11; i >= 0; i--) summe += (steuernummer[i] - '0') * (2 + (11 - i) % 6);
    pruefziffer = (11 - summe % 11) % 11;
    return pruefziffer < 10 && pruefziffer == steuernummer[12] - '0' ? ERIC_OK : ERIC_GLOBAL_STEUERNUMMER_UNGUELTIG;
}

/* An identification number: eleven digits, no leading zero, check digit by ISO 7064 MOD 11,10. */
int EricPruefeIdentifikationsMerkmal(const char *idNummer)
{
    int produkt = 10;
    if (!istZiffernfolge(idNummer, 11) || idNummer[0] == '0') return ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    for (int i = 0; i < 10; i++) {
        int summe = (idNummer[i] - '0' + produkt) % 10;
        produkt = (summe == 0 ? 10 : summe) * 2 % 11;
    }
    return (11 - produkt) % 10 == idNummer[10] - '0' ? ERIC_OK : ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
}

int EricGetHandleToCertificate(uint32_t *handle, uint32_t *pinBenoetigt, const char *pfad)
{
    FILE *f;
    PKCS12 *p12;
    *handle = 0;
    *pinBenoetigt = 0;
    protokolliere("EricGetHandleToCertificate: %s", pfad ? pfad : "(null)");
    if (!pfad || !(f = fopen(pfad, "rb"))) return ERIC_GLOBAL_DATEI_NICHT_GEFUNDEN;
    p12 = d2i_PKCS12_fp(f, NULL);
    fclose(f);
    if (!p12) return ERIC_CRYPT_E_P12_READ;
    for (uint32_t i = 0; i < sizeof zertifikate / sizeof *zertifikate; i++) {
        if (!zertifikate[i]) {
            zertifikate[i] = p12;
            *handle = i + 1;
            *pinBenoetigt = PKCS12_mac_present(p12) ? 1 : 0;
            return ERIC_OK;
        }
    }
    PKCS12_free(p12);
    return ERIC_CRYPT_E_MAX_SESSION;
}

int EricCloseHandleToCertificate(uint32_t handle)
{
    protokolliere("EricCloseHandleToCertificate: %u", handle);
    if (handle == 0 || handle > sizeof zertifikate / sizeof *zertifikate || !zertifikate[handle - 1])
        return ERIC_CRYPT_E_INVALID_HANDLE;
    PKCS12_free(zertifikate[handle - 1]);
    zertifikate[handle - 1] = NULL;
    return ERIC_OK;
}

/* Opens the certificate behind a handle with its PIN; the caller frees key and certificate. */
static int oeffneZertifikat(uint32_t handle, const char *pin, EVP_PKEY **schluessel, X509 **zertifikat)
{
    PKCS12 *p12;
    if (handle == 0 || handle > sizeof zertifikate / sizeof *zertifikate || !(p12 = zertifikate[handle - 1]))
        return ERIC_CRYPT_E_INVALID_HANDLE;
    if (PKCS12_mac_present(p12) && !PKCS12_verify_mac(p12, pin, -1)) return ERIC_CRYPT_E_PIN_WRONG;
    return PKCS12_parse(p12, pin, schluessel, zertifikat, NULL) && *zertifikat ? ERIC_OK : ERIC_CRYPT_E_P12_DECODE;
}

static void bioElement(FILE *f, const char *name, BIO *bio)
{
    char *daten;
    long laenge = BIO_get_mem_data(bio, &daten);
    char *text = strndup(daten, laenge);
    element(f, name, text);
    free(text);
    BIO_reset(bio);
}

int EricHoleZertifikatEigenschaften(uint32_t handle, const char *pin, char **eigenschaften)
{
    EVP_PKEY *schluessel = NULL;
    X509 *zertifikat = NULL;
    size_t laenge;
    int ergebnis = oeffneZertifikat(handle, pin, &schluessel, &zertifikat);
    FILE *f = open_memstream(eigenschaften, &laenge);
    protokolliere("EricHoleZertifikatEigenschaften: %u", handle);
    if (ergebnis == ERIC_OK) {
        BIO *bio = BIO_new(BIO_s_mem());
        fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<EricHoleZertifikatEigenschaften>\n", f);
        X509_NAME_print_ex(bio, X509_get_subject_name(zertifikat), 0, XN_FLAG_RFC2253);
        bioElement(f, "Inhaber", bio);
        X509_NAME_print_ex(bio, X509_get_issuer_name(zertifikat), 0, XN_FLAG_RFC2253);
        bioElement(f, "Aussteller", bio);
        i2a_ASN1_INTEGER(bio, X509_get0_serialNumber(zertifikat));
        bioElement(f, "Seriennummer", bio);
        ASN1_TIME_print(bio, X509_get0_notBefore(zertifikat));
        bioElement(f, "GueltigVon", bio);
        ASN1_TIME_print(bio, X509_get0_notAfter(zertifikat));
        bioElement(f, "GueltigBis", bio);
        BIO_printf(bio, "%s %d", EVP_PKEY_get0_type_name(schluessel), EVP_PKEY_get_bits(schluessel));
        bioElement(f, "Schluessel", bio);
        fputs("</EricHoleZertifikatEigenschaften>\n", f);
        BIO_free(bio);
    }
    fclose(f);
    EVP_PKEY_free(schluessel);
    X509_free(zertifikat);
    return ergebnis;
}

/* The public key of the certificate the parameters name, DER in Base64. */
int EricGetPublicKey(const EricVerschluesselungsParameter *parameter, char **schluesselText)
{
    EVP_PKEY *schluessel = NULL;
    X509 *zertifikat = NULL;
    unsigned char *der = NULL;
    int ergebnis, laenge;
    *schluesselText = strdup("");
    if (!parameter) return ERIC_GLOBAL_UNGUELTIGER_PARAMETER;
    ergebnis = oeffneZertifikat(parameter->zertifikatHandle, parameter->pin, &schluessel, &zertifikat);
    if (ergebnis == ERIC_OK && (laenge = i2d_PUBKEY(X509_get0_pubkey(zertifikat), &der)) > 0) {
        free(*schluesselText);
        *schluesselText = malloc(4 * ((laenge + 2) / 3) + 1);
        EVP_EncodeBlock((unsigned char *)*schluesselText, der, laenge);
    }
    OPENSSL_free(der);
    EVP_PKEY_free(schluessel);
    X509_free(zertifikat);
    return ergebnis;
}

static int leer(const char *s)
{
    return !s || !*s;
}

/* Puts the transfer header built from the values in front of the data set's <DatenTeil>. */
int EricCreateTH(const char *xml, const char *verfahren, const char *datenart, const char *vorgang,
                 const char *testmerker, const char *herstellerId, const char *datenLieferant,
                 const char *versionClient, const char *publicKey, char **th)
{
    const char *anfang = xml ? strstr(xml, "<DatenTeil>") : NULL, *ende;
    char groesse[24];
    size_t laenge;
    FILE *f;
    *th = strdup("");
    protokolliere("EricCreateTH: %s %s %s", verfahren ? verfahren : "", datenart ? datenart : "", vorgang ? vorgang : "");
    if (leer(verfahren) || leer(datenart) || leer(vorgang) || leer(datenLieferant) || !istZiffernfolge(herstellerId, 5))
        return ERIC_TRANSFER_ERR_PARAM;
    if (testmerker && !istZiffernfolge(testmerker, 9)) return ERIC_GLOBAL_TESTMERKER_UNGUELTIG;
    if (!anfang) return ERIC_IO_DATENTEILNOTFOUND;
    if (!(ende = strstr(anfang, "</DatenTeil>"))) return ERIC_IO_DATENTEILENDNOTFOUND;
    ende += strlen("</DatenTeil>");
    free(*th);
    f = open_memstream(th, &laenge);
    fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Elster>\n<TransferHeader version=\"11\">\n", f);
    element(f, "Verfahren", verfahren);
    element(f, "DatenArt", datenart);
    element(f, "Vorgang", vorgang);
    if (testmerker) element(f, "Testmerker", testmerker);
    element(f, "HerstellerID", herstellerId);
    element(f, "DatenLieferant", datenLieferant);
    fputs("<Datei>\n", f);
    snprintf(groesse, sizeof groesse, "%zu", (size_t)(ende - anfang));
    element(f, "DatenGroesse", groesse);
    if (!leer(publicKey)) element(f, "TransportSchluessel", publicKey);
    fputs("</Datei>\n", f);
    if (!leer(versionClient)) element(f, "VersionClient", versionClient);
    fputs("</TransferHeader>\n", f);
    fwrite(anfang, 1, ende - anfang, f);
    fputs("\n</Elster>\n", f);
    fclose(f);
    return ERIC_OK;
}

/* Checks the version and the XML; writes the result, with the fault and its line, to rueckgabe. */
static int pruefeDatensatz(const char *xml, const char *datenartVersion, FILE *rueckgabe)
{
    char text[600];
    xmlDocPtr doc;
    int ergebnis = ERIC_OK;
    xmlResetLastError();
    if (!datenartVersion || !inListe(datenartVersionen, datenartVersion, strlen(datenartVersion))) {
        snprintf(text, sizeof text, "Die Datenartversion '%s' ist unbekannt.", datenartVersion ? datenartVersion : "");
        ergebnis = ERIC_GLOBAL_DATENARTVERSION_UNBEKANNT;
    } else if (!(doc = xmlReadMemory(xml ? xml : "", xml ? (int)strlen(xml) : 0, "Datensatz", NULL,
                                     XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING))) {
        const xmlError *fehler = xmlGetLastError();
        int zeile = fehler ? fehler->line : 0;
        snprintf(text, sizeof text, "Zeile %d: %s", zeile, fehler && fehler->message ? fehler->message : "kein XML");
        text[strcspn(text, "\n")] = '\0';
        ergebnis = ERIC_IO_PARSE_FEHLER;
    } else {
        fprintf(rueckgabe, "<EricBearbeiteVorgang>\n<Erfolg>\n");
        element(rueckgabe, "Datenartversion", datenartVersion);
        element(rueckgabe, "Wurzelelement", (const char *)xmlDocGetRootElement(doc)->name);
        fprintf(rueckgabe, "</Erfolg>\n</EricBearbeiteVorgang>\n");
        xmlFreeDoc(doc);
        return ERIC_OK;
    }
    fprintf(rueckgabe, "<EricBearbeiteVorgang>\n<FehlerRegelpruefung>\n");
    element(rueckgabe, "Text", text);
    fprintf(rueckgabe, "</FehlerRegelpruefung>\n</EricBearbeiteVorgang>\n");
    return ergebnis;
}

int EricBearbeiteVorgang(const char *xml, const char *datenartVersion, uint32_t flags, const void *druckParameter,
                         const EricVerschluesselungsParameter *verschluesselung, uint32_t *transferHandle,
                         char **rueckgabe, char **serverantwort)
{
    size_t laenge;
    FILE *f = open_memstream(rueckgabe, &laenge);
    int ergebnis;
    protokolliere("EricBearbeiteVorgang: %s, Flags %u", datenartVersion ? datenartVersion : "", flags);
    fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n", f);
    ergebnis = pruefeDatensatz(xml, datenartVersion, f);
    fclose(f);
    *serverantwort = strdup("");
    if (ergebnis != ERIC_OK || !(flags & ERIC_SENDE)) return ergebnis;
    if (verschluesselung) {
        EVP_PKEY *schluessel = NULL;
        X509 *zertifikat = NULL;
        ergebnis = oeffneZertifikat(verschluesselung->zertifikatHandle, verschluesselung->pin, &schluessel, &zertifikat);
        EVP_PKEY_free(schluessel);
        X509_free(zertifikat);
        if (ergebnis != ERIC_OK) return ergebnis;
    }
    protokolliere("EricBearbeiteVorgang: keine Verbindung zu den Servern");
    return ERIC_TRANSFER_ERR_CONNECTSERVER;
}
