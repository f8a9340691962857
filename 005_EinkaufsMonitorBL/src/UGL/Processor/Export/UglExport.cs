/*
 * Builds the lines of a UGL document from a UglDaten object. Export checks that a version is set,
 * then WriteUGL emits, in order: the optional invoice block (RGD, then its item lines), each
 * header with its optional address and position records, and one END line. Every failure inside
 * Export is rethrown as UglException carrying only the original message. FixErrors is separate and
 * changes the DTO in place, so it must run before Export for its changes to reach the output.
 */
using System.Data;
using System.Globalization;
using EinkaufsMonitorBL.Data.Types.UGL;

namespace EinkaufsMonitorBL.UGL.Processor.Export;

/// <summary>
/// Klasse für das Erstellen eines UGL-Dokumentes aus einem Dto (UglDaten)
/// </summary>
public static class UglExport
{
    public static string[] Export(UglDaten uglDaten)
    {
        try
        {
            // A null uglDaten and a null version both land here and end up as the same
            // UglException.
            if (uglDaten?.UglVersion == null)
            {
                throw new DataException("UGL Version nicht gesetzt.");
            }

            return WriteUGL(uglDaten);
        }
        catch (Exception e)
        {
            throw new UglException(e.Message);
        }
    }

    /// <summary>
    /// Es wird versucht Fehler zu korrigieren, die die Letter-X Systeme erzeugen.
    /// </summary>
    public static void FixErrors(UglDaten uglDaten)
    {
        foreach (var kop in uglDaten.Kopfdaten)
        {
            // Any LieferDatum that is not exactly eight digits in yyyyMMdd form, including an
            // empty string or a value with separators, is replaced by VorgangsDatum, which is not
            // itself checked.
            if (!DateTime.TryParseExact(kop.LieferDatum, "yyyyMMdd", new CultureInfo("de-DE"), DateTimeStyles.None,
                    out var _))
            {
                kop.LieferDatum = kop.VorgangsDatum;
            }
        }
    }

    #region interpret dto

    private static string[] WriteUGL(UglDaten ugldaten)
    {
        var uglLines = new List<string>();
        var rgd = ugldaten.Rechnungsdaten;

        if (rgd != null)
        {
            uglLines.Add(DtoToUgl.DtoToRgd(rgd, ugldaten.UglVersion));
            // Invoice items are written as plain POA lines, with no surcharge or text lines
            // attached.
            foreach (var rgp in rgd.Positionsdaten)
            {
                uglLines.Add(DtoToUgl.DtoToPoa(rgp, ugldaten.UglVersion));
            }
        }

        foreach (var kop in ugldaten.Kopfdaten)
        {
            uglLines.Add(DtoToUgl.DtoToKop(kop, ugldaten.UglVersion));
            if (kop.Adressdaten != null)
            {
                uglLines.Add(DtoToUgl.DtoToAdr(kop.Adressdaten, ugldaten.UglVersion));
            }

            HandlePositionsSaetze(kop, uglLines, ugldaten.UglVersion);
        }

        // Endedaten is passed on without a null check, so the END line is always attempted last.
        uglLines.Add(DtoToUgl.DtoToEnd(ugldaten.Endedaten, ugldaten.UglVersion));
        return uglLines.ToArray();
    }

    /// <summary>
    /// Each item record is followed by all surcharge records and then all text records whose
    /// PosNrGH matches. Matching is by PosNrGH only.
    /// </summary>
    private static void HandlePositionsSaetze(Kopf kop, List<string> uglList, Version version)
    {
        // These lists collect the PosNrGH values already written under some item, so the leftover
        // passes below skip them.
        var usedZuschlag = new List<decimal>();
        var usedText = new List<decimal>();

        foreach (var poa in kop.Positionsdaten)
        {
            uglList.Add(DtoToUgl.DtoToPoa(poa, version));
            // Each item rescans the full surcharge and text lists. If two items share a PosNrGH,
            // the matching surcharges and texts are written under each of them.
            foreach (var zuschlag in kop.Positionzuschlagsdaten.Where(p => p.PosNrGH == poa.PosNrGH))
            {
                uglList.Add(DtoToUgl.DtoToPoz(zuschlag, version));
                usedZuschlag.Add(zuschlag.PosNrGH);
            }

            foreach (var text in kop.Positiontextdaten.Where(p => p.PosNrGH == poa.PosNrGH))
            {
                uglList.Add(DtoToUgl.DtoToPot(text, version));
                usedText.Add(text.PosNrGH);
            }
        }

        //sonderhandling
        foreach (var zus in kop.Positionzuschlagsdaten)
        {
            // Surcharges whose PosNrGH matched no item are appended after all items, in list
            // order. Example: items with PosNrGH 1 and 2 and a surcharge with 3 put that surcharge
            // after item 2's records.
            if (!usedZuschlag.Contains(zus.PosNrGH))
            {
                uglList.Add(DtoToUgl.DtoToPoz(zus, version));
            }
        }

        foreach (var pot in kop.Positiontextdaten)
        {
            // Leftover texts follow the leftover surcharges, again in list order and again matched
            // only by PosNrGH.
            if (!usedText.Contains(pot.PosNrGH))
            {
                uglList.Add(DtoToUgl.DtoToPot(pot, version));
            }
        }
    }

    #endregion
}
