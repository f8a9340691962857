/*
 * Defines two data carriers: a mutable result with a success flag, a number, a key and a note, and
 * an immutable record pairing a position with a decimal quantity.
 */
#nullable enable
using System.Text.Json;
using System.Text.Json.Serialization;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Workflow {
	public class BestellPosErgebnis {
		public bool Success { get; set; }
		public int NewBestLfdNr { get; set; }
		/// <summary>
		/// Both strings start empty, so an unset key or note reads as empty rather than null under
		/// nullable checking.
		/// </summary>
		public string NewBestKey { get; set; } = string.Empty;
		public string Hinweis  { get; set; } = string.Empty;
	}

	public record BstLagerBuchungsPosition (BelegPosition Position, decimal Menge);
}
