/*
 * Maps a Beleg row for SqlSugar as one flat table. It holds header data, three totals, two Skonto
 * terms, and customer, delivery and supplier addresses. Attributes on the class and its properties
 * drive SqlSugar's code-first schema: table name, non-unique indexes, nullable columns and JSON
 * columns. Positions and the attached file are kept only in memory, so they must be loaded and
 * stored through their own types. Extra address lines are kept as lists of Adresszusatz serialized
 * to JSON text.
 */
using System;
using System.Collections.Generic;
using SolmeRo.Common.Data.SqlSugar;
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.HT;

/// <summary>
/// The table name and the table description are both "Beleg". IsDisabledDelete keeps SqlSugar's
/// code-first sync from dropping existing columns that no longer have a matching property.
/// </summary>
[SugarTable("Beleg", "Beleg", IsDisabledDelete = true)]
[SugarIndex("{table}_index_BelegArt", nameof(BelegArt), OrderByType.Asc, false)]
[SugarIndex("{table}_index_BelegNummer", nameof(BelegNummer), OrderByType.Asc, false)]
[SugarIndex("{table}_index_BestellNummer", nameof(BelegNummer), OrderByType.Asc, false)]
[SugarIndex("{table}_index_ProjektNummer", nameof(ProjektNummer), OrderByType.Asc, false)]
[SugarIndex("{table}_index_VorgangsNummer", nameof(VorgangsNummer), OrderByType.Asc, false)]
[SugarIndex("{table}_index_BelegDatum", nameof(BelegDatum), OrderByType.Asc, false)]
[SugarIndex("{table}_index_KundenauftragsNummer", nameof(KundenauftragsNummer), OrderByType.Asc, false)]
[SugarIndex("{table}_index_KundenauftragsText", nameof(KundenauftragsText), OrderByType.Asc, false)]
[SugarIndex("{table}_index_DateiNameNeu", nameof(DateiNameNeu), OrderByType.Asc, false)]
public class Beleg : Base
{
    /// <summary>
    /// IsIgnore members are not part of the table: SqlSugar neither reads nor writes them, so
    /// positions and the file must be filled and saved separately.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public List<BelegPosition>? Positionen { get; set; } = default!;
    [SugarColumn(IsIgnore = true)] public Datei? Datei { get; set; }

