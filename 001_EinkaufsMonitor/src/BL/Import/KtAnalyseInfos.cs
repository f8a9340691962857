/*
 * Holds one analysis result: the scanned text plus the found project and order numbers.
 */
using System.Collections.Generic;

namespace EinkaufsMonitor.BL.Import;

	public class KtAnalyseInfos
	{
		public string Xml { get; set; }

		#region Listen
		public List<string> ProjektNrListFixed { get; set; } = new();
		public List<string> BestellNrListFixed { get; set; } = new();
		#endregion
	}
