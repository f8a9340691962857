/*
 * Holds invoices split into three lists, EigeneRechnungen, VertretungsRechnungen and
 * UebersichtRechnungen, together with check-type labels and a computed total.
 */
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Transfer {
    public class RechnungenKategorien {
        /// <summary>
        /// The lists start empty rather than null, so GesamtAnzahl can count them without null
        /// checks unless a setter assigns null.
        /// </summary>
        public List<BelegData> EigeneRechnungen { get; set; } = new List<BelegData>();
        public List<BelegData> VertretungsRechnungen { get; set; } = new List<BelegData>();
        public List<BelegData> UebersichtRechnungen { get; set; } = new List<BelegData>();

        // Prüfungsarten für verschiedene Kategorien 
        public string PersoenlichePruefungsart { get; set; }
        public string UebersichtPruefungsart { get; set; }
        public string UebersichtScopeLabel { get; set; }

        // Berechnete Eigenschaft für Gesamtanzahl
        public int GesamtAnzahl => EigeneRechnungen.Count + VertretungsRechnungen.Count + UebersichtRechnungen.Count;
    }
}
