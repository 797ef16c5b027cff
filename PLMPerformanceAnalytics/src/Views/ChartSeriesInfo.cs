using Infragistics.Controls.Charts;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.Views
{
    /// <summary>
    /// What a chart series shows: its kind and the series view model. Kept in the series' Tag.
    /// </summary>
    public class ChartSeriesInfo
    {
        public ChartSeriesInfo(ChartSeriesKind chartSeriesKind, DataSeriesViewModel viewModel)
        {
            ChartSeriesKind = chartSeriesKind;
            ViewModel = viewModel;
        }

        public ChartSeriesKind ChartSeriesKind { get; }

        public DataSeriesViewModel ViewModel { get; }

        public MetricKind MetricKind => ViewModel.MetricSerie.MetricKind;
    }

    /// <summary>
    /// A chart series together with the <see cref="ChartSeriesInfo"/> in its Tag.
    /// </summary>
    public record ChartSeriesWithInfo(Series Series, ChartSeriesInfo Info)
    {
        public DataSeriesViewModel ViewModel => Info.ViewModel;
        public MetricKind MetricKind => Info.MetricKind;
        public ChartSeriesKind ChartSeriesKind => Info.ChartSeriesKind;
    }

    /// <summary>
    /// Tag-based bookkeeping of the chart series: which view model and kind a series shows, and its axes.
    /// </summary>
    public static class ChartSeriesExtensions
    {
        public static bool IsPerformance(this ChartSeriesKind kind) => kind == ChartSeriesKind.Performance;

        public static bool IsPing(this ChartSeriesKind kind) => kind == ChartSeriesKind.Ping;

        /// <summary>
        /// The series whose Tag holds a <see cref="ChartSeriesInfo"/>; others are skipped.
        /// </summary>
        public static List<ChartSeriesWithInfo> GetAllSeriesWithInfos(this XamDataChart chart)
        {
            return chart.Series.Where(x => x.Tag is ChartSeriesInfo)
                        .Select(x => new ChartSeriesWithInfo(x, (ChartSeriesInfo)x.Tag))
                        .ToList();
        }

        public static ChartSeriesKind GetSeriesKind(this Series series)
            => (series.Tag as ChartSeriesInfo)?.ChartSeriesKind ?? ChartSeriesKind.Unknown;

        public static bool IsChartSeriesKindOf(this Series series, params ChartSeriesKind[] kinds)
            => kinds.Contains(series.GetSeriesKind());

        /// <summary>
        /// True when the series shows <paramref name="viewModel"/> and, if kinds are given, is of one of them.
        /// </summary>
        public static bool IsVisualizingViewModel(this Series series, DataSeriesViewModel viewModel, params ChartSeriesKind[] kinds)
        {
            return series.Tag is ChartSeriesInfo info
                   && ReferenceEquals(info.ViewModel, viewModel)
                   && (kinds.Length == 0 || kinds.Contains(info.ChartSeriesKind));
        }

        public static IEnumerable<Axis> GetAxes(this Series series)
        {
            Axis?[] axes = series switch
            {
                HorizontalAnchoredCategorySeries anchored => [anchored.XAxis, anchored.YAxis],
                HorizontalRangeCategorySeries range => [range.XAxis, range.YAxis],
                _ => [],
            };
            return axes.OfType<Axis>();
        }
    }
}
