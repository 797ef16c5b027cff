/*
 * Holds one precomputed summary of a metric series' measures for one aggregation date in one
 * aggregation time zone: the count, minimum, maximum, average and standard deviation, plus the
 * earliest and latest measure timestamps in UTC and in both zones. All values arrive through the
 * constructor and are read-only afterwards; only the attached MetricSerie and the two cached
 * TimeZoneInfo objects change later. Through IMetric it can stand where a single Metric is
 * expected, reporting its average as the result value, its earliest timestamp as the measure time
 * and MetricCount as the aggregated count.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Model.Data;

public class AggregatedMetrics : IMetric
{
    public AggregatedMetrics(
        Guid metricSerieId,
        short aggregationTimeZoneIndex,
        DateTime aggregationDate,
        int metricCount,
        float minResultValue,
        float maxResultValue,
        float averageResultValue,
        float standardDeviation,
        DateTime earliestMeasureTimestampUtc,
        DateTime latestMeasureTimestampUtc,
        short measureTimeZoneIndex,
        DateTimeOffset earliestMeasureTimestampAtAggregationTimeZone,
        DateTimeOffset latestMeasureTimestampAtAggregationTimeZone,
        DateTimeOffset earliestMeasureTimestampAtMeasureTimeZone,
        DateTimeOffset latestMeasureTimestampAtMeasureTimeZone)
    {
        MetricSerieId = metricSerieId;
        AggregationTimeZoneIndex = aggregationTimeZoneIndex;
        AggregationDate = aggregationDate;
        MetricCount = metricCount;
        MinResultValue = minResultValue;
        MaxResultValue = maxResultValue;
        AverageResultValue = averageResultValue;
        StandardDeviation = standardDeviation;
        EarliestMeasureTimestampUtc = earliestMeasureTimestampUtc;
        LatestMeasureTimestampUtc = latestMeasureTimestampUtc;
        MeasureTimeZoneIndex = measureTimeZoneIndex;
        EarliestMeasureTimestampAtAggregationTimeZone
            = earliestMeasureTimestampAtAggregationTimeZone;
        LatestMeasureTimestampAtAggregationTimeZone
            = latestMeasureTimestampAtAggregationTimeZone;
        EarliestMeasureTimestampAtMeasureTimeZone
            = earliestMeasureTimestampAtMeasureTimeZone;
        LatestMeasureTimestampAtMeasureTimeZone
            = latestMeasureTimestampAtMeasureTimeZone;
    }

    /// <summary>
    /// MetricSerieId, AggregationTimeZoneIndex and AggregationDate form the composite key in that
    /// column order, so one row exists per series, zone and date.
    /// </summary>
    [Key]
    [Column(Order = 0)]
    public Guid MetricSerieId { get; }

    [NotMapped] public MetricSerie? MetricSerie { get; set; }

    /// <summary>
    /// Accepts only a series whose Id equals MetricSerieId and throws ArgumentException naming both
    /// ids otherwise, so the navigation cannot point at a different series than the key.
    /// </summary>
    public void SetMetricSerie(MetricSerie metricSerie)
    {
        if (metricSerie.Id != MetricSerieId)
            throw new ArgumentException(
                $@"The {nameof(metricSerie)} must have the same Id value as the {nameof(MetricSerieId)} property currently has. {nameof(metricSerie)}.Id={metricSerie.Id}; {nameof(MetricSerieId)}={MetricSerieId}",
                nameof(metricSerie));

        MetricSerie = metricSerie;
    }

    [Key]
    [Column(Order = 1)]
    public short AggregationTimeZoneIndex { get; }

    /// <summary>
    /// Resolved from the stored index through TimeZoneInfoSource on first read and then cached in
    /// the field below, so the lookup runs at most once per instance.
    /// </summary>
    [NotMapped]
    public TimeZoneInfo AggregationTimeZoneInfo => aggregationTimeZoneInfo
                                                   ??= TimeZoneInfoSource.TimeZoneInfosByIndex[
                                                       AggregationTimeZoneIndex];

    private TimeZoneInfo? aggregationTimeZoneInfo;

    [Key]
    [Column(Order = 2)]
    public DateTime AggregationDate { get; }

    public int MetricCount { get; }
    int IMetric.AggregatedMetricCount => MetricCount;

    public float MinResultValue { get; }

    public float MaxResultValue { get; }

    public float AverageResultValue { get; }

    public float StandardDeviation { get; }

    public DateTime EarliestMeasureTimestampUtc { get; }

    public DateTime LatestMeasureTimestampUtc { get; }

    public short MeasureTimeZoneIndex { get; }

    /// <summary>
    /// Uses the same lazy lookup and caching as AggregationTimeZoneInfo, but with
    /// MeasureTimeZoneIndex.
    /// </summary>
    [NotMapped]
    public TimeZoneInfo MeasureTimeZoneInfo => measureTimeZoneInfo
                                               ??= TimeZoneInfoSource.TimeZoneInfosByIndex[
                                                   MeasureTimeZoneIndex];

    private TimeZoneInfo? measureTimeZoneInfo;

    /// <summary>
    /// These timestamps are stored as DateTimeOffset, so each one keeps the UTC offset of its own
    /// zone.
    /// </summary>
    public DateTimeOffset EarliestMeasureTimestampAtAggregationTimeZone { get; }
    public DateTimeOffset LatestMeasureTimestampAtAggregationTimeZone { get; }

    public DateTimeOffset EarliestMeasureTimestampAtMeasureTimeZone { get; }
    public DateTimeOffset LatestMeasureTimestampAtMeasureTimeZone { get; }

    /// <summary>
    /// Throws InvalidOperationException when no series is attached; the class has no ToString
    /// override, so the message shows only the type name.
    /// </summary>
    MetricSerie IMetric.MetricSerie =>
        MetricSerie ?? throw new InvalidOperationException(
            $"The MetricSerie of the Metric {this} is not available.");

    /// <summary>
    /// For example, an aggregate of the three measures 2, 4 and 6 reports 4 here and 3 through
    /// AggregatedMetricCount.
    /// </summary>
    float IMetric.ResultValue => AverageResultValue;
    DateTime IMetric.MeasureTimestampUtc => EarliestMeasureTimestampUtc;

    [NotMapped] bool IMetric.IsAggregatedMetric => true;
}
