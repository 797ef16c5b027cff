// Stand-in for the event arguments of Infragistics' XamDataChart and its category series
// (Infragistics.Controls.Charts).
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Controls.Charts;

/// <summary>
/// The mouse over the chart's plot area; PlotAreaPosition is relative to the chart (Viewer).
/// </summary>
public class PlotAreaMouseEventArgs : EventArgs
{
    public PlotAreaMouseEventArgs(XamDataChart viewer, Point plotAreaPosition)
    {
        Viewer = viewer;
        PlotAreaPosition = plotAreaPosition;
    }

    public XamDataChart Viewer { get; }

    public Point PlotAreaPosition { get; }
}

/// <summary>
/// The mouse over a series; Item is the data item under the mouse, or null.
/// </summary>
public class ChartMouseEventArgs : EventArgs
{
    public ChartMouseEventArgs(Series series, object item)
    {
        Series = series;
        Item = item;
    }

    public Series Series { get; }

    public object Item { get; }
}

public class RectChangedEventArgs : EventArgs
{
}

/// <summary>
/// Asks for the look of the categories StartIndex..EndIndex; a handler sets Fill, Stroke and StrokeThickness.
/// </summary>
public class AssigningCategoryStyleEventArgs : EventArgs
{
    private readonly IList items;

    public AssigningCategoryStyleEventArgs(IList items, int startIndex, int endIndex)
    {
        this.items = items;
        StartIndex = startIndex;
        EndIndex = endIndex;
    }

    public int StartIndex { get; }

    public int EndIndex { get; }

    public Brush Fill { get; set; }

    public Brush Stroke { get; set; }

    public double StrokeThickness { get; set; } = double.NaN;

    /// <summary>
    /// The data items from startIndex to endIndex (both included), cut to the items that exist.
    /// </summary>
    public object[] GetItems(int startIndex, int endIndex)
    {
        var first = Math.Max(0, startIndex);
        var last = Math.Min(items.Count - 1, endIndex);
        var result = new List<object>();
        for (var i = first; i <= last; i++)
        {
            result.Add(items[i]);
        }

        return result.ToArray();
    }
}
