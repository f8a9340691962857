/*
 * Converts a parsed UGL data set into one Beleg with its positions, catching every exception,
 * logging it and returning null instead. Get first copies the supplier fields and the invoice
 * data. A BelegArt that is non-empty after the invoice step makes every Kopf record merge into the
 * same Beleg. Otherwise only the first Kopf is read and the net total is rebuilt from the normal
 * positions. Header, position, surcharge and text steps all write into the shared Beleg, so their
 * order decides which values survive.
 */
using System.Globalization;

using EinkaufsMonitor.BL.Data.Db;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.Data.Types.UGL;

using SolmeRo.Common;

using Serilog;

namespace EinkaufsMonitor.BL.Data.HT
{
	public static class FromUGL
	{
		public static Beleg? Get(UglDaten? ugl, Grosshaendler gh)
		{
			try
			{
				Beleg beleg = new Beleg();
				GetUglDaten(beleg, ugl);

				GetRechnugsDaten(beleg, ugl);
				// BelegArt is only set at this point when GetRechnugsDaten found invoice data. In
				// that case the invoice totals are kept, and the loop appends the positions of all
				// Kopf records.
				if (!string.IsNullOrEmpty(beleg.BelegArt))
				{
					// Each pass overwrites the single-valued header and address fields, so the
					// last Kopf wins for them. VorgangsNummer is instead joined with ";".
					foreach (var kopf in ugl.Kopfdaten)
					{
						GetKopfDaten(beleg, kopf, gh);
						GetAdrDaten(beleg, kopf);
						GetPosDaten(beleg, kopf.Positionsdaten);
						GetPosZuschlagDaten(beleg, kopf.Positionzuschlagsdaten);
						GetPosTextDaten(beleg, kopf.Positiontextdaten);
					}
					return beleg;
				}
				// Only the first Kopf is used here. A null ugl or an empty Kopfdaten list throws,
				// which lands in the catch block and yields null.
				GetKopfDaten(beleg, ugl.Kopfdaten[0], gh);
				GetAdrDaten(beleg, ugl.Kopfdaten[0]);
				GetPosDaten(beleg, ugl.Kopfdaten[0].Positionsdaten);
				GetPosZuschlagDaten(beleg, ugl.Kopfdaten[0].Positionzuschlagsdaten);
				GetPosTextDaten(beleg, ugl.Kopfdaten[0].Positiontextdaten);
				// Needed because no invoice total was copied on this path. The sum replaces
				// NettoGesamtBetrag.
				CalculateNettoGes(beleg);
				return beleg;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler Umwandlung UGL -> HT");
			}

			return null;
		}

		private static void GetUglDaten(Beleg beleg, UglDaten ugl)
		{
			beleg.LieferantAdressKuerzel = ugl.GHAdrKuerzel;
			beleg.LieferantKatalogName = ugl.GHKatalogName;
		}

		/// <summary>
		/// Returns early without invoice data, which leaves BelegArt empty and sends Get down its
		/// single-Kopf path. Dates that do not parse become DateTime.MinValue.
		/// </summary>
		private static void GetRechnugsDaten(Beleg beleg, UglDaten ugl)
		{
			if (ugl.Rechnungsdaten == null)
				return;

			beleg.BelegArt = BelegArtFromUgl(ugl.Anfrageart, out bool vonLieferant);
			beleg.BelegVonLieferant = vonLieferant;

			beleg.NettoGesamtBetrag = ugl.Rechnungsdaten.NettoWarenwert;
			beleg.BruttoGesamtBetrag = ugl.Rechnungsdaten.BruttoRechnungsBetrag;
			beleg.MwStGesamtBetrag = ugl.Rechnungsdaten.MWSTBetrag;

			beleg.FaelligkeitsDatum = FromUglDateString(ugl.Rechnungsdaten.NettoFaelligkeitsDatum);
			beleg.BelegNummer = ugl.Rechnungsdaten.RechnungsNrGH;

			beleg.SkontoBetrag1 = ugl.Rechnungsdaten.SkontoBetrag1;
			beleg.SkontoProzent1 = ugl.Rechnungsdaten.SkontoProzent1;
			beleg.SkontoDatum1 = FromUglDateString(ugl.Rechnungsdaten.SkontoDatum1);
			beleg.SkontoBetrag2 = ugl.Rechnungsdaten.SkontoBetrag2;
			beleg.SkontoProzent2 = ugl.Rechnungsdaten.SkontoProzent2;
			beleg.SkontoDatum2 = FromUglDateString(ugl.Rechnungsdaten.SkontoDatum2);
		}

