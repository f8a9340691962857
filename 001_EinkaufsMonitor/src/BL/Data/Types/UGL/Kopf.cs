/*
 * Holds one UGL header row, linked to a UglDaten and a Rechnung through two indexed Guid columns.
 * Header fields, dates included, stay as the raw strings from the source; for example,
 * UglDataAccessSqlSugar matches VorgangsDatum as yyyyMMdd text. Address, positions, surcharges and
 * texts are in-memory only and come from their own tables via KopfDataId. Version is worked out
 * from VersionsNr each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Security;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class Kopf : Base
{
    #region public properties

    [SugarColumn(IndexGroupNameList = new[] { "KopfUglDataIdIndex" })]
    public Guid UglDataId { get; set; }

    [SugarColumn(IndexGroupNameList = new[] { "KopfRechnungDataIdIndex" })]
    public Guid RechnungDataId { get; set; }

    /// <summary>
    /// Unlike the other UGL tables, these string columns are not marked nullable, so the database
    /// rejects NULL for them.
    /// </summary>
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


    [SugarColumn(IsIgnore = true)] public Adresse? Adressdaten { get; set; }
    [SugarColumn(IsIgnore = true)] public List<Position> Positionsdaten { get; set; } = new();
    [SugarColumn(IsIgnore = true)] public List<PositionZuschlag> Positionzuschlagsdaten { get; set; } = new();
    [SugarColumn(IsIgnore = true)] public List<PositionText> Positiontextdaten { get; set; } = new();
    [SugarColumn(IsIgnore = true)] public Version Version => GetVersion();

    #endregion

    #region private methods

    /// <summary>
    /// Reads the major number from characters 0-1 and the minor number from characters 3-4,
    /// skipping the separator at index 2, so "04.00" gives 4.0. A VersionsNr shorter than five
    /// characters throws ArgumentOutOfRangeException, and non-digit parts throw FormatException.
    /// Reading Version on a Kopf with the default empty VersionsNr therefore throws.
    /// </summary>
    private Version GetVersion()
    {
        string vh = VersionsNr.Substring(0, 2);
        string vu = VersionsNr.Substring(3, 2);
        return new Version(Convert.ToInt16(vh), Convert.ToInt16(vu));
    }

    #endregion
}
