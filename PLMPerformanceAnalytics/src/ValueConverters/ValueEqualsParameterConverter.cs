/*
 * Compares a bound value with the converter parameter and returns one of two configurable results,
 * true and false by default.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ValueEqualsParameterConverter : IValueConverter
    {
        public object TrueResult { get; set; } = true;
        public object FalseResult { get; set; } = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Static object.Equals treats two nulls as equal and otherwise uses the value's own
            // Equals, so a boxed int 1 does not match a parameter written in XAML as the text 1.
            if (!Equals(value, parameter))
                return FalseResult;

            return TrueResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
