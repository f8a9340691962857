/*
 * Builds one UglDaten object graph from the lines of a UGL file. Import first gets the version
 * from the first KOP line through Tools.GetUglVersion. ReadUGL then walks every line once, in file
 * order, and dispatches on the three-character record type. Each record is attached either to the
 * most recent KOP header or to the RGD invoice record. ADR, POZ and POT records attach to the last
 * KOP seen, so a file must list a KOP before them or reading stops. Every failure reaches the
 * caller as a UglException that carries only the original message.
 */
using EinkaufsMonitor.BL.Data.Types.UGL;

namespace EinkaufsMonitor.BL.UGL.Processor.Import
{
    public static class UglImport
    {
        /// <summary>
        /// Returns the filled UglDaten with UglVersion set after reading. Any exception, including
        /// the DataException for an undeterminable version, is rewrapped as UglException with only
        /// its message carried over.
        /// </summary>
        public static UglDaten Import(string[] uglLines)
        {
            try
            {
                var uglVersion = Tools.GetUglVersion(uglLines);

                if (uglVersion == null)
                {
                    throw new System.Data.DataException(
                        $"UGL Version nicht zu bestimmen.");
                }

                var dto = ReadUGL(uglLines, uglVersion);
                dto.UglVersion = uglVersion;
                return dto;
            }
            catch (Exception e)
            {
                throw new UglException(e.Message);
            }
        }

        private static UglDaten ReadUGL(string[] uglLines, Version uglVersion)
        {
            UglDaten uglData = new UglDaten();
            // Holds the latest KOP header. Every following ADR, POA, POZ and POT line attaches to
            // it until the next KOP replaces it.
            Kopf? kopfDaten = null;
            // Remembers the RGD record so that POA lines can fall back to it when no KOP has been
            // read.
            Rechnung? rechnungsDaten = null;

            foreach (string uglZeile in uglLines)
            {
                string satzart = Tools.GetUglSatzart(uglZeile);

                switch (satzart)
                {
                    case "RGD":
                        var rechnung = UglToDto.RechnungToDTO(uglZeile, uglVersion);
                        rechnungsDaten = rechnung;
                        // Links the record to its parent by copying the parent's ID. Every record
                        // type below uses the same pattern.
                        rechnung.UglDataId = uglData.ID;
                        uglData.Rechnungsdaten = rechnung;
                        // An RGD line always overwrites Anfrageart, while a KOP line only fills it
                        // when it is still empty. With both present the RGD value therefore
                        // prevails, unless that value is empty and a KOP follows.
                        uglData.Anfrageart = rechnung.Belegart;
                        break;
                    case "KOP":
                        var daten = UglToDto.KopfToDTO(uglZeile, uglVersion);
                        kopfDaten = daten;
                        daten.UglDataId = uglData.ID;
                        uglData.Kopfdaten.Add(daten);

                        if (string.IsNullOrEmpty(uglData.Anfrageart))
                        {
                            uglData.Anfrageart = daten.AnfrageArt;
                        }

                        // Project and transaction numbers come from the first KOP that supplies a
                        // non-empty value; later headers never overwrite them.
                        if (string.IsNullOrEmpty(uglData.ProjektNummer))
                        {
                            uglData.ProjektNummer = daten.KundenauftragsNr;
                        }

                        if (!string.IsNullOrEmpty(uglData.VorgangsNummer))
                        {
                            // Moves on to the next file line with the existing VorgangsNummer
                            // kept. This matches break here, because nothing follows the switch.
                            continue;
                        }

                        uglData.VorgangsNummer = daten.VorgangsNr;
                        break;
                    case "ADR":
                        var adresse = UglToDto.AdresseToDTO(uglZeile, uglVersion);
                        if (kopfDaten == null)
                        {
                            throw new System.Data.DataException(
                                $"ungültige BelegPosition der ADR Satzart (kein KOP vorhanden).");
                        }

                        adresse.KopfDataId = kopfDaten.ID;
                        kopfDaten.Adressdaten = adresse;
                        break;
                    case "POA":
                        var position = UglToDto.PositionToDTO(uglZeile, uglVersion);

                        // A position read before any KOP belongs to the invoice. Once a KOP has
                        // been read, positions go to that header even when an RGD exists. For
                        // example, RGD, POA, KOP, POA puts the first position on the invoice and
                        // the second on the header.
                        if (kopfDaten == null && uglData.Rechnungsdaten != null && rechnungsDaten != null)
                        {
                            position.RechnungDataId = rechnungsDaten.ID;
                            uglData.Rechnungsdaten.Positionsdaten.Add(position);
                            break;
                        }

                        if (kopfDaten != null)
                        {
                            position.KopfDataId = kopfDaten.ID;
                            kopfDaten.Positionsdaten.Add(position);
                            break;
                        }

                        // Reached only when neither a KOP nor an RGD precedes the position.
                        throw new System.Data.DataException(
                            $"ungültige BelegPosition der POA Satzart (kein KOP/RGD vorhanden).");
                    case "POZ":
                        var zuschlag = UglToDto.PositionZuschlagToDTO(uglZeile, uglVersion);
                        if (kopfDaten == null)
                        {
                            throw new System.Data.DataException(
                                $"ungültige BelegPosition der POZ Satzart (kein KOP vorhanden).");
                        }

                        zuschlag.KopfDataId = kopfDaten.ID;
                        kopfDaten.Positionzuschlagsdaten.Add(zuschlag);
                        break;
                    case "POT":
                        var text = UglToDto.PositionTextToDTO(uglZeile, uglVersion);
                        if (kopfDaten == null)
                        {
                            throw new System.Data.DataException(
                                $"ungültige BelegPosition der POT Satzart (kein KOP vorhanden).");
                        }

                        text.KopfDataId = kopfDaten.ID;
                        kopfDaten.Positiontextdaten.Add(text);
                        break;
                    case "END":
                        var ende = UglToDto.EndeToDTO(uglZeile, uglVersion);
                        // A later END line replaces an earlier one, so only the last is kept.
                        ende.UglDataId = uglData.ID;
                        uglData.Endedaten = ende;
                        break;
                    // Lines with any other record type are skipped. A line shorter than three
                    // characters still fails earlier, in GetUglSatzart.
                    default:
                        continue;
                }
            }

            return uglData;
        }
    }
}
