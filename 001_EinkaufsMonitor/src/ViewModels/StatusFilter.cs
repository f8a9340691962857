using EinkaufsMonitor.BL.Managers;
using EinkaufsMonitor.DataModel;
using EinkaufsMonitor.Enums;
using EinkaufsMonitor.Resources;
using EinkaufsMonitor.Views;
using OperationPlanung.DataModel;
using Dorbenix.Messaging;
using Dorbenix.Messaging.Messages;

namespace EinkaufsMonitor.ViewModels {
    /// <summary>
    /// Pairs a display label with the filter kind it selects. Neither property is validated, so
    /// Text may be null and any StatusFilterTypes value is accepted.
    /// </summary>
    public class StatusFilter {
        public string Text { get; set; }
        public StatusFilterTypes StatusFilterType { get; set; }
    }
}
