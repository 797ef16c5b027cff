/*
 * Maps each KeyPerformanceIndexStatus to its configurable color, using the status itself as the
 * cache key.
 */
using System;
using System.Windows.Media;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.ValueConverters;

public class KeyPerformanceIndexStatusToColorConverter : 
    CachedValueConverterBase<KeyPerformanceIndexStatusToColorConverter, KeyPerformanceIndexStatus, Color, KeyPerformanceIndexStatus>
{
    public Color OkColor { get; set; } = Colors.DarkSeaGreen;
    public Color WarnColor { get; set; } = Colors.PaleGoldenrod;
    public Color ErrorColor { get; set; } = Colors.IndianRed;

    /// <inheritdoc />
    protected override KeyPerformanceIndexStatus GetCacheKey(KeyPerformanceIndexStatus value, Type targetType, object parameter)
    {
        return value;
    }

    /// <inheritdoc />
    protected override Color ConvertImpl(KeyPerformanceIndexStatus value, Type targetType, object parameter)
    {
        // Any value outside the three named members, such as an integer cast to the enum, throws
        // ArgumentOutOfRangeException instead of returning a color.
        return value switch
        {
            KeyPerformanceIndexStatus.Ok => this.OkColor,
            KeyPerformanceIndexStatus.Warn => this.WarnColor,
            KeyPerformanceIndexStatus.Error => this.ErrorColor,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
    }
}
