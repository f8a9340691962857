/*
 * Turns the lines of a UGL file into one UglDaten object graph. Import first gets the format
 * version from Tools, which reads it from the first KOP line. ReadUGL then walks the lines once,
 * reads the record type of each, and hands the line with that version to the matching UglToDto
 * converter. ReadUGL keeps the latest KOP and RGD as parents for the child lines that follow, so
 * the order of lines in the file decides where each child is attached.
 */
using System;
using System.Data;
using EinkaufsMonitorBL.Data.Types.UGL;

namespace EinkaufsMonitorBL.UGL.Processor.Import
{
    public static class UglImport
    {
        public static UglDaten Import(string[] uglLines)
        {
            // Any failure, including the DataExceptions raised here and in ReadUGL, leaves as a
            // UglException that keeps only the message, without the inner exception.
            try
            {
                var uglVersion = Tools.GetUglVersion(uglLines);
                if (uglVersion == null)
                    throw new DataException("UGL Version nicht zu bestimmen.");

                var uglData = ReadUGL(uglLines, uglVersion);
                uglData.UglVersion = uglVersion;
                return uglData;
            }
            catch (Exception e)
            {
                throw new UglException(e.Message);
            }
        }

        /// <summary>
        /// UGL Datei einlesen
        /// </summary>
        /// <param name="uglLines">UGL Dateiinhalt</param>
        /// <param name="uglVersion">UGL Version</param>
        /// <returns>UGL Daten</returns>
        private static UglDaten ReadUGL(string[] uglLines, Version uglVersion)
        {
            UglDaten uglData = new();
            // kopf and rechnung hold the latest KOP and RGD; while they are null, child lines have
            // no parent to attach to.
            Kopf kopf = null;
            Rechnung rechnung = null;

            foreach (var uglZeile in uglLines)
            {
                // An empty or too short line makes the record-type read throw and stops the
                // import; unknown record types reach default and are skipped.
                switch (Tools.GetUglSatzart(uglZeile))
                {
                    case "RGD":
                        var rechnungData = UglToDto.RechnungToDTO(uglZeile, uglVersion);
                        // A later RGD replaces the invoice and always overwrites Anfrageart with
                        // its Belegart, even after a KOP has set it.
                        rechnung = rechnungData;
                        rechnungData.UglDataId = uglData.ID;
                        uglData.Rechnungsdaten = rechnungData;
                        uglData.Anfrageart = rechnungData.Belegart;
                        break;
                    case "KOP":
                        var kopfData = UglToDto.KopfToDTO(uglZeile, uglVersion);
                        kopf = kopfData;
                        kopfData.UglDataId = uglData.ID;
                        uglData.Kopfdaten.Add(kopfData);
                        // Only the first KOP with a non-empty value fills Anfrageart,
                        // ProjektNummer and VorgangsNummer; e.g. VorgangsNr values "" then "4711"
                        // leave "4711", and a third KOP cannot change it.
                        if (string.IsNullOrEmpty(uglData.Anfrageart))
                        {
                            uglData.Anfrageart = kopfData.AnfrageArt;
                        }
                        if (string.IsNullOrEmpty(uglData.ProjektNummer))
                        {
                            uglData.ProjektNummer = kopfData.KundenauftragsNr;
                        }
                        if (string.IsNullOrEmpty(uglData.VorgangsNummer))
                        {
                            uglData.VorgangsNummer = kopfData.VorgangsNr;
                        }
                        break;
                    case "ADR":
                        var adresseData = UglToDto.AdresseToDTO(uglZeile, uglVersion);
                        // The line is converted before this check, so a malformed ADR fails with
                        // the converter's error; a second ADR under one KOP replaces the first
                        // address.
                        if (kopf == null)
                            throw new DataException("ungültige BelegPosition der ADR Satzart (kein KOP vorhanden).");
                        adresseData.KopfDataId = kopf.ID;
                        kopf.Adressdaten = adresseData;
                        break;
                    case "POA":
                        var positionData = UglToDto.PositionToDTO(uglZeile, uglVersion);
                        // A POA goes to the invoice only while no KOP has been read; after any
                        // KOP, every POA attaches to the latest KOP, even if an RGD follows.
                        if (kopf == null && uglData.Rechnungsdaten != null && rechnung != null)
                        {
                            positionData.RechnungDataId = rechnung.ID;
                            uglData.Rechnungsdaten.Positionsdaten.Add(positionData);
                        }
                        else if (kopf != null)
                        {
                            positionData.KopfDataId = kopf.ID;
                            kopf.Positionsdaten.Add(positionData);
                        }
                        else
                            throw new DataException("ungültige BelegPosition der POA Satzart (kein KOP/RGD vorhanden).");

                        break;
                    case "POZ":
                        var positionzuschlagData = UglToDto.PositionZuschlagToDTO(uglZeile, uglVersion);
                        if (kopf == null)
                            throw new DataException("ungültige BelegPosition der POZ Satzart (kein KOP vorhanden).");
                        positionzuschlagData.KopfDataId = kopf.ID;
                        kopf.Positionzuschlagsdaten.Add(positionzuschlagData);
                        break;
                    case "POT":
                        var positiontextData = UglToDto.PositionTextToDTO(uglZeile, uglVersion);
                        if (kopf == null)
                            throw new DataException("ungültige BelegPosition der POT Satzart (kein KOP vorhanden).");
                        positiontextData.KopfDataId = kopf.ID;
                        kopf.Positiontextdaten.Add(positiontextData);
                        break;
                    case "END":
                        // A later END line replaces an earlier one.
                        var endeData = UglToDto.EndeToDTO(uglZeile, uglVersion);
                        endeData.UglDataId = uglData.ID;
                        uglData.Endedaten = endeData;
                        break;
                    default:
                        break;
                }
            }
            return uglData;
        }

    }
}
