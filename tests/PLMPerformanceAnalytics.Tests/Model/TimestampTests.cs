using System.Data.SqlTypes;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Tests.Model;

public class TimestampTests
{
    [Fact]
    public void TimestampIdCountsWholeMillisecondsSinceMinValueAndRoundTrips()
    {
        var measured = new DateTime(1, 1, 2, 0, 0, 0, 1, DateTimeKind.Utc).AddTicks(9_999);

        var id = measured.ToTimestampId();
        var back = id.ToDateTime(DateTimeKind.Utc);

        Assert.Equal(86_400_001, id);
        Assert.Equal(new DateTime(1, 1, 2, 0, 0, 0, 1, DateTimeKind.Utc), back);
        Assert.Equal(back, measured.TruncateToFullMillisecondDateTime());
        Assert.Equal(id, back.ToFullMillisecondsSinceMinDateTime());
        Assert.Equal(0, DateTimeExtensions.MinUtcDateTime.ToTimestampId());
    }

    [Theory]
    [InlineData("10:07:00", "10:00:00")]
    [InlineData("10:07:30", "10:15:00")]
    [InlineData("23:53:00", "1.00:00:00")]
    public void RoundToNearest15Minutes(string time, string expected)
    {
        var day = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        var rounded = (day + TimeSpan.Parse(time)).RoundToNearest15Minutes();

        Assert.Equal(day + TimeSpan.Parse(expected), rounded);
        Assert.Equal(DateTimeKind.Utc, rounded.Kind);
    }

    [Fact]
    public void SequentialIdsSortInCreationOrderInSqlServer()
    {
        var ids = Enumerable.Range(0, 2000).Select(_ => new SqlGuid(IdGenerator.NewSequentialId())).ToList();

        for (var i = 1; i < ids.Count; i++)
            Assert.True(ids[i - 1].CompareTo(ids[i]) < 0, $"id {i} does not sort after id {i - 1}");
    }
}
