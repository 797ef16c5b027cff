/*
 * Formats a UTC DateTime for a single-value binding, using the same time-zone shift and day-offset
 * formats as the multi-value converter. The zone comes only from DefaultViewTimeZone or, when that
 * is null, the UTC fallback. Missing or unusable input gives an empty string instead of an
 * exception or UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class UtcDateWithTimeZoneToStringValueConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty DefaultViewTimeZoneProperty = DependencyProperty.Register("DefaultViewTimeZone", typeof(TimeZoneInfo), typeof(UtcDateWithTimeZoneToStringValueConverter), new PropertyMetadata(default(TimeZoneInfo)));
        public TimeZoneInfo FallbackTimeZoneInfo = TimeZoneInfo.Utc;

        public bool EnableTodayTimestampFormat { get; set; } = true;
        public bool EnableDayOffsetTimestampFormat { get; set; } = true;
        public string TodayTimestampFormat { get; set; } = "{0:HH:mm}";
        public int MaxDaysForSmallOffsetTimestampFormat { get; set; } = 10;
        public string SmallOffsetTimestampFormat { get; set; } = "{0}d  {1:HH:mm}";
        public string LargeOffsetTimestampFormat { get; set; } = "{0:dd.MM.yyyy}";
        public TimeZoneInfo DefaultViewTimeZone
        {
            get { return (TimeZoneInfo)GetValue(DefaultViewTimeZoneProperty); }
            set { SetValue(DefaultViewTimeZoneProperty, value); }
        }
        public string ForcedTimestampFormat { get; set; } = null;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return "";

            // Local and Unspecified DateTime values are also turned away, since ConvertTimeFromUtc
            // below expects a UTC input.
            if (!(value is DateTime dateTime && dateTime.Kind == DateTimeKind.Utc))
                return "";


            // A null dependency property, its default, makes the display use UTC through the
            // fallback field.
            var timeZoneInfo = DefaultViewTimeZone ?? FallbackTimeZoneInfo;
            var displayTimestamp = GetDisplayTimestamp(dateTime, timeZoneInfo);
            return FormatDisplayTimestamp(displayTimestamp, timeZoneInfo);
        }


        private DateTime GetDisplayTimestamp(DateTime timestamp, TimeZoneInfo timeZoneInfo)
        {
            if (timeZoneInfo.Id == TimeZoneInfo.Utc.Id)
                return timestamp;

            return TimeZoneInfo.ConvertTimeFromUtc(timestamp, timeZoneInfo);
        }

        private string FormatDisplayTimestamp(DateTime timestamp, TimeZoneInfo timeZoneInfo)
        {
            DateTime today = timeZoneInfo.GetToday();
            // Compares the timestamp's date with today's date in the view zone, so a timestamp at
            // 23:59 yesterday gives -1 even when only minutes have passed.
            int dayOffset = System.Convert.ToInt32((timestamp.Date - today).TotalDays);

            if (ForcedTimestampFormat != null)
                return string.Format(ForcedTimestampFormat, timestamp);

            // With the defaults, a timestamp from today shows only its time, such as 14:05.
            if (EnableTodayTimestampFormat && dayOffset == 0)
                return string.Format(TodayTimestampFormat, timestamp);

            // The default small-offset format has two spaces before the time, so -2 at 09:30 gives
            // "-2d  09:30".
            if (EnableDayOffsetTimestampFormat && Math.Abs(dayOffset) <= MaxDaysForSmallOffsetTimestampFormat)
                return string.Format(SmallOffsetTimestampFormat, dayOffset, timestamp);

            return string.Format(LargeOffsetTimestampFormat, timestamp);
        }

        /// <summary>
        /// Ignores its input and always returns the minimum DateTime passed through
        /// ToUniversalTime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => DateTime.MinValue.ToUniversalTime();
    }
}
