-- Imports the metrics of one metric serie from the session's temporary table #MetricsImportSource
-- (MetricsRepository.BatchImportWithoutAggregation). Ping columns (Ping...) are present only for ping series,
-- #RoutesImportSource only when the import carries routes; both are therefore read through dynamic SQL or
-- after a check. With @removeNonMatchingMetrics, metrics (and ping results) of the serie that are not in
-- the source are deleted.
CREATE OR ALTER PROCEDURE [Data].[ImportMetricResultValues]
    @metricSerieId            UNIQUEIDENTIFIER,
    @removeNonMatchingMetrics BIT
AS
BEGIN
    SET NOCOUNT ON;

    IF @removeNonMatchingMetrics = 1
    BEGIN
        DELETE P
        FROM [Data].[PingResults] AS P
        WHERE P.[MetricSerieId] = @metricSerieId
          AND NOT EXISTS (SELECT 1 FROM #MetricsImportSource AS S WHERE S.[MeasureTimestampId] = P.[MeasureTimestampId]);

        DELETE M
        FROM [Data].[Metrics] AS M
        WHERE M.[MetricSerieId] = @metricSerieId
          AND NOT EXISTS (SELECT 1 FROM #MetricsImportSource AS S WHERE S.[MeasureTimestampId] = M.[MeasureTimestampId]);
    END

    MERGE [Data].[Metrics] AS T
    USING #MetricsImportSource AS S
       ON T.[MetricSerieId] = @metricSerieId AND T.[MeasureTimestampId] = S.[MeasureTimestampId]
    WHEN MATCHED THEN
        UPDATE SET [MeasureTimeZoneIndex] = S.[MeasureTimeZoneIndex],
                   [ResultValue] = S.[ResultValue],
                   [MeasuredByJobClientId] = S.[MeasuredByJobClientId]
    WHEN NOT MATCHED BY TARGET THEN
        INSERT ([MetricSerieId], [MeasureTimestampId], [MeasureTimeZoneIndex], [ResultValue], [MeasuredByJobClientId])
        VALUES (@metricSerieId, S.[MeasureTimestampId], S.[MeasureTimeZoneIndex], S.[ResultValue], S.[MeasuredByJobClientId]);

    IF OBJECT_ID(N'tempdb..#RoutesImportSource') IS NOT NULL
        INSERT INTO [Data].[NetworkRoutes] ([HashKey], [Route])
        SELECT R.[HashKey], MIN(R.[Route])
        FROM #RoutesImportSource AS R
        WHERE NOT EXISTS (SELECT 1 FROM [Data].[NetworkRoutes] AS N WHERE N.[HashKey] = R.[HashKey])
        GROUP BY R.[HashKey];

    IF COL_LENGTH(N'tempdb..#MetricsImportSource', N'PingSentCount') IS NOT NULL
        EXEC sp_executesql N'
        MERGE [Data].[PingResults] AS T
        USING (SELECT * FROM #MetricsImportSource WHERE [PingSentCount] IS NOT NULL) AS S
           ON T.[MetricSerieId] = @metricSerieId AND T.[MeasureTimestampId] = S.[MeasureTimestampId]
        WHEN MATCHED THEN
            UPDATE SET [SentCount] = S.[PingSentCount],
                       [ReceivedCount] = ISNULL(S.[PingReceivedCount], 0),
                       [MinimumRoundTripMilliseconds] = S.[PingMinimumRoundTripMilliseconds],
                       [MaximumRoundTripMilliseconds] = S.[PingMaximumRoundTripMilliseconds],
                       [AverageRoundTripMilliseconds] = S.[PingAverageRoundTripMilliseconds],
                       [StandardDeviationMilliseconds] = S.[PingStandardDeviationMilliseconds],
                       [PayloadSizeBytes] = S.[PingPayloadSizeBytes],
                       [SourceIpAddressBytes] = S.[PingSourceIpAddressBytes],
                       [DestinationIpAddressBytes] = S.[PingDestinationIpAddressBytes],
                       [HopCount] = S.[PingHopCount],
                       [RouteHash] = S.[PingRouteHash]
        WHEN NOT MATCHED BY TARGET THEN
            INSERT ([MetricSerieId], [MeasureTimestampId], [SentCount], [ReceivedCount], [MinimumRoundTripMilliseconds],
                    [MaximumRoundTripMilliseconds], [AverageRoundTripMilliseconds], [StandardDeviationMilliseconds],
                    [PayloadSizeBytes], [SourceIpAddressBytes], [DestinationIpAddressBytes], [HopCount], [RouteHash])
            VALUES (@metricSerieId, S.[MeasureTimestampId], S.[PingSentCount], ISNULL(S.[PingReceivedCount], 0),
                    S.[PingMinimumRoundTripMilliseconds], S.[PingMaximumRoundTripMilliseconds],
                    S.[PingAverageRoundTripMilliseconds], S.[PingStandardDeviationMilliseconds], S.[PingPayloadSizeBytes],
                    S.[PingSourceIpAddressBytes], S.[PingDestinationIpAddressBytes], S.[PingHopCount], S.[PingRouteHash]);',
            N'@metricSerieId UNIQUEIDENTIFIER',
            @metricSerieId = @metricSerieId;
END
