// Stand-in for the axes of Infragistics' XamDataChart (Infragistics.Controls.Charts): plain controls that hold
// their settings; the time axis maps a plot-area coordinate back to its time value (GetUnscaledValue).
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Charts;

public abstract class Axis : Control
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(object), typeof(Axis));

    public static readonly DependencyProperty LabelSettingsProperty = DependencyProperty.Register(
        nameof(LabelSettings), typeof(AxisLabelSettings), typeof(Axis));

    public static readonly DependencyProperty MajorStrokeProperty = DependencyProperty.Register(
        nameof(MajorStroke), typeof(Brush), typeof(Axis));

    public static readonly DependencyProperty MinorStrokeProperty = DependencyProperty.Register(
        nameof(MinorStroke), typeof(Brush), typeof(Axis));

    public object Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public AxisLabelSettings LabelSettings
    {
        get => (AxisLabelSettings)GetValue(LabelSettingsProperty);
        set => SetValue(LabelSettingsProperty, value);
    }

    public Brush MajorStroke
    {
        get => (Brush)GetValue(MajorStrokeProperty);
        set => SetValue(MajorStrokeProperty, value);
    }

    public Brush MinorStroke
    {
        get => (Brush)GetValue(MinorStrokeProperty);
        set => SetValue(MinorStrokeProperty, value);
    }
}

public class AxisLabelSettings : DependencyObject
{
    public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register(
        nameof(Visibility), typeof(Visibility), typeof(AxisLabelSettings), new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(
        nameof(Location), typeof(AxisLabelsLocation), typeof(AxisLabelSettings), new PropertyMetadata(AxisLabelsLocation.OutsideBottom));

    public Visibility Visibility
    {
        get => (Visibility)GetValue(VisibilityProperty);
        set => SetValue(VisibilityProperty, value);
    }

    public AxisLabelsLocation Location
    {
        get => (AxisLabelsLocation)GetValue(LocationProperty);
        set => SetValue(LocationProperty, value);
    }
}

/// <summary>
/// An axis over the items of ItemsSource, one category per item.
/// </summary>
public abstract class CategoryAxisBase : Axis
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(CategoryAxisBase));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }
}

/// <summary>
/// A category axis whose labels come from the items' Label member.
/// </summary>
public class CategoryXAxis : CategoryAxisBase
{
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(object), typeof(CategoryXAxis));

    public object Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }
}

public abstract class TimeAxisBase : CategoryAxisBase
{
    public static readonly DependencyProperty DateTimeMemberPathProperty = DependencyProperty.Register(
        nameof(DateTimeMemberPath), typeof(string), typeof(TimeAxisBase));

    public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
        nameof(MinimumValue), typeof(DateTime), typeof(TimeAxisBase));

    public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
        nameof(MaximumValue), typeof(DateTime), typeof(TimeAxisBase));

    public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.Register(
        nameof(IsInverted), typeof(bool), typeof(TimeAxisBase));

    public string DateTimeMemberPath
    {
        get => (string)GetValue(DateTimeMemberPathProperty);
        set => SetValue(DateTimeMemberPathProperty, value);
    }

    public DateTime MinimumValue
    {
        get => (DateTime)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public DateTime MaximumValue
    {
        get => (DateTime)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public bool IsInverted
    {
        get => (bool)GetValue(IsInvertedProperty);
        set => SetValue(IsInvertedProperty, value);
    }

    /// <summary>
    /// The time (in DateTime ticks) at the coordinate <paramref name="scaledValue"/> of the viewport: the
    /// coordinate is taken into the zoom window (0..1 over MinimumValue..MaximumValue), mirrored when inverted.
    /// NaN for an empty viewport.
    /// </summary>
    public double GetUnscaledValue(double scaledValue, ScalerParams scalerParams)
    {
        var viewport = scalerParams.ViewportRect;
        if (viewport.Width <= 0)
        {
            return double.NaN;
        }

        var window = scalerParams.WindowRect;
        var unit = window.Left + (scaledValue - viewport.Left) / viewport.Width * window.Width;
        if (scalerParams.IsInverted)
        {
            unit = 1 - unit;
        }

        double minimum = MinimumValue.Ticks;
        double maximum = MaximumValue.Ticks;
        return minimum + unit * (maximum - minimum);
    }
}

public class TimeXAxis : TimeAxisBase
{
    public ObservableCollection<TimeAxisLabelFormat> LabelFormats { get; } = new();

    public ObservableCollection<TimeAxisInterval> Intervals { get; } = new();
}

/// <summary>
/// The label format used once the visible span reaches Range.
/// </summary>
public class TimeAxisLabelFormat : DependencyObject
{
    public string Format { get; set; }

    public TimeSpan Range { get; set; }
}

/// <summary>
/// The label interval used once the visible span reaches Range.
/// </summary>
public class TimeAxisInterval : DependencyObject
{
    public double Interval { get; set; }

    public TimeAxisIntervalType IntervalType { get; set; }

    public TimeSpan Range { get; set; }
}

/// <summary>
/// NaN in MinimumValue, MaximumValue or Interval means "from the data".
/// </summary>
public abstract class NumericAxisBase : Axis
{
    public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
        nameof(MinimumValue), typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
        nameof(MaximumValue), typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
        nameof(Interval), typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public double Interval
    {
        get => (double)GetValue(IntervalProperty);
        set => SetValue(IntervalProperty, value);
    }
}

public class NumericYAxis : NumericAxisBase
{
}

/// <summary>
/// The zoom window (0..1 units) and the viewport (pixels) an axis value is scaled with.
/// </summary>
public class ScalerParams
{
    public ScalerParams(Rect windowRect, Rect actualRect, bool isInverted)
    {
        WindowRect = windowRect;
        ViewportRect = actualRect;
        IsInverted = isInverted;
    }

    public Rect WindowRect { get; }

    public Rect ViewportRect { get; }

    public bool IsInverted { get; }
}
