using Infragistics.Controls.Charts;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// The trend line settings of the metrics chart: type, averaging period and whether trend lines are shown
/// without their metrics. Stored with the main view preferences.
/// </summary>
public class TrendLineStatus : ViewModelBase
{
    private TrendLineType trendLineType;
    private int averagingPeriod;
    private bool showTrendLinesWithoutMetrics;

    public TrendLineType TrendLineType
    {
        get => trendLineType;
        set => SetProperty(ref trendLineType, value);
    }

    public int AveragingPeriod
    {
        get => averagingPeriod;
        set => SetProperty(ref averagingPeriod, value);
    }

    public bool ShowTrendLinesWithoutMetrics
    {
        get => showTrendLinesWithoutMetrics;
        set => SetProperty(ref showTrendLinesWithoutMetrics, value);
    }
}
