/*
 * Turns each record DTO into one fixed-length text line. Every method writes its three-letter
 * record tag first. It then appends the DTO's properties one by one, each formatted by SetString
 * or SetNumber against the UglFeld at a running index in the matching UglFormat definition list.
 * The finished line is padded by SetToFixedLength. The version's Major number sets the line width:
 * 200 below 5, 350 from 5 on. For ADR, KOP and POA it also decides whether the trailing fields are
 * written; for RGD it decides what fills one slot. Because the index is positional, the order of
 * the appends must match the definition list exactly.
 */
using System.Data;
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.UGL.Processor.Definition;
using static EinkaufsMonitorBL.UGL.Processor.Tools;

namespace EinkaufsMonitorBL.UGL.Processor.Export;

public class DtoToUgl
{
    /// <summary>
    /// The index advances once per appended field, so inserting, removing or reordering a line
    /// shifts every later field onto the wrong definition.
    /// </summary>
    public static string DtoToAdr(Adresse adr, Version uglVersion)
    {
        var adrLine = string.Empty;
        var index = 0;

        adrLine += SetString("ADR", UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Name1, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Name2, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Name3, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Strasse, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Land, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.PLZ, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Ort, UglFormat.ADR_Definiton[index++]);

        // Below version 5 the line stops after Ort. It holds only the first eight definitions and
        // is padded to 200 characters. The four later fields are written only from version 5 on.
        if (uglVersion.Major < 5)
        {
            adrLine = SetToFixedLength(adrLine, uglVersion);
            return adrLine;
        }

        adrLine += SetString(adr.GPS, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Format, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Lieferkontakt, UglFormat.ADR_Definiton[index++]);
        adrLine += SetString(adr.Lieferhinweis, UglFormat.ADR_Definiton[index++]);

        adrLine = SetToFixedLength(adrLine, uglVersion);
        return adrLine;
    }

    /// <summary>
    /// Uses the first five END definitions, the tag plus four additional texts, in every version.
    /// Only the padded width differs by version.
    /// </summary>
    public static string DtoToEnd(Ende end, Version uglVersion)
    {
        var feldResult = string.Empty;
        var index = 0;

        feldResult += SetString("END", UglFormat.END_Definition[index++]);
        feldResult += SetString(end.Zusatztext1, UglFormat.END_Definition[index++]);
        feldResult += SetString(end.Zusatztext2, UglFormat.END_Definition[index++]);
        feldResult += SetString(end.Zusatztext3, UglFormat.END_Definition[index++]);
        feldResult += SetString(end.Zusatztext4, UglFormat.END_Definition[index++]);


        feldResult = SetToFixedLength(feldResult, uglVersion);
        return feldResult;
    }

    /// <summary>
    /// Versions below 5 write the tag and eleven fields. From version 5 on, three more fields
    /// follow, Besteller, Komplett and Kommision, before padding.
    /// </summary>
    public static string DtoToKop(Kopf kop, Version uglVersion)
    {
        var kopLine = string.Empty;
        var index = 0;

        kopLine += SetString("KOP", UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.KundenNr, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.LieferantenNr, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.AnfrageArt, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.KundenauftragsNr, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.Kundenauftragstext, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.VorgangsNr, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.LieferDatum, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.Waehrung, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.VersionsNr, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.Sachbearbeiter, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.VorgangsDatum, UglFormat.KOP_Definiton[index++]);

        // Returning here leaves the last three KOP definitions unused, and the line is padded to
        // 200.
        if (uglVersion.Major < 5)
        {
            kopLine = SetToFixedLength(kopLine, uglVersion);
            return kopLine;
        }

        kopLine += SetString(kop.Besteller, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.Komplett, UglFormat.KOP_Definiton[index++]);
        kopLine += SetString(kop.Kommision, UglFormat.KOP_Definiton[index++]);


        kopLine = SetToFixedLength(kopLine, uglVersion);
        return kopLine;
    }

    /// <summary>
    /// Mixes text and decimal fields. Numeric properties go through SetNumber, so the definition's
    /// decimal places and length govern how each value is written.
    /// </summary>
    public static string DtoToPoa(Position poa, Version uglVersion)
    {
        var poaLine = string.Empty;
        var index = 0;

        // Pflichtfeld
        poaLine += SetString("POA", UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.PosNrHw, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.PosNrGH, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.ArtikelNr, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.AuftragsMenge, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.ArtikelBezeichnung1, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.ArtikelBezeichnung2, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.EinzelpreisBruttoJePE, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.Preiseinheit, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.NettoPosWertGes, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.Rabatt1, UglFormat.POA_Definition[index++]);
        poaLine += SetNumber(poa.Rabatt2, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.LeistungsVerzeichnisNr, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.PositionsKennzeichen, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.PositionsTyp, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.TechnischeKlaerung, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.Mengeneinheit, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.PreisKennzeichen, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.LagerKennzeichen, UglFormat.POA_Definition[index++]);

        // Below version 5 the line ends after LagerKennzeichen. MwSTProzent and
        // Abschlagskennzeichen are written only from version 5 on.
        if (uglVersion.Major < 5)
        {
            poaLine = SetToFixedLength(poaLine, uglVersion);
            return poaLine;
        }

        // Ende Pflichtfeld graphisch auch gesetzt

        poaLine += SetNumber(poa.MwSTProzent, UglFormat.POA_Definition[index++]);
        poaLine += SetString(poa.Abschlagskennzeichen, UglFormat.POA_Definition[index++]);


        poaLine = SetToFixedLength(poaLine, uglVersion);
        return poaLine;
    }

