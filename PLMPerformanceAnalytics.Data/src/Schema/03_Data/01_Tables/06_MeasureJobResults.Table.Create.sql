-- Model.Data.MeasureJobResult (MeasureJobResultsRepository keeps the newest results per metric serie).
IF OBJECT_ID(N'[Data].[MeasureJobResults]', N'U') IS NULL
CREATE TABLE [Data].[MeasureJobResults] (
    [MetricSerieId]             UNIQUEIDENTIFIER NOT NULL,
    [JobGenerationTimestampUtc] DATETIME2(7)     NOT NULL,
    [JobClientId]               UNIQUEIDENTIFIER NULL,
    [ResultValue]               REAL             NULL,
    [MeasureTimestampId]        BIGINT           NULL,
    [ResultArchiveContent]      VARBINARY(MAX)   NULL,
    [SerializedProperties]      NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_MeasureJobResults] PRIMARY KEY ([MetricSerieId], [JobGenerationTimestampUtc])
);
