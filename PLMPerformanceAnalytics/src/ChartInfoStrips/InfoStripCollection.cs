/*
 * Observable list of InfoStrip items that raises collection change notifications.
 */
namespace PLMPerformanceAnalytics.ChartInfoStrips;
using System.Collections.ObjectModel;

public class InfoStripCollection : ObservableCollection<InfoStrip>
{
}
