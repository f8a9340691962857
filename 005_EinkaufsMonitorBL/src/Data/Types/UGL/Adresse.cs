/*
 * Defines the stored address record of the UGL data, tied to a parent record through the
 * KopfDataId value.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL
{
    /// <summary>
    /// Lieferadresse
    /// </summary>
    public class Adresse : Base
    {
        /// <summary>
        /// Indexed under AdresseKopfDataIdIndex, so the addresses for one KopfDataId value can be
        /// found without scanning the whole table.
        /// </summary>
        [SugarColumn(IndexGroupNameList = new string[] { "AdresseKopfDataIdIndex" })]
        public Guid KopfDataId { get; set; }

        /// <summary>
        /// Every text column accepts NULL, yet each property starts as an empty string, so a newly
        /// created Adresse holds no null until a caller assigns one.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Name1 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Name2 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Name3 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Strasse { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Land { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string PLZ { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Ort { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string GPS { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Format { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Lieferkontakt { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Lieferhinweis { get; set; } = string.Empty;
    }
}
