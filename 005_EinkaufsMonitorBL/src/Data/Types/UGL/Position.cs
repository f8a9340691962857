/*
 * Line item of a UGL header, stored as a row keyed to its Kopf and its Rechnung by indexed Guids.
 * Amounts are persisted as decimals. Two computed, non-stored properties derive a unit net price
 * and a price-unit multiplier from the stored values.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.UGL;

public class Position : Base
{
    [SugarColumn(IndexGroupNameList = new [] {"KopfDataIdIndex"})]
    public Guid KopfDataId { get; set; }
    [SugarColumn(IndexGroupNameList = new[] { "RechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }
    [SugarColumn(IsNullable = true)]
    public string ArtikelNr { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string ArtikelBezeichnung1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string ArtikelBezeichnung2 { get; set; } = string.Empty;
    public decimal PosNrHw{ get; set; }
    public decimal PosNrGH{ get; set; }
    [SugarColumn(IsNullable = true)]
    public string LeistungsVerzeichnisNr { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string PositionsKennzeichen { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string PositionsTyp { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string TechnischeKlaerung { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string Mengeneinheit { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string PreisKennzeichen { get; set; }  = string.Empty;
    [SugarColumn(IsNullable = true)]
    public string LagerKennzeichen { get; set; }  = string.Empty;
    public decimal AuftragsMenge{ get; set; }
    public decimal EinzelpreisBruttoJePE{ get; set; }
    [SugarColumn(IsNullable = true)]
    public string Preiseinheit{ get; set; }
    public decimal NettoPosWertGes{ get; set; }
    public decimal Rabatt1{ get; set; }
    public decimal Rabatt2{ get; set; }
    [SugarColumn(IsNullable = true)]
    public string Abschlagskennzeichen { get; set; }  = string.Empty;
    public decimal MwSTProzent{ get; set; }
    /// <summary>
    /// Derives the net price of one unit from the position total. For example, NettoPosWertGes
    /// 25.00 with AuftragsMenge 4 gives 6.25. A quantity of zero or less returns 0 instead of
    /// dividing.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public decimal NettoPosWertEP
    {
        get
        {
            if (AuftragsMenge <= 0)
                return 0;
            return NettoPosWertGes / AuftragsMenge;
        }
    }

    /// <summary>
    /// Maps a price-unit code 0 to 3 onto the quantity that the price refers to, a power of ten
    /// from 1 to 1000.
    /// </summary>
    readonly Dictionary<int,int> _preiseinheit = new ()
    {
        {0,1},
        {1,10},
        {2,100},
        {3,1000}
    };

    /// <summary>
    /// Every failure path yields 1. A null Preiseinheit converts to 0 and so maps to 1. An empty or
    /// non-numeric string throws FormatException, which is swallowed. A code such as "5" has no
    /// table entry and throws KeyNotFoundException, which is also swallowed. Only "2" gives 100.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public decimal PreiseinheitMenge
    {
        get
        {
            var result = 1;
            try
            {
                result = _preiseinheit[Convert.ToInt16(Preiseinheit)];
            }
            catch (Exception)
            {
                // unterdrückt wenn kein Wert vorhanden
            }

            return result;
        }
    }
}
