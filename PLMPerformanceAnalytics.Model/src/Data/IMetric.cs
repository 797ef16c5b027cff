/*
 * Read-only contract for one metric value: its series, result, UTC timestamp, time zone,
 * aggregation flag and count.
 */
using System;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Model.Data;

public interface IMetric
{
    MetricSerie MetricSerie { get; }
    float ResultValue { get; }
    DateTime MeasureTimestampUtc { get; }
    TimeZoneInfo MeasureTimeZoneInfo { get; }
    bool IsAggregatedMetric { get; }
    int AggregatedMetricCount { get; }
}
