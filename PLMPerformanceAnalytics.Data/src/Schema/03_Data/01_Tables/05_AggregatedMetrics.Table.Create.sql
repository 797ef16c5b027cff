-- Model.Data.AggregatedMetrics: one row per metric serie, aggregation time zone and day (MetricAggregation).
IF OBJECT_ID(N'[Data].[AggregatedMetrics]', N'U') IS NULL
CREATE TABLE [Data].[AggregatedMetrics] (
    [MetricSerieId]                                 UNIQUEIDENTIFIER  NOT NULL,
    [AggregationTimeZoneIndex]                      SMALLINT          NOT NULL,
    [AggregationDate]                               DATE              NOT NULL,
    [MetricCount]                                   INT               NOT NULL,
    [MinResultValue]                                REAL              NOT NULL,
    [MaxResultValue]                                REAL              NOT NULL,
    [AverageResultValue]                            REAL              NOT NULL,
    [StandardDeviation]                             REAL              NOT NULL,
    [EarliestMeasureTimestampUtc]                   DATETIME2(7)      NOT NULL,
    [LatestMeasureTimestampUtc]                     DATETIME2(7)      NOT NULL,
    [MeasureTimeZoneIndex]                          SMALLINT          NOT NULL,
    [EarliestMeasureTimestampAtAggregationTimeZone] DATETIMEOFFSET(7) NOT NULL,
    [LatestMeasureTimestampAtAggregationTimeZone]   DATETIMEOFFSET(7) NOT NULL,
    [EarliestMeasureTimestampAtMeasureTimeZone]     DATETIMEOFFSET(7) NOT NULL,
    [LatestMeasureTimestampAtMeasureTimeZone]       DATETIMEOFFSET(7) NOT NULL,
    CONSTRAINT [PK_AggregatedMetrics] PRIMARY KEY ([MetricSerieId], [AggregationTimeZoneIndex], [AggregationDate])
);
