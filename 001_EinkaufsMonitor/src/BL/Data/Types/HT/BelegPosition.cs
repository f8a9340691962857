/*
 * One persisted row per document position, mapped by SqlSugar to the BelegPosition table and
 * indexed ascending on BelegId for lookups by parent document. The same entity holds normal,
 * surcharge and text positions. PositionsArt tells which group of fields FromUGL filled; fields of
 * the other kinds keep their defaults.
 */
using EinkaufsMonitor.BL.Data.Types.HT;

using SolmeRo.Common.Data.Types;

using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.HT
{
	[SugarIndex("{table}_index_BelegId", "BelegId", OrderByType.Asc)]
	[SugarTable("BelegPosition", "BelegPosition", IsDisabledDelete = true)]
	public class BelegPosition : Base
	{
		/// <summary>
		/// Parent link, set from the Beleg's ID when FromUGL creates the position.
		/// </summary>
		public Guid BelegId { get; set; }

		/// <summary>
		/// Normal, Zuschlag or Text, as set by FromUGL. CalculateNettoGes counts only Normal rows
		/// in the net total.
		/// </summary>
		public PositionsArt PositionsArt { get; set; }


		/// <summary>
		/// The column allows NULL, but the property is a non-nullable decimal, so in memory an
		/// unset value is 0.
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public decimal PositionsNummerLieferant { get; set; } = default!;

		[SugarColumn(IsNullable = true)]
		public decimal PositionsNummerKunde { get; set; } = default!;

		[SugarColumn(IsNullable = true)]
		public decimal Rabatt1 { get; set; } = default!;

		[SugarColumn(IsNullable = true)]
		public decimal Rabatt2 { get; set; } = default!;

		[SugarColumn(IsNullable = true)]
		public decimal ZuschlagTagespreis { get; set; } = default!;


		/// <summary>
		/// String columns start as empty strings rather than null, so unset text fields hold "".
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public string ArtikelNummerLieferant { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string ArtikelNummerKunde { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string ArtikelName { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string ArtikelBeschreibung1 { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string ArtikelBeschreibung2 { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Infotext1 { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Infotext2 { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Infotext3 { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string LeistungsVerzeichnisNummer { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string PositionsKennzeichen { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string PositionsTyp { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string TechnischeKlaerung { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string LagerKennzeichen { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Abschlagskennzeichen { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Mengeneinheit { get; set; } = string.Empty;

		/// <summary>
		/// For normal positions this is the ordered quantity from the UGL position.
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public decimal Menge { get; set; } = 0.0m;

		[SugarColumn(IsNullable = true)]
		public decimal PreiseinheitMenge { get; set; } = 0.0m;

		/// <summary>
		/// For surcharge rows this holds the surcharge's net position value.
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public decimal NettoBetragGesamt { get; set; } = 0.0m;

		/// <summary>
		/// Derived as unit price times PreiseinheitMenge.
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public decimal NettoBetragEinzelpreisJePE { get; set; } = 0.0m;

		[SugarColumn(IsNullable = true)]
		public decimal MwStProzent { get; set; } = 0.0m;

		[SugarColumn(IsNullable = true)]
		public decimal MwStBetrag { get; set; } = 0.0m;

		/// <summary>
		/// Surcharge fields, filled only for Zuschlag positions.
		/// </summary>
		[SugarColumn(IsNullable = true)]
		public string Zuschlagstyp { get; set; } = string.Empty;

		[SugarColumn(IsNullable = true)]
		public string Zuschlagbezeichnung { get; set; } = string.Empty;


		[SugarColumn(IsNullable = true)]
		public string LieferscheinNummer { get; set; } = string.Empty;
	}
}
