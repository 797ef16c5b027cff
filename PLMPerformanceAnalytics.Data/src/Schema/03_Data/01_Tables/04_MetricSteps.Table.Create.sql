-- Model.Data.MetricStep
IF OBJECT_ID(N'[Data].[MetricSteps]', N'U') IS NULL
CREATE TABLE [Data].[MetricSteps] (
    [Id]                UNIQUEIDENTIFIER NOT NULL,
    [MetricSerieId]     UNIQUEIDENTIFIER NULL,
    [MetricSerieStepId] UNIQUEIDENTIFIER NULL,
    [StepResultValue]   REAL             NOT NULL,
    CONSTRAINT [PK_MetricSteps] PRIMARY KEY ([Id])
);
