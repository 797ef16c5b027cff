/*
 * Formats a UTC DateTime for display in a chosen time zone, with a relative day offset for recent
 * dates. Convert takes the timestamp from values[0] and an optional TimeZoneInfo from values[1].
 * Without a second value it uses the bound DefaultViewTimeZone, and when that is null, the UTC
 * fallback. GetDisplayTimestamp shifts the timestamp into that zone, and FormatDisplayTimestamp
 * compares its date with today in the same zone to choose among the forced, today, small-offset
 * and long-date formats.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class UtcDateWithTimeZoneToStringMultiValueConverter : DependencyObject, IMultiValueConverter
    {
        /// <summary>
        /// Registered as a dependency property so the default zone can be set by a WPF binding; it
        /// starts as null.
        /// </summary>
        public static readonly DependencyProperty DefaultViewTimeZoneProperty = DependencyProperty.Register("DefaultViewTimeZone", typeof(TimeZoneInfo), typeof(UtcDateWithTimeZoneToStringMultiValueConverter), new PropertyMetadata(default(TimeZoneInfo)));
        public TimeZoneInfo FallbackTimeZoneInfo = TimeZoneInfo.Utc;

        public bool EnableTodayTimestampFormat { get; set; } = true;
        public bool EnableDayOffsetTimestampFormat { get; set; } = true;
        public string TodayTimestampFormat { get; set; } = "{0:HH:mm}";
        public int MaxDaysForSmallOffsetTimestampFormat { get; set; } = 10;
        public string SmallOffsetTimestampFormat { get; set; } = "{0}d {1:HH:mm}";
        public string LargeOffsetTimestampFormat { get; set; } = "{0:dd.MM.yyyy}";
        public TimeZoneInfo DefaultViewTimeZone
        {
            get { return (TimeZoneInfo)GetValue(DefaultViewTimeZoneProperty); }
            set { SetValue(DefaultViewTimeZoneProperty, value); }
        }
        public string ForcedTimestampFormat { get; set; } = null;




        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 1)
                throw new ArgumentException($"UtcDateWithTimeZoneToStringMultiValueConverter Values: [0] DateTime(UTC), [1] TimeZoneInfo(View)");

            // Returning UnsetValue for a missing timestamp lets the binding use its FallbackValue
            // instead of showing text.
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;

            if (!(values[0] is DateTime timeStamp && timeStamp.Kind == DateTimeKind.Utc))
                throw new ArgumentException("UtcDateWithTimeZoneToStringMultiValueConverter The first value has to be an DateTime of Kind UTC");

            var timeZoneInfo = DefaultViewTimeZone ?? FallbackTimeZoneInfo;
            // A second value that is not a TimeZoneInfo, such as null or UnsetValue while it
            // loads, leaves the default zone in place.
            if (values.Length > 1 && values[1] is TimeZoneInfo userTimeZoneInfo)
                timeZoneInfo = userTimeZoneInfo;

            var displayTimestamp = GetDisplayTimestamp(timeStamp, timeZoneInfo);
            return FormatDisplayTimestamp(displayTimestamp, timeZoneInfo);
        }

        

        private DateTime GetDisplayTimestamp(DateTime timestamp, TimeZoneInfo timeZoneInfo)
        {
            // A UTC zone needs no conversion, so the timestamp is returned as is.
            if (timeZoneInfo.Id == TimeZoneInfo.Utc.Id)
                return timestamp;

            return TimeZoneInfo.ConvertTimeFromUtc(timestamp, timeZoneInfo);
        }

        private string FormatDisplayTimestamp(DateTime timestamp, TimeZoneInfo timeZoneInfo)
        {
            DateTime today = timeZoneInfo.GetToday();
            // Negative for past dates: a timestamp from three days ago gives -3.
            int dayOffset = System.Convert.ToInt32((timestamp.Date - today).TotalDays);

            // A forced format takes priority over every other setting and receives only the
            // timestamp as {0}.
            if (ForcedTimestampFormat != null)
                return string.Format(ForcedTimestampFormat, timestamp);

            if (EnableTodayTimestampFormat && dayOffset == 0)
                return string.Format(TodayTimestampFormat, timestamp);

            // Math.Abs lets both past and future dates within the limit use this format; with the
            // defaults, -3 at 14:05 gives -3d 14:05, while -11 falls through to the dd.MM.yyyy
            // date.
            if (EnableDayOffsetTimestampFormat && Math.Abs(dayOffset) <= MaxDaysForSmallOffsetTimestampFormat)
                return string.Format(SmallOffsetTimestampFormat, dayOffset, timestamp);

            return string.Format(LargeOffsetTimestampFormat, timestamp);
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
