/*
 * Pairs a free-text search with an EingangFilterTypes value.
 */
namespace EinkaufsMonitor.ViewModels
{
    public class EingangsFilter
    {
        public string Text { get; set; }
        public EingangFilterTypes EingangFilterType { get; set; }
    }
}
