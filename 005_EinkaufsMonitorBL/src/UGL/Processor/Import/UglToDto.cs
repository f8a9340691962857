/*
 * Turns one fixed-layout UGL record line (ADR, END, KOP, POT, POA, POZ, RGD) into its matching
 * DTO. Each converter walks that record's field-definition table in `UglFormat` from slot 1 upward
 * and reads each field through `GetString` or `GetNumber`, which hand the line and the field to
 * `Tools`. Fields are taken in strict table order through a shared running index, so the
 * assignment order must match the table. Some converters read fewer or different fields below UGL
 * major version 5. Any failure is logged with the raw line and then rethrown to the caller.
 */
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.UGL.Processor.Definition;
using Serilog;

namespace EinkaufsMonitorBL.UGL.Processor.Import;

public static class UglToDto
{
    /// <summary>
    /// Reads the seven base address fields from slots 1 to 7, and the four delivery fields in slots
    /// 8 to 11 only for version 5 and later.
    /// </summary>
    public static Adresse AdresseToDTO(string adressezeile, Version uglVersion)
    {
        try
        {
            var result = new Adresse();
            // Starts at slot 1, so slot 0 of the definition table is never read here. Each
            // `index++` moves to the next slot, so adding or reordering a line shifts every field
            // after it.
            var index = 1;
            result.Name1 = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Name2 = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Name3 = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Strasse = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Land = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.PLZ = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Ort = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            // Below major version 5 the object comes back with GPS, Format, Lieferkontakt and
            // Lieferhinweis left at their defaults, so those values are not read from the line.
            if (uglVersion.Major < 5)
                return result;
            result.GPS = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Format = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            result.Lieferkontakt = GetString(adressezeile, UglFormat.ADR_Definiton[index++]);
            // The last field uses `index` without incrementing it because nothing is read after
            // it.
            result.Lieferhinweis = GetString(adressezeile, UglFormat.ADR_Definiton[index]);
            return result;
        }
        catch (Exception e)
        {
            // The log entry holds the whole raw line so a bad record can be found later. `throw;`
            // then rethrows the same exception with its stack trace intact.
            Log.Error(e, $"Fehler beim Parsen der ADR-Zeile{Environment.NewLine}{adressezeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads four free-text fields from slots 1 to 4. The version argument is not used, so every
    /// UGL version is parsed the same way.
    /// </summary>
    public static Ende EndeToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var result = new Ende();
            var index = 1;
            result.Zusatztext1 = GetString(zeile, UglFormat.END_Definition[index++]);
            result.Zusatztext2 = GetString(zeile, UglFormat.END_Definition[index++]);
            result.Zusatztext3 = GetString(zeile, UglFormat.END_Definition[index++]);
            result.Zusatztext4 = GetString(zeile, UglFormat.END_Definition[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der END-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Parses the header record. The customer number is normalised first, then the header fields
    /// are read in table order, with Besteller, Komplett and Kommision read only on the version-5
    /// path.
    /// </summary>
    public static Kopf KopfToDTO(string kopfzeile, Version uglVersion)
    {
        try
        {
            var result = new Kopf();
            var index = 1;
            result.KundenNr = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            // Turns a numeric customer number into its canonical integer form, for example
            // "0012345" becomes "12345". An empty value, a non-numeric value or one too large for
            // a long makes `Convert.ToInt64` throw. The empty catch swallows that, so the text
            // stays exactly as read.
            try
            {
                var numberHelper = Convert.ToInt64(result.KundenNr);
                result.KundenNr = numberHelper.ToString();
            }
            catch (Exception)
            {
            }

            result.LieferantenNr = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.AnfrageArt = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.KundenauftragsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.Kundenauftragstext = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.VorgangsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.LieferDatum = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.Waehrung = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.VersionsNr = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.Sachbearbeiter = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.VorgangsDatum = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            // This check reads the `Version` of the newly created `Kopf`, not the `uglVersion`
            // argument. The early return leaves the three fields below unset.
            if (result.Version.Major < 5)
                return result;
            result.Besteller = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.Komplett = GetString(kopfzeile, UglFormat.KOP_Definiton[index++]);
            result.Kommision = GetString(kopfzeile, UglFormat.KOP_Definiton[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der KOP-Zeile{Environment.NewLine}{kopfzeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads the two position numbers as decimals, then the three info texts and the two
    /// identifying strings, from slots 1 to 7.
    /// </summary>
    public static PositionText PositionTextToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var result = new PositionText();
            var index = 1;
            result.PosNrHw = GetNumber(zeile, UglFormat.POT_Definition[index++]);
            result.PosNrGH = GetNumber(zeile, UglFormat.POT_Definition[index++]);
            result.Infotext1 = GetString(zeile, UglFormat.POT_Definition[index++]);
            result.Infotext2 = GetString(zeile, UglFormat.POT_Definition[index++]);
            result.Infotext3 = GetString(zeile, UglFormat.POT_Definition[index++]);
            result.LeistungsverzeichnisNummer = GetString(zeile, UglFormat.POT_Definition[index++]);
            result.KennzeichnungTextanfang = GetString(zeile, UglFormat.POT_Definition[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der POT-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Maps all twenty position-article fields, slots 1 to 20, in table order. Quantities, prices,
    /// discounts and the VAT percentage are read as numbers and the rest as text, whatever the
    /// version.
    /// </summary>
    public static Position PositionToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var result = new Position();
            var index = 1;
            // Position numbers are parsed as decimals, so this record can be matched with its POT
            // and POZ records by the same numeric keys.
            result.PosNrHw = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.PosNrGH = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.ArtikelNr = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.AuftragsMenge = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.ArtikelBezeichnung1 = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.ArtikelBezeichnung2 = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.EinzelpreisBruttoJePE = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.Preiseinheit = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.NettoPosWertGes = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.Rabatt1 = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.Rabatt2 = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.LeistungsVerzeichnisNr = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.PositionsKennzeichen = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.PositionsTyp = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.TechnischeKlaerung = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.Mengeneinheit = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.PreisKennzeichen = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.LagerKennzeichen = GetString(zeile, UglFormat.POA_Definition[index++]);
            result.MwSTProzent = GetNumber(zeile, UglFormat.POA_Definition[index++]);
            result.Abschlagskennzeichen = GetString(zeile, UglFormat.POA_Definition[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der POA-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Reads the surcharge fields for one position, slots 1 to 6, with the type and label as text
    /// and the daily price and net value as numbers.
    /// </summary>
    public static PositionZuschlag PositionZuschlagToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var result = new PositionZuschlag();
            var index = 1;
            result.PosNrHw = GetNumber(zeile, UglFormat.POZ_Definition[index++]);
            result.PosNrGH = GetNumber(zeile, UglFormat.POZ_Definition[index++]);
            result.Zuschlagstyp = GetString(zeile, UglFormat.POZ_Definition[index++]);
            result.Zuschlagsbezeichnung = GetString(zeile, UglFormat.POZ_Definition[index++]);
            result.Tagespreis = GetNumber(zeile, UglFormat.POZ_Definition[index++]);
            result.NettoPositionswert = GetNumber(zeile, UglFormat.POZ_Definition[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der POZ-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    /// <summary>
    /// Parses the invoice record. The VAT-percentage slot 7 is read only below version 5, and every
    /// field after it stays at the same slot number for all versions.
    /// </summary>
    public static Rechnung RechnungToDTO(string zeile, Version uglVersion)
    {
        try
        {
            var result = new Rechnung();
            var index = 1;
            result.RechnungsNrGH = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.Belegart = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.Belegdatum = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.WaehrungKennzeichen = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.BruttoRechnungsBetrag = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.MWSTBetrag = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            // In both branches the index ends at 8 before NettoWarenwert. For example, below
            // version 5 slot 7 fills MWSTProzent and the index moves to 8. From version 5 on, slot
            // 7 is skipped by a bare increment, so MWSTProzent keeps its default and
            // NettoWarenwert is still read from slot 8.
            if (uglVersion.Major < 5)
            {
                result.MWSTProzent = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            }
            else
            {
                // Without this increment, every following field from NettoWarenwert onward would
                // be read one slot too early, and the last slot would never be read.
                index++;
            }

            result.NettoWarenwert = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoBetrag1 = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoProzent1 = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoDatum1 = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoBetrag2 = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoProzent2 = GetNumber(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontoDatum2 = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.NettoFaelligkeitsDatum = GetString(zeile, UglFormat.RGD_Definition[index++]);
            result.SkontofaehigerBetrag = GetNumber(zeile, UglFormat.RGD_Definition[index]);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Parsen der RGD-Zeile{Environment.NewLine}{zeile}{Environment.NewLine}{e.Message}");
            throw;
        }
    }

    #region Helpers

    /// <summary>
    /// Reads one text field by passing the whole line and the field definition to
    /// `Tools.ReadUglDatenText`. The converters call only this wrapper, so the text-reading
    /// strategy can be changed in one place.
    /// </summary>
    private static string GetString(string zeile, UglFeld uglFeld)
    {
        return Tools.ReadUglDatenText(zeile, uglFeld);
    }

    /// <summary>
    /// Reads one numeric field as a decimal through `Tools.ReadUglDatenNummer`. Any exception it
    /// throws ends up in the calling converter's catch block, which logs the line and rethrows.
    /// </summary>
    private static decimal GetNumber(string zeile, UglFeld uglFeld)
    {
        return Tools.ReadUglDatenNummer(zeile, uglFeld);
    }

    #endregion
}
