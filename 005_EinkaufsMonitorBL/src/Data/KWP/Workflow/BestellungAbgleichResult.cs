using System;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
    /// <summary>
    /// Outcome of matching one order against delivered positions: a header status plus one entry
    /// per compared pair.
    /// </summary>
    public class BestellungAbgleichResult
    {
        public Types.Bestellung Bestellung { get; set; }
        public BestellungAbgleichStatus HeaderStatus { get; set; }
        /// <summary>
        /// Starts empty, never null, so callers can iterate without a check.
        /// </summary>
        public List<BestellungAbgleichEintrag> Eintraege { get; set; } = new List<BestellungAbgleichEintrag>();
        /// Erklärender Klartext bei HeaderStatus == ErforderlichManuell (z.B. "Kein BestKey").  Leer sonst.
        public string Hinweis { get; set; } = string.Empty;
    }

    /// <summary>
    /// One matched pair; either side may be absent when a position has no counterpart.
    /// </summary>
    public class BestellungAbgleichEintrag
    {
        public BelegPosition UglPosition { get; set; }
        public Types.BestellPos BestellPosition { get; set; }
        public PositionAbgleichStatus Status { get; set; }

        /// Historische Vorlieferungsmenge (Summe VorlPosAnzahl über alle bisherigen Lieferungen).  Mantis 3843
        public double? BereitsGeliefertMenge { get; set; }
        /// Anzahl früherer Vorlieferungsbelege für diese Position.  Mantis 3843
        public int AnzahlVorlieferungen { get; set; } = 0;
        /// Liefertag der letzten früheren Vorlieferung.  Mantis 3843
        public DateTime? LetzteVorlieferungAm { get; set; }
        /// Ist diese UGL-Position selbst schon einmal ins Bestandslager gebucht worden.  Mantis 3843.
        public bool IstGebucht { get; set; }
        /// Ist der Beleg dieser Position mit einer Eingangsrechnung (ER) verknüpft.  Mantis 3843
        public bool IstErVerknuepft { get; set; }
        /// Eingangsrechnungsnummer, mit der der Beleg verknüpft ist; null/leer wenn nicht verknüpft.  Mantis 3843
        public string ErRechNr { get; set; } = string.Empty;
    }
}