		/// <summary>
		/// Sums NettoBetragGesamt over Normal positions only, so surcharges and texts are excluded.
		/// For example, normal positions of 100 and 50 plus a surcharge of 10 give 150.
		/// </summary>
		private static void CalculateNettoGes(Beleg beleg)
		{
			decimal nettoGes = 0.0m;

			foreach (var pos in beleg.Positionen)
			{
				if (pos.PositionsArt == PositionsArt.Normal)
				{
					nettoGes += pos.NettoBetragGesamt;
				}
			}

			beleg.NettoGesamtBetrag = nettoGes;
		}

		/// <summary>
		/// Skipped when the Kopf has no address. Otherwise it overwrites the customer name and
		/// address.
		/// </summary>
		private static void GetAdrDaten(Beleg beleg, Kopf kopf)
		{
			var adr = kopf.Adressdaten;

			if (adr == null)
				return;

			beleg.KundenName1 = adr.Name1;
			beleg.KundenName2 = adr.Name2;
			beleg.KundenName3 = adr.Name3;

			beleg.KundenAdresseStrasse = adr.Strasse;
			beleg.KundenAdressePLZ = adr.PLZ;
			beleg.KundenAdresseOrt = adr.Ort;
		}

		private static void GetKopfDaten(Beleg beleg, Kopf kopf, Grosshaendler gh)
		{
			// Filled from the Kopf only when the invoice step set no BelegArt.
			if (string.IsNullOrEmpty(beleg.BelegArt))
			{
				beleg.BelegArt = BelegArtFromUgl(kopf.AnfrageArt, out bool vonLieferant);
				beleg.BelegVonLieferant = vonLieferant;
			}

			// Separates joined numbers, so Kopf numbers "A" then "B" give "A;B".
			if (!string.IsNullOrEmpty(beleg.VorgangsNummer))
				beleg.VorgangsNummer += ";";

			beleg.VorgangsNummer += kopf.VorgangsNr;

			beleg.Waehrung = kopf.Waehrung;
			beleg.BelegDatum = FromUglDateString(kopf.VorgangsDatum);
			// A missing, unparsable or pre-2000 document date falls back to today's date.
			if (beleg.BelegDatum == DateTime.MinValue || beleg.BelegDatum < new DateTime(2000, 1, 1))
				beleg.BelegDatum = DateTime.Now.Date;
			beleg.LieferDatum = FromUglDateString(kopf.LieferDatum);
			// A delivery date with the same problems falls back to the document date chosen above.
			if (beleg.LieferDatum == DateTime.MinValue || beleg.LieferDatum < new DateTime(2000, 1, 1))
				beleg.LieferDatum = beleg.BelegDatum;

			beleg.Sachbearbeiter = kopf.Sachbearbeiter;
			beleg.Besteller = kopf.Besteller;
			beleg.Kommision = kopf.Kommision;
			// Only exactly "J" counts as true.
			beleg.Komplett = kopf.Komplett == "J";
			beleg.KundenauftragsNummer = kopf.KundenauftragsNr;
			beleg.KundenauftragsText = kopf.Kundenauftragstext;
			beleg.LieferantenNummer = kopf.LieferantenNr;
			beleg.KundenNummer = kopf.KundenNr;
		}

		private static void GetPosDaten(Beleg beleg, List<Position> positionen)
		{
			// Creates the list the surcharge and text steps also add to, so this step must run
			// before them.
			beleg.Positionen ??= new List<BelegPosition>();

			foreach (var ugl in positionen)
			{
				var pos = new BelegPosition();
				pos.BelegId = beleg.ID;
				pos.PositionsArt = PositionsArt.Normal;
				pos.PositionsNummerKunde = ugl.PosNrHw;
				pos.PositionsNummerLieferant = ugl.PosNrGH;

				pos.ArtikelNummerLieferant = ugl.ArtikelNr;
				// The supplier article number fills both article number fields.
				pos.ArtikelNummerKunde = ugl.ArtikelNr;
				pos.ArtikelName = ugl.ArtikelBezeichnung1;
				pos.ArtikelBeschreibung1 = ugl.ArtikelBezeichnung1;
				pos.ArtikelBeschreibung2 = ugl.ArtikelBezeichnung2;
				pos.LeistungsVerzeichnisNummer = ugl.LeistungsVerzeichnisNr;
				pos.PositionsKennzeichen = ugl.PositionsKennzeichen;
				pos.PositionsTyp = ugl.PositionsTyp;
				pos.TechnischeKlaerung = ugl.TechnischeKlaerung;
				pos.LagerKennzeichen = ugl.LagerKennzeichen;
				pos.Abschlagskennzeichen = ugl.Abschlagskennzeichen;
				pos.Mengeneinheit = ugl.Mengeneinheit;
				pos.Menge = ugl.AuftragsMenge;
				pos.PreiseinheitMenge = ugl.PreiseinheitMenge;
				pos.NettoBetragGesamt = ugl.NettoPosWertGes;
				pos.MwStProzent = ugl.MwSTProzent;

				// Turns the single-unit price into a price per price unit, for example 2.50 × 100
				// = 250.
				pos.NettoBetragEinzelpreisJePE = ugl.NettoPosWertEP * ugl.PreiseinheitMenge;
				pos.Rabatt1 = ugl.Rabatt1;
				pos.Rabatt2 = ugl.Rabatt2;

				beleg.Positionen.Add(pos);
			}
		}

