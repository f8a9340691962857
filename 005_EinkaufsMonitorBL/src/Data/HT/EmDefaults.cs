/*
 * Supplies the EinkaufsMonitor setting keys, their default entries and a handler that hands those
 * defaults to a settings service. EmKeys holds the key texts, plus two texts that serve as option
 * values rather than keys. EmDefinitions builds the Defaults list from them once, when that class
 * is first used. EmSettingHandler.EnsureSettings walks the list and passes each entry to the
 * injected ISettingsService. Changing a key text here changes the key that entry is created under.
 */
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitorBL.Data.HT;

/// <summary>
///     Die Keys für die Settings
/// </summary>
public static class EmKeys
{
    /// <summary>
    /// Defaults passes the text of these fields, not the field names, as each entry's key, so
    /// editing a text gives the entry a different key while code using the field compiles
    /// unchanged.
    /// </summary>
    public static readonly string DatenVerzeichnis = "DatenVerzeichnis";

    /// <summary>
    /// RechnungsVerzeichnis defaults to a folder below the DatenVerzeichnis default path, but as
    /// its own literal, so changing one default path does not move the other.
    /// </summary>
    public static readonly string RechnungsVerzeichnis   = "RechnungsVerzeichnis";
    public static readonly string RechnungsExportOption  = "RechnungsExportOption";
    /// <summary>
    /// Its entry in Defaults has an empty default and the group "Hidden"; every other entry uses
    /// the group "Allgemein".
    /// </summary>
    public static readonly string AutomatischeSachlicheFreigabe_Skript = "AutomatischeSachlicheFreigabe_Skript";
    public static readonly string FreigegebenVerzeichnis = "FreigegebenVerzeichnis";
    /// <summary>
    /// FileImport and AbtLeitungFreigabeSachlich are "bool" entries whose defaults are the text
    /// "true", since every default value is passed as text.
    /// </summary>
    public static readonly string FileImport = "FileImport";

    public static readonly string RechnungsEingangAutomatischZurPruefung = "RechnungsEingangAutomatischZurPruefung";

    public static readonly string ZahlungskonditionenHerkunft = "ZahlungskonditionenHerkunft";
    public static readonly string AbtLeitungFreigabeSachlich  = "AbtLeitungFreigabeSachlich";
    /// <summary>
    /// The four format keys get pattern defaults such as "ERjj-xxxx". Their help text says letters
    /// and hyphens are kept as they are and each placeholder letter stands for one digit, so
    /// "ERjj-xxxx" fits "ER25-4321" and a five-digit number needs "ERjj-xxxxx".
    /// </summary>
    public static readonly string ProjektNrFormat             = "ProjektNrFormat";
    public static readonly string RegieNrFormat               = "RegieNrFormat";
    public static readonly string BestellNrFormat             = "BestellNrFormat";
    public static readonly string ErNrFormat                  = "ErNrFormat";
    /// <summary>
    /// The default is the single entry "Lager"; its help text describes a ';'-separated list, so
    /// more cost centres are added as in "Lager; Verw; KFZ".
    /// </summary>
    public static readonly string AllgemeineKostentraeger     = "AllgemeineKostentraeger";

    /// <summary>
    /// These two texts are not setting keys but the two options of ZahlungskonditionenHerkunft. The
    /// first is its default, both are joined with ';' into its option list, and both are
    /// interpolated into its description, so changing either text changes the default, the options
    /// and the help text together.
    /// </summary>
    public static readonly string ZahlungskonditionERechnung   = "E-Rechnung Zahlungskonditionen";
    public static readonly string ZahlungskonditionLieferant   = "Lieferantenstamm Zahlungskonditionen";
}

/// <summary>
/// Holds the export option texts and the Defaults list; it only describes the entries that should
/// exist and reads no stored values.
/// </summary>
public static class EmDefinitions
{
    /// <summary>
    /// The display texts of the two export formats: Defaults uses the first as the default of
    /// RechnungsExportOption and joins both with ';' as its options. They must stay declared above
    /// Defaults, because static field initializers run in textual order and Defaults would
    /// otherwise read them while they are still null.
    /// </summary>
    public static readonly string RechnungsExportOptionPdf = "PDFs Einzeldateien";
    public static readonly string RechnungsExportOptionHtt = "Export-Datei HTT";

