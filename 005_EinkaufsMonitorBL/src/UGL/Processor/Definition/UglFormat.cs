/*
 * Defines fixed-width record layouts, one list per record kind. Each entry gives a field's
 * starting position, its width, whether it is text or a number, a fourth numeric argument, a name
 * and a description. Positions start at 1, and in every list each field starts exactly where the
 * previous one ends, so the fields tile the record with no gaps or overlaps. Every list begins
 * with a 3-character Satzart field at position 1, and all lists are static and shared by every
 * user of the class.
 */
using System.Collections.Generic;

namespace EinkaufsMonitorBL.UGL.Processor.Definition
{
    /// <summary>
    /// Each list is built once, when the class is initialized. The readonly modifier only stops a
    /// field from being pointed at another list; the List&lt;T&gt; itself can still be added to,
    /// cleared or reordered, and every user would see that change, so callers should treat the
    /// lists as read-only. Start positions are written out by hand, so resizing or inserting one
    /// entry means shifting the start of every entry after it in the same list.
    /// </summary>
    public static class UglFormat
    { 
        /// <summary>
        /// Header layout of 15 fields, the last ending at position 220 (211 + 10 - 1). Worked
        /// example: Kundennr starts at 4 with width 10, so it covers positions 4 to 13, and
        /// Lieferantennr follows at 14. Every field here is Text with a fourth argument of 0. That
        /// includes both JJJJMMTT dates, so they stay as strings and are not Nummer fields.
        /// </summary>
        public static readonly List<UglFeld> KOP_Definiton = new List<UglFeld>()
        {
            new UglFeld(1, 3, UglFeldTyp.Text, 0, "Satzart", "KOP konstant"),
            new UglFeld(4, 10, UglFeldTyp.Text, 0, "Kundennr", "Kundennr. des Handwerkers (HW) beim Großhändler (GH)"),
            new UglFeld(14, 10, UglFeldTyp.Text, 0, "Lieferantennr", "Lieferantennummer des Großhändlers beim Handwerker"),
            new UglFeld(24, 2, UglFeldTyp.Text, 0, "Anfrageart", "Anfrageart"),
            new UglFeld(26, 15, UglFeldTyp.Text, 0, "KundenauftragsNr", "KundenauftragsNr des HW"),
            new UglFeld(41, 50, UglFeldTyp.Text, 0, "Kundenauftragstext", "Kundenauftragstext des HW"),
            new UglFeld(91, 15, UglFeldTyp.Text, 0, "VorgangsnummerGH", "Vorgangsnummer des GH (Bei Anfrageart A0, A1, A2 ist die Angabe der Vorgangsnummer des GH zwingend erforderlich)"),
            new UglFeld(106, 8, UglFeldTyp.Text, 0, "Lieferdatum", "Gewünschtes Lieferdatum des HW in der Form JJJJMMTT "),
            new UglFeld(114, 3, UglFeldTyp.Text, 0, "Währungskennzeichen ", "Währungskennzeichen (EUR=Euro)"),
            new UglFeld(117, 5, UglFeldTyp.Text, 0, "Versions-Kennzeichen", "Versions-Kennzeichen (aktuell 05.00)"),
            new UglFeld(122, 40, UglFeldTyp.Text, 0, "Sachbearbeiters", "Name des verantwortlichen Sachbearbeiters des Sendenden"),
            new UglFeld(162, 8, UglFeldTyp.Text, 0, "Vorgangs-/Dokumentendatum", "Vorgangs-/Dokumentendatum in der Form JJJJMMTT"),
            new UglFeld(170, 40, UglFeldTyp.Text, 0, "Besteller/Abholer", "Besteller bzw. Abholer des HW"),
            new UglFeld(210, 1, UglFeldTyp.Text, 0, "Lieferung Komplett", "Lieferung Komplett (Werte: J oder leer)"),
            new UglFeld(211, 10, UglFeldTyp.Text, 0, "Kundenstamm Kommission", "Kundenstamm Kommission"),
        };

