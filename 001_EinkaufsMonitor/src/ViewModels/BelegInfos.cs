/*
 * Holds two strings and one flag; it has no logic.
 */
namespace EinkaufsMonitor.ViewModels {
    public class BelegInfos
    {
        public string SummeBestellWert { get; set; }
        public string BestellFortschritt { get; set; }
        public bool BestellwertMatch { get; set; }
    }

}
