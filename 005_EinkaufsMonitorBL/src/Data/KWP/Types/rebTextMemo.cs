/*
 * Maps the KWP table rebTextMemo for SqlSugar: a database-assigned int key, a nullable fkBemerkung
 * and the memo text.
 */
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types;

[SugarTable("rebTextMemo")]
public class rebTextMemo
{
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int pkTextMemo { get; set; }
    public int? fkBemerkung { get; set; }
    public string? TextMemo { get; set; }
}
