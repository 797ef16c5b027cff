/*
 * Maps null, or a float or double that is NaN, to NoValueVisibility (Collapsed by default), and
 * every other value to HasValueVisibility.
 */
using System;
using System.Windows;
using Catel.MVVM.Converters;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class NullOrNanToVisibilityConverter : ValueConverterBase
    {
        /// <summary>
        /// Unless set, this is Visible, the first member of Visibility.
        /// </summary>
        public Visibility HasValueVisibility { get; set; }

        public Visibility NoValueVisibility { get; set; } = Visibility.Collapsed;

        protected override object Convert(object value, Type targetType, object parameter)
        {
            if (value == null)
                return NoValueVisibility;

            if (value is float floatValue)
            {
                if (float.IsNaN(floatValue))
                    return NoValueVisibility;
            }

            if (value is double doubleValue)
            {
                if (double.IsNaN(doubleValue))
                    return NoValueVisibility;
            }

            // Values of any other type, including zero, count as having a value.
            return this.HasValueVisibility;
        }
    }
}
