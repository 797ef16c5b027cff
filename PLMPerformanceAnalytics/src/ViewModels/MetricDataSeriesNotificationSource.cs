/*
 * Relays three notifications, with no data, from callers of the On methods to subscribers. Each
 * event is raised with EventArgs.Empty and skipped when nobody has subscribed.
 */
using System;

namespace PLMPerformanceAnalytics.ViewModels
{
  public class MetricDataSeriesNotificationSource
  {
    public event EventHandler<EventArgs> SortOrderChanged;
    public event EventHandler<EventArgs> SelectionChanged;
    public event EventHandler<EventArgs> SelectedAsActiveChanged;

    public void OnSortOrderChanged()
    {
      SortOrderChanged?.Invoke(this, EventArgs.Empty);
    }

    public void OnSelectionChanged()
    {
      SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void OnSelectedAsActiveChanged()
    {
      SelectedAsActiveChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
