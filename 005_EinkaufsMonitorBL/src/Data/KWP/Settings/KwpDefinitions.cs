/*
 * Holds the default definition of every KWP setting in one static list, which
 * KwpSettingHandler.EnsureSettings walks, passing each entry to the settings service. Each entry
 * is built positionally: a key from KwpKeys, a default value, a number, a short title, a longer
 * help text, a type word ("options", "text", "bool", "folder" or "password"), a group ("KWP" or
 * "Hidden"), a further number and, for options entries, a semicolon-joined list of allowed values.
 * Help texts use \r\n line breaks with one "-Value: meaning" line per option. Defaults and option
 * lists both come from the same KwpKeys constants, so they always use the same texts.
 */
using SolmeRo.CommonBL.Data.Types;

namespace EinkaufsMonitorBL.Data.KWP.Settings;

/// <summary>
/// A static class with no instance state; its static constructor builds the list once, the first
/// time any member is touched.
/// </summary>
public static class KwpDefinitions
{
    /// <summary>
    /// readonly fixes only the reference: the list itself stays mutable, so any code may add or
    /// remove entries after start-up. The keys of all entries are distinct, but the third argument
    /// is not: KwpEingangsrechnungBetreff and KwpHandleUglOut both use 190. Every "options" entry
    /// passes 200 as the eighth argument and every other entry passes 0. The two "_Skript" entries
    /// are keyed by appending "_Skript" to KwpEingangsrechnungFeld1 and KwpQuelleProjektleitung.
    /// Each is of type "text" in group "Hidden" with an empty default, and each follows the setting
    /// whose list offers "Benutzerdefiniert".
    /// </summary>
    public readonly static List<SolmeRo.CommonBL.Data.Types.Settings> Defaults;

