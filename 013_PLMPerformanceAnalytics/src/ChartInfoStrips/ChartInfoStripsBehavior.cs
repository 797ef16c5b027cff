namespace PLMPerformanceAnalytics.ChartInfoStrips;

using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Infragistics.Controls.Charts;

/// <summary>
/// Keeps a chart's info strips placed: whenever strips are added, the zoom window changes or the time axis
/// range changes, each strip's range is mapped onto the visible window of the chart's time axis (the
/// named primary one when present) or, for value strips, of its first numeric y axis.
/// </summary>
public class ChartInfoStripsBehavior
{
    private XamDataChart? chart;

    public ChartInfoStripsBehavior()
    {
        InfoStrips.CollectionChanged += OnInfoStripsChanged;
    }

    public InfoStripCollection InfoStrips { get; } = new();

    internal void Attach(XamDataChart newChart)
    {
        Detach();
        chart = newChart;
        chart.WindowRectChanged += OnWindowRectChanged;
        chart.LayoutUpdated += OnChartLayoutUpdated;
        UpdateStripPositions();
    }

    internal void Detach()
    {
        if (chart is null) return;
        chart.WindowRectChanged -= OnWindowRectChanged;
        chart.LayoutUpdated -= OnChartLayoutUpdated;
        chart = null;
    }

    private void OnInfoStripsChanged(object? sender, NotifyCollectionChangedEventArgs e) => UpdateStripPositions();

    private void OnWindowRectChanged(object? sender, RectChangedEventArgs e) => UpdateStripPositions();

    private void OnChartLayoutUpdated(object? sender, EventArgs e) => UpdateStripPositions();

    /// <summary>
    /// Maps every strip onto the zoom window; strips stay unplaced (NaN) while the chart has no matching axis.
    /// </summary>
    private void UpdateStripPositions()
    {
        if (chart is null) return;
        Rect window = chart.WindowRect;
        if (window.Width <= 0 || window.Height <= 0) window = new Rect(0, 0, 1, 1);

        var timeAxis = chart.Axes.OfType<TimeAxisBase>().FirstOrDefault(x => x.Name == "PrimaryXAxis")
                       ?? chart.Axes.OfType<TimeAxisBase>().FirstOrDefault();
        var valueAxis = chart.Axes.OfType<NumericYAxis>().FirstOrDefault();

        foreach (var strip in InfoStrips)
        {
            (double start, double end) = strip.UseDates
                ? Map(timeAxis?.MinimumValue.Ticks, timeAxis?.MaximumValue.Ticks, strip.StartDate.Ticks, strip.EndDate.Ticks, window.Left, window.Width, timeAxis?.IsInverted == true)
                : Map(valueAxis?.MinimumValue, valueAxis?.MaximumValue, strip.StartValue, strip.EndValue, window.Top, window.Height, false);
            strip.RelativeStart = start;
            strip.RelativeEnd = end;
        }
    }

    private static (double, double) Map(double? minimum, double? maximum, double start, double end, double windowStart, double windowSize, bool inverted)
    {
        if (minimum is not double min || maximum is not double max || max <= min)
            return (double.NaN, double.NaN);
        double ToWindow(double value)
        {
            double unit = (value - min) / (max - min);
            if (inverted) unit = 1 - unit;
            return (unit - windowStart) / windowSize;
        }
        double a = ToWindow(start), b = ToWindow(end);
        return (Math.Min(a, b), Math.Max(a, b));
    }
}
