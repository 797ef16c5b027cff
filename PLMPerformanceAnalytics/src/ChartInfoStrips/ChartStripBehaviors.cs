/*
 * Stores a ChartInfoStripsBehavior on a XamDataChart through an attached property whose change
 * callback moves the behaviour: the previous one is detached from its chart and the new one
 * attached, which then follows the chart's zoom and layout changes.
 */
namespace PLMPerformanceAnalytics.ChartInfoStrips;

using System.Windows;
using Infragistics.Controls.Charts;

/// <summary>
/// Attached property that gives a chart its info strips behaviour; setting another one detaches the former.
/// </summary>
public static class ChartStripBehaviors
{
    public static readonly DependencyProperty ChartInfoStripsProperty = DependencyProperty.RegisterAttached(
        "ChartInfoStrips", typeof(ChartInfoStripsBehavior), typeof(ChartStripBehaviors),
        new PropertyMetadata(null, OnChartInfoStripsChanged));

    public static void SetChartInfoStrips(XamDataChart chart, ChartInfoStripsBehavior? value) => chart.SetValue(ChartInfoStripsProperty, value);

    private static void OnChartInfoStripsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as ChartInfoStripsBehavior)?.Detach();
        // Clearing the value, or setting it on an object that is not a XamDataChart, only detaches
        // the old behaviour.
        if (d is XamDataChart chart && e.NewValue is ChartInfoStripsBehavior behavior)
            behavior.Attach(chart);
    }
}
