/*
 * Pairs a text with a StatusFilterTypes value, imported from Views.
 */
using EinkaufsMonitor.Views;

namespace EinkaufsMonitor.ViewModels {
    public class StatusFilter {
        public string Text { get; set; }
        public StatusFilterTypes StatusFilterType { get; set; }
    }
}
