/*
 * Builds a string-to-brush pipeline whose middle step shifts the color's luminance toward the
 * midpoint. The lightness converter is kept in a field so DefaultLightnessDelta reaches the same
 * instance that sits in the chain.
 */
using System.Windows.Media;
using Catel.MVVM.Converters;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorStringToModifiedLightnessColorBrushConverter : StackedValueConverter
    {
        private readonly ColorToModifiedLightnessColorConverter colorToModifiedLightnessColorConverter = new ColorToModifiedLightnessColorConverter();

        public double DefaultLightnessDelta
        {
            get => this.colorToModifiedLightnessColorConverter.DefaultLightnessDelta;
            set => this.colorToModifiedLightnessColorConverter.DefaultLightnessDelta = value;
        }

        /// <summary>
        /// The delta travels as the converter parameter to every stage, and the lightness stage
        /// clamps it to 0–0.5.
        /// </summary>
        public Brush? Convert(string? colorString, double brightnessDelta)
        {
            // use different overload
            return (Brush?)Convert(colorString, typeof(Brush), brightnessDelta);
        }

        /// <summary>
        /// A null parameter makes the lightness stage fall back to DefaultLightnessDelta.
        /// </summary>
        public Brush? Convert(string? colorString)
        {
            // use different overload
            return (Brush?)Convert(colorString, typeof(Brush), null);
        }

        public ColorStringToModifiedLightnessColorBrushConverter()
        {
            Converters.Add(new ColorStringToColorConverter());
            Converters.Add(this.colorToModifiedLightnessColorConverter);
            Converters.Add(new ColorToBrushConverter());
        }
    }
}
