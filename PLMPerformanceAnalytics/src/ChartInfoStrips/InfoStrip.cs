namespace PLMPerformanceAnalytics.ChartInfoStrips;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

/// <summary>
/// A labelled range drawn across the chart's plot area: a date range (UseDates) or a value range. The
/// behaviour that owns it places it in the chart's zoom window (<see cref="RelativeStart"/>,
/// <see cref="RelativeEnd"/>: 0 = left edge, 1 = right edge of the visible window).
/// </summary>
public class InfoStrip : INotifyPropertyChanged
{
    private double relativeStart = double.NaN;
    private double relativeEnd = double.NaN;

    public bool UseDates { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public double StartValue { get; set; }

    public double EndValue { get; set; }

    public string Label { get; set; } = "";

    public DataTemplate? StripTemplate { get; set; }

    /// <summary>
    /// The item the strip stands for; the strip template binds to it.
    /// </summary>
    public object? DataItem { get; set; }

    public double RelativeStart
    {
        get => relativeStart;
        internal set { if (!relativeStart.Equals(value)) { relativeStart = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsInView)); } }
    }

    public double RelativeEnd
    {
        get => relativeEnd;
        internal set { if (!relativeEnd.Equals(value)) { relativeEnd = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsInView)); } }
    }

    /// <summary>
    /// True when some part of the strip lies inside the visible window.
    /// </summary>
    public bool IsInView => RelativeEnd >= 0 && RelativeStart <= 1;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
