/*
 * Moves a color's HSL luminance toward the middle by a delta, so dark colors get lighter and light
 * colors darker. The delta comes from the converter parameter, or from DefaultLightnessDelta when
 * the parameter is not a number. The cache key pairs the color with the clamped delta, not the raw
 * parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Infragistics;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorToModifiedLightnessColorConverter : CachedValueConverterBase<ColorToModifiedLightnessColorConverter, System.Windows.Media.Color, System.Windows.Media.Color, (System.Windows.Media.Color value, double parameter)>
    {
        public double DefaultLightnessDelta { get; set; }

        private double GetLightnessDelta(object converterParameter)
        {
            // The parameter is formatted as text and then parsed, so both a double and a numeric
            // string work. Null or unparsable input falls back to the default.
            double result = double.TryParse($"{converterParameter}", out var lightnessDelta) 
                ? lightnessDelta 
                : this.DefaultLightnessDelta;

            // Clamped to 0–0.5, so 0.7 and 2 both become 0.5 and share a cache key, while −0.1
            // becomes 0.
            result = Math.Max(0, Math.Min(0.5, result));

            return result;
        }

        protected override System.Windows.Media.Color ConvertImpl(System.Windows.Media.Color value, Type targetType, object parameter)
        {
            var sourceColor = value;
            double lightnessDelta = this.GetLightnessDelta(parameter);
            
            var hlsArray = ColorUtil.GetAHSL(sourceColor);
            var alpha = hlsArray[0];
            var hue = hlsArray[1];
            var saturation = hlsArray[2];
            var luminance = hlsArray[3];
            
            // With a delta of 0.3, luminance 0.2 becomes 0.5 and luminance 0.9 becomes 0.6.
            double newLuminance = luminance < 0.5 ? luminance + lightnessDelta : luminance - lightnessDelta;

            return ColorUtil.FromAHSL(alpha, hue, saturation, newLuminance);
        }

        protected override (System.Windows.Media.Color value, double parameter) GetCacheKey(System.Windows.Media.Color value, Type targetType, object parameter)
        {
            var lightnessDelta = this.GetLightnessDelta(parameter);
            return (value, lightnessDelta);
        }
    }
}
