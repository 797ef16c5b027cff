/*
 * Chains three converters in the order added: a color string becomes a Color, that Color is
 * replaced by its contrast color, and the result is wrapped in a solid brush.
 */
using System;
using System.Windows.Media;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorStringToHighContrastSolidColorBrushConverter : StackedValueConverter
    {
        public Brush? Convert(string? colorString)
        {
            return (Brush?)Convert(colorString, typeof(Brush), null);
        }

        public ColorStringToHighContrastSolidColorBrushConverter()
        {
            Converters.Add(new ColorStringToColorConverter());
            Converters.Add(new ColorToHighContrastColorConverter());
            Converters.Add(new ColorToSolidColorBrushConverter());
        }
    }
}
