/*
 * Pairs a text with a GSFilterTypes value, imported from Views.
 */
using EinkaufsMonitor.Views;

namespace EinkaufsMonitor.ViewModels {
    public class GSFilter
    {
        public string Text { get; set; }
        public GSFilterTypes GSFilterType { get; set; }
    }

}
