/*
 * Passes the bound value through unchanged in both directions, handing it and the target type to
 * DebugWrite first.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace PLMPerformanceAnalytics.ValueConverters;

public class DebugValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        this.DebugWrite(value, targetType);
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        this.DebugWrite(value, targetType, "ConvertBack");
        return value;
    }

    /// <summary>
    /// CallerMemberName fills caller with the calling method's name when no argument is given.
    /// </summary>
    public void DebugWrite(object value, Type targetType, [CallerMemberName]string? caller = null)
    {
    }
}
