/*
 * Maps the rebBemerkung table with a database-generated int key pkBemerkung, a nullable int fkER
 * and five free string fields, and holds no logic.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    [SugarTable("rebBemerkung")]
    public class rebBemerkung
    {
        public rebBemerkung()
        {
        }
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int pkBemerkung { get; set; }
        public int? fkER { get; set; }
        public string Feld1 { get; set; }
        public string Feld2 { get; set; }
        public string Feld3 { get; set; }
        public string Feld4 { get; set; }
        public string Feld5 { get; set; }
    }
}
