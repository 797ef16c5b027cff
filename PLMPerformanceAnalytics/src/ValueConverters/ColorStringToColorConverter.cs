/*
 * Turns a color string into a WPF Color. It tries the WPF color parser first and then the
 * System.Drawing color converter. Each parser catches its own exceptions and reports failure as
 * null, so ConvertImpl only tests for null between attempts. When both fail, it returns the base
 * class's DefaultResult, or Transparent when that is null.
 */
using System;
using System.Windows.Media;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorStringToColorConverter :
        CachedValueConverterBase<ColorStringToColorConverter, string, Color, string>
    {
        /// <summary>
        /// Created for the first string the WPF parser rejects, then reused for later fallbacks on
        /// this instance.
        /// </summary>
        private System.Drawing.ColorConverter? drawingColorConverter;

        /// <inheritdoc />
        protected override string GetCacheKey(string value, Type targetType, object parameter)
        {
            return value;
        }

        /// <inheritdoc />
        protected override Color ConvertImpl(string value, Type targetType, object parameter)
        {
            Color? defaultResult = this.DefaultResult;

            Color? result = this.ParseWpfColor(value);
            
            if(result == null)
                result = this.ParseDrawingColor(value);

            if (result == null)
                return defaultResult ?? Colors.Transparent;

            return result.Value;
        }

        private Color? ParseWpfColor(string value)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Color? ParseDrawingColor(string value)
        {
            try
            {
                this.drawingColorConverter ??= new System.Drawing.ColorConverter();

                // A result that is not a System.Drawing.Color counts as a failure, just like an
                // exception.
                if (this.drawingColorConverter.ConvertFromInvariantString(value) is not System.Drawing.Color drawingColor)
                    return null;
                
                // Both color types store byte channels, so alpha and all three color channels
                // carry over exactly.
                return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