        /// <summary>
        /// Address layout of 13 Text fields ending at position 344 (295 + 50 - 1), all with empty
        /// descriptions. "Name 1" to "Name 3" at 30 characters and the later "Name" at 50 are
        /// distinct entries. A lookup by name must therefore use the exact string, including the
        /// space and digit.
        /// </summary>
        public static readonly List<UglFeld> ADR_Definiton = new List<UglFeld>()
        {
            new UglFeld(  1,   3 ,      UglFeldTyp.Text, 0, "Satzart",               "ADR konstant"),
            new UglFeld(  4,  30 ,      UglFeldTyp.Text, 0, "Name 1",                ""),
            new UglFeld( 34,  30 ,      UglFeldTyp.Text, 0, "Name 2",                ""),
            new UglFeld( 64,  30 ,      UglFeldTyp.Text, 0, "Name 3",                ""),
            new UglFeld( 94,  30 ,      UglFeldTyp.Text, 0, "Straße",                ""),
            new UglFeld(124,   3 ,      UglFeldTyp.Text, 0, "Land",                  ""),
            new UglFeld(127,   6 ,      UglFeldTyp.Text, 0, "Postleitzahl",          ""),
            new UglFeld(133,  30 ,      UglFeldTyp.Text, 0, "Ort",                   ""),
            new UglFeld(163,  40 ,      UglFeldTyp.Text, 0, "GPS",                   ""),
            new UglFeld(203,  12 ,      UglFeldTyp.Text, 0, "Format",                ""),
            new UglFeld(215,  30 ,      UglFeldTyp.Text, 0, "Telefonnummer",         ""),
            new UglFeld(245,  50 ,      UglFeldTyp.Text, 0, "Name",                  ""),
            new UglFeld(295,  50 ,      UglFeldTyp.Text, 0, "Hinweis",               ""),
        };

        /// <summary>
        /// Position layout of 21 fields ending at position 194. Menge is the only field with a
        /// fourth argument of 3. The prices, values, both Rabatt fields and MwST% use 2. The two
        /// position numbers are Nummer with 0. The run of 1-character flags from 181 to 183 and
        /// from 187 to 188 depends on exact offsets, so a width change before them moves all of
        /// them.
        /// </summary>
        public static readonly List<UglFeld> POA_Definition = new List<UglFeld>()
        {
            new UglFeld(  1,   3 ,      UglFeldTyp.Text, 0, "Satzart",                          "POA konstant"),
            new UglFeld(  4,  10 ,      UglFeldTyp.Nummer, 0, "PositionsnummerHW",              "Positionsnummer des HW"),
            new UglFeld( 14,  10 ,      UglFeldTyp.Nummer, 0, "PositionsnummerGH",              "Positionsnummer des GH" ),
            new UglFeld( 24,  15 ,      UglFeldTyp.Text, 0  , "Artikelnummer",                  "Artikelnummer"),
            new UglFeld( 39,  11 ,      UglFeldTyp.Nummer   , 3, "Menge",                       "Auftrags- / Nachfragemenge"),
            new UglFeld( 50,  40 ,      UglFeldTyp.Text, 0, "Artikelbezeichnung1",              "Artikelbezeichnung 1"),
            new UglFeld( 90,  40 ,      UglFeldTyp.Text, 0, "Artikelbezeichnung2",              "Artikelbezeichnung 2"),
            new UglFeld(130,  11 ,      UglFeldTyp.Nummer   , 2, "Einzelpreis Brutto",          "Einzelpreis Brutto je Preiseinheit"),
            new UglFeld(141,   1 ,      UglFeldTyp.Text, 0, "Preiseinheit",                     "Preiseinheit gemäß Datanorm 4.0" ),
            new UglFeld(142,  11 ,      UglFeldTyp.Nummer   , 2, "Netto-Positionswert",         "Netto-Positionswert (Nettopreis je Preiseinheit * Auftrags-Menge/Menge je Preiseinheit)"),
            new UglFeld(153,   5 ,      UglFeldTyp.Nummer   , 2, "Rabatt 1",                    "Rabatt 1"),
            new UglFeld(158,   5 ,      UglFeldTyp.Nummer   , 2, "Rabatt 2",                    "Rabatt 2"),
            new UglFeld(163,  18 ,      UglFeldTyp.Text, 0, "Leistungsverzeichnis-Nummer",      "Leistungsverzeichnis-Nummer"),
            new UglFeld(181,   1 ,      UglFeldTyp.Text, 0, "Kennzeichen Alternativ-BelegPosition",     "Kennzeichen Alternativ-BelegPosition"),
            new UglFeld(182,   1 ,      UglFeldTyp.Text, 0, "Positionstyp",                     "Positionstyp"),
            new UglFeld(183,   1 ,      UglFeldTyp.Text, 0, "Vorbehaltlich der technischen Klärung",     "Vorbehaltlich der technischen Klärung"),
            new UglFeld(184,   3 ,      UglFeldTyp.Text, 0, "Mengeneinheit",                    "Mengeneinheit"),
            new UglFeld(187,   1 ,      UglFeldTyp.Text, 0, "Preis-Kz",                         "Preis-Kz"),
            new UglFeld(188,   1 ,      UglFeldTyp.Text, 0, "Lagerkennzeichen",                 "Lagerkennzeichen"),
            new UglFeld(189,   5 ,      UglFeldTyp.Nummer, 2, "MwST%",                           "MwST%"),
            new UglFeld(194,   1 ,      UglFeldTyp.Text, 0, "Abschlagskennzeichen",             "Abschlagskennzeichen (nur für RGD)"),
        };

