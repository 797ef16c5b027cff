/*
 * Converts a bound DateTime to TargetTimeZone, or to FallbackTimeZoneInfo (UTC unless changed)
 * when TargetTimeZone is null. Local times are converted to UTC first. Null, non-DateTime values,
 * unresolved bindings and Unspecified kinds produce UnsetValue. Deriving from DependencyObject
 * makes TargetTimeZone bindable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PLMPerformanceAnalytics.ValueConverters;

/// <summary>
/// Converts a <c>DateTime</c> of <c>DateTimeKind.Utc</c> to local <c>DateTime</c> in the specified <c>TimeZone</c>
/// </summary>
[ValueConversion(typeof(DateTime), typeof(DateTime))]
[SuppressMessage("ReSharper", "RedundantNameQualifier")]
public sealed class UtcDateTimeToTimeZoneDateTimeValueConverter : DependencyObject, IValueConverter
{
    // Using a DependencyProperty as the backing store for TimeZone.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty TargetTimeZoneProperty = DependencyProperty.Register(nameof(TargetTimeZone), typeof(System.TimeZoneInfo),
        typeof(UtcDateTimeToTimeZoneDateTimeValueConverter), new PropertyMetadata(null));

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || value == DependencyProperty.UnsetValue)
            return DependencyProperty.UnsetValue;

        if (value is not DateTime inUtcDateTime)
            return DependencyProperty.UnsetValue;

        // DateTimeKind.Unspecified passes through here and then fails the Kind check below.
        inUtcDateTime = inUtcDateTime.Kind switch
        {
            DateTimeKind.Utc => inUtcDateTime,
            DateTimeKind.Local => inUtcDateTime.ToUniversalTime(),
            _ => inUtcDateTime,
        };

        if(inUtcDateTime.Kind != DateTimeKind.Utc)
            return DependencyProperty.UnsetValue;

        var targetTimeZone = this.TargetTimeZone ?? this.FallbackTimeZoneInfo;

        // A UTC target skips conversion and returns the value with Kind Utc. Otherwise, 08:00 UTC
        // in a zone five hours behind UTC with no daylight saving becomes 03:00.
        if (object.Equals(targetTimeZone, System.TimeZoneInfo.Utc))
            return inUtcDateTime;

        return System.TimeZoneInfo.ConvertTimeFromUtc(inUtcDateTime, targetTimeZone);
    }

    public System.TimeZoneInfo TargetTimeZone
    {
        // Casting the null default yields null, which sends Convert to FallbackTimeZoneInfo.
        get { return (System.TimeZoneInfo)this.GetValue(TargetTimeZoneProperty); }
        set { this.SetValue(TargetTimeZoneProperty, value); }
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("One-way converter.");
    }

    /// <summary>
    /// used incase TargetTimeZone is set to null
    /// </summary>
    public System.TimeZoneInfo FallbackTimeZoneInfo { get; set; } = System.TimeZoneInfo.Utc;
}