    /// <summary>
    /// IsNullable only lets the database column hold NULL. For the non-nullable C# types further
    /// down (DateTime, decimal, bool, int), the property itself can never be null.
    /// </summary>
    [SugarColumn(IsNullable = true)] public string Mandant { get; set; }
    [SugarColumn(IsNullable = true)] public string BelegArt { get; set; }
    [SugarColumn(IsNullable = true)] public string BelegNummer { get; set; } = string.Empty;
    /// <summary>
    /// Nullable flags like this one have three states, and null means the value was not set.
    /// </summary>
    [SugarColumn(IsNullable = true)] public bool? BelegVonLieferant { get; set; }
    [SugarColumn(IsNullable = true)] public DateTime BelegDatum { get; set; }
    [SugarColumn(IsNullable = true)] public DateTime? LieferDatum { get; set; }
    [SugarColumn(IsNullable = true)] public string BestellNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public DateTime? BestellDatum { get; set; }
    [SugarColumn(IsNullable = true)] public string ProjektNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string VorgangsNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public DateTime? FaelligkeitsDatum { get; set; }
    [SugarColumn(IsNullable = true)] public string Kommision { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public bool? Komplett { get; set; }
    [SugarColumn(IsNullable = true)] public string Waehrung { get; set; } = string.Empty;
    /// <summary>
    /// Document totals. Nothing in this class keeps them consistent with each other or with the
    /// positions.
    /// </summary>
    [SugarColumn(IsNullable = true)] public decimal BruttoGesamtBetrag { get; set; }
    [SugarColumn(IsNullable = true)] public decimal NettoGesamtBetrag { get; set; }
    [SugarColumn(IsNullable = true)] public decimal MwStGesamtBetrag { get; set; }
    /// <summary>
    /// A Skonto base, then two sets of amount, percent and date. Each is nullable, so a Beleg
    /// without Skonto stores NULL rather than zero.
    /// </summary>
    [SugarColumn(IsNullable = true)] public decimal? SkontoBasis { get; set; }
    [SugarColumn(IsNullable = true)] public decimal? SkontoBetrag1 { get; set; }
    [SugarColumn(IsNullable = true)] public decimal? SkontoProzent1 { get; set; }
    [SugarColumn(IsNullable = true)] public DateTime? SkontoDatum1 { get; set; }
    [SugarColumn(IsNullable = true)] public decimal? SkontoBetrag2 { get; set; }
    [SugarColumn(IsNullable = true)] public decimal? SkontoProzent2 { get; set; }
    [SugarColumn(IsNullable = true)] public DateTime? SkontoDatum2 { get; set; }
    [SugarColumn(IsNullable = true)] public bool? Abbuchung { get; set; }
    [SugarColumn(IsNullable = true)] public string KundenNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenauftragsNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenauftragsText { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenName1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenName2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenName3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string Besteller { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string KundenAdressePLZ { get; set; }
    [SugarColumn(IsNullable = true)] public string KundenAdresseOrt { get; set; }
    [SugarColumn(IsNullable = true)] public string KundenAdresseStrasse { get; set; }
    /// <summary>
    /// IsJson makes SqlSugar serialize the list to JSON text in a column of length 8192. The
    /// delivery and supplier address extras use the same scheme.
    /// </summary>
    [SugarColumn(IsJson = true, IsNullable = true, Length = 8192)] public List<Adresszusatz>? KundenAdresseZusatzJson { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferAdresseName1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferAdresseName2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferAdresseName3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferAdressePLZ { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferAdresseOrt { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferAdresseStrasse { get; set; }
    [SugarColumn(IsJson = true, IsNullable = true, Length = 8192)] public List<Adresszusatz>? LieferAdresseZusatzJson { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferantenNummer { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantKatalogName { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantAdressKuerzel { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantName1 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantName2 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantName3 { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string LieferantAdressePLZ { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferantAdresseOrt { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferantAdresseStrasse { get; set; }
    [SugarColumn(IsNullable = true)] public string LieferantUsStId { get; set; }

    [SugarColumn(IsJson = true, IsNullable = true, Length = 8192)]
    public List<Adresszusatz>? LieferantAdresseZusatzJson { get; set; }

    [SugarColumn(IsNullable = true)] public string Sachbearbeiter { get; set; } = string.Empty;
    [SugarColumn(IsNullable = true)] public string? DateiNameNeu { get; set; }
    [SugarColumn(IsNullable = true)] public string? DateiNameOriginal { get; set; }
    /// <summary>
    /// Stored as plain text of up to 8192 characters. Unlike the Zusatz lists it is not mapped with
    /// IsJson, so any JSON here is read and written by callers as a string.
    /// </summary>
    [SugarColumn(IsNullable = true, Length = 8192)] public string? StatusJson { get; set; }
    [SugarColumn(IsNullable = true, Length = 8192)] public string? Info { get; set; }
    [SugarColumn(IsNullable = true)] public bool? PruefungKomplett { get; set; }
    [SugarColumn(IsNullable = true)] public bool KeinePruefung { get; set; }
    [SugarColumn(IsNullable = true)] public int EingangStatus { get; set; }
    /// <summary>
    /// Raw hash bytes stored in a binary column. The algorithm is chosen by the code that fills it.
    /// </summary>
    [SugarColumn(IsNullable = true)] public byte[] FileHash { get; set; }
    [SugarColumn(IsNullable = true)] public string ExterneAuftragsNummer { get; set; }
    [SugarColumn(IsNullable = true)] public string ReferenzBeleg { get; set; }
}
