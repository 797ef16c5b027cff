/*
 * Converts a color string to a solid brush in two chained steps, exposing the brush stage's
 * Opacity on this converter.
 */
using System.Windows.Media;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorStringToSolidColorBrushConverter : StackedValueConverter
    {
        private readonly ColorToSolidColorBrushConverter colorToSolidColorBrushConverter;

        public double Opacity
        {
            get => this.colorToSolidColorBrushConverter.Opacity;
            set => this.colorToSolidColorBrushConverter.Opacity = value;
        }

        public Brush? Convert(string? colorString)
        {
            return (Brush?)Convert(colorString, typeof(Brush), null);
        }

        public ColorStringToSolidColorBrushConverter()
        {
            Converters.Add(new ColorStringToColorConverter());
            // The instance is kept in a field as well as added to the chain, which lets the
            // Opacity property reach the brush stage.
            this.colorToSolidColorBrushConverter = new ColorToSolidColorBrushConverter();
            Converters.Add(this.colorToSolidColorBrushConverter);
        }
    }
}