        /// <summary>
        /// Surcharge layout of 7 fields ending at position 127 (117 + 11 - 1). It shares its first
        /// 24 positions with POA and POT: Satzart, then both 10-digit position numbers at 4 and 14.
        /// Zuschlagsbezeichnung is the widest field at 80 characters. Tagespreis and
        /// Netto-Positionswert are 11-wide Nummer fields with a fourth argument of 2.
        /// </summary>
        public static readonly List<UglFeld> POZ_Definition = new List<UglFeld>()
        {
            new UglFeld(  1,     3,     UglFeldTyp.Text, 0, "Satzart",	                        "POZ konstant"),
            new UglFeld(  4,    10,     UglFeldTyp.Nummer, 0, "PositionsnummerHW",	            "Positionsnummer des HW"),
            new UglFeld( 14,    10,     UglFeldTyp.Nummer, 0, "PositionsnummerGH",	            "Positionsnummer des GH"),
            new UglFeld( 24,     2,     UglFeldTyp.Text, 0, "Zuschlagstyp",	                    "Zuschlagstyp"),
            new UglFeld( 26,    80,     UglFeldTyp.Text, 0, "Zuschlagsbezeichnung",	            "Zuschlagsbezeichnung"),
            new UglFeld(106,    11,     UglFeldTyp.Nummer, 2, "Tagespreis",	                    "Tagespreis (DEL-Notierung) wenn vorhanden sonst 00000000000"),
            new UglFeld(117,    11,     UglFeldTyp.Nummer, 2, "Netto-Positionswert",	            "Netto-Positionswert (NettoPositionswert)"),
        };

        /// <summary>
        /// Text layout of 8 fields ending at position 162. The three Infotext fields are 40
        /// characters each, starting at 24, 64 and 104. The last field is a single character at
        /// 162, and its name is the whole sentence shown, spaces included.
        /// </summary>
        public static readonly List<UglFeld> POT_Definition = new List<UglFeld>()
        {
            new UglFeld (  1,     3,     UglFeldTyp.Text, 0, "Satzart",	                        "POT konstant"),
            new UglFeld (  4,    10,     UglFeldTyp.Nummer, 0, "PositionsnummerHW",	            "Positionsnummer des HW"),
            new UglFeld ( 14,    10,     UglFeldTyp.Nummer, 0, "PositionsnummerGH",	            "Positionsnummer des GH"),
            new UglFeld ( 24,    40,     UglFeldTyp.Text, 0, "Infotext 1",	                    "Infotext 1"),
            new UglFeld ( 64,    40,     UglFeldTyp.Text, 0, "Infotext 2",	                    "Infotext 2"),
            new UglFeld (104,    40,     UglFeldTyp.Text, 0, "Infotext 3",	                    "Infotext 3"),
            new UglFeld (144,    18,     UglFeldTyp.Text, 0, "Leistungsverzeichnis-Nummer",     "Leistungsverzeichnis-Nummer"),
            new UglFeld (162,     1,     UglFeldTyp.Text, 0, "T = Zur Kennzeichnung des Textanfang", "T = Zur Kennzeichnung des Textanfang"),
        };

