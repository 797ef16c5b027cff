/*
 * Holds one metric series' statistics for the grid, starting from an empty set and replacing it
 * whole whenever new statistics arrive. Count, extremes, average, deviation and last value are
 * read straight from the stored record, while the first and last timestamps are kept in UTC and
 * converted into the view zone on every read. The status colour compares the average against the
 * series' two thresholds. The record computes weighted statistics from value, weight and timestamp
 * tuples.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// One row of the statistics grid: the statistics of one metric series over the loaded period. The values
/// are computed by <see cref="MetricStatisticsRowsJobResultHandler"/> and set through <see cref="SetStatistics"/>.
/// </summary>
public class MetricStatisticsRowViewModel : MetricDataViewModelBase
{
    /// <summary>
    /// Called on every timestamp read, so a zone change is picked up without rebuilding the row, as
    /// long as InvalidateViewTimeZoneDependentProperties is raised to make bindings read again.
    /// </summary>
    private readonly Func<TimeZoneInfo> getViewTimeZone;
    /// <summary>
    /// Starting from Empty makes every statistic read as 0 or null before the first SetStatistics
    /// call.
    /// </summary>
    private MetricStatistics statistics = MetricStatistics.Empty;

    public MetricStatisticsRowViewModel(VisualStateViewModel visualState, MetricSerie metricSerie, ICollection<IMetric> metrics, Func<TimeZoneInfo> getViewTimeZone)
        : base(visualState, metricSerie, metrics)
    {
        this.getViewTimeZone = getViewTimeZone;
        // RuntimeSortOrder only forwards the visual state's value, so its change notification has
        // to be relayed from there.
        visualState.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(VisualStateViewModel.RuntimeSortOrder)) OnPropertyChanged(nameof(RuntimeSortOrder));
        };
    }

    public string DisplayName => MetricSerie.DisplayName;
    public string Color => MetricSerie.Color;
    public string ResultValueSpecificationName => MetricSerie.ResultValueSpecification?.DisplayName ?? "";

    /// <summary>
    /// The row's place in the grid's run-time order (the field the reorder behaviours sort on).
    /// </summary>
    public int RuntimeSortOrder => VisualState.RuntimeSortOrder;

    public int Count => statistics.Count;
    public float? MinimumValue => statistics.Minimum;
    public float? MaximumValue => statistics.Maximum;
    public float? AverageValue => statistics.Average;
    public float? StandardDeviation => statistics.StandardDeviation;
    public float? LastValue => statistics.Last;

    public DateTime? FirstViewTimestamp => ToView(statistics.FirstTimestampUtc);
    public DateTime? LastViewTimestamp => ToView(statistics.LastTimestampUtc);

    public float? KeyPerformanceIndex_WRN => MetricSerie.KeyPerformanceIndex_WRN;
    public float? KeyPerformanceIndex_ERR => MetricSerie.KeyPerformanceIndex_ERR;

    /// <summary>
    /// Error at or above the error threshold, Warn at or above the warning threshold, else Ok (lower values are
    /// better). Without an average or thresholds the status is Ok.
    /// </summary>
    public KeyPerformanceIndexStatus KeyPerformanceIndexStatusOfAverageValue => GetStatus(AverageValue);

    private KeyPerformanceIndexStatus GetStatus(float? value)
    {
        if (value is null) return KeyPerformanceIndexStatus.Ok;
        // The error threshold is checked first, so a value above both thresholds gives Error.
        // Example: ERR 500, WRN 200 gives Error for 600, Warn for 300 and Ok for 150.
        if (KeyPerformanceIndex_ERR is float err && value >= err) return KeyPerformanceIndexStatus.Error;
        if (KeyPerformanceIndex_WRN is float wrn && value >= wrn) return KeyPerformanceIndexStatus.Warn;
        return KeyPerformanceIndexStatus.Ok;
    }

    /// <summary>
    /// A null timestamp stays null instead of being converted.
    /// </summary>
    private DateTime? ToView(DateTime? utc) => utc is DateTime u ? TimeZoneInfo.ConvertTimeFromUtc(u, getViewTimeZone()) : null;

    public void InvalidateViewTimeZoneDependentProperties()
    {
        OnPropertyChanged(nameof(FirstViewTimestamp));
        OnPropertyChanged(nameof(LastViewTimestamp));
    }

    internal void SetStatistics(MetricStatistics newStatistics)
    {
        statistics = newStatistics;
        OnPropertyChanged(nameof(Count));
        OnPropertyChanged(nameof(MinimumValue));
        OnPropertyChanged(nameof(MaximumValue));
        OnPropertyChanged(nameof(AverageValue));
        OnPropertyChanged(nameof(StandardDeviation));
        OnPropertyChanged(nameof(LastValue));
        OnPropertyChanged(nameof(KeyPerformanceIndexStatusOfAverageValue));
        // The timestamps come from the new record too, so they are notified along with the values.
        InvalidateViewTimeZoneDependentProperties();
    }

    protected override void OnMetricSeriePropertyChanged(System.ComponentModel.PropertyChangedEventArgs? e)
    {
        switch (e?.PropertyName)
        {
            case nameof(MetricSerie.DisplayName): OnPropertyChanged(nameof(DisplayName)); break;
            case nameof(MetricSerie.Color): OnPropertyChanged(nameof(Color)); break;
            case nameof(MetricSerie.KeyPerformanceIndex_WRN):
            case nameof(MetricSerie.KeyPerformanceIndex_ERR):
                OnPropertyChanged(nameof(KeyPerformanceIndex_WRN));
                OnPropertyChanged(nameof(KeyPerformanceIndex_ERR));
                OnPropertyChanged(nameof(KeyPerformanceIndexStatusOfAverageValue));
                break;
        }
    }

    /// <summary>
    /// Resetting goes through SetStatistics, so bound cells are notified and go blank.
    /// </summary>
    protected override void ClearMetrics() => SetStatistics(MetricStatistics.Empty);

    protected override void AddMetrics(ICollection<IMetric> metricsCollection)
    {
        // The handler recomputes all rows once the load has completed.
    }
}

/// <summary>
/// The statistics of one series' metrics; aggregated metrics are weighted by the number of values they hold.
/// </summary>
public record MetricStatistics(int Count, float? Minimum, float? Maximum, float? Average, float? StandardDeviation, float? Last, DateTime? FirstTimestampUtc, DateTime? LastTimestampUtc)
{
    public static MetricStatistics Empty { get; } = new(0, null, null, null, null, null, null, null);

    public static MetricStatistics From(IReadOnlyCollection<(float value, int weight, DateTime timestampUtc)> metrics)
    {
        // Empty input returns Empty, which also keeps the later divisions from using a zero total
        // weight.
        if (metrics.Count == 0) return Empty;
        double sum = 0, weights = 0;
        float min = float.MaxValue, max = float.MinValue;
        foreach (var (value, weight, _) in metrics)
        {
            // A weight below 1 counts as 1, so every entry adds at least once. Example: 10 with
            // weight 3 and 20 with weight 1 give sum 50, total weight 4, average 12.5, minimum 10
            // and maximum 20.
            int w = Math.Max(weight, 1);
            sum += (double)value * w;
            weights += w;
            min = Math.Min(min, value);
            max = Math.Max(max, value);
        }
        double average = sum / weights;
        double squares = 0;
        foreach (var (value, weight, _) in metrics)
            squares += Math.Max(weight, 1) * Math.Pow(value - average, 2);
        // Last takes the value of the latest timestamp, not of the last item in the collection.
        var first = metrics.MinBy(x => x.timestampUtc);
        var last = metrics.MaxBy(x => x.timestampUtc);
        // Count is the total weight, not the number of entries, so the example above reports 4.
        return new MetricStatistics((int)weights, min, max, (float)average, (float)Math.Sqrt(squares / weights), last.value, first.timestampUtc, last.timestampUtc);
    }
}
