/*
 * Stores a file's raw bytes and its type as a row in the Datei table, linked to a Beleg through
 * BelegId and indexed ascending on it.
 */
using EinkaufsMonitor.BL.Data.Types.HT;

using SolmeRo.Common.Data.Types;

using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.HT
{
	[SugarIndex("{table}_index_BelegId", "BelegId", OrderByType.Asc)]
	[SugarTable("Datei", "Datei", IsDisabledDelete = true)]
	public class Datei : Base
	{
		public Guid BelegId { get; set; }

		[SugarColumn(IsNullable = true, IsArray = true)]
		public byte[] DateiDaten { get; set; }

		[SugarColumn(IsNullable = true)]
		public string DateiTyp { get; set; }
	}
}
