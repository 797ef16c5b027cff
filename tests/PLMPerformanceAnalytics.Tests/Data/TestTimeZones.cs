using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Tests.Data;

/// <summary>
/// Gives TimeZoneInfoSource a fixed index table (0 = UTC, 1 = Europe/Berlin) instead of the database's
/// Configuration.TimeZoneIndexes.
/// </summary>
internal static class TestTimeZones
{
    public const short UtcIndex = 0;
    public const short BerlinIndex = 1;

    private static readonly Lazy<TimeZoneInfo[]> Loaded = new(() =>
    {
        // Session's static constructor installs the database source; let it run first.
        _ = Session.StaticConnectionOptions;
        TimeZoneInfoSource.TimeZoneInfosByIndexSource = () => new List<(short Index, string Id)> { (UtcIndex, "UTC"), (BerlinIndex, "Europe/Berlin") };
        return TimeZoneInfoSource.TimeZoneInfosByIndex;
    });

    public static TimeZoneInfo Utc => Loaded.Value[UtcIndex];

    public static TimeZoneInfo Berlin => Loaded.Value[BerlinIndex];
}
