/*
 * Four chart metric aggregation options: automatic, keep current, not aggregated, or by days.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum ChartViewMetricsAggregationMode
    {
        Automatic,
        KeepAsCurrent,
        NotAggregated,
        AggregatedByDays
    }
}
