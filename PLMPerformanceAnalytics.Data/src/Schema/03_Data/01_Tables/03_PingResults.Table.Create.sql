-- Model.Data.PingResult
IF OBJECT_ID(N'[Data].[PingResults]', N'U') IS NULL
CREATE TABLE [Data].[PingResults] (
    [MetricSerieId]                 UNIQUEIDENTIFIER NOT NULL,
    [MeasureTimestampId]            BIGINT           NOT NULL,
    [SentCount]                     SMALLINT         NOT NULL,
    [ReceivedCount]                 SMALLINT         NOT NULL,
    [MinimumRoundTripMilliseconds]  SMALLINT         NULL,
    [MaximumRoundTripMilliseconds]  SMALLINT         NULL,
    [AverageRoundTripMilliseconds]  REAL             NULL,
    [StandardDeviationMilliseconds] REAL             NULL,
    [PayloadSizeBytes]              INT              NULL,
    [SourceIpAddressBytes]          VARBINARY(16)    NULL,
    [DestinationIpAddressBytes]     VARBINARY(16)    NULL,
    [HopCount]                      TINYINT          NULL,
    [RouteHash]                     BINARY(8)        NULL,
    CONSTRAINT [PK_PingResults] PRIMARY KEY ([MetricSerieId], [MeasureTimestampId])
);
