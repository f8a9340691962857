/*
 * Defines the stored UGL end record: four optional text lines tied to a parent through UglDataId.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL
{
    /// <summary>
    /// U-Ende
    /// </summary>
    public class Ende : Base
    {
        /// <summary>
        /// Indexed under EndeUglDataIdIndex for lookups by this id; the text fields start as empty
        /// strings even though their columns are nullable.
        /// </summary>
        [SugarColumn(IndexGroupNameList = new string[] { "EndeUglDataIdIndex" })]
        public Guid UglDataId { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Zusatztext1 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Zusatztext2 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Zusatztext3 { get; set; } = string.Empty;

        [SugarColumn(IsNullable = true)]
        public string Zusatztext4 { get; set; } = string.Empty;
    }
}
