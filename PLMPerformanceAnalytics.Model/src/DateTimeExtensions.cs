namespace PLMPerformanceAnalytics;

/// <summary>
/// Date helpers shared by model, data layer, service and client. A timestamp id is the number of
/// whole milliseconds since DateTime.MinValue; the part below a millisecond is cut off.
/// </summary>
public static class DateTimeExtensions
{
    public static DateTime MinUtcDateTime { get; } = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    public static DateTime MaxUtcDateTime { get; } = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);

    /// <summary>
    /// Turns a timestamp id back into the time it stands for, e.g. 1234 gives 12,340,000 ticks.
    /// </summary>
    public static DateTime ToDateTime(this long timestampId, DateTimeKind kind)
    {
        return new DateTime(timestampId * TimeSpan.TicksPerMillisecond, kind);
    }

    public static long ToTimestampId(this DateTime dateTime)
    {
        return dateTime.ToFullMillisecondsSinceMinDateTime();
    }

    public static long ToFullMillisecondsSinceMinDateTime(this DateTime dateTime)
    {
        return dateTime.Ticks / TimeSpan.TicksPerMillisecond;
    }

    /// <summary>
    /// Keeps the kind and drops everything below a whole millisecond.
    /// </summary>
    public static DateTime TruncateToFullMillisecondDateTime(this DateTime dateTime)
    {
        return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMillisecond, dateTime.Kind);
    }

    /// <summary>
    /// Rounds to the closest quarter hour, halves upwards: 10:07 gives 10:00, 10:07:30 gives 10:15.
    /// </summary>
    public static DateTime RoundToNearest15Minutes(this DateTime dateTime)
    {
        var quarterHourTicks = TimeSpan.FromMinutes(15).Ticks;
        return new DateTime((dateTime.Ticks + quarterHourTicks / 2) / quarterHourTicks * quarterHourTicks, dateTime.Kind);
    }
}
