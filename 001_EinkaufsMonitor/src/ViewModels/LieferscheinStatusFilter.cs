/*
 * Holds a display text paired with the status filter type value it represents.
 */
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitor.ViewModels
{
  public class LieferscheinStatusFilter
  {
    public string Text { get; set; }

    public LieferscheinStatusFilterType StatusFilterType { get; set; }
  }
}
