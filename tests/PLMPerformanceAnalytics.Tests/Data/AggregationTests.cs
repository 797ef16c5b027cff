/*
 * Tests for MetricAggregation's grouping of a series' metrics into days of a chosen time zone and
 * for AggregationCalculator's statistics over raw and already aggregated metrics. Three values, 2,
 * 4 and 6, taken on one UTC day are grouped once in UTC and once in Berlin, where the latest falls
 * on the next day. TestTimeZones supplies the zones and the indexes stored with each result.
 */
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Tests.Data;

public class AggregationTests
{
    // 2026-03-02, Berlin is UTC+1: the 23:30 UTC value belongs to the next day there.
    private static readonly AggregatableMetric[] Metrics =
    [
        new(new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc), 2f, TestTimeZones.UtcIndex),
        new(new DateTime(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc), 4f, TestTimeZones.UtcIndex),
        new(new DateTime(2026, 3, 2, 23, 30, 0, DateTimeKind.Utc), 6f, TestTimeZones.UtcIndex),
    ];

    [Fact]
    public void DailyAggregationGroupsBySeriesDayInTheAggregationTimeZone()
    {
        var metricSerie = new MetricSerie(Guid.NewGuid());

        AggregatedMetrics utcDay = Assert.Single(MetricAggregation.AggregateMetricsForSingleTimeZone(metricSerie, Metrics, TestTimeZones.Utc));
        // Worked numbers for 2, 4 and 6: mean 4, squared deviations 4 + 0 + 4 = 8, and the
        // expected deviation 2 is sqrt(8 / (3 - 1)), the sample form; earliest and latest are the
        // first and last timestamps.
        Assert.Equal((new DateTime(2026, 3, 2), 3, 2f, 6f, 4f, 2f), (utcDay.AggregationDate, utcDay.MetricCount, utcDay.MinResultValue, utcDay.MaxResultValue, utcDay.AverageResultValue, utcDay.StandardDeviation));
        Assert.Equal((Metrics[0].MeasureTimestampUtc, Metrics[2].MeasureTimestampUtc), (utcDay.EarliestMeasureTimestampUtc, utcDay.LatestMeasureTimestampUtc));
        Assert.Same(metricSerie, utcDay.MetricSerie);

        var berlinDays = MetricAggregation.AggregateMetricsForSingleTimeZone(metricSerie, Metrics, TestTimeZones.Berlin).OrderBy(x => x.AggregationDate).ToList();
        Assert.Equal(new[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3) }, berlinDays.Select(x => x.AggregationDate));
        // Berlin's first day holds 2 and 4: mean 3, sqrt(2 / 1) = 1.4142135; its second day holds
        // only 6, and a single value gives deviation 0, not NaN.
        Assert.Equal((2, 3f, 1.4142135f), (berlinDays[0].MetricCount, berlinDays[0].AverageResultValue, berlinDays[0].StandardDeviation));
        Assert.Equal((1, 6f, 0f), (berlinDays[1].MetricCount, berlinDays[1].AverageResultValue, berlinDays[1].StandardDeviation));
        Assert.All(berlinDays, x => Assert.Equal(TestTimeZones.BerlinIndex, x.AggregationTimeZoneIndex));
    }

    [Fact]
    public void AggregationValuesWeighRawAndAggregatedMetricsByTheirSampleCounts()
    {
        Guid serieId = Guid.NewGuid();
        DateTime day = new(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
        ICollection<IMetric> metrics =
        [
            new Metric(serieId, 1, TestTimeZones.UtcIndex, 2f, Guid.Empty),
            new Metric(serieId, 2, TestTimeZones.UtcIndex, 4f, Guid.Empty),
            new AggregatedMetrics(serieId, TestTimeZones.UtcIndex, day, 4, 5f, 7f, 6f, 1f, day, day, TestTimeZones.UtcIndex, day, day, day, day),
        ];

        AggregationCalculator.AggregatedValues values = AggregationCalculator.ComputeMetricsAggregationValues(metrics);

        // The expected values are the statistics of three data points 2, 4 and 6, with the
        // aggregate entering as its 6: average 4, minimum 2, maximum 6, sample deviation 2.
        // Samples sum to 1 + 1 + 4 = 6, the raw metrics adding one each, and 6 / 3 data points
        // gives 2.
        Assert.Equal((4f, 2f, 6f, 2f), (values.AverageValue, values.MinimumValue, values.MaximumValue, values.StandardDeviation));
        Assert.Equal((3, 6, 2f), (values.DataPointsCount, values.TotalSampleCount, values.AverageSampleCountPerDataPoint));

        // An empty collection gives NaN average and deviation and zero data points, not an
        // exception.
        AggregationCalculator.AggregatedValues none = AggregationCalculator.ComputeMetricsAggregationValues([]);
        Assert.True(float.IsNaN(none.AverageValue) && float.IsNaN(none.StandardDeviation));
        Assert.Equal(0, none.DataPointsCount);
    }
}
