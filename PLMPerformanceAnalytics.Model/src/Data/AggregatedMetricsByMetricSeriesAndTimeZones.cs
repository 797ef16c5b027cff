/*
 * Groups aggregated metrics by each pair of metric series and aggregation time zone, over a
 * read-only dictionary passed in at construction, and lets callers enumerate every group or fetch
 * one.
 */
using System;
using System.Collections.Generic;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Model.Data;

public class AggregatedMetricsByMetricSeriesAndTimeZones
{
    private readonly IReadOnlyDictionary<(MetricSerie, TimeZoneInfo), ICollection<AggregatedMetrics>> data;

    public AggregatedMetricsByMetricSeriesAndTimeZones(
        IReadOnlyDictionary<(MetricSerie, TimeZoneInfo), ICollection<AggregatedMetrics>> data)
    {
        this.data = data;
    }

    public int DistinctMetricSerieAndAggregationTimeZoneCount => data.Count;

    /// <summary>
    /// Yields lazily from the dictionary, one tuple per key, in the dictionary's own order.
    /// </summary>
    public IEnumerable<(MetricSerie metricSerie, TimeZoneInfo timeZoneInfo, ICollection<AggregatedMetrics> aggregatedMetricsByAggregationDate)> GetAll()
    {
        foreach (var p in data)
        {
            var metricSerie = p.Key.Item1;
            var aggregationTimeZoneInfo = p.Key.Item2;
            var aggregatedMetrics = p.Value;
            yield return new ValueTuple<MetricSerie, TimeZoneInfo, ICollection<AggregatedMetrics>>(metricSerie,
                aggregationTimeZoneInfo, aggregatedMetrics);
        }
    }

    /// <summary>
    /// Returns the shared empty array when the pair is absent, so callers never get null, but that
    /// collection is fixed-size and Add on it throws NotSupportedException. Finding a group depends
    /// on how MetricSerie and TimeZoneInfo compare equal.
    /// </summary>
    public ICollection<AggregatedMetrics> GetBy(MetricSerie metricSerie, TimeZoneInfo timeZoneInfo)
    {
        if (!data.TryGetValue((metricSerie, timeZoneInfo), out var result))
        {
            result = Array.Empty<AggregatedMetrics>();
        }
        return result;
    }
}
