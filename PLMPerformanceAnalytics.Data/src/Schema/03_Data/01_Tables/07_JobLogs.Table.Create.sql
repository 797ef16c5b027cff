-- Model.Data.JobLog
IF OBJECT_ID(N'[Data].[JobLogs]', N'U') IS NULL
CREATE TABLE [Data].[JobLogs] (
    [MetricSerieId]       UNIQUEIDENTIFIER NOT NULL,
    [MeasureTimestampUtc] DATETIME2(7)     NOT NULL,
    [LogTimestampUtc]     DATETIME2(7)     NOT NULL,
    [ScheduledJobName]    NVARCHAR(255)    NOT NULL,
    [LogArchiveFilePNE]   NVARCHAR(257)    NOT NULL,
    CONSTRAINT [PK_JobLogs] PRIMARY KEY ([MetricSerieId], [MeasureTimestampUtc])
);
