-- Table-valued parameter of Data.ImportAggregatedMetrics; the column order is the one of the SqlMetaData
-- that MetricAggregation sends.
IF TYPE_ID(N'[Data].[AggregatedMetricImportType]') IS NULL
CREATE TYPE [Data].[AggregatedMetricImportType] AS TABLE (
    [AggregationDate]                               DATE              NOT NULL PRIMARY KEY,
    [MetricCount]                                   INT               NOT NULL,
    [MinResultValue]                                REAL              NOT NULL,
    [MaxResultValue]                                REAL              NOT NULL,
    [AverageResultValue]                            FLOAT             NOT NULL,
    [StandardDeviation]                             FLOAT             NOT NULL,
    [EarliestMeasureTimestampUtc]                   DATETIME2(7)      NOT NULL,
    [LatestMeasureTimestampUtc]                     DATETIME2(7)      NOT NULL,
    [MeasureTimeZoneIndex]                          SMALLINT          NOT NULL,
    [EarliestMeasureTimestampAtAggregationTimeZone] DATETIMEOFFSET(7) NOT NULL,
    [LatestMeasureTimestampAtAggregationTimeZone]   DATETIMEOFFSET(7) NOT NULL,
    [EarliestMeasureTimestampAtMeasureTimeZone]     DATETIMEOFFSET(7) NOT NULL,
    [LatestMeasureTimestampAtMeasureTimeZone]       DATETIMEOFFSET(7) NOT NULL
);
