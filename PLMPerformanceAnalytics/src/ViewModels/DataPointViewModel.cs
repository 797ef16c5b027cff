/*
 * Wraps one metric for charting and display, giving its timestamp in UTC, in the view time zone
 * passed to the constructor, and in the metric's own measure time zone, along with its Y value.
 * For aggregated metrics it also gives min/max and a band of average plus or minus one standard
 * deviation. Converted timestamps and their formatted strings are computed on first read and kept
 * in nullable fields. A view time zone therefore stays in effect for the instance's whole life,
 * and a different zone needs a new instance. A lazily created JobLogCacheType keeps per-point
 * job-log lookups, each recording whether it was tried, its value and any failure reason.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Catel.MVVM;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model.Data;
using TimeZoneInfo = System.TimeZoneInfo;

namespace PLMPerformanceAnalytics.ViewModels;

public class DataPointViewModel
{   
    /// <summary>
    /// Each of these stays null until the matching property is first read and is never reset
    /// afterwards.
    /// </summary>
    private string? measureTimestampUtcFormatted;
    private DateTime? measureTimestampViewTimeZone;
    private string? measureTimestampViewTimeZoneFormatted;
    private DateTime? measureTimestampMeasureTimeZone;
    private string? measureTimestampMeasureTimeZoneFormatted;

    private DateTime? xValue;

    private JobLogCacheType? jobLogCache;

    public DataPointViewModel(IMetric metric, TimeZoneInfo viewTimeZoneInfo)
    {
        ViewTimeZoneInfo = viewTimeZoneInfo;
        Metric = metric;
        // Null when the metric is not an AggregatedMetrics, in which case the aggregation members
        // below return "n/a" or null.
        AggregatedMetrics = metric as AggregatedMetrics;        
    }

    public IMetric Metric { get; }
    public TimeZoneInfo ViewTimeZoneInfo { get; }
    public bool IsDistinctMetric => !Metric.IsAggregatedMetric;

    public bool IsAggregatedMetric => Metric.IsAggregatedMetric;
    
    public AggregatedMetrics? AggregatedMetrics { get; }

    public DateTime? AggregationDayDate => this.AggregatedMetrics?.AggregationDate;

    public string AggregationDayDateFormatted
    {
        get
        {
            // Non-aggregated points have no aggregation date, so the text falls back to "n/a".
            return AggregationDayDate?.FormatAsShortDateWithWeekday() ?? "n/a";
        }
    }

    public string AggregationEarliestMeasureTimestampAtMeasureTimeZoneFormatted
    {
        get
        {
            // Formats the timestamp as it is held in the measure time zone, with no conversion to
            // the view zone.
            return AggregatedMetrics?.EarliestMeasureTimestampAtMeasureTimeZone.DateTime.FormatAsShortDateWithWeekdayAndTime() ?? "n/a";
        }
    }

    public string AggregationLatestMeasureTimestampAtMeasureTimeZoneFormatted
    {
        get
        {
            return AggregatedMetrics?.LatestMeasureTimestampAtMeasureTimeZone.DateTime.FormatAsShortDateWithWeekdayAndTime() ?? "n/a";
        }
    }

    public DateTime MeasureTimestampUtc => this.Metric.MeasureTimestampUtc;

    /// <summary>
    /// The time-stamp formatted
    /// </summary>
    public string? MeasureTimestampUtcFormatted => measureTimestampUtcFormatted ??= MeasureTimestampUtc.FormatAsShortDateWithWeekdayAndTime();
    
    /// <summary>
    /// Gets the timestamp in the timezone of the current user.
    /// </summary>
    public DateTime MeasureTimestampViewTimeZone
    {
        get
        {
            if (measureTimestampViewTimeZone.HasValue)
            {
                return measureTimestampViewTimeZone.Value;
            }
            else
            {
                // Computed once and stored. If MeasureTimestampUtc had Kind Local,
                // ConvertTimeFromUtc would throw ArgumentException.
                var timestamp = System.TimeZoneInfo.ConvertTimeFromUtc(MeasureTimestampUtc, this.ViewTimeZoneInfo);
                measureTimestampViewTimeZone = timestamp;
                return timestamp;
            }                            
        }
    }

    public string? MeasureTimestampViewTimeZoneFormatted => measureTimestampViewTimeZoneFormatted ?? (measureTimestampViewTimeZoneFormatted = MeasureTimestampViewTimeZone.FormatAsShortDateWithWeekdayAndTime());
    
    public DateTime MeasureTimestampMeasureTimeZone
    {
        get
        {            
            if (measureTimestampMeasureTimeZone.HasValue)
            {
                return measureTimestampMeasureTimeZone.Value;
            }
            else
            {
                // Uses the metric's own zone rather than the view zone. For example, 12:00 UTC
                // with a measure zone of UTC+2 (no daylight saving) yields 14:00.
                var timestamp = System.TimeZoneInfo.ConvertTimeFromUtc(MeasureTimestampUtc, this.Metric.MeasureTimeZoneInfo);
                measureTimestampMeasureTimeZone = timestamp;
                return timestamp;
            }    
        }
    }

    public string? MeasureTimestampMeasureTimeZoneFormatted => measureTimestampMeasureTimeZoneFormatted ?? (measureTimestampMeasureTimeZoneFormatted = MeasureTimestampMeasureTimeZone.FormatAsShortDateWithWeekdayAndTime());
    
    public DateTime XValue
    {
        get
        {
            // Once computed, the X value is reused. DataSeriesViewModel also uses it as the item
            // id in its collection.
            if (xValue != null)
            {
                return xValue.Value;
            }

            // Both checks must pass. A metric flagged as aggregated but not of type
            // AggregatedMetrics falls through to the converted measure timestamp.
            if (this.Metric.IsAggregatedMetric && this.Metric is AggregatedMetrics aggregatedMetrics)
            {
                xValue = aggregatedMetrics.AggregationDate;
            }
            else
            {
                xValue = System.TimeZoneInfo.ConvertTimeFromUtc(this.Metric.MeasureTimestampUtc, this.ViewTimeZoneInfo);
            }
            return xValue.Value;
        }
    }
    
    public float YValue => this.Metric.ResultValue;

    /// <summary>
    /// Gets the <see cref="AggregatedMetrics.MinResultValue"/> for aggregated metrics else null.
    /// </summary>
    public float? YValueMin => this.AggregatedMetrics?.MinResultValue;

    /// <summary>
    /// Gets the <see cref="AggregatedMetrics.MaxResultValue"/> for aggregated metrics else null.
    /// </summary>
    public float? YValueMax => this.AggregatedMetrics?.MaxResultValue;
    
    /// <summary>
    /// Lower edge of the deviation band. For example, an average of 10 with a standard deviation of
    /// 2 gives 8 here and 12 in YValueStandardDeviationMax.
    /// </summary>
    public float? YValueStandardDeviationMin => this.AggregatedMetrics is { } aggregatedMetrics ? (aggregatedMetrics.AverageResultValue - aggregatedMetrics.StandardDeviation) : null;
    
    public float? YValueStandardDeviationMax => this.AggregatedMetrics is { } aggregatedMetrics ? (aggregatedMetrics.AverageResultValue + aggregatedMetrics.StandardDeviation) : null;       

    /// <summary>
    /// Created on first access and the same instance is returned on every later read, so lookups
    /// done once stay on this point.
    /// </summary>
    public JobLogCacheType JobLogCache => jobLogCache ??= new JobLogCacheType();
    
    public class JobLogCacheType
    {
        /// <summary>
        /// Contains the file-content of the joblog file data retrieved from the log-reader service.
        /// </summary>
        public byte[]? JobLogServiceFileData { get; set; }
        
        public Cache<JobLog> JobLog { get; } = new();
        public Cache<string> JobLogDirectFilePath { get; } = new();
        public Cache<string> JobLogServiceFileName { get; } = new();
        

        /// <summary>
        /// Tried records that a lookup was attempted. Success also requires a non-null Value and an
        /// empty FailedReason.
        /// </summary>
        public class Cache<TValue>
            where TValue : class
        {
            public bool Tried { get; set; }

            public bool Success => Tried && Value != null && string.IsNullOrEmpty(FailedReason);
            public TValue? Value { get; set; }
            public string? FailedReason { get; set; }

            /// <summary>
            /// If Tried is true and Value is set but FailedReason is "timeout", this returns false
            /// and sets value to null.
            /// </summary>
            public bool TryGetValidValue([MaybeNullWhen(false)] out TValue value)
            {
                value = Success ? Value : null;
                return this.Success;
            }


        }
    }

}
