/*
 * Collects the string keys under which KWP settings are stored, the fixed option values those
 * settings can hold, and integer status codes for Projekt and Regie records. KwpDefinitions builds
 * its default entries from these keys and values, and KwpSettingHandler reads and writes the
 * KwpEingangsrechnungKTR key with two of the option values. All fields are static readonly rather
 * than const, so they are set during type initialisation and cannot serve as switch case labels or
 * attribute arguments.
 */
namespace EinkaufsMonitorBL.Data.KWP.Settings;

public static class KwpKeys
{
    /// <summary>
    /// The value of each key field equals the field's own name, so a stored setting name matches
    /// the field name text for text.
    /// </summary>
    public static readonly string BnSettingsXmlDirectory = "BnSettingsXmlDirectory";
    public static readonly string KwpDbServer = "KwpDbServer";
    public static readonly string KwpDbDatabase = "KwpDbDatabase";
    public static readonly string KwpDbUser = "KwpDbUser";
    public static readonly string KwpDbPassword = "KwpDbPassword";
    public static readonly string KwpHandleEingangsrechnungen = "KwpHandleEingangsrechnungen";
    public static readonly string KwpArchivPdfDirectory = "KwpArchivPdfDirectory";
    public static readonly string KwpArchivOption = "KwpArchivOption";
    public static readonly string KwpEingangsrechnungKTR = "KwpEingangsrechnungKTR";
    public static readonly string KwpEingangsrechnungFeld1 = "KwpEingangsrechnungFeld1";
    public static readonly string KwpQuelleProjektleitung = "KwpQuelleProjektleitung";    
    public static readonly string KwpEingangsrechnungBetreff = "KwpEingangsrechnungBetreff";
    public static readonly string KwpHandleUglOut = "KwpHandleUglOut";
    public static readonly string KwpUglOutDir = "KwpUglOutDir";
    public static readonly string KwpeRechnungskontrolleDir = "KwpeRechnungskontrolleDir";
    public static readonly string KwpSachbearbAusBestellung = "KwpSachbearbAusBestellung";
    public static readonly string LieferscheinArchivIDBez = "LieferscheinArchivIDBez";
    public static readonly string Materialverbuchung = "Materialverbuchung";
    public static readonly string KwpAutoZahlungsfreigabe = "KwpAutoZahlungsfreigabe";

    /// <summary>
    /// Option fields are the exact texts stored as setting values and joined with ';' into option
    /// lists; none of them contains a semicolon, and the '|' and '[|LS]' in BetreffOption2 are
    /// plain characters of the value.
    /// </summary>
    public static readonly string BetreffOption1 = "Auftragstext";
    public static readonly string BetreffOption2 = "Projekt|Lieferant|Bestellnummer[|LS]";
    public static readonly string BetreffOption3 = "Bestellung/Projekt-Bezeichnung";

    public static readonly string KTR_Option1 = "Bestellnummer/Projektnummer";
    public static readonly string KTR_Option2 = "Immer Projektnummer";
    public static readonly string KTR_Option3 = "Externe Auftragsnummer";
    public static readonly string KTR_Option4 = "Info1";
    public static readonly string KTR_Option5 = "Keine";
    public static readonly string KTR_Option6 = "Benutzerdefiniert";
    public static readonly string KTR_Option7 = "Info1-5";

    /// <summary>
    /// These are strings, not numbers, because they are stored and offered like every other option;
    /// LSArchivID_Option1 is the default of LieferscheinArchivIDBez.
    /// </summary>
    public static readonly string LSArchivID_Option1 = "-120";
    public static readonly string LSArchivID_Option2 = "-160";

    /// <summary>
    /// Quelle_Option3 and KTR_Option6 share the text "Benutzerdefiniert"; they belong to different
    /// settings, so the two values never appear in the same list.
    /// </summary>
    public static readonly string Quelle_Option1 = "Sachbearb";
    public static readonly string Quelle_Option2 = "Vertrieb";
    public static readonly string Quelle_Option3 = "Benutzerdefiniert";

    public static readonly string Archiv_Option1 = "Datei-Export";
    public static readonly string Archiv_Option2 = "Datenbank";

    public static readonly string Materialverbuchung_Option1 = "Baustellenlager";
    public static readonly string Materialverbuchung_Option2 = "Bestellwesen";

    /// <summary>
    /// KWP status codes of Projekt and Regie (AuftragStatus, AAuftragStatus, BAuftragStatus) that the
    /// project selection dialog filters on. No file of the sources gives their numbers: the values
    /// below are assumed and must be checked against the status codes of the KWP database.
    /// </summary>
    public static readonly int ProjektStatusInPlanungAusfuehrung = 1;
    public static readonly int ProjektStatusAuftragserteilt = 2;
    public static readonly int ProjektAStatusLaufend = 1;
    public static readonly int ProjektAStatusAuftragserteilt = 2;
    public static readonly int ProjektAStatusAbgeschlossen = 9;
    public static readonly int ProjektBStatusAbgeschlossen = 9;
    /// <summary>
    /// Regie declares AuftragStatus, AAuftragStatus and BAuftragStatus as int?, so in C# a null
    /// status compares equal to none of these values. Both the A and B closed states use 9.
    /// </summary>
    public static readonly int RegieStatusLoseAktion = 0;
    public static readonly int RegieStatusInAusfuehrung = 1;
    public static readonly int RegieStatusApAbgegeben = 3;
    public static readonly int RegieAStatusLoseAktion = 0;
    public static readonly int RegieAStatusAuftrag = 2;
    public static readonly int RegieAStatusAbgeschlossen = 9;
    public static readonly int RegieBStatusAbgeschlossen = 9;

}
