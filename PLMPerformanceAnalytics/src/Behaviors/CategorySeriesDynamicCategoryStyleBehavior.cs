/*
 * Styles each category of an Infragistics category series from its bound row: the fill comes from
 * the row's metric color string, and the outline color comes from the key performance status of
 * the row's average value.
 */
using Catel.Windows.Interactivity;
using Infragistics.Controls.Charts;
using PLMPerformanceAnalytics.ValueConverters;
using PLMPerformanceAnalytics.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PLMPerformanceAnalytics.Behaviors;

public class CategorySeriesDynamicCategoryStyleBehavior : BehaviorBase<CategorySeries>
{
    private readonly ColorStringToSolidColorBrushConverter converter = new();

    protected override void Initialize()
    {
        AssociatedObject.IsCustomCategoryStyleAllowed = true;
        // Custom category styling is switched on before subscribing, so the brushes assigned in
        // the handler take effect.
        AssociatedObject.AssigningCategoryStyle += OnAssigningCategoryStyle;
    }

    protected override void Uninitialize()
    {
        AssociatedObject.AssigningCategoryStyle -= OnAssigningCategoryStyle;
    }

    private void OnAssigningCategoryStyle(object sender, AssigningCategoryStyleEventArgs args)
    {
        var rows = args.GetItems(args.StartIndex, args.EndIndex);

        // Only the first MetricStatisticsRowViewModel in the category's item range decides the
        // style, because the loop returns after it. When the range holds no such row, the args are
        // left untouched.
        foreach (var row in rows.OfType<MetricStatisticsRowViewModel>())
        {
            args.Fill = converter.Convert(row.MetricSerie.Color);
            // Any status other than Ok, Warn or Error throws ArgumentOutOfRangeException while the
            // series is being styled.
            args.Stroke = row.KeyPerformanceIndexStatusOfAverageValue switch
            {
                KeyPerformanceIndexStatus.Ok => Brushes.Green,
                KeyPerformanceIndexStatus.Warn => Brushes.DarkOrange,
                KeyPerformanceIndexStatus.Error => Brushes.Red,
                _ => throw new ArgumentOutOfRangeException()
            };
            args.StrokeThickness = 2.0;
            return;
        }
    }
}
