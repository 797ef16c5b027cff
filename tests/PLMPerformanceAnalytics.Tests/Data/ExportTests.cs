/*
 * Tests for the JSON export format. The first test writes a DataExportModel with WriteJson and
 * reads it back with ReadJson. The model holds one ping series, a time zone, a route, a job client
 * and three metrics. The test checks that the header, the lookup lists and each metric's ping
 * fields come back. One metric has no ping, and one has a ping without round-trip values. The
 * second test checks that a Base62 Unix-millisecond Timestamp turns into the same
 * MeasureTimestampId as ToTimestampId of that instant.
 */
using PLMPerformanceAnalytics.Data.Export;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Tests.Data;

public class ExportTests
{
    [Fact]
    public async Task ConfigurationAndMetricDataSurviveAnExportImportRoundTrip()
    {
        Guid serieId = Guid.NewGuid(), jobClientId = Guid.NewGuid();
        long timestampId = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc).ToTimestampId();
        var pingResult = new PingResult(serieId, timestampId)
        {
            SentCount = 4, ReceivedCount = 3, MinimumRoundTripMilliseconds = 10, MaximumRoundTripMilliseconds = 20,
            AverageRoundTripMilliseconds = 12.345f, StandardDeviationMilliseconds = 1.5f, PayloadSizeBytes = 32, HopCount = 3,
            SourceIpAddressString = "10.0.0.1", DestinationIpAddressString = "127.0.0.1",
        };
        // Index 3, not the client's position 0 in JobClients, is what the first metric reads back
        // as MetricExportJobClientIndex.
        var exportJobClient = new ExportTypes.ExportJobClient(3, jobClientId);
        var model = new DataExportModel
        {
            OriginalMetricSerie = new MetricSerie(serieId) { DisplayName = "Ping to PLM server", MetricKind = MetricKind.Ping },
            TimeZones = [new ExportTypes.ExportTimeZone(0, "UTC")],
            NetworkRoutes = [new ExportTypes.ExportRoute(0, [1, 2, 3, 4, 5, 6, 7, 8], "10.0.0.1 > 127.0.0.1")],
            JobClients = [exportJobClient],
            Metrics =
            [
                ExportTypes.ExportMetric.FromMetricWithPingResult(new Metric(serieId, timestampId, 0, 12.5f, jobClientId), pingResult, exportJobClient, 0),
                ExportTypes.ExportMetric.FromMetricWithPingResult(new Metric(serieId, timestampId + 1000, 0, 7f, Guid.Empty), null!, null!, -1),
                ExportTypes.ExportMetric.FromMetricWithPingResult(new Metric(serieId, timestampId + 2000, 0, 9f, jobClientId),
                    new PingResult(serieId, timestampId + 2000) { SentCount = 4, SourceIpAddressString = "10.0.0.1", DestinationIpAddressString = "127.0.0.1" }, exportJobClient, 0),
            ],
        };
        // The header count is carried as set, not recounted from the three entries in Metrics, as
        // the read-back 2 shows.
        model.ExportHeader.MetricsCount = 2;

        using var stream = new MemoryStream();
        await model.WriteJson(stream);
        string json = System.Text.Encoding.UTF8.GetString(stream.ToArray());
        // Rewinds to the start, since WriteJson leaves the position at the end of what it wrote.
        stream.Position = 0;
        DataExportModel imported = (await DataExportModel.ReadJson(stream))!;

        // The metric list is written on one line, the rest indented.
        Assert.Contains(json.Split('\n'), line => line.Contains("\"Metrics\"") && line.Contains("\"T\""));
        Assert.Equal((MetricKind.Ping, "Ping to PLM server"), (imported.OriginalMetricSerie.MetricKind, imported.OriginalMetricSerie.DisplayName));
        Assert.Equal(2, imported.ExportHeader.MetricsCount);
        Assert.Equal("UTC", Assert.Single(imported.TimeZones).Id);
        Assert.Equal(model.NetworkRoutes[0].RouteHash, Assert.Single(imported.NetworkRoutes).RouteHash);
        // Assert.Equal passes for the deserialised copy, so ExportJobClient compares by value.
        Assert.Equal(exportJobClient, Assert.Single(imported.JobClients));

        ExportTypes.ExportMetric withPing = imported.Metrics[0], withoutPing = imported.Metrics[1];
        Assert.Equal((timestampId, (short)0, 12.5f, 3), (withPing.MeasureTimestampId, withPing.MetricMeasureTimeZoneIndex, withPing.MetricResultValue, withPing.MetricExportJobClientIndex));
        Assert.Equal(((short?)4, (short?)3, (short?)10, (short?)20), (withPing.PingSentCount, withPing.PingReceivedCount, withPing.PingMinimumRoundTripMilliseconds, withPing.PingMaximumRoundTripMilliseconds));
        Assert.Equal((12.345f, 1.5f, 32, (byte?)3, 0), (withPing.PingAverageRoundTripMilliseconds, withPing.PingStandardDeviationMilliseconds, withPing.PingPayloadSizeBytes, withPing.PingHopCount, withPing.PingRouteIndex));
        Assert.Equal(pingResult.SourceIpAddressBytes, withPing.PingSourceIpAddressBytes);
        Assert.Equal(pingResult.DestinationIpAddressBytes, withPing.PingDestinationIpAddressBytes);
        Assert.Equal((timestampId + 1000, 7f, -1), (withoutPing.MeasureTimestampId, withoutPing.MetricResultValue, withoutPing.MetricExportJobClientIndex));
        Assert.Null(withoutPing.PingSentCount);
        Assert.Null(withoutPing.PingSourceIpAddressBytes);
        // A ping without round trips keeps them missing, not negative.
        Assert.Equal(((float?)null, (float?)null), (imported.Metrics[2].PingAverageRoundTripMilliseconds, imported.Metrics[2].PingStandardDeviationMilliseconds));
    }

    [Fact]
    public void AnExportedUnixMillisecondTimestampIsReadAsMillisecondsSinceMinDateTime()
    {
        var measured = new DateTime(2026, 3, 2, 10, 0, 0, 123, DateTimeKind.Utc);
        // Timestamp holds the instant as Base62 Unix milliseconds, 123 ms included.
        // MeasureTimestampId must match ToTimestampId of the same DateTime, so reading converts
        // from the Unix epoch to the timestamp-id scale without losing the milliseconds.
        var metric = new ExportTypes.ExportMetric { Timestamp = Base62Converter.ToBase62String(new DateTimeOffset(measured).ToUnixTimeMilliseconds()) };

        Assert.Equal(measured.ToTimestampId(), metric.MeasureTimestampId);
    }
}
