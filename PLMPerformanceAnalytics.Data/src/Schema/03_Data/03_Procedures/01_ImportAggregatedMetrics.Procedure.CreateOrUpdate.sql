-- Stores the daily aggregations of one metric serie for one aggregation time zone (MetricAggregation).
-- With @removeMissingAggregationGroups, days of that serie and zone that are not in @aggregatedMetrics are deleted.
CREATE OR ALTER PROCEDURE [Data].[ImportAggregatedMetrics]
    @metricSerieId                  UNIQUEIDENTIFIER,
    @aggregationTimeZoneId          NVARCHAR(100),
    @aggregatedMetrics              [Data].[AggregatedMetricImportType] READONLY,
    @removeMissingAggregationGroups BIT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @aggregationTimeZoneIndex SMALLINT =
        (SELECT [Index] FROM [Configuration].[TimeZoneIndexes] WHERE [CurrentName] = @aggregationTimeZoneId);

    IF @aggregationTimeZoneIndex IS NULL
        THROW 50001, N'The aggregation time zone is not in Configuration.TimeZoneIndexes.', 1;

    IF @removeMissingAggregationGroups = 1
        DELETE AGG
        FROM [Data].[AggregatedMetrics] AS AGG
        WHERE AGG.[MetricSerieId] = @metricSerieId
          AND AGG.[AggregationTimeZoneIndex] = @aggregationTimeZoneIndex
          AND NOT EXISTS (SELECT 1 FROM @aggregatedMetrics AS S WHERE S.[AggregationDate] = AGG.[AggregationDate]);

    MERGE [Data].[AggregatedMetrics] AS T
    USING @aggregatedMetrics AS S
       ON T.[MetricSerieId] = @metricSerieId
      AND T.[AggregationTimeZoneIndex] = @aggregationTimeZoneIndex
      AND T.[AggregationDate] = S.[AggregationDate]
    WHEN MATCHED THEN
        UPDATE SET [MetricCount] = S.[MetricCount],
                   [MinResultValue] = S.[MinResultValue],
                   [MaxResultValue] = S.[MaxResultValue],
                   [AverageResultValue] = S.[AverageResultValue],
                   [StandardDeviation] = S.[StandardDeviation],
                   [EarliestMeasureTimestampUtc] = S.[EarliestMeasureTimestampUtc],
                   [LatestMeasureTimestampUtc] = S.[LatestMeasureTimestampUtc],
                   [MeasureTimeZoneIndex] = S.[MeasureTimeZoneIndex],
                   [EarliestMeasureTimestampAtAggregationTimeZone] = S.[EarliestMeasureTimestampAtAggregationTimeZone],
                   [LatestMeasureTimestampAtAggregationTimeZone] = S.[LatestMeasureTimestampAtAggregationTimeZone],
                   [EarliestMeasureTimestampAtMeasureTimeZone] = S.[EarliestMeasureTimestampAtMeasureTimeZone],
                   [LatestMeasureTimestampAtMeasureTimeZone] = S.[LatestMeasureTimestampAtMeasureTimeZone]
    WHEN NOT MATCHED BY TARGET THEN
        INSERT ([MetricSerieId], [AggregationTimeZoneIndex], [AggregationDate], [MetricCount], [MinResultValue],
                [MaxResultValue], [AverageResultValue], [StandardDeviation], [EarliestMeasureTimestampUtc],
                [LatestMeasureTimestampUtc], [MeasureTimeZoneIndex], [EarliestMeasureTimestampAtAggregationTimeZone],
                [LatestMeasureTimestampAtAggregationTimeZone], [EarliestMeasureTimestampAtMeasureTimeZone],
                [LatestMeasureTimestampAtMeasureTimeZone])
        VALUES (@metricSerieId, @aggregationTimeZoneIndex, S.[AggregationDate], S.[MetricCount], S.[MinResultValue],
                S.[MaxResultValue], S.[AverageResultValue], S.[StandardDeviation], S.[EarliestMeasureTimestampUtc],
                S.[LatestMeasureTimestampUtc], S.[MeasureTimeZoneIndex], S.[EarliestMeasureTimestampAtAggregationTimeZone],
                S.[LatestMeasureTimestampAtAggregationTimeZone], S.[EarliestMeasureTimestampAtMeasureTimeZone],
                S.[LatestMeasureTimestampAtMeasureTimeZone]);
END
