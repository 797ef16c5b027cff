// Stand-in for the series of Infragistics' XamDataChart (Infragistics.Controls.Charts): plain controls, nothing
// is drawn. They hold their data source, member paths, axes, look and trend-line settings as dependency
// properties (so the client can bind them). Without a renderer no category is drawn, so AssigningCategoryStyle is
// never raised.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Charts;

public abstract class Series : Control
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(Series));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(object), typeof(Series));

    public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
        nameof(Brush), typeof(Brush), typeof(Series));

    public static readonly DependencyProperty OutlineProperty = DependencyProperty.Register(
        nameof(Outline), typeof(Brush), typeof(Series));

    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        nameof(Thickness), typeof(double), typeof(Series), new PropertyMetadata(1.5));

    public static readonly DependencyProperty DashArrayProperty = DependencyProperty.Register(
        nameof(DashArray), typeof(DoubleCollection), typeof(Series));

    public static readonly DependencyProperty DashCapProperty = DependencyProperty.Register(
        nameof(DashCap), typeof(PenLineCap), typeof(Series));

    public static readonly DependencyProperty ShowDefaultTooltipProperty = DependencyProperty.Register(
        nameof(ShowDefaultTooltip), typeof(bool), typeof(Series));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Brush Brush
    {
        get => (Brush)GetValue(BrushProperty);
        set => SetValue(BrushProperty, value);
    }

    public Brush Outline
    {
        get => (Brush)GetValue(OutlineProperty);
        set => SetValue(OutlineProperty, value);
    }

    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    public DoubleCollection DashArray
    {
        get => (DoubleCollection)GetValue(DashArrayProperty);
        set => SetValue(DashArrayProperty, value);
    }

    public PenLineCap DashCap
    {
        get => (PenLineCap)GetValue(DashCapProperty);
        set => SetValue(DashCapProperty, value);
    }

    public bool ShowDefaultTooltip
    {
        get => (bool)GetValue(ShowDefaultTooltipProperty);
        set => SetValue(ShowDefaultTooltipProperty, value);
    }
}

public abstract class MarkerSeries : Series
{
    public static readonly DependencyProperty MarkerTypeProperty = DependencyProperty.Register(
        nameof(MarkerType), typeof(MarkerType), typeof(MarkerSeries), new PropertyMetadata(MarkerType.Automatic));

    public static readonly DependencyProperty MarkerBrushProperty = DependencyProperty.Register(
        nameof(MarkerBrush), typeof(Brush), typeof(MarkerSeries));

    public static readonly DependencyProperty MarkerOutlineProperty = DependencyProperty.Register(
        nameof(MarkerOutline), typeof(Brush), typeof(MarkerSeries));

    public MarkerType MarkerType
    {
        get => (MarkerType)GetValue(MarkerTypeProperty);
        set => SetValue(MarkerTypeProperty, value);
    }

    public Brush MarkerBrush
    {
        get => (Brush)GetValue(MarkerBrushProperty);
        set => SetValue(MarkerBrushProperty, value);
    }

    public Brush MarkerOutline
    {
        get => (Brush)GetValue(MarkerOutlineProperty);
        set => SetValue(MarkerOutlineProperty, value);
    }
}

public abstract class CategorySeries : MarkerSeries
{
    public static readonly DependencyProperty IsCustomCategoryStyleAllowedProperty = DependencyProperty.Register(
        nameof(IsCustomCategoryStyleAllowed), typeof(bool), typeof(CategorySeries));

    public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
        nameof(XAxis), typeof(CategoryAxisBase), typeof(CategorySeries));

    public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
        nameof(YAxis), typeof(NumericYAxis), typeof(CategorySeries));

    /// <summary>
    /// The horizontal category (or time) axis.
    /// </summary>
    public CategoryAxisBase XAxis
    {
        get => (CategoryAxisBase)GetValue(XAxisProperty);
        set => SetValue(XAxisProperty, value);
    }

    public NumericYAxis YAxis
    {
        get => (NumericYAxis)GetValue(YAxisProperty);
        set => SetValue(YAxisProperty, value);
    }

    public bool IsCustomCategoryStyleAllowed
    {
        get => (bool)GetValue(IsCustomCategoryStyleAllowedProperty);
        set => SetValue(IsCustomCategoryStyleAllowedProperty, value);
    }

    public event EventHandler<AssigningCategoryStyleEventArgs> AssigningCategoryStyle;
}

