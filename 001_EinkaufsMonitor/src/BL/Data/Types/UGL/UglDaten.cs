/*
 * Stores the root record of an imported UGL file. It holds original and new file names,
 * ProjektNummer and VorgangsNummer (both indexed), Anfrageart, GH catalog name and address code,
 * and processing flags. Rechnung, Ende, version, the Kopf list and the net total live in memory
 * only. The child tables point back to this row through UglDataId.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.UGL;

public class UglDaten : Base
{
    #region public properties
    public bool VomGH { get; set; }

    [SugarColumn(IsNullable = true)]
    public string? DateinameOriginal { get; set; }

    [SugarColumn(IsNullable = true)]
    public string? DateinameNeu { get; set; }

    [SugarColumn(IsNullable = true, IndexGroupNameList = new[] { "UglDatenProjektNummerIndex" })]
    public string? ProjektNummer { get; set; }

    [SugarColumn(IsNullable = true, IndexGroupNameList = new[] { "UglDatenVorgangsNummerIndex" })]
    public string? VorgangsNummer { get; set; }

    [SugarColumn(IsNullable = true)]
    public string? Anfrageart { get; set; }

    /// <summary>
    /// Stored in the column GHKennzeichen even though the property is named GHKatalogName, so raw
    /// SQL must use the column name.
    /// </summary>
    [SugarColumn(IsNullable = true, ColumnName = "GHKennzeichen")]
    public string? GHKatalogName { get; set; }

    /// <summary>
    /// The column accepts NULL, but as a non-nullable bool the property always holds true or false.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public bool Weiterverarbeitet { get; set; }

    [SugarColumn(IsNullable = true)]
    public bool VerbuchtBstLager { get; set; }

    [SugarColumn(IsIgnore = true)]
    public Rechnung? Rechnungsdaten { get; set; }

    [SugarColumn(IsIgnore = true)]
    public Ende? Endedaten { get; set; }

    [SugarColumn(IsIgnore = true)]
    public Version? UglVersion { get; set;}

    [SugarColumn(IsIgnore = true)]
    public List<Kopf> Kopfdaten { get; set; } = new List<Kopf>();

    /// <summary>
    /// Not stored. Whoever assembles the data has to fill it, since nothing here computes it.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public decimal TotalNetto { get; set; }

    [SugarColumn(IsNullable = true)]
    public string? GHAdrKuerzel { get; set; }
    #endregion
}
