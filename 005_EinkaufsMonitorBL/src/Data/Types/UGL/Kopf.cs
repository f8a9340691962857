/*
 * Header record of a parsed UGL data set, stored as a row linked to its parent UglDaten and
 * Rechnung rows by two indexed Guid keys. Most fields, dates included, are kept as raw text.
 * Address and position lists are ignored by SqlSugar and are filled by the caller. Version is not
 * stored; each read parses it from VersionsNr.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL
{
    public class Kopf : Base
    {
        [SugarColumn(IndexGroupNameList = new [] {"KopfUglDataIdIndex"})]
        public Guid UglDataId { get; set; }
        [SugarColumn(IndexGroupNameList = new[] { "KopfRechnungDataIdIndex" })]
        public Guid RechnungDataId { get; set; }
        [SugarColumn(IsIgnore = true)]
        public Adresse Adressdaten { get; set; }
        /// <summary>
        /// Reading this property calls GetVersion each time, so it throws whenever VersionsNr is
        /// not in the expected form.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public Version Version
        {
            get
            {
                return GetVersion();
            }
        }
        public string KundenNr { get; set; } = string.Empty;
        public string LieferantenNr { get; set; } = string.Empty;
        public string AnfrageArt { get; set; } = string.Empty;
        public string KundenauftragsNr { get; set; } = string.Empty;
        public string Kundenauftragstext { get; set; } = string.Empty;
        public string VorgangsNr { get; set; } = string.Empty;
        public string LieferDatum { get; set; } = string.Empty;
        public string Waehrung { get; set; } = string.Empty;
        public string VersionsNr { get; set; } = string.Empty;
        public string Sachbearbeiter { get; set; } = string.Empty;
        public string VorgangsDatum { get; set; } = string.Empty;
        public string Besteller { get; set; } = string.Empty;
        public string Komplett { get; set; } = string.Empty;
        public string Kommision { get; set; } = string.Empty;
        [SugarColumn(IsIgnore = true)]
        public List<Position> Positionsdaten { get; set; } = new ();
        [SugarColumn(IsIgnore = true)]
        public List<PositionZuschlag> Positionzuschlagsdaten { get; set; } = new ();
        [SugarColumn(IsIgnore = true)]
        public List<PositionText> Positiontextdaten { get; set; } = new ();

        /// <summary>
        /// Reads two digits at positions 0-1 as the major number and two at positions 3-4 as the
        /// minor number, skipping the character between them. For example, "04.00" gives Version(4,
        /// 0). The default empty VersionsNr, or any string shorter than 5 characters, makes
        /// Substring throw ArgumentOutOfRangeException. Non-numeric digits make Convert.ToInt16
        /// throw FormatException.
        /// </summary>
        private Version GetVersion()
        {
            var mainNumber = VersionsNr.Substring(0,2);
            var subNumber = VersionsNr.Substring(3,2);
            return new Version(Convert.ToInt16(mainNumber),Convert.ToInt16((subNumber)));
        }
    }
}
