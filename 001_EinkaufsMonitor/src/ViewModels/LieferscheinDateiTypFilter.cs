/*
 * Holds a display text together with the filter type value it stands for.
 */
namespace EinkaufsMonitor.ViewModels
{
  public class LieferscheinDateiTypFilter
  {
    public string Text { get; set; }

    public LieferscheinDateiTypFilterType FilterType { get; set; }
  }
}