        /// <summary>
        /// Invoice layout of 17 fields ending at position 131 (121 + 11 - 1). Amounts are 11 wide
        /// and percentages 5 wide, each with a fourth argument of 2. Dates are 8-character Text
        /// fields. The two Skonto groups repeat amount, percent and date, and each group is 24
        /// characters (11 + 5 + 8). That is why group 1 starts at 65 and group 2 at 89.
        /// </summary>
        public static readonly List<UglFeld> RGD_Definition = new List<UglFeld>()
        {
            new UglFeld ( 1,    3,      UglFeldTyp.Text, 0, "Satzart",	                    "RGD konstant"),
            new UglFeld ( 4,    10,     UglFeldTyp.Text, 0, "RechnungsnummerGH",	            "Rechnungsnummer des Großhändlers (GH)"),
            new UglFeld ( 14,   2,      UglFeldTyp.Text, 0, "Belegart",	                    "Belegart: RG Rechnung GS Gutschrift"),
            new UglFeld ( 16,   8,      UglFeldTyp.Text, 0, "Belegdatum",	                    "Belegdatum in der Form JJJJMMTT"),
            new UglFeld ( 24,   3,      UglFeldTyp.Text, 0, "Währungs-Kennzeichen",	        "Währungs-Kennzeichen"),
            new UglFeld ( 27,   11,     UglFeldTyp.Nummer, 2, "Brutto-Rechnungsbetrag",	        "Brutto-Rechnungsbetrag"),
            new UglFeld ( 38,   11,     UglFeldTyp.Nummer, 2, "Mehrwertsteuer-Betrag",	        "Mehrwertsteuer-Betrag"),
            new UglFeld ( 49,   5,      UglFeldTyp.Nummer, 2, "Mehrwertsteuer-Prozent",	        "Mehrwertsteuer-Prozent (bis UGL 4.0)"),
            new UglFeld ( 54,   11,     UglFeldTyp.Nummer, 2, "Netto-Warenwert",	            "Netto-Warenwert"),
            new UglFeld ( 65,   11,     UglFeldTyp.Nummer, 2, "Skonto-Betrag 1",	            "Skonto-Betrag 1"),
            new UglFeld ( 76,   5,      UglFeldTyp.Nummer, 2, "Skonto in % 1",	                "Skonto in % 1"),
            new UglFeld ( 81,   8,      UglFeldTyp.Text, 0, "Skonto-Datum 1",	                "Skonto-Datum 1 in der Form JJJJMMTT"),
            new UglFeld ( 89,   11,     UglFeldTyp.Nummer, 2, "Skonto-Betrag 2",	            "Skonto-Betrag 2"),
            new UglFeld ( 100,  5,      UglFeldTyp.Nummer, 2, "Skonto in % 2",	                "Skonto in % 2"),
            new UglFeld ( 105,  8,      UglFeldTyp.Text, 0, "Skonto-Datum 2",	                "Skonto-Datum 2 in der Form JJJJMMTT"),
            new UglFeld ( 113,  8,      UglFeldTyp.Text, 0, "Netto-Fälligkeitsdatum",	        "Netto-Fälligkeitsdatum"),
            new UglFeld (121,   11,     UglFeldTyp.Nummer, 2, "Skontofähiger Betrag",	        "Skontofähiger Betrag"),
        };

        /// <summary>
        /// Closing layout of 5 Text fields ending at position 163. After the 3-character Satzart
        /// come four 40-character Zusatztext fields at 4, 44, 84 and 124, each starting 40 after
        /// the one before.
        /// </summary>
        public static readonly List<UglFeld> END_Definition = new List<UglFeld>()
        {
            new UglFeld ( 1,    3,          UglFeldTyp.Text, 0, "Satzart",	                    "END konstant"),
            new UglFeld ( 4,    40,         UglFeldTyp.Text, 0, "Zusatztext 1",	                "Zusatztext 1"),
            new UglFeld ( 44,   40,         UglFeldTyp.Text, 0, "Zusatztext 2",	                "Zusatztext 2"),
            new UglFeld ( 84,   40,         UglFeldTyp.Text, 0, "Zusatztext 3",	                "Zusatztext 3"),
            new UglFeld ( 124,  40,         UglFeldTyp.Text, 0, "Zusatztext 4",	                "Zusatztext 4"),
        };
    }
}
