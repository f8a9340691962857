/*
 * Turns a UglDaten object into the fixed-width record lines of a UGL file. Export checks the
 * version, then WriteUGL writes an optional RGD block with its POA lines, then for each Kopf a KOP
 * line, an optional ADR line and its position records, and finally one END line. Export does not
 * call FixErrors, so FixErrors has to run first for its repaired dates to reach the KOP lines.
 */
using System.Data;
using System.Globalization;
using EinkaufsMonitor.BL.Data.Types.UGL;

namespace EinkaufsMonitor.BL.UGL.Processor.Export
{
    public static class UglExport
    {
        public static string[] Export(UglDaten uglDaten)
        {
            try
            {
                // A null uglDaten also ends here through the null-conditional access and gets the
                // same message.
                if (uglDaten?.UglVersion == null)
                {
                    throw new DataException("UGL Version nicht gesetzt.");
                }

                return WriteUGL(uglDaten);
            }
            catch (Exception e)
            {
                // Every failure, including line-length errors from DtoToUgl, becomes a
                // UglException with only the message; the stack trace and inner exception are
                // lost.
                throw new UglException(e.Message);
            }
        }

        public static void FixErrors(UglDaten uglDaten)
        {
            foreach (var kop in uglDaten.Kopfdaten)
            {
                // An empty or null LieferDatum, or one that is not a valid yyyyMMdd date, is
                // overwritten with VorgangsDatum, which is not itself checked.
                if (!DateTime.TryParseExact(kop.LieferDatum, "yyyyMMdd", new CultureInfo("de-DE"), DateTimeStyles.None, out _))
                {
                    kop.LieferDatum = kop.VorgangsDatum;
                }
            }
        }

        private static string[] WriteUGL(UglDaten ugldaten)
        {
            var uglList = new List<string>();

            var rgd = ugldaten.Rechnungsdaten;
            if (rgd != null)
            {
                // Schreibe RGD
                uglList.Add(DtoToUgl.DtoToRgd(rgd, ugldaten.UglVersion));
                // Invoice positions follow RGD directly and get no POZ or POT records.
                foreach (var postion in rgd.Positionsdaten)
                {
                    uglList.Add(DtoToUgl.DtoToPoa(postion, ugldaten.UglVersion));
                }
            }

            foreach (var kop in ugldaten.Kopfdaten)
            {
                // Schreibe KOP
                uglList.Add(DtoToUgl.DtoToKop(kop, ugldaten.UglVersion));

                // Schreibe ADR wenn vorhanden
                if (kop.Adressdaten != null)
                {
                    // When present, ADR sits between KOP and that Kopf's positions.
                    uglList.Add(DtoToUgl.DtoToAdr(kop.Adressdaten, ugldaten.UglVersion));
                }

                //schreibe Positionen
                HandlePositionsSaetze(kop, uglList, ugldaten.UglVersion);
            }

            // Schreibe END
            uglList.Add(DtoToUgl.DtoToEnd(ugldaten.Endedaten, ugldaten.UglVersion));

            return uglList.ToArray();
        }

        private static void HandlePositionsSaetze(Kopf kop, List<string> uglList, Version version)
        {
            // These lists collect the PosNrGH values already written, so the closing loops can
            // skip them.
            var zuschlagPosNr = new List<decimal>();
            var textPosNr = new List<decimal>();

            foreach (var poa in kop.Positionsdaten)
            {
                // Schreibe POA
                uglList.Add(DtoToUgl.DtoToPoa(poa, version));

                // hol Zuschlag zur POA und schreibe POZ
                foreach (var poz in kop.Positionzuschlagsdaten.Where(p => p.PosNrGH == poa.PosNrGH))
                {
                    uglList.Add(DtoToUgl.DtoToPoz(poz, version));
                    // For example, with POAs 10 and 20 and a POZ for 30, no POA matches 30, so
                    // that POZ is appended after all POA blocks.
                    zuschlagPosNr.Add(poz.PosNrGH);
                }

                // hol Text zur POA und schreibe POT
                foreach (var pot in kop.Positiontextdaten.Where(p => p.PosNrGH == poa.PosNrGH))
                {
                    uglList.Add(DtoToUgl.DtoToPot(pot, version));
                    textPosNr.Add(pot.PosNrGH);
                }
            }

            // fehlende PozSaetze hinzufügen
            foreach (var poz in kop.Positionzuschlagsdaten)
            {
                // A surcharge whose PosNrGH already matched a POA was written inside the loop
                // above.
                if (!zuschlagPosNr.Contains(poz.PosNrGH))
                {
                    uglList.Add(DtoToUgl.DtoToPoz(poz, version));
                }
            }

            // fehlende PotSaetze hinzufügen
            foreach (var pot in kop.Positiontextdaten)
            {
                if (!textPosNr.Contains(pot.PosNrGH))
                {
                    uglList.Add(DtoToUgl.DtoToPot(pot, version));
                }
            }
        }
    }
}
