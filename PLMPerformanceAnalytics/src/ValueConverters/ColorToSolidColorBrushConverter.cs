/*
 * Wraps a color in a new SolidColorBrush with the configured Opacity and freezes it unless
 * FreezeBrushes is off. The cache key is the color alone.
 */
using System;
using System.Windows.Media;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorToSolidColorBrushConverter : CachedValueConverterBase<ColorToSolidColorBrushConverter, Color, Brush, Color>
    {
        public bool FreezeBrushes { get; set; } = true;
        public double Opacity { get; set; } = 1.0;

        /// <inheritdoc />
        protected override Color GetCacheKey(Color value, Type targetType, object parameter)
        {
            return value;
        }

        /// <inheritdoc />
        protected override Brush ConvertImpl(Color value, Type targetType, object parameter)
        {
            var result = new SolidColorBrush(value) { Opacity = this.Opacity };

            // A frozen brush is read-only and can be shared across threads.
            if (this.FreezeBrushes)
                result.Freeze();

            return result;
        }
    }
}
