namespace PLMPerformanceAnalytics.ChartInfoStrips;

using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Infragistics.Controls.Charts;

/// <summary>
/// Keeps a chart's info strips placed: whenever strips are added, the zoom window changes or the time axis
/// range changes, each strip's range is mapped onto the visible window of the chart's time axis (the
/// named primary one when present) or, for value strips, of its first numeric y axis; the strips in view are
/// drawn over the chart's plot area.
/// </summary>
public class ChartInfoStripsBehavior
{
    private XamDataChart? chart;
    private StripsAdorner? adorner;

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
        if (adorner is not null) AdornerLayer.GetAdornerLayer(chart)?.Remove(adorner);
        adorner = null;
        chart = null;
    }

    private void OnInfoStripsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        adorner?.Canvas.Children.Clear();
        UpdateStripPositions();
    }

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

        DrawStrips(chart);
    }

    /// <summary>
    /// Shows each strip's template content (its DataContext the strip) over the part of the plot area's width
    /// the strip covers, full height; strips out of view are collapsed. The adorner is added once the chart is
    /// in a window, and the presenters are made again after the strips changed.
    /// </summary>
    private void DrawStrips(XamDataChart chart)
    {
        if (adorner is null && AdornerLayer.GetAdornerLayer(chart) is { } layer)
            layer.Add(adorner = new StripsAdorner(chart));
        if (adorner is null) return;
        var presenters = adorner.Canvas.Children;
        if (presenters.Count == 0)
            foreach (var strip in InfoStrips)
                presenters.Add(new ContentPresenter { Content = strip, ContentTemplate = strip.StripTemplate });

        Rect plot = chart.ViewportRect;
        foreach (ContentPresenter presenter in presenters)
        {
            var strip = (InfoStrip)presenter.Content;
            presenter.Visibility = strip.IsInView ? Visibility.Visible : Visibility.Collapsed;
            if (!strip.IsInView) continue;
            double start = Math.Max(strip.RelativeStart, 0), end = Math.Min(strip.RelativeEnd, 1);
            Canvas.SetLeft(presenter, plot.Left + start * plot.Width);
            Canvas.SetTop(presenter, plot.Top);
            presenter.Width = (end - start) * plot.Width;
            presenter.Height = plot.Height;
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

    /// <summary>
    /// Holds the strips' canvas over the chart; it takes no mouse input, so the chart keeps zooming and panning.
    /// </summary>
    private sealed class StripsAdorner : Adorner
    {
        public StripsAdorner(UIElement chart) : base(chart)
        {
            IsHitTestVisible = false;
            AddVisualChild(Canvas);
        }

        public Canvas Canvas { get; } = new();

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Canvas;

        protected override Size ArrangeOverride(Size finalSize)
        {
            Canvas.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
