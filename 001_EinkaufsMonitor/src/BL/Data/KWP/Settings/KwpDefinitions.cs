/*
 * Declares the default KWP settings as one static list that KwpSettingHandler.EnsureSettings walks
 * to make each entry available. Each entry pairs a KwpKeys key with a default value, a number, a
 * title, a help text, an input type (text, options, bool, folder or password) and a group (KWP or
 * Hidden). Entries of type options also carry a number and a semicolon-separated list of allowed
 * values. That list is built from the same KwpKeys constants that the help text interpolates, so
 * the choices and their descriptions name identical strings. The list covers incoming-invoice
 * numbering and cost-object fields, archive transfer, UGL and e-invoice folders, project-lead
 * source and the KWP database connection.
 */
namespace EinkaufsMonitor.BL.Data.KWP.Settings;

using SolmeRo.Common.Data.Types.Setting;

/// <summary>
/// Holds data only: the list is built once when the type is first used, and KwpSettingHandler
/// iterates it without changing it.
/// </summary>
public static class KwpDefinitions
{
    /// <summary>
    /// Two entries use a key formed by appending _Skript to another key (Feld1 and
    /// QuelleProjektleitung), with an empty default and group Hidden. Each follows the options
    /// entry whose last choice, KTR_Option6 or Quelle_Option3, is described as determined by custom
    /// programming. Every options default is one of its own listed values. For example,
    /// KwpEingangsrechnungKTR defaults to KTR_Option1, the first of four, and Feld1 defaults to
    /// KTR_Option5, the no-cost-object choice. The four database entries default to empty strings,
    /// and the password entry uses input type password.
    /// </summary>
    public static readonly List<Settings> Defaults = new()
    {
        new Settings(KwpKeys.KwpEingangsrechnungPrefix, "ER", 180, "Prefix Eingangsrechnungen Nummer", "Das Prefix für die automatische Vergabe der Eingangsrechnungsnummern. Nummer = Prefix + aktuelles Jahr + '-' + laufende Nummer, z.B. ER23-0001", "text", "KWP"),
        new Settings(KwpKeys.KwpEingangsrechnungKTR, KwpKeys.KTR_Option1, 182, "Eingangsrechnungen KST/KTR", (string) $"Kostenstelle für das Feld KWP Eingangsrechnung KST/KTR \r\n-{KwpKeys.KTR_Option1}: Bestellnummer wenn vorhanden, sonst Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option2}: Immer die Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option3}: Externe Auftragsnummer aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option4}: Info1 aus Projekt/Regie.", "options", "KWP", 200, (string) $"{KwpKeys.KTR_Option1};{KwpKeys.KTR_Option2};{KwpKeys.KTR_Option3};{KwpKeys.KTR_Option4}"),
        new Settings(KwpKeys.KwpEingangsrechnungFeld1, KwpKeys.KTR_Option5, 183, "Eingangsrechnungen Bemerkungen Feld1", (string) $"Kostenstelle für das Feld KWP Eingangsrechnung Bemerkungen Feld1 \r\n-{KwpKeys.KTR_Option5}: Keine Kostenstelle eintragen.\r\n-{KwpKeys.KTR_Option1}: Bestellnummer wenn vorhanden, sonst Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option2}: Immer die Projekt/Regie-Nummer.\r\n-{KwpKeys.KTR_Option3}: Externe Auftragsnummer aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option4}: Info1 aus Projekt/Regie.\r\n-{KwpKeys.KTR_Option6}: Kostenstelle wird per Sonderprogrammierung ermittelt.", "options", "KWP", 200, (string) $"{KwpKeys.KTR_Option5};{KwpKeys.KTR_Option1};{KwpKeys.KTR_Option2};{KwpKeys.KTR_Option3};{KwpKeys.KTR_Option4};{KwpKeys.KTR_Option6}"),
        new Settings(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript", "", 184, "Skript", "Skript", "text", "Hidden"),
        new Settings(KwpKeys.KwpEingangsrechnungBetreff, KwpKeys.BetreffOption1, 190, "Eingangsrechnungen Buchungstext", "Vorgabe für das Feld Buchungstext in der KWP Eingangsrechnung.", "options", "KWP", 200, (string) $"{KwpKeys.BetreffOption1};{KwpKeys.BetreffOption2};{KwpKeys.BetreffOption3}"),
        new Settings(KwpKeys.KwpArchivOption, KwpKeys.Archiv_Option2, 192, "Archiv Übertragung", (string) $"Die Art der KWP Archiv Übertragung  \r\n-{KwpKeys.Archiv_Option1}: Datei-Export für KWP-bn2OCR\r\n-{KwpKeys.Archiv_Option2}: Direkt in die KWP-Datenbank", "options", "KWP", 200, KwpKeys.Archiv_Option1 + ";" + KwpKeys.Archiv_Option2),
        new Settings(KwpKeys.LieferscheinArchivIDBez, KwpKeys.LSArchivID_Option1, 194, "Lieferschein Archiv ID Bez.", (string) $"Hier muss die Archiv ID für 'Lieferanten Lieferscheine' ausgewählt werden.\r\nStrukturfix {KwpKeys.LSArchivID_Option1}: Kundenlieferscheine\r\nStrukturfix {KwpKeys.LSArchivID_Option2}: Leistungsverzeichnis", "options", "KWP", 200, KwpKeys.LSArchivID_Option1 + ";" + KwpKeys.LSArchivID_Option2),
        new Settings(KwpKeys.KwpArchivPdfDirectory, "C:\\bnwin\\Scans", 196, "Verzeichnis für KWP-bn2OCR", "Quellverzeichnis für die bn2OCR Verarbeitung. Hier werden die erfassten PDF Belege abgelegt.", "folder", "KWP"),
        new Settings(KwpKeys.KwpHandleUglOut, "false", 190, "UGL-Dateien übernehmen", "Die von KWP zu den Lieferanten hochgeladenen UGL-Dateien werden in den Einkaufsmonitor übernommen", "bool", "KWP"),
        new Settings(KwpKeys.KwpUglOutDir, "C:\\bnwin\\Online", 200, "Verzeichnis für KWP-UGL-Dateien", "Verzeichnis, in dem KWP die zu den Lieferanten hochgeladenen UGL-Dateien abgelegt.", "folder", "KWP"),
        new Settings(KwpKeys.KwpeRechnungskontrolleDir, "C:\\bnwin\\ZuGFerd", 240, "Verzeichnis KWP eRechnungskontrolle", "Verzeichnis, in dem die Zugferd Dateien für die KWP eRechnungskontrolle abgelegt werden.", "folder", "KWP"),
        new Settings(KwpKeys.KwpSachbearbAusBestellung, "true", 300, "Projektleitung aus Bestellung", "Projektleitung aus KWP-Bestellung übernehmen wenn vorhanden, sonst immer nur aus KWP-Projekt", "bool", "KWP"),
        new Settings(KwpKeys.KwpQuelleProjektleitung, KwpKeys.Quelle_Option1, 305, "Quelle Projektleitung", (string) $"Quelle für die EM-Projektleitung aus KWP \r\n-{KwpKeys.Quelle_Option1}: Projektleitung aus Tabelle Projekt; Feld Sachbearb.\r\n-{KwpKeys.Quelle_Option2}: Projektleitung aus Tabelle Projekt; Feld Vertrieb.\r\n-{KwpKeys.Quelle_Option3}: Projektleitung wird per Sonderprogrammierung ermittelt.", "options", "KWP", 200, (string) $"{KwpKeys.Quelle_Option1};{KwpKeys.Quelle_Option2};{KwpKeys.Quelle_Option3}"),
        new Settings(KwpKeys.KwpQuelleProjektleitung + "_Skript", "", 307, "Skript", "Skript", "text", "Hidden"),

        new Settings(KwpKeys.KwpDbServer, "", 1020, "KWP DB Server/Instanz", "KWP DB Server/Instanz, z.B. PC-001\\KPW", "text", "KWP"),
        new Settings(KwpKeys.KwpDbDatabase, "", 1030, "KWP DB Datenbank", "KWP DB Datenbank Name, z.B BNWINS", "text", "KWP"),
        new Settings(KwpKeys.KwpDbUser, "", 1040, "KWP DB Datenbank Benutzer", "KWP DB Datenbank Benutzer, z.B. BNWIN2000_user", "text", "KWP"),
        new Settings(KwpKeys.KwpDbPassword, "", 1050, "KWP DB Datenbank Passwort", "KWP DB Datenbank Passwort", "password", "KWP")
    };
}
