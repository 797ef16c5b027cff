-- Model.Data.Metric; MeasureTimestampUtc is computed from MeasureTimestampId (milliseconds since 0001-01-01),
-- read by the metric aggregation.
IF OBJECT_ID(N'[Data].[Metrics]', N'U') IS NULL
CREATE TABLE [Data].[Metrics] (
    [MetricSerieId]         UNIQUEIDENTIFIER NOT NULL,
    [MeasureTimestampId]    BIGINT           NOT NULL,
    [MeasureTimeZoneIndex]  SMALLINT         NOT NULL,
    [ResultValue]           REAL             NOT NULL,
    [MeasuredByJobClientId] UNIQUEIDENTIFIER NULL,
    [MeasureTimestampUtc]   AS DATEADD(MILLISECOND, CAST([MeasureTimestampId] % 86400000 AS INT),
                                   DATEADD(DAY, CAST([MeasureTimestampId] / 86400000 AS INT), CAST('00010101' AS DATETIME2(7)))),
    CONSTRAINT [PK_Metrics] PRIMARY KEY ([MetricSerieId], [MeasureTimestampId])
);
