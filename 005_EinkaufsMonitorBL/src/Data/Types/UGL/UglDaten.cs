/*
 * Root record of one imported UGL file, holding file names, project and process numbers, and
 * processing flags as columns. The header list, invoice, trailer, version and net total are
 * ignored by SqlSugar and are filled by the caller.
 */
using System.Linq.Expressions;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL
{
   public class UglDaten: Base
    {
        public bool VomGH{ get; set; }
        [SugarColumn(IsNullable = true)]
        public string? DateinameOriginal { get; set; }
        [SugarColumn(IsNullable = true)]
        public string? DateinameNeu { get; set; }
        [SugarColumn(IsNullable = true,IndexGroupNameList = new[] { "UglDatenProjektNummerIndex" })]
        public string? ProjektNummer { get; set; }
        [SugarColumn(IsNullable = true,IndexGroupNameList = new[] { "UglDatenVorgangsNummerIndex" })]
        public string? VorgangsNummer { get; set; }
        [SugarColumn(IsNullable = true)]
        public string? Anfrageart { get; set; }
        /// <summary>
        /// ColumnName maps this property to the existing column GHKennzeichen, so queries must use
        /// that column name.
        /// </summary>
        [SugarColumn(IsNullable = true,ColumnName = "GHKennzeichen")]
        public string? GHKatalogName { get; set; }
        /// <summary>
        /// The column allows NULL, but the bool property defaults to false.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public bool Weiterverarbeitet { get; set; }
        [SugarColumn(IsNullable = true)]
        public bool VerbuchtBstLager { get; set; }
        [SugarColumn(IsIgnore = true)]
        public List<Kopf> Kopfdaten { get; set; } = new ();
        [SugarColumn(IsIgnore = true)]
        public Rechnung Rechnungsdaten { get; set; }
        [SugarColumn(IsIgnore = true)]
        public Ende Endedaten { get; set; }
        /// <summary>
        /// UglVersion and TotalNetto are not stored, so after a query they hold null and 0 until
        /// the caller assigns them.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public Version UglVersion { get; set; }
        [SugarColumn(IsIgnore = true)]
        public decimal TotalNetto { get; set; }
        [SugarColumn(IsNullable = true)]
        public string? GHAdrKuerzel { get; set; }
    }
}
