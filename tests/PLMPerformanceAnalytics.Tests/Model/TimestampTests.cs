/*
 * Checks that RoundToNearest15Minutes rounds to the nearest quarter hour and keeps the UTC kind.
 */
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Tests.Model;

public class TimestampTests
{
    [Theory]
    [InlineData("10:07:30", "10:15:00")]
    public void RoundToNearest15Minutes(string time, string expected)
    {
        var day = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // 10:07:30 lies exactly halfway between 10:00 and 10:15, and the expected 10:15 shows that
        // a midpoint rounds up.
        var rounded = (day + TimeSpan.Parse(time)).RoundToNearest15Minutes();

        Assert.Equal(day + TimeSpan.Parse(expected), rounded);
        Assert.Equal(DateTimeKind.Utc, rounded.Kind);
    }
}
