/*
 * Converts a parsed UGL message (UglDaten with its header blocks, line lists and optional invoice
 * data) into a single Beleg with a flat list of BelegPosition entries. Get is the entry point. It
 * fills supplier and invoice fields first, then the header, address, normal, surcharge and text
 * lines for each header block, and finally, when there is no invoice data, the net total. All
 * helpers change the same Beleg, so their order matters: the header step only fills BelegArt and
 * BelegNummer while they are empty, and GetPosDaten must create the Positionen list before
 * surcharge and text lines are appended.
 */
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.Types.UGL;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EinkaufsMonitorBL.Data.HT
{
    public static class FromUGL
    {
        /// <summary>
        /// Any exception during mapping, such as a null Kopfdaten list, a null line list or a null
        /// document type code, is logged and makes the method return null instead of a partial
        /// Beleg, so callers must check the result.
        /// </summary>
        public static Beleg Get(UglDaten ugl, Grosshaendler gh)
        {
            try
            {
                Beleg beleg = new Beleg();

                // Invoice data is read first so that its document type and invoice number take
                // precedence, because GetKopfDaten only fills BelegArt and BelegNummer while they
                // are still empty.
                GetUglDaten(beleg, ugl);
                GetRechnugsDaten(beleg, ugl);

                // With invoice data (RGD) every header block is merged into one Beleg and the
                // invoice's net total stays; otherwise only the first header block is read and the
                // net total is computed from the lines.
                if (ugl.Rechnungsdaten != null)
                {
                    // Each header appends its lines and adds its VorgangsNr to VorgangsNummer.
                    // Single-value fields such as currency, dates, customer numbers and the
                    // address are overwritten, so the values of the last header block that carries
                    // them remain.
                    foreach (Kopf kopf in ugl.Kopfdaten!)
                    {
                        GetKopfDaten(beleg, kopf, gh);
                        GetAdrDaten(beleg, kopf);
                        GetPosDaten(beleg, kopf.Positionsdaten);
                        GetPosZuschlagDaten(beleg, kopf.Positionzuschlagsdaten);
                        GetPosTextDaten(beleg, kopf.Positiontextdaten);
                    }
                }
                else
                {
                    // Only the first header block is used here. An empty Kopfdaten collection
                    // makes index 0 throw, which ends in the catch below and a null result.
                    GetKopfDaten(beleg, ugl.Kopfdaten![0], gh);
                    GetAdrDaten(beleg, ugl.Kopfdaten![0]);
                    GetPosDaten(beleg, ugl.Kopfdaten![0].Positionsdaten!);
                    GetPosZuschlagDaten(beleg, ugl.Kopfdaten![0].Positionzuschlagsdaten!);
                    GetPosTextDaten(beleg, ugl.Kopfdaten![0].Positiontextdaten!);

                    // The net total is the sum of normal and surcharge lines.
                    CalculateNettoGes(beleg);
                }

                return beleg;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler Umwandlung UGL -> HT");
            }

            // Reached only after a logged exception, so callers receive null despite the
            // non-nullable return type.
            return null!;
        }

        /// <summary>
        /// Copies the wholesaler address short code and catalog name from the message root, whether
        /// or not invoice data exists.
        /// </summary>
        private static void GetUglDaten(Beleg beleg, UglDaten ugl)
        {
            beleg.LieferantAdressKuerzel = ugl.GHAdrKuerzel;
            beleg.LieferantKatalogName = ugl.GHKatalogName;
        }

        /// <summary>
        /// Without invoice data nothing is set here, which leaves BelegArt and BelegNummer empty
        /// for GetKopfDaten to fill from the first header block.
        /// </summary>
        private static void GetRechnugsDaten(Beleg beleg, UglDaten ugl)
        {
            if (ugl.Rechnungsdaten == null)
                return;

            // The document type here comes from the message-level Anfrageart, not from a header
            // block.
            beleg.BelegArt = BelegArtFromUgl(ugl.Anfrageart!, out bool vonLieferant);
            beleg.BelegVonLieferant = vonLieferant;
            beleg.NettoGesamtBetrag = ugl.Rechnungsdaten.NettoWarenwert;
            beleg.BruttoGesamtBetrag = ugl.Rechnungsdaten.BruttoRechnungsBetrag;
            beleg.MwStGesamtBetrag = ugl.Rechnungsdaten.MWSTBetrag;
            // Missing or malformed dates, including unset cash discount dates, become
            // DateTime.MinValue instead of raising an error.
            beleg.FaelligkeitsDatum = FromUglDateString(ugl.Rechnungsdaten.NettoFaelligkeitsDatum!);
            beleg.BelegNummer = ugl.Rechnungsdaten.RechnungsNrGH;

            beleg.SkontoBetrag1 = ugl.Rechnungsdaten.SkontoBetrag1;
            beleg.SkontoProzent1 = ugl.Rechnungsdaten.SkontoProzent1;
            beleg.SkontoDatum1 = FromUglDateString(ugl.Rechnungsdaten.SkontoDatum1!);

            beleg.SkontoBetrag2 = ugl.Rechnungsdaten.SkontoBetrag2;
            beleg.SkontoProzent2 = ugl.Rechnungsdaten.SkontoProzent2;
            beleg.SkontoDatum2 = FromUglDateString(ugl.Rechnungsdaten.SkontoDatum2!);
        }

        /// <summary>
        /// Skips Text lines. For example, normal lines of 100.00 and 40.00, a 5.00 surcharge and
        /// one text line give 145.00. An empty Positionen list gives 0.
        /// </summary>
        private static void CalculateNettoGes(Beleg beleg)
        {
            decimal decNetto = 0.0m;

            foreach (var item in beleg.Positionen!)
            {
                if (item.PositionsArt == PositionsArt.Normal || item.PositionsArt == PositionsArt.Zuschlag)
                {
                    decNetto += item.NettoBetragGesamt;
                }
            }

            beleg.NettoGesamtBetrag = decNetto;
        }

        /// <summary>
        /// A header without Adressdaten leaves the customer name and address fields unchanged, so
        /// with several headers an earlier block's address survives.
        /// </summary>
        private static void GetAdrDaten(Beleg beleg, Kopf kopf)
        {
            Types.UGL.Adresse adresse = kopf.Adressdaten!;
            if (adresse == null) { return; }

            beleg.KundenName1 = adresse.Name1;
            beleg.KundenName2 = adresse.Name2;
            beleg.KundenName3 = adresse.Name3;
            beleg.KundenAdresseStrasse = adresse.Strasse;
            beleg.KundenAdressePLZ = adresse.PLZ;
            beleg.KundenAdresseOrt = adresse.Ort;
        }

        private static void GetKopfDaten(Beleg beleg, Kopf kopf, Grosshaendler gh)
        {
            // Filled only when neither the invoice data nor an earlier header has set it, so the
            // first header's AnfrageArt wins.
            if (string.IsNullOrEmpty(beleg.BelegArt))
            {
                beleg.BelegArt = BelegArtFromUgl(kopf.AnfrageArt!, out bool vonLieferant);
                beleg.BelegVonLieferant = vonLieferant;
            }

            // Joins the header operation numbers with semicolons: "100" and "200" give "100;200".
            // A header with an empty VorgangsNr still adds a separator, so "100", "" and "300"
            // give "100;;300".
            if (!string.IsNullOrEmpty(beleg.VorgangsNummer))
            {
                beleg.VorgangsNummer += ";";
            }

            beleg.VorgangsNummer += kopf.VorgangsNr;

            // Falls back to the first non-empty operation number when no invoice number was set.
            if (string.IsNullOrEmpty(beleg.BelegNummer) && string.IsNullOrEmpty(kopf.VorgangsNr) == false)
            {
                beleg.BelegNummer = kopf.VorgangsNr;
            }

            beleg.Waehrung = kopf.Waehrung;
            beleg.BelegDatum = FromUglDateString(kopf.VorgangsDatum);

            // Dates that failed to parse (MinValue) or lie before the year 2000 are replaced by
            // today's date.
            if ((beleg.BelegDatum == DateTime.MinValue) || (beleg.BelegDatum < new DateTime(2000, 1, 1)))
            {
                beleg.BelegDatum = DateTime.Now.Date;
            }

            beleg.LieferDatum = FromUglDateString(kopf.LieferDatum);

            // An unusable delivery date falls back to the document date, which the check above has
            // already made usable.
            if ((beleg.LieferDatum == DateTime.MinValue) || (beleg.LieferDatum < new DateTime(2000, 1, 1)))
            {
                beleg.LieferDatum = beleg.BelegDatum;
            }

            beleg.Sachbearbeiter = kopf.Sachbearbeiter;
            beleg.Besteller = kopf.Besteller;
            beleg.Kommision = kopf.Kommision;
            // Only the exact value "J" counts as complete. Any other value, including "j" or null,
            // maps to false.
            beleg.Komplett = kopf.Komplett == "J";
            beleg.KundenauftragsNummer = kopf.KundenauftragsNr;
            beleg.KundenauftragsText = kopf.Kundenauftragstext;
            beleg.LieferantenNummer = kopf.LieferantenNr;
            beleg.KundenNummer = kopf.KundenNr;
        }

        /// <summary>
        /// Creates the Positionen list on the first call and appends one Normal line for each UGL
        /// position. The surcharge and text helpers rely on this list already existing.
        /// </summary>
        private static void GetPosDaten(Beleg beleg, List<Position> positionen)
        {
            if (beleg.Positionen == null)
            {
                beleg.Positionen = new List<BelegPosition>();
            }

            foreach (var pos in positionen)
            {
                // The net price per price unit is the unit price times the price unit quantity:
                // 0.35 per piece with a price unit of 100 gives 35.00. The supplier article number
                // also fills the customer article number, and ArtikelBezeichnung1 fills both the
                // name and the first description.
                BelegPosition belegPos = new BelegPosition
                {
                    BelegId = beleg.ID,
                    PositionsArt = PositionsArt.Normal,
                    PositionsNummerKunde = pos.PosNrHw,
                    PositionsNummerLieferant = pos.PosNrGH,

                    ArtikelNummerLieferant = pos.ArtikelNr,
                    ArtikelNummerKunde = pos.ArtikelNr,
                    ArtikelName = pos.ArtikelBezeichnung1,
                    ArtikelBeschreibung1 = pos.ArtikelBezeichnung1,
                    ArtikelBeschreibung2 = pos.ArtikelBezeichnung2,
                    LeistungsVerzeichnisNummer = pos.LeistungsVerzeichnisNr,
                    PositionsKennzeichen = pos.PositionsKennzeichen,
                    PositionsTyp = pos.PositionsTyp,
                    TechnischeKlaerung = pos.TechnischeKlaerung,
                    LagerKennzeichen = pos.LagerKennzeichen,
                    Abschlagskennzeichen = pos.Abschlagskennzeichen,
                    Mengeneinheit = pos.Mengeneinheit,
                    Menge = pos.AuftragsMenge,
                    PreiseinheitMenge = pos.PreiseinheitMenge,
                    NettoBetragGesamt = pos.NettoPosWertGes,
                    MwStProzent = pos.MwSTProzent,
                    NettoBetragEinzelpreisJePE = pos.NettoPosWertEP * pos.PreiseinheitMenge,
                    Rabatt1 = pos.Rabatt1,
                    Rabatt2 = pos.Rabatt2,
                };

                beleg.Positionen.Add(belegPos);
            }
        }

        /// <summary>
        /// Appends surcharge lines with type, label, daily price and net value. CalculateNettoGes
        /// counts these lines toward the net total.
        /// </summary>
        private static void GetPosZuschlagDaten(Beleg beleg, List<PositionZuschlag> positionen)
        {
            foreach (var pos in positionen)
            {
                BelegPosition belegPos = new BelegPosition
                {
                    BelegId = beleg.ID,
                    PositionsArt = PositionsArt.Zuschlag,
                    PositionsNummerKunde = pos.PosNrHw,
                    PositionsNummerLieferant = pos.PosNrGH,

                    Zuschlagstyp = pos.Zuschlagstyp,
                    Zuschlagbezeichnung = pos.Zuschlagsbezeichnung,
                    ZuschlagTagespreis = pos.Tagespreis,
                    NettoBetragGesamt = pos.NettoPositionswert,
                };

                // Needs Positionen to exist, so this helper must run after GetPosDaten.
                beleg.Positionen!.Add(belegPos);
            }
        }

        /// <summary>
        /// Appends text-only lines holding up to three info texts. No amount is set for them, and
        /// the net total calculation skips them.
        /// </summary>
        private static void GetPosTextDaten(Beleg beleg, List<PositionText> positionen)
        {
            foreach (var pos in positionen)
            {
                BelegPosition belegPos = new BelegPosition
                {
                    BelegId = beleg.ID,
                    PositionsArt = PositionsArt.Text,
                    PositionsNummerKunde = pos.PosNrHw,
                    PositionsNummerLieferant = pos.PosNrGH,

                    Infotext1 = pos.Infotext1,
                    Infotext2 = pos.Infotext2,
                    Infotext3 = pos.Infotext3,
                };

                beleg.Positionen!.Add(belegPos);
            }
        }

        /// <summary>
        /// Looks up the UGL code in UglAnfrageArten and turns the matched BelegArt into its string
        /// form through BelegArtHandler. The lookup is case-sensitive, so "rg" counts as unknown.
        /// </summary>
        private static string BelegArtFromUgl(string uglAnfrageart, out bool vonLieferant)
        {
            if (UglAnfrageArten.ContainsKey(uglAnfrageart))
            {
                var typAnw = UglAnfrageArten[uglAnfrageart];
                vonLieferant = typAnw.vonLieferant;

                return BelegArtHandler.FromBelegArt(typAnw.belegArt);
            }

            // Unknown codes map to Unbekannt and are treated as coming from the supplier.
            vonLieferant = true;
            return BelegArtHandler.FromBelegArt(BelegArt.Unbekannt);
        }

        /// <summary>
        /// Parses strictly as four-digit year, two-digit month and two-digit day with no
        /// separators. Null, a shorter string or a value with separators returns DateTime.MinValue,
        /// which callers treat as not set.
        /// </summary>
        private static DateTime FromUglDateString(string uglDateString)
        {
            if (DateTime.TryParseExact(uglDateString,
                                       "yyyyMMdd",
                                        new CultureInfo("de-DE"),
                                        DateTimeStyles.None,
                                        out DateTime datum) == true)
            {
                return datum;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// https://www.zgdv.de/zgdv/arbeitskreise/ak-auftragsabwicklung/unterlagen/downloads_standards_trigon_unicats_nach_bbe/ugl_allg_2_2_0_10.pdf
        /// Seite 61
        /// </summary>
        public static readonly Dictionary<string, (BelegArt belegArt, string Beschreibung, bool vonLieferant)> UglAnfrageArten = new Dictionary<string, (BelegArt, string, bool)>()
        {
            { "TB", (BelegArt.Abrufauftrag_TB, "Abrufauftrag des HW beim GH", false) },
            { "AN", (BelegArt.Anfrage_AN, "Anfrage des HW beim GH", false) },
            { "PA", (BelegArt.Preisangebot_PA, "Preisangebot des GH zum HW", true) },
            { "BE", (BelegArt.Bestellung_BE, "Lieferauftrag des HW beim GH", false) },
            { "A0", (BelegArt.AbrufAusAbrufauftrag_A0, "Abruf des HW beim GH zur Lieferung aus einem Abrufauftrag", false) },
            { "A1", (BelegArt.AbrufAusPreisangebot_A1, "Abruf des HW beim GH zur Lieferung aus einem Angebot", false) },
            { "A2", (BelegArt.AbrufauftragAusAngebot_A2, "Erstellen eines Abrufauftrags aus einem Angebot (HW->GH)", false) },
            { "AA", (BelegArt.AntwortAbrufauftrag_AA, "Abrufauftrag (GH->HW)", true) },
            { "OR", (BelegArt.Eingangsbestaetigung_OR, "Eingangsbestätigung (GH->HW)", true) },
            { "AB", (BelegArt.Auftragsbestätigung_AB, "Bestellbest. des (GH zum HW)", true) },
            { "LS", (BelegArt.Lieferavis_LS, "Lieferavis (GH zum HW)", true) },
            { "LF", (BelegArt.Lieferschein_LF, "Lieferschein Final (GH zum HW)(nach Auslieferung)", true) },
            { "RG", (BelegArt.Rechnung, "Rechnung", true) }
        };
    }
}
