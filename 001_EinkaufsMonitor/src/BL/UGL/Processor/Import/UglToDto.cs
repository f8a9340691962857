/*
 * Turns single lines of a UGL text file into typed record objects, with one method per record kind
 * (ADR, END, KOP, POT, POA, POZ, RGD). Each method walks that record's field table in UglFormat
 * from entry 1 upward and cuts each field out of the raw line with Tools, as text or as a decimal.
 * The major version of the format decides how many trailing fields the ADR and RGD parsers read.
 * Every parser logs the failing line with Serilog and rethrows, so the caller still sees the
 * exception.
 */
using EinkaufsMonitor.BL.Data.Types.UGL;

using EinkaufsMonitor.BL.UGL.Processor.Definition;

using Serilog;

namespace EinkaufsMonitor.BL.UGL.Processor.Import;

public static class UglToDto
{
    /// <summary>
    /// Reads entries 1–7 of ADR_Definiton for every version, and entries 8–11 only when the major
    /// version is 5 or higher. For example, version 4.x yields Name1 to Ort with GPS, Format and
    /// the two delivery fields left at their defaults.
    /// </summary>
    public static Adresse AdresseToDTO(string adressezeile, Version uglVersion)
    {
        try
        {
            var dto = new Adresse();
            // Starts at 1, so entry 0 of the field table is never read here; each post-increment
            // moves on to the next field definition in table order.
            var i = 1;
            dto.Name1 = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Name2 = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Name3 = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Strasse = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Land = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.PLZ = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Ort = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);

            // Returns early for versions below 5, so field definitions 8 onward are not read at
            // all. This avoids cutting fields that a shorter, older line would not contain.
            if (uglVersion.Major < 5)
                return dto;

            dto.GPS = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Format = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            dto.Lieferkontakt = GetString(adressezeile, UglFormat.ADR_Definiton[i++]);
            // The last field uses i without incrementing because no later field follows.
            dto.Lieferhinweis = GetString(adressezeile, UglFormat.ADR_Definiton[i]);

            return dto;
        }
        catch (Exception ex)
        {
            // The raw line goes into the log next to the exception, so the offending input can be
            // found. The bare throw that follows keeps the original stack trace for the caller.
            Log.Error(ex, $"Fehler beim Parsen der ADR-Zeile{Environment.NewLine}{adressezeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads the four additional-text fields, entries 1–4 of END_Definition, with no version
    /// branch.
    /// </summary>
    public static Ende EndeToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var dto = new Ende();
            var i = 1;
            dto.Zusatztext1 = GetString(zeile, UglFormat.END_Definition[i++]);
            dto.Zusatztext2 = GetString(zeile, UglFormat.END_Definition[i++]);
            dto.Zusatztext3 = GetString(zeile, UglFormat.END_Definition[i++]);
            dto.Zusatztext4 = GetString(zeile, UglFormat.END_Definition[i]);
            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der END-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads entries 1–11 of KOP_Definiton. Besteller, Komplett and Kommision come from entries
    /// 12–14 and are read only when the version check below passes.
    /// </summary>
    public static Kopf KopfToDTO(string kopfzeile, Version uglVersion)
    {
        try
        {
            var dto = new Kopf();
            var i = 1;
            dto.KundenNr = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.LieferantenNr = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.AnfrageArt = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.KundenauftragsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.Kundenauftragstext = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.VorgangsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.LieferDatum = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.Waehrung = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.VersionsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.Sachbearbeiter = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.VorgangsDatum = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);

            if (dto.Version.Major < 5)
                return dto;

            dto.Besteller = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.Komplett = GetString(kopfzeile, UglFormat.KOP_Definiton[i++]);
            dto.Kommision = GetString(kopfzeile, UglFormat.KOP_Definiton[i]);
            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der KOP-Zeile{Environment.NewLine}{kopfzeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads the two position numbers as decimals, and the info texts and markers as strings, from
    /// entries 1–7 of POT_Definition.
    /// </summary>
    public static PositionText PositionTextToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var dto = new PositionText();
            var i = 1;
            // PosNrHw and PosNrGH use GetNumber, so they come back as decimals and not as raw
            // text.
            dto.PosNrHw = GetNumber(zeile, UglFormat.POT_Definition[i++]);
            dto.PosNrGH = GetNumber(zeile, UglFormat.POT_Definition[i++]);
            dto.Infotext1 = GetString(zeile, UglFormat.POT_Definition[i++]);
            dto.Infotext2 = GetString(zeile, UglFormat.POT_Definition[i++]);
            dto.Infotext3 = GetString(zeile, UglFormat.POT_Definition[i++]);
            dto.LeistungsverzeichnisNummer = GetString(zeile, UglFormat.POT_Definition[i++]);
            dto.KennzeichnungTextanfang = GetString(zeile, UglFormat.POT_Definition[i]);
            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der POT-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Fills a position from entries 1–20 of POA_Definition in fixed order. Quantities, prices, net
    /// value, discounts and VAT percent go through GetNumber, and the other fields stay strings.
    /// Inserting a field here shifts every later index by one.
    /// </summary>
    public static Position PositionToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var dto = new Position();
            var i = 1;
            dto.PosNrHw = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.PosNrGH = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.ArtikelNr = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.AuftragsMenge = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.ArtikelBezeichnung1 = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.ArtikelBezeichnung2 = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.EinzelpreisBruttoJePE = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.Preiseinheit = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.NettoPosWertGes = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.Rabatt1 = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.Rabatt2 = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.LeistungsVerzeichnisNr = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.PositionsKennzeichen = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.PositionsTyp = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.TechnischeKlaerung = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.Mengeneinheit = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.PreisKennzeichen = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.LagerKennzeichen = GetString(zeile, UglFormat.POA_Definition[i++]);
            dto.MwSTProzent = GetNumber(zeile, UglFormat.POA_Definition[i++]);
            dto.Abschlagskennzeichen = GetString(zeile, UglFormat.POA_Definition[i]);

            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der POA-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads a surcharge line from entries 1–6 of POZ_Definition. The position numbers, day price
    /// and net value are numeric.
    /// </summary>
    public static PositionZuschlag PositionZuschlagToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var dto = new PositionZuschlag();
            var i = 1;
            dto.PosNrHw = GetNumber(zeile, UglFormat.POZ_Definition[i++]);
            dto.PosNrGH = GetNumber(zeile, UglFormat.POZ_Definition[i++]);
            dto.Zuschlagstyp = GetString(zeile, UglFormat.POZ_Definition[i++]);
            dto.Zuschlagsbezeichnung = GetString(zeile, UglFormat.POZ_Definition[i++]);
            dto.Tagespreis = GetNumber(zeile, UglFormat.POZ_Definition[i++]);
            dto.NettoPositionswert = GetNumber(zeile, UglFormat.POZ_Definition[i]);
            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der POZ-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads an invoice line from entries 1–16 of RGD_Definition. Entry 7 (VAT percent) is read
    /// only below version 5, and all later fields keep the same table indices in both versions.
    /// </summary>
    public static Rechnung RechnungToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var dto = new Rechnung();
            var i = 1;
            dto.RechnungsNrGH = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.Belegart = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.Belegdatum = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.WaehrungKennzeichen = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.BruttoRechnungsBetrag = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.MWSTBetrag = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            // In version 5 and above, i is still advanced past entry 7 even though the value is
            // not read. NettoWarenwert therefore always comes from entry 8. Without the skip,
            // every field from NettoWarenwert on would be read one definition too early.
            if (uglVersion.Major < 5)
                dto.MWSTProzent = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            else
                i++;
            dto.NettoWarenwert = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoBetrag1 = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoProzent1 = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoDatum1 = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoBetrag2 = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoProzent2 = GetNumber(zeile, UglFormat.RGD_Definition[i++]);
            dto.SkontoDatum2 = GetString(zeile, UglFormat.RGD_Definition[i++]);
            dto.NettoFaelligkeitsDatum = GetString(zeile, UglFormat.RGD_Definition[i++]);
            // SkontofaehigerBetrag is entry 16, the last one this method reads.
            dto.SkontofaehigerBetrag = GetNumber(zeile, UglFormat.RGD_Definition[i]);
            return dto;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Fehler beim Parsen der RGD-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Delegates to Tools.ReadUglDatenText, which takes the field's position and length from the
    /// UglFeld definition.
    /// </summary>
    private static string GetString(string zeile, UglFeld uglFeld)
    {
        return Tools.ReadUglDatenText(zeile, uglFeld);
    }

    /// <summary>
    /// Delegates to Tools.ReadUglDatenNummer. Its failures propagate to the calling parser's catch
    /// block, which logs the line and rethrows.
    /// </summary>
    private static decimal GetNumber(string zeile, UglFeld uglFeld)
    {
        return Tools.ReadUglDatenNummer(zeile, uglFeld);
    }

}
