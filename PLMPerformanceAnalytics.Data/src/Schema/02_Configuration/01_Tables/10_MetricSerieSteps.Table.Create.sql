-- Model.Configuration.MetricSerieStep
IF OBJECT_ID(N'[Configuration].[MetricSerieSteps]', N'U') IS NULL
CREATE TABLE [Configuration].[MetricSerieSteps] (
    [Id]                   UNIQUEIDENTIFIER NOT NULL,
    [Generation]           BIGINT           NOT NULL,
    [MetricSerieId]        UNIQUEIDENTIFIER NULL,
    [StepIndex]            INT              NOT NULL,
    [StepKey]              NVARCHAR(MAX)    NULL,
    [SerializedProperties] NVARCHAR(MAX)    NULL,
    [DisplayName]          NVARCHAR(255)    NULL,
    [Notes]                NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_MetricSerieSteps] PRIMARY KEY ([Id])
);