    /// <summary>
    /// Reading the KwpKeys fields here makes the runtime initialise KwpKeys first, so the
    /// interpolated help texts and option lists see the final strings. Example: the
    /// Materialverbuchung entry gets the default "Baustellenlager" and the list
    /// "Baustellenlager;Bestellwesen". The KwpEingangsrechnungFeld1 entry defaults to "Keine",
    /// which is also the first value of its seven-value list.
    /// </summary>
    static KwpDefinitions()
    {
        // Bool settings store "true" or "false" as strings, folder settings default to fixed local
        // directories, and the four database connection settings default to empty strings.
        // KTR_Option1, the default of the KwpEingangsrechnungKTR entry, is also the value
        // EnsureSettings writes over a stored "false"; KTR_Option2 replaces "true". Changing a
        // constant's text in KwpKeys changes both the default given here and the option list
        // offered.
        Defaults = new List<SolmeRo.CommonBL.Data.Types.Settings>
        {
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.Materialverbuchung,
                KwpKeys.Materialverbuchung_Option1,
                180,
                "Materialverbuchung",
                $"Ziel der Materialverbuchung in KWP\r\n-{KwpKeys.Materialverbuchung_Option1}: Verbuchung nur in das KWP-Baustellenlager.\r\n-{KwpKeys.Materialverbuchung_Option2}: Verbuchung über das KWP-Bestellwesen.",
                "options", "KWP", 200,
                $"{KwpKeys.Materialverbuchung_Option1};{KwpKeys.Materialverbuchung_Option2}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpEingangsrechnungKTR,
                KwpKeys.KTR_Option1,
                182,
                "Eingangsrechnungen KST/KTR",
                $"Kostenstelle für das Feld KWP Eingangsrechnung KST/KTR \r\n-{KwpKeys.KTR_Option1}: Bestellnummer wenn vorhanden, sonst Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option2}: Immer die Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option3}: Externe Auftragsnummer aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option4}: Info1 aus Projekt/Regie.",
                "options", "KWP", 200,
                $"{KwpKeys.KTR_Option1};{KwpKeys.KTR_Option2};{KwpKeys.KTR_Option3};{KwpKeys.KTR_Option4}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpEingangsrechnungFeld1,
                KwpKeys.KTR_Option5,
                183,
                "Eingangsrechnungen Bemerkungen Feld1",
                $"Kostenstelle für das Feld KWP Eingangsrechnung Bemerkungen Feld1 \r\n-{KwpKeys.KTR_Option5}: Keine Kostenstelle eintragen.\r\n-{KwpKeys.KTR_Option1}: Bestellnummer wenn vorhanden, sonst Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option2}: Immer die Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option3}: Externe Auftragsnummer aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option4}: Info1 aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option6}: Kostenstelle wird per Sonderprogrammierung ermittelt.\r\n-{KwpKeys.KTR_Option7}: ERB Info1-5 werden aus Freigabe-Dialog befüllt.",
                "options", "KWP", 200,
                $"{KwpKeys.KTR_Option5};{KwpKeys.KTR_Option1};{KwpKeys.KTR_Option2};{KwpKeys.KTR_Option3};{KwpKeys.KTR_Option4};{KwpKeys.KTR_Option6};{KwpKeys.KTR_Option7}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpEingangsrechnungFeld1+"_Skript",
                "",
                184,
                "Skript",
                "Skript",
                "text", "Hidden", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpEingangsrechnungBetreff,
                KwpKeys.BetreffOption1,
                190,
                "Eingangsrechnungen Buchungstext",
                "Vorgabe für das Feld Buchungstext in der KWP Eingangsrechnung.",
                "options", "KWP", 200,
                $"{KwpKeys.BetreffOption1};{KwpKeys.BetreffOption2};{KwpKeys.BetreffOption3}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpArchivOption,
                KwpKeys.Archiv_Option2,
                192,
                "Archiv Übertragung",
                $"Die Art der KWP Archiv Übertragung  \r\n-{KwpKeys.Archiv_Option1}: Datei-Export für KWP-bn2OCR\r\n-{KwpKeys.Archiv_Option2}: Direkt in die KWP-Datenbank",
                "options", "KWP", 200,
                $"{KwpKeys.Archiv_Option1};{KwpKeys.Archiv_Option2}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.LieferscheinArchivIDBez,
                KwpKeys.LSArchivID_Option1,
                194,
                "Lieferschein Archiv ID Bez.",
                $"Hier muss die Archiv ID für 'Lieferanten Lieferscheine' ausgewählt werden.\r\nStrukturfix {KwpKeys.LSArchivID_Option1}: Kundenlieferscheine\r\nStrukturfix {KwpKeys.LSArchivID_Option2}: Leistungsverzeichnis",
                "options", "KWP", 200,
                $"{KwpKeys.LSArchivID_Option1};{KwpKeys.LSArchivID_Option2}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpArchivPdfDirectory,
                @"C:\bnwin\Scans",
                196,
                "Verzeichnis für KWP-bn2OCR",
                "Quellverzeichnis für die bn2OCR Verarbeitung. Hier werden die erfassten PDF Belege abgelegt.",
                "folder", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpHandleUglOut,
                "false",
                190,
                "UGL-Dateien übernehmen",
                "Die von KWP zu den Lieferanten hochgeladenen UGL-Dateien werden in den Einkaufsmonitor übernommen",
                "bool", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpUglOutDir,
                @"C:\bnwin\Online",
                200,
                "Verzeichnis für KWP-UGL-Dateien",
                "Verzeichnis, in dem KWP die zu den Lieferanten hochgeladenen UGL-Dateien abgelegt.",
                "folder", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpeRechnungskontrolleDir,
                @"C:\bnwin\ZuGFerd",
                240,
                "Verzeichnis KWP eRechnungskontrolle",
                "Verzeichnis, in dem die Zugferd Dateien für die KWP eRechnungskontrolle abgelegt werden.",
                "folder", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpSachbearbAusBestellung,
                "true",
                300,
                "Projektleitung aus Bestellung",
                "Projektleitung aus KWP-Bestellung übernehmen wenn vorhanden, sonst immer nur aus KWP-Projekt",
                "bool", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpQuelleProjektleitung,
                KwpKeys.Quelle_Option1,
                305,
                "Quelle Projektleitung",
                $"Quelle für die EM-Projektleitung aus KWP \r\n-{KwpKeys.Quelle_Option1}: Projektleitung aus Tabelle Projekt; Feld Sachbearb.\r\n-{KwpKeys.Quelle_Option2}: Projektleitung aus Tabelle Projekt; Feld Vertrieb.\r\n-{KwpKeys.Quelle_Option3}: Projektleitung wird per Sonderprogrammierung ermittelt.",
                "options", "KWP", 200,
                $"{KwpKeys.Quelle_Option1};{KwpKeys.Quelle_Option2};{KwpKeys.Quelle_Option3}"
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpQuelleProjektleitung+"_Skript",
                "",
                307,
                "Skript",
                "Skript",
                "text", "Hidden", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpAutoZahlungsfreigabe,
                "false",
                330,
                "Automatische Zahlungsfreigabe",
                "Automatische Zahlungsfreigabe bei fachlicher und sachlicher Prüfungsfreigabe",
                "bool", "KWP", 0, ""
            ),

            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpDbServer,
                "",
                1020,
                "KWP DB Server/Instanz",
                "KWP DB Server/Instanz, z.B. PC-001\\KPW", "text", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpDbDatabase,
                "",
                1030,
                "KWP DB Datenbank",
                "KWP DB Datenbank Name, z.B BNWINS", "text", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpDbUser,
                "",
                1040,
                "KWP DB Datenbank Benutzer",
                "KWP DB Datenbank Benutzer, z.B. BNWIN2000_user", "text", "KWP", 0, ""
            ),
            new SolmeRo.CommonBL.Data.Types.Settings
            (
                KwpKeys.KwpDbPassword,
                "",
                1050,
                "KWP DB Datenbank Passwort",
                "KWP DB Datenbank Passwort", "password", "KWP", 0, ""
            )

        };
    }
}