    /// <summary>
    /// Same layout for every version: tag, both position numbers, three info texts, the
    /// Leistungsverzeichnis number and the text-start marker.
    /// </summary>
    public static string DtoToPot(PositionText pot, Version uglVersion)
    {
        var feldResult = string.Empty;
        var index = 0;

        feldResult += SetString("POT", UglFormat.POT_Definition[index++]);
        // The two position numbers are decimals written through SetNumber, like the POA numbers,
        // so the same values can be used to pair text lines with item lines.
        feldResult += SetNumber(pot.PosNrHw, UglFormat.POT_Definition[index++]);
        feldResult += SetNumber(pot.PosNrGH, UglFormat.POT_Definition[index++]);
        feldResult += SetString(pot.Infotext1, UglFormat.POT_Definition[index++]);
        feldResult += SetString(pot.Infotext2, UglFormat.POT_Definition[index++]);
        feldResult += SetString(pot.Infotext3, UglFormat.POT_Definition[index++]);
        feldResult += SetString(pot.LeistungsverzeichnisNummer, UglFormat.POT_Definition[index++]);
        feldResult += SetString(pot.KennzeichnungTextanfang, UglFormat.POT_Definition[index++]);

        feldResult = SetToFixedLength(feldResult, uglVersion);
        return feldResult;
    }

    /// <summary>
    /// Writes a surcharge line for one position. The type and name are text; the daily price and
    /// net value are numbers.
    /// </summary>
    public static string DtoToPoz(PositionZuschlag poz, Version uglVersion)
    {
        var feldResult = string.Empty;
        var index = 0;

        feldResult += SetString("POZ", UglFormat.POZ_Definition[index++]);
        feldResult += SetNumber(poz.PosNrHw, UglFormat.POZ_Definition[index++]);
        feldResult += SetNumber(poz.PosNrGH, UglFormat.POZ_Definition[index++]);
        feldResult += SetString(poz.Zuschlagstyp, UglFormat.POZ_Definition[index++]);
        feldResult += SetString(poz.Zuschlagsbezeichnung, UglFormat.POZ_Definition[index++]);
        feldResult += SetNumber(poz.Tagespreis, UglFormat.POZ_Definition[index++]);
        feldResult += SetNumber(poz.NettoPositionswert, UglFormat.POZ_Definition[index++]);

        feldResult = SetToFixedLength(feldResult, uglVersion);
        return feldResult;
    }

    /// <summary>
    /// Builds the invoice summary line. The VAT percentage slot depends on the version.
    /// </summary>
    public static string DtoToRgd(Rechnung rgd, Version uglVersion)
    {
        var feldResult = string.Empty;
        var index = 0;

        feldResult += SetString("RGD", UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.RechnungsNrGH, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.Belegart, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.Belegdatum, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.WaehrungKennzeichen, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.BruttoRechnungsBetrag, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.MWSTBetrag, UglFormat.RGD_Definition[index++]);
        // Above version 4 the slot is still used, with an empty string, so the net goods value and
        // every later field stay on their definitions. MWSTProzent is written only for version 4
        // and below.
        if (uglVersion.Major > 4)
        {
            feldResult += SetString("", UglFormat.RGD_Definition[index++]);
        }
        else
        {
            feldResult += SetNumber(rgd.MWSTProzent, UglFormat.RGD_Definition[index++]);
        }

        feldResult += SetNumber(rgd.NettoWarenwert, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.SkontoBetrag1, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.SkontoProzent1, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.SkontoDatum1, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.SkontoBetrag2, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.SkontoProzent2, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.SkontoDatum2, UglFormat.RGD_Definition[index++]);
        feldResult += SetString(rgd.NettoFaelligkeitsDatum, UglFormat.RGD_Definition[index++]);
        feldResult += SetNumber(rgd.SkontofaehigerBetrag, UglFormat.RGD_Definition[index++]);

        feldResult = SetToFixedLength(feldResult, uglVersion);
        return feldResult;
    }

    /// <summary>
    /// Rejects rather than truncates. Example with version 4: a 201-character line throws, while
    /// exactly 200 passes unchanged.
    /// </summary>
    private static string SetToFixedLength(string zeile, Version uglVersion)
    {
        var length = 200;
        if (uglVersion.Major >= 5)
        {
            length = 350;
        }

        if (zeile.Length > length)
        {
            throw new DataException($"Zeilenlänge überschreitet erlaubtes Maximum von {length}");
        }

        // Left-aligns the record and pads it with spaces to exactly length characters. Example
        // with length 200: a 150-character record becomes 150 characters, then 50 pad spaces.
        return string.Format($"{{0,-{length}}}", zeile);
    }

    /// <summary>
    /// Text formatting is done by WriteUglDatenText from Tools, imported statically. The definition
    /// passes start, length and type.
    /// </summary>
    private static string SetString(string wert, UglFeld uglFeld)
    {
        return WriteUglDatenText(wert, uglFeld);
    }

    /// <summary>
    /// Numeric formatting is done by WriteUglDatenNummer from Tools, using the definition's length
    /// and decimal places.
    /// </summary>
    private static string SetNumber(decimal wert, UglFeld uglFeld)
    {
        return WriteUglDatenNummer(wert, uglFeld);
    }
}
