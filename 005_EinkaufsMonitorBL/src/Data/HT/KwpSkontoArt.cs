namespace EinkaufsMonitorBL.Data.HT
{
	/// <summary>
	/// Art der Skonto-/Nettofrist in den KWP-Lieferantenkonditionen (adrKonditionen.SkontoArt).
	/// </summary>
	public enum KwpSkontoArt
	{
		/// <summary>Tage ab Belegdatum</summary>
		KalendertageBilanzStichtag = 0,
		/// <summary>immer am x. des Monats</summary>
		TagImMonat = 1,
		Arbeitstage = 2,
		/// <summary>am x. des nächsten Monats</summary>
		TagImFolgemonat = 3,
		/// <summary>am x. des übernächsten Monats</summary>
		TagImFolgenachfolgemonat = 4
	}
}
