/*
 * Names the string keys of the EinkaufsMonitor settings and declares their defaults.
 * EmDefinitions.Defaults builds one Settings entry per key with its default value, label, help
 * text, editor kind (text, folder, options or bool) and group, and EmSettingHandler walks this
 * list to make sure each setting exists. Option values are plain strings shared between the
 * default and the choice list, so each options default matches one of its listed choices.
 */
using System.Collections.Generic;

namespace EinkaufsMonitor.BL.Data.KWP.Settings
{
	using Settings = SolmeRo.Common.Data.Types.Setting.Settings;

	/// <summary>
	/// Each key's text equals its field name, except for the last two fields.
	/// </summary>
	public static class EmKeys
	{
		public static readonly string DatenVerzeichnis = "DatenVerzeichnis";
		public static readonly string RechnungsVerzeichnis = "RechnungsVerzeichnis";
		public static readonly string RechnungsExportOption = "RechnungsExportOption";
		public static readonly string FreigegebenVerzeichnis = "FreigegebenVerzeichnis";
		public static readonly string FileImport = "FileImport";
		public static readonly string RechnungsEingangAutomatischZurPruefung = "RechnungsEingangAutomatischZurPruefung";
		public static readonly string ZahlungskonditionenHerkunft = "ZahlungskonditionenHerkunft";
		public static readonly string AbtLeitungFreigabeSachlich = "AbtLeitungFreigabeSachlich";

		/// <summary>
		/// Number formats use one 'x' per digit, as the defaults' help text explains, so 'Pxx-xxxx'
		/// matches a value like P24-1421.
		/// </summary>
		public static readonly string ProjektNrFormat = "ProjektNrFormat";
		public static readonly string RegieNrFormat = "RegieNrFormat";
		public static readonly string BestellNrFormat = "BestellNrFormat";
		public static readonly string AllgemeineKostentraeger = "AllgemeineKostentraeger";

		/// <summary>
		/// These two are values of the ZahlungskonditionenHerkunft option, not keys; they serve
		/// both as that setting's default and in its ';'-separated choice list.
		/// </summary>
		public static readonly string ZahlungskonditionERechnung = "E-Rechnung Zahlungskonditionen";
		public static readonly string ZahlungskonditionLieferant = "Lieferantenstamm Zahlungskonditionen";
	}

	public static class EmDefinitions
	{
		/// <summary>
		/// These are the choices for RechnungsExportOption: the PDF choice is its default, and both
		/// are joined with ';' into the option list "PDFs Einzeldateien;Export-Datei HTT".
		/// </summary>
		public static readonly string RechnungsExportOptionPdf = "PDFs Einzeldateien";
		public static readonly string RechnungsExportOptionHtt = "Export-Datei HTT";


		/// <summary>
		/// readonly fixes the reference, not the contents, and the entries are passed to
		/// EnsureSettingIsAvailable in this order. Only three entries pass the trailing 5: the two
		/// options entries, which also pass their choice list, and DatenVerzeichnis.
		/// </summary>
		public static readonly List<Settings> Defaults = new List<Settings>()
		{
			new Settings(EmKeys.DatenVerzeichnis, @"C:\EinkaufsMonitor", 100, "Daten Verzeichnis", "Das Oberverzeichnis für alle EinkaufsMonitor Datenverzeichnisse", "text", "Allgemein", 5),
			new Settings(EmKeys.RechnungsVerzeichnis, @"C:\EinkaufsMonitor\Rechnungen", 120, "Export-Verzeichnis Rechnungen", "Das Export-Verzeichnis wird für den manuellen Export aus der Rechnungsprüfung verwendet.", "folder", "Allgemein"),
			new Settings(EmKeys.RechnungsExportOption, RechnungsExportOptionPdf, 122, "Export Format", "Entweder Export als einzelne PDF-Dateien oder pro Export eine HTT-Datei zum Einlesen in den RechnungsViewer.", "options", "Allgemein", 5, RechnungsExportOptionPdf + ";" + RechnungsExportOptionHtt),
			new Settings(EmKeys.FileImport, "true", 130, "Import aktiv", "Der Belegimport aus dem Belegeingangs-Verzeichnis ist aktiv", "bool", "Allgemein"),
			new Settings(EmKeys.ProjektNrFormat, $"Pxx-xxxx", 200, "Format Projektnummern", $"Das Format der Projektnummern, z.B. 'P24-1421', jedes 'x' steht für eine beliebige Ziffer.\r\nAchten Sie bitte auf die genaue Anzahl der 'x', für P24-12345 dann 'Pxx-xxxxx'.\r\nWird kein Bindestrich verwendet, dann für z.B. 'P2412345' -> 'Pxxxxxxx' \r\nBei fehlerhafter Eingabe kann keine automatisierte Zuordnung der Rechnungen zu Kostenträgern erfolgen.", "text", "Allgemein"),
			new Settings(EmKeys.RegieNrFormat, $"Sxx-xxxx", 210, "Format Regienummern", $"Das Format der Regienummern, z.B. 'S24-1234', jedes 'x' steht für eine beliebige Ziffer", "text", "Allgemein"),
			new Settings(EmKeys.BestellNrFormat, $"Bxx-xxxx", 220, "Format Bestellnummern", $"Das Format der Bestellnummern, z.B. 'B24-4321', jedes 'x' steht für eine beliebige Ziffer", "text", "Allgemein"),
			new Settings(EmKeys.AllgemeineKostentraeger, $"Lager", 230, "Liste allgemeine Kostenträger", $"Liste der allgemeinen Kostenträger, Einträge durch ';' getrennt, z.B. 'Lager; Verw; KFZ'", "text", "Allgemein"),
			new Settings(EmKeys.ZahlungskonditionenHerkunft, EmKeys.ZahlungskonditionERechnung, 240, "Zahlungskonditionen Herkunft", $"Zahlungskonditionen Herkunft beim Beleg-Import.\r\n{EmKeys.ZahlungskonditionERechnung}: Die Zahlungskonditionen werden aus der E-Rechnung übernommen.\r\n{EmKeys.ZahlungskonditionLieferant}:  Die Zahlungskonditionen werden aus dem Lieferantenstamm übernommen wenn vorhanden.\r\n", "options", "Allgemein", 5, EmKeys.ZahlungskonditionERechnung + ";" + EmKeys.ZahlungskonditionLieferant),
			new Settings(EmKeys.AbtLeitungFreigabeSachlich, "true", 250, "Abteilungsleitung Prüfung sachlich", "Rechnungsprüfung durch die Abteilungsleitung, sachliche Prüfung erlaubt.", "bool", "Allgemein"),
		};
	}
}
