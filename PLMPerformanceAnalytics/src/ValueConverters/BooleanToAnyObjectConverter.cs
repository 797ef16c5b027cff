/*
 * Maps a bool binding value to one of three configurable objects, so a view can show any text,
 * brush or other object for true, false and null instead of the bool itself. The mapping works one
 * way only.
 */
namespace PLMPerformanceAnalytics.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BooleanToAnyObjectConverter : IValueConverter
    {
        /// <summary>
        /// The three defaults are the strings "True", "False" and "Null", so a converter with
        /// nothing set still yields readable text.
        /// </summary>
        public object TrueResult { get; set; } = "True";

        public object FalseResult { get; set; } = "False";

        public object NullResult { get; set; } = "Null";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return this.NullResult;
            }

            if (value is bool)
            {
                if ((bool)value)
                {
                    return this.TrueResult;
                }
                else
                {
                    return this.FalseResult;
                }
            }
            else
            {
                // Any other input type, such as the int 1 or the string "true", throws rather than
                // being coerced to a bool.
                throw new Exception("The type " + value.GetType().Name + " is not bool.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("The " + this.GetType().Name + " cannot convert any-object type back to boolean.");
        }
    }
}
