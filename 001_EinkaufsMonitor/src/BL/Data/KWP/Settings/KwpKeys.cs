/*
 * Declares the string keys of the KWP-related settings together with the fixed option texts some
 * of those settings choose from.
 */
using SolmeRo.Common.Data.Types.Setting;

namespace EinkaufsMonitor.BL.Data.KWP.Settings
{
	public static class KwpKeys
	{
		public static readonly string BnSettingsXmlDirectory = "BnSettingsXmlDirectory";


		/// <summary>
		/// KwpDataService reads these four connection keys as the fallback database connection; the
		/// password value is stored encoded and passed through PasswordHelper.Decode.
		/// </summary>
		public static readonly string KwpDbServer = "KwpDbServer";
		public static readonly string KwpDbDatabase = "KwpDbDatabase";
		public static readonly string KwpDbUser = "KwpDbUser";
		public static readonly string KwpDbPassword = "KwpDbPassword";

		public static readonly string KwpHandleEingangsrechnungen = "KwpHandleEingangsrechnungen";
		public static readonly string KwpArchivPdfDirectory = "KwpArchivPdfDirectory";
		public static readonly string KwpArchivOption = "KwpArchivOption";

		public static readonly string KwpEingangsrechnungPrefix = "KwpEingangsrechnungPrefix";
		public static readonly string KwpEingangsrechnungKTR = "KwpEingangsrechnungKTR";
		public static readonly string KwpEingangsrechnungFeld1 = "KwpEingangsrechnungFeld1";
		public static readonly string KwpQuelleProjektleitung = "KwpQuelleProjektleitung";
		public static readonly string KwpEingangsrechnungBetreff = "KwpEingangsrechnungBetreff";

		public static readonly string KwpHandleUglOut = "KwpHandleUglOut";
		public static readonly string KwpUglOutDir = "KwpUglOutDir";
		public static readonly string KwpeRechnungskontrolleDir = "KwpeRechnungskontrolleDir";

		public static readonly string KwpSachbearbAusBestellung = "KwpSachbearbAusBestellung";

		public static readonly string LieferscheinArchivIDBez = "LieferscheinArchivIDBez";

		/// <summary>
		/// From here on the fields hold choice texts rather than key names; the brackets in
		/// BetreffOption2 are part of the text itself.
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

		/// <summary>
		/// The archive ID choices are kept as strings, not numbers.
		/// </summary>
		public static readonly string LSArchivID_Option1 = "-120";
		public static readonly string LSArchivID_Option2 = "-160";

		/// <summary>
		/// Quelle_Option3 and KTR_Option6 share the text Benutzerdefiniert.
		/// </summary>
		public static readonly string Quelle_Option1 = "Sachbearb";
		public static readonly string Quelle_Option2 = "Vertrieb";
		public static readonly string Quelle_Option3 = "Benutzerdefiniert";

		/// <summary>
		/// These are the two archive choices: file export or database.
		/// </summary>
		public static readonly string Archiv_Option1 = "Datei-Export";
		public static readonly string Archiv_Option2 = "Datenbank";
	}
}
