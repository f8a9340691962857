/*
 * Stores one UGL position line, linked to a Kopf and a Rechnung by indexed Guid columns. It holds
 * article data, quantity, prices, two discounts and the tax rate. Two computed, unmapped
 * properties are derived from it: a net price per unit from the stored total and the quantity, and
 * the numeric size of the price unit from the coded Preiseinheit string. Neither is stored.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class Position : Base
{
    /// <summary>
    /// Maps a price unit code to a quantity: code n stands for 10^n units, for n from 0 to 3 (0→1,
    /// 1→10, 2→100, 3→1000).
    /// </summary>
    private readonly Dictionary<int, int> _preiseinheit = new()
    {
        { 0, 1 },
        { 1, 10 },
        { 2, 100 },
        { 3, 1000 }
    };

    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "KopfDataIdIndex" })]
    public Guid KopfDataId { get; set; }

    [SugarColumn(IndexGroupNameList = new[] { "RechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }

    [SugarColumn(IsNullable = true)] public string ArtikelNr { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string ArtikelBezeichnung1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string ArtikelBezeichnung2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LeistungsVerzeichnisNr { get; set; } = string.Empty;
    public decimal PosNrHw { get; set; }
    [SugarColumn(IsNullable = true)] public string PositionsKennzeichen { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string PositionsTyp { get; set; } = string.Empty;
    public decimal PosNrGH { get; set; }
    [SugarColumn(IsNullable = true)] public string TechnischeKlaerung { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Mengeneinheit { get; set; } = string.Empty;
    public decimal AuftragsMenge { get; set; }
    [SugarColumn(IsNullable = true)] public string PreisKennzeichen { get; set; } = string.Empty;
    public decimal EinzelpreisBruttoJePE { get; set; }
    [SugarColumn(IsNullable = true)] public string? Preiseinheit { get; set; }
    public decimal NettoPosWertGes { get; set; }
    public decimal Rabatt1 { get; set; }
    public decimal Rabatt2 { get; set; }
    public decimal MwSTProzent { get; set; }
    [SugarColumn(IsNullable = true)] public string LagerKennzeichen { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Abschlagskennzeichen { get; set; } = string.Empty;

    /// <summary>
    /// A zero or negative quantity yields 0 instead of dividing; for example, a total of 50 for 4
    /// units gives 12.5. PreiseinheitMenge is not applied here.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public decimal NettoPosWertEP =>
        // EK/PE = Nettoposwert geteilt durch Auftragsmenge
        AuftragsMenge > 0 ? NettoPosWertGes / AuftragsMenge : 0;

    [SugarColumn(IsIgnore = true)] public decimal PreiseinheitMenge
    {
        get
        {
            int result = 1;
            try
            {
                // Convert.ToInt16 turns a null Preiseinheit into 0, so null gives 1, and "2" gives
                // 100. Text that is not a number, or a code outside 0-3, throws, and the empty
                // catch leaves the default of 1.
                result = _preiseinheit[Convert.ToInt16(Preiseinheit)];
            }
            catch (Exception)
            {
            }

            return result;
        }
    }

    #endregion
}
