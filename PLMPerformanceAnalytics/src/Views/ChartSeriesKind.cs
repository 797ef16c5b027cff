/*
 * Six chart series kinds; Unknown is 0, so it is the enum's default value.
 */
namespace PLMPerformanceAnalytics.Views
{
    public enum ChartSeriesKind
    {
        Unknown,
        Performance,
        Ping,
        UserCount,
        AggregationStandardDeviationRange,
        AggregationMinMaxRange
    }
}
