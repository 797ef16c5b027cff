/*
 * Turns a UTC DateTime into a short text giving how long ago it was, measured against the current
 * UTC clock. Convert turns null, unset, non-DateTime and non-UTC values into an empty string. For
 * a usable value it passes the elapsed TimeSpan to FormateAge, which checks thresholds from
 * seconds upward and returns at the first match.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class UtcDateToAgeStringValueConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty DefaultViewTimeZoneProperty = DependencyProperty.Register("DefaultViewTimeZone", typeof(TimeZoneInfo), typeof(UtcDateToAgeStringValueConverter), new PropertyMetadata(default(TimeZoneInfo)));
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
            // An empty string rather than an exception keeps the bound text blank while the source
            // has no value yet.
            if (value == null || value == DependencyProperty.UnsetValue)
                return "";

            if (!(value is DateTime dateTime && dateTime.Kind == DateTimeKind.Utc))
                return "";

            // A timestamp in the future gives a negative age, which passes the first check in
            // FormateAge, so one hour ahead shows as -3600s.
            TimeSpan age = DateTime.UtcNow.Subtract(dateTime);
            return FormateAge(age);
        }

        private string FormateAge(TimeSpan age)
        {
            if (age.TotalSeconds < 60)
            {
                // The 0 format rounds, so 44.6 seconds shows as 45s; the minutes branch rounds the
                // same way, so 90 seconds shows as 2m.
                return $"{age.TotalSeconds:0}s";
            }
            if (age.TotalMinutes < 60)
            {
                return $"{age.TotalMinutes:0}m";
            }
            if(age.TotalHours < 24)
            {
                // Flooring keeps 5 hours 50 minutes as 05h 50m instead of rounding the hour up to
                // 06.
                var totalHours = Math.Floor(age.TotalHours);
                return $"{totalHours:00}h {age.Minutes:00}m";
            }
            if (age.TotalDays < 4)
            {
                // Below four days the hour remainder is kept, so 2 days 3 hours 40 minutes gives
                // 02d 03h.
                var totalDays = Math.Floor(age.TotalDays);
                return $"{totalDays:00}d {age.Hours:00}h";
            }

            // From four days on only whole days are shown, rounded by the format, so 12.6 days
            // gives 13d.
            return $"{age.TotalDays:00}d";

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
            int dayOffset = System.Convert.ToInt32((timestamp.Date - today).TotalDays);

            if (ForcedTimestampFormat != null)
                return string.Format(ForcedTimestampFormat, timestamp);

            if (EnableTodayTimestampFormat && dayOffset == 0)
                return string.Format(TodayTimestampFormat, timestamp);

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
