/*
 * Pairs a time zone with the collection of aggregated metrics computed in it. Both are set once in
 * the constructor, and the collection reference is stored as passed.
 */
namespace PLMPerformanceAnalytics.Model.Data;

public class TimeZoneAggregatedMetrics
{
    public TimeZoneInfo AggregationTimeZoneInfo { get; }
    public ICollection<AggregatedMetrics> AggregatedMetrics { get; }

    public TimeZoneAggregatedMetrics(TimeZoneInfo aggregationTimeZoneInfo, ICollection<AggregatedMetrics> aggregatedMetrics)
    {
        AggregationTimeZoneInfo = aggregationTimeZoneInfo;
        AggregatedMetrics = aggregatedMetrics;
    }
}
