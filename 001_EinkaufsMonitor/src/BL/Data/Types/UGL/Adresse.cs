/*
 * Stores one address row tied to a UGL Kopf through KopfDataId. It holds three name lines, street,
 * country, postal code, place, GPS, format and delivery contact and notes. All text columns accept
 * NULL in the database and start as empty strings in memory.
 */
using System;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.SqlSugar;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class Adresse : Base
{
    #region public properties

    /// <summary>
    /// Holds the ID of the owning Kopf. IndexGroupNameList creates an index named
    /// AdresseKopfDataIdIndex on it, so the addresses of a Kopf can be looked up by this column.
    /// </summary>
    [SugarColumn(IndexGroupNameList = new[] { "AdresseKopfDataIdIndex" })]
    public Guid KopfDataId { get; set; }

    [SugarColumn(IsNullable = true)] public string Name1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Name2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Name3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Strasse { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Land { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string PLZ { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Ort { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string GPS { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Format { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Lieferkontakt { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Lieferhinweis { get; set; } = string.Empty;

    #endregion
}
