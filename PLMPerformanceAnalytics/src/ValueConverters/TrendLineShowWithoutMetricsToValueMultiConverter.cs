/*
 * Chooses between ShowMetricsValue and HideMetricsValue from a trend line type and a flag. Only a
 * trend line type other than None together with a true flag yields HideMetricsValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Infragistics.Controls.Charts;

namespace PLMPerformanceAnalytics.ValueConverters;

public class TrendLineShowWithoutMetricsToValueMultiConverter : IMultiValueConverter
{
    public object? ShowMetricsValue { get; set; }
    public object? HideMetricsValue { get; set; }

    public object Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        var invalidValuesMessage = "The TrendLineShowWithoutMetricsToValueMultiConverter requires exactly two bound values: 1. TrendLineType, 2. [bool]ShowTrendLinesWithoutMetrics";

        if(values.Length != 2)
            throw new ArgumentException(invalidValuesMessage, nameof(values));
        
        // An unresolved binding on either side gives UnsetValue rather than an exception. A
        // resolved value of the wrong type, including null, throws.
        if(values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            return DependencyProperty.UnsetValue;

        if(values[0] is TrendLineType trendLineType == false)
            throw new ArgumentException(invalidValuesMessage, nameof(values));
        
        if(values[1] is bool showTrendLinesWithoutMetrics == false)
            throw new ArgumentException(invalidValuesMessage, nameof(values));

        // With TrendLineType.None the flag is not consulted.
        if (trendLineType == TrendLineType.None)
            return this.ShowMetricsValue;

        if(!showTrendLinesWithoutMetrics)
            return this.ShowMetricsValue;
        
        return this.HideMetricsValue;
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