    /// <summary>
    /// Each entry passes its key, its default value as text, then display data, a type text
    /// ("text", "folder", "options" or "bool") and a group. The last argument is empty, except for
    /// "options" entries, where it lists the allowed values joined by ';' with the default among
    /// them.
    /// </summary>
    public static readonly List<Settings> Defaults = new List<Settings>
    {
        new Settings(EmKeys.DatenVerzeichnis,
                     @"C:\EinkaufsMonitor",
                     100, "Daten Verzeichnis",
                     "Das Oberverzeichnis für alle EinkaufsMonitor Datenverzeichnisse", "text", "Allgemein", 5, ""),
         
         new Settings(EmKeys.RechnungsVerzeichnis,
                     @"C:\EinkaufsMonitor\Rechnungen",
                     120, "Export-Verzeichnis Rechnungen",
                     "Das Export-Verzeichnis wird für den manuellen Export aus der Rechnungsprüfung verwendet.", "folder", "Allgemein", 0, ""),
         
        new Settings(EmKeys.RechnungsExportOption,
                     EmDefinitions.RechnungsExportOptionPdf,
                     122, "Export Format",
                     "Entweder Export als einzelne PDF-Dateien oder pro Export eine HTT-Datei zum Einlesen in den RechnungsViewer.", "options", "Allgemein",5,
                     EmDefinitions.RechnungsExportOptionPdf + ";" + EmDefinitions.RechnungsExportOptionHtt),
         
        new Settings(EmKeys.FileImport,
                     "true",
                     130, "Import aktiv",
                     "Der Belegimport aus dem Belegeingangs-Verzeichnis ist aktiv", "bool", "Allgemein", 0, ""),

        new Settings(EmKeys.ProjektNrFormat,
                     @"Pjj-xxxx",
                     200, "Format zur Erkennung und Erzeugung von Projektnummern",
                     "Das Format der Projektnummern, z.B. 'Pjj-xxxx' für 'P24-1421'. Großbuchstaben und Bindestriche werden übernommen wie sie sind.\r\n" +
                     "Platzhalter für beliebige Ziffern:\r\n" +
                     "• xxxx = fortlaufende Nummer\r\n" +
                     "• jj / jjjj = aktuelles Jahr\r\n" +
                     "• mm = aktueller Monat\r\n" +
                     "• tt = aktueller Tag\r\n" +
                     "Achten Sie auf die genaue Anzahl der Platzhalter: für 'P24-12345' dann 'Pjj-xxxxx'.\r\n" +
                     "Ohne Bindestrich: 'P2412345' -> 'Pjjxxxxx'. Bei fehlerhafter Eingabe ist keine automatisierte Zuordnung möglich.",
                     "text","Allgemein", 0, ""),

        new Settings(EmKeys.RegieNrFormat,
                     @"Sxx-xxxx",
                     210, "Format zur Erkennung und Erzeugung von Regienummern",
                     "Das Format der Regienummern, z.B. 'Sjj-xxxx' für 'S24-1234'. Großbuchstaben und Bindestriche werden übernommen wie sie sind.\r\n" +
                     "Platzhalter für beliebige Ziffern:\r\n" +
                     "• xxxx = fortlaufende Nummer\r\n" +
                     "• jj / jjjj = aktuelles Jahr\r\n" +
                     "• mm = aktueller Monat\r\n" +
                     "• tt = aktueller Tag\r\n" +
                     "Achten Sie auf die genaue Anzahl der Platzhalter: für 'S24-12345' dann 'Sjj-xxxxx'.\r\n" +
                     "Ohne Bindestrich: 'S2412345' -> 'Sjjxxxxx'. Bei fehlerhafter Eingabe ist keine automatisierte Zuordnung möglich.",
                     "text","Allgemein", 0, ""),

        new Settings(EmKeys.BestellNrFormat,
                     @"Bxx-xxxx",
                     220, "Format zur Erkennung und Erzeugung von Bestellnummern",
                     "Das Format der Bestellnummern, z.B. 'Bjj-xxxx' für 'B24-4321'. Großbuchstaben und Bindestriche werden übernommen wie sie sind.\r\n" +
                     "Platzhalter für beliebige Ziffern:\r\n" +
                     "• xxxx = fortlaufende Nummer\r\n" +
                     "• jj / jjjj = aktuelles Jahr\r\n" +
                     "• mm = aktueller Monat\r\n" +
                     "• tt = aktueller Tag\r\n" +
                     "Achten Sie auf die genaue Anzahl der Platzhalter: für 'B24-12345' dann 'Bjj-xxxxx'.\r\n" +
                     "Ohne Bindestrich: 'B2412345' -> 'Bjjxxxxx'. Bei fehlerhafter Eingabe ist keine automatisierte Zuordnung möglich.",
                     "text","Allgemein", 0, ""),

        new Settings(EmKeys.ErNrFormat,
                     @"ERjj-xxxx",
                     225, "Format zur Erkennung und Erzeugung von Eingangsrechnungsnummern",
                     "Das Format der Eingangsrechnungsnummern, z.B. 'ERjj-xxxx' für 'ER25-4321'. Großbuchstaben und Bindestriche werden übernommen wie sie sind.\r\n" +
                     "Platzhalter für beliebige Ziffern:\r\n" +
                     "• xxxx = fortlaufende Nummer\r\n" +
                     "• jj / jjjj = aktuelles Jahr\r\n" +
                     "• mm = aktueller Monat\r\n" +
                     "• tt = aktueller Tag\r\n" +
                     "Achten Sie auf die genaue Anzahl der Platzhalter: für 'ER24-12345' dann 'ERjj-xxxxx'.\r\n" +
                     "Ohne Bindestrich: 'ER2412345' -> 'ERjjxxxxx'. Bei fehlerhafter Eingabe ist keine automatisierte Zuordnung möglich.",
                     "text","Allgemein", 0, ""),

        new Settings(EmKeys.AllgemeineKostentraeger,
                     "Lager",
                     230, "Liste allgemeine Kostenträger",
                     @"Liste der allgemeinen Kostenträger, Einträge durch ';' getrennt, z.B. 'Lager; Verw; KFZ'",
                     "text", "Allgemein", 0, ""),

        new Settings(EmKeys.ZahlungskonditionenHerkunft,
                     EmKeys.ZahlungskonditionERechnung,
                     240, "Zahlungskonditionen Herkunft",
                "Zahlungskonditionen Herkunft beim Beleg-Import.\r\n" +
                $"{EmKeys.ZahlungskonditionERechnung}: Die Zahlungskonditionen werden aus der E-Rechnung übernommen.\r\n" +
                $"{EmKeys.ZahlungskonditionLieferant}:  Die Zahlungskonditionen werden aus dem Lieferantenstamm übernommen wenn vorhanden.\r\n",
                "options","Allgemein",5,EmKeys.ZahlungskonditionERechnung+";"+EmKeys.ZahlungskonditionLieferant),

        new Settings(EmKeys.AbtLeitungFreigabeSachlich,
                     "true",
                     250, "Abteilungsleitung Prüfung sachlich",
                     "Rechnungsprüfung durch die Abteilungsleitung, sachliche Prüfung erlaubt.",
                     "bool","Allgemein", 0, ""),

        new Settings(EmKeys.AutomatischeSachlicheFreigabe_Skript,
                     "",
                     100, "AutomatischeSachlicheFreigabe_Skript",
                     "AutomatischeSachlicheFreigabe_Skript","text","Hidden", 0, ""),
    };
}

/// <summary>
///     Handler für die Defaults (Einrichten in der DB)
/// </summary>
public class EmSettingHandler : ISettingHandler
{
    /// <summary>
    /// The service that receives the defaults; EnsureSettings is the only method that uses it.
    /// </summary>
    private readonly ISettingsService _settingsService;

    public EmSettingHandler(ISettingsService settingsService)
    {
        // The service is stored as given. EnsureSettings calls EnsureSettingIsAvailable on it once
        // for each entry of EmDefinitions.Defaults, in list order, and the service decides what
        // happens to an entry that already exists.
        _settingsService = settingsService;
    }

    // Settings zusammenstellen
    public void EnsureSettings()
    {
        // settings in die DB einstellen
        foreach (var setting in EmDefinitions.Defaults) _settingsService.EnsureSettingIsAvailable(setting);
    }
}