/// <summary>
/// A category series whose values come from ValueMemberPath, with an optional trend line.
/// </summary>
public abstract class AnchoredCategorySeries : CategorySeries
{
    public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
        nameof(ValueMemberPath), typeof(string), typeof(AnchoredCategorySeries));

    public static readonly DependencyProperty TrendLineTypeProperty = DependencyProperty.Register(
        nameof(TrendLineType), typeof(TrendLineType), typeof(AnchoredCategorySeries), new PropertyMetadata(TrendLineType.None));

    public static readonly DependencyProperty TrendLinePeriodProperty = DependencyProperty.Register(
        nameof(TrendLinePeriod), typeof(int), typeof(AnchoredCategorySeries), new PropertyMetadata(7));

    public static readonly DependencyProperty TrendLineBrushProperty = DependencyProperty.Register(
        nameof(TrendLineBrush), typeof(Brush), typeof(AnchoredCategorySeries));

    public static readonly DependencyProperty TrendLineDashArrayProperty = DependencyProperty.Register(
        nameof(TrendLineDashArray), typeof(DoubleCollection), typeof(AnchoredCategorySeries));

    public static readonly DependencyProperty TrendLineDashCapProperty = DependencyProperty.Register(
        nameof(TrendLineDashCap), typeof(PenLineCap), typeof(AnchoredCategorySeries));

    public static readonly DependencyProperty TrendLineThicknessProperty = DependencyProperty.Register(
        nameof(TrendLineThickness), typeof(double), typeof(AnchoredCategorySeries), new PropertyMetadata(1.5));

    public string ValueMemberPath
    {
        get => (string)GetValue(ValueMemberPathProperty);
        set => SetValue(ValueMemberPathProperty, value);
    }

    public TrendLineType TrendLineType
    {
        get => (TrendLineType)GetValue(TrendLineTypeProperty);
        set => SetValue(TrendLineTypeProperty, value);
    }

    public int TrendLinePeriod
    {
        get => (int)GetValue(TrendLinePeriodProperty);
        set => SetValue(TrendLinePeriodProperty, value);
    }

    public Brush TrendLineBrush
    {
        get => (Brush)GetValue(TrendLineBrushProperty);
        set => SetValue(TrendLineBrushProperty, value);
    }

    public DoubleCollection TrendLineDashArray
    {
        get => (DoubleCollection)GetValue(TrendLineDashArrayProperty);
        set => SetValue(TrendLineDashArrayProperty, value);
    }

    public PenLineCap TrendLineDashCap
    {
        get => (PenLineCap)GetValue(TrendLineDashCapProperty);
        set => SetValue(TrendLineDashCapProperty, value);
    }

    public double TrendLineThickness
    {
        get => (double)GetValue(TrendLineThicknessProperty);
        set => SetValue(TrendLineThicknessProperty, value);
    }
}

/// <summary>
/// A series over a horizontal category (or time) axis and a numeric y axis.
/// </summary>
public abstract class HorizontalAnchoredCategorySeries : AnchoredCategorySeries
{
}

public class LineSeries : HorizontalAnchoredCategorySeries
{
}

public class AreaSeries : HorizontalAnchoredCategorySeries
{
}

public class ColumnSeries : HorizontalAnchoredCategorySeries
{
}

/// <summary>
/// A category series of value ranges from LowMemberPath to HighMemberPath.
/// </summary>
public abstract class RangeCategorySeries : CategorySeries
{
    public static readonly DependencyProperty HighMemberPathProperty = DependencyProperty.Register(
        nameof(HighMemberPath), typeof(string), typeof(RangeCategorySeries));

    public static readonly DependencyProperty LowMemberPathProperty = DependencyProperty.Register(
        nameof(LowMemberPath), typeof(string), typeof(RangeCategorySeries));

    public string HighMemberPath
    {
        get => (string)GetValue(HighMemberPathProperty);
        set => SetValue(HighMemberPathProperty, value);
    }

    public string LowMemberPath
    {
        get => (string)GetValue(LowMemberPathProperty);
        set => SetValue(LowMemberPathProperty, value);
    }
}

public abstract class HorizontalRangeCategorySeries : RangeCategorySeries
{
}

public class RangeAreaSeries : HorizontalRangeCategorySeries
{
}