		private static void GetPosZuschlagDaten(Beleg beleg, List<PositionZuschlag> positionen)
		{
			foreach (var ugl in positionen)
			{
				var pos = new BelegPosition();
				pos.BelegId = beleg.ID;
				pos.PositionsArt = PositionsArt.Zuschlag;
				pos.PositionsNummerKunde = ugl.PosNrHw;
				pos.PositionsNummerLieferant = ugl.PosNrGH;
				pos.Zuschlagstyp = ugl.Zuschlagstyp;
				pos.Zuschlagbezeichnung = ugl.Zuschlagsbezeichnung;
				pos.ZuschlagTagespreis = ugl.Tagespreis;
				pos.NettoBetragGesamt = ugl.NettoPositionswert;
				beleg.Positionen.Add(pos);
			}
		}

		private static void GetPosTextDaten(Beleg beleg, List<PositionText> positionen)
		{
			foreach (var ugl in positionen)
			{
				var pos = new BelegPosition();
				pos.BelegId = beleg.ID;
				pos.PositionsArt = PositionsArt.Text;
				pos.PositionsNummerKunde = ugl.PosNrHw;
				pos.PositionsNummerLieferant = ugl.PosNrGH;
				pos.Infotext1 = ugl.Infotext1;
				pos.Infotext2 = ugl.Infotext2;
				pos.Infotext3 = ugl.Infotext3;
				beleg.Positionen.Add(pos);
			}
		}

		/// <summary>
		/// Maps two-letter UGL request codes, compared case-sensitively, to a BelegArt, a
		/// description and whether the document comes from the supplier.
		/// </summary>
		public static readonly Dictionary<string, (BelegArt ArtikelArt, string Kommentar, bool VonLieferant)> UglAnfrageArten = new Dictionary<string, (BelegArt, string, bool)>()
		{
			{"TB",(BelegArt.Abrufauftrag_TB, "Abrufauftrag des HW beim GH", false)},
			{"AN",(BelegArt.Anfrage_AN, "Anfrage des HW beim GH", false)},
			{"PA",(BelegArt.Preisangebot_PA, "Preisangebot des GH zum HW", true)},
			{"BE",(BelegArt.Bestellung_BE, "Lieferauftrag des HW beim GH", false)},
			{"A0",(BelegArt.AbrufAusAbrufauftrag_A0, "Abruf des HW beim GH zur Lieferung aus einem Abrufauftrag", false)},
			{"A1",(BelegArt.AbrufAusPreisangebot_A1, "Abruf des HW beim GH zur Lieferung aus einem Angebot", false)},
			{"A2",(BelegArt.AbrufauftragAusAngebot_A2, "Erstellen eines Abrufauftrags aus einem Angebot (HW->GH)", false)},
			{"AA",(BelegArt.AntwortAbrufauftrag_AA, "Abrufauftrag (GH->HW)", true)},
			{"OR",(BelegArt.Eingangsbestaetigung_OR, "Eingangsbestätigung (GH->HW)", true)},
			{"AB",(BelegArt.Auftragsbestätigung_AB, "Bestellbest. des (GH zum HW)", true)},
			{"LS",(BelegArt.Lieferavis_LS, "Lieferavis (GH zum HW)", true)},
			{"LF",(BelegArt.Lieferschein_LF, "Lieferschein Final (GH zum HW)(nach Auslieferung)", true)},
			{"RG",(BelegArt.Rechnung, "Rechnung", true)}
		};

		private static string BelegArtFromUgl(string uglAnfrageart, out bool vonLieferant)
		{
			// An unknown code gives Unbekannt and counts as coming from the supplier. A null code
			// makes the dictionary lookup throw.
			if (UglAnfrageArten.ContainsKey(uglAnfrageart))
			{
				var artHandler = UglAnfrageArten[uglAnfrageart];
				vonLieferant = artHandler.VonLieferant;
				return BelegArtHandler.FromBelegArt(artHandler.ArtikelArt);
			}

			vonLieferant = true;
			return BelegArtHandler.FromBelegArt(BelegArt.Unbekannt);
		}

		/// <summary>
		/// Accepts only the eight-digit yyyyMMdd form. Any other input, including null or empty,
		/// gives DateTime.MinValue, which callers test for.
		/// </summary>
		private static DateTime FromUglDateString(string uglDateString)
		{
			if (DateTime.TryParseExact(uglDateString, "yyyyMMdd", new CultureInfo("de-DE"), DateTimeStyles.None, out DateTime result))
				return result;

			return DateTime.MinValue;
		}
	}
}
