/*
 * Converts a bound DateTime into a time zone. The zone comes from an optional second bound value,
 * or else DefaultViewTimeZone, or else FallbackTimeZoneInfo. Local times are converted to UTC
 * first. Unspecified times, non-DateTime values and unresolved bindings produce UnsetValue.
 * Deriving from DependencyObject lets DefaultViewTimeZone be bound in XAML.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Catel;

namespace PLMPerformanceAnalytics.ValueConverters;

/// <summary>
/// Converts a <c>DateTime</c> of <c>DateTimeKind.Utc</c> to local <c>DateTime</c> in the specified <c>TimeZone</c>
/// </summary>
[ValueConversion(typeof(DateTime), typeof(DateTime))]
[SuppressMessage("ReSharper", "RedundantNameQualifier")]
public sealed class UtcDateTimeToTimeZoneDateTimeMultiValueConverter : DependencyObject, IMultiValueConverter
{
    // Using a DependencyProperty as the backing store for TimeZone.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DefaultViewTimeZoneProperty =
        DependencyProperty.Register(nameof(DefaultViewTimeZone), typeof(System.TimeZoneInfo), typeof(UtcDateTimeToTimeZoneDateTimeMultiValueConverter), 
            new PropertyMetadata(null));

    public object Convert(object?[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length < 1)
            return DependencyProperty.UnsetValue;

        if (values[0] == null || values[0] == DependencyProperty.UnsetValue)
            return DependencyProperty.UnsetValue;

        if (values[0] is not DateTime inUtcDateTime)
            return DependencyProperty.UnsetValue;

        // Unspecified kinds pass through here unchanged and are then rejected by the Kind check
        // below.
        inUtcDateTime = inUtcDateTime.Kind switch
        {
            DateTimeKind.Utc => inUtcDateTime,
            DateTimeKind.Local => inUtcDateTime.ToUniversalTime(),
            _ => inUtcDateTime,
        };

        if(inUtcDateTime.Kind != DateTimeKind.Utc)
            return DependencyProperty.UnsetValue;

        var targetTimeZone = this.DefaultViewTimeZone ?? this.FallbackTimeZoneInfo;
        // A second value of any other type, including null or UnsetValue, leaves the default zone
        // in place.
        if (values.Length > 1 && values[1] is System.TimeZoneInfo bindingTimeZoneInfo)
            targetTimeZone = bindingTimeZoneInfo;

        // A UTC target returns the input unchanged with Kind Utc. Otherwise, 12:00 UTC in a zone
        // at UTC+2 with no daylight saving becomes 14:00.
        if (object.Equals(targetTimeZone, System.TimeZoneInfo.Utc))
            return inUtcDateTime;

        return System.TimeZoneInfo.ConvertTimeFromUtc(inUtcDateTime, targetTimeZone);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException("One-way converter.");
    }

    public System.TimeZoneInfo DefaultViewTimeZone
    {
        // The registered default is null, so this returns null until a zone is set or bound, and
        // until then FallbackTimeZoneInfo applies.
        get { return (System.TimeZoneInfo)this.GetValue(DefaultViewTimeZoneProperty); }
        set { this.SetValue(DefaultViewTimeZoneProperty, value); }
    }

    /// <summary>
    /// used incase DefaultViewTimeZone is set to null
    /// </summary>
    public System.TimeZoneInfo FallbackTimeZoneInfo { get; set; } = System.TimeZoneInfo.Utc;

}
