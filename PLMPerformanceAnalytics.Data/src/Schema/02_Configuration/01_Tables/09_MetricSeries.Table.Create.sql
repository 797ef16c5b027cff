-- Model.Configuration.MetricSerie
IF OBJECT_ID(N'[Configuration].[MetricSeries]', N'U') IS NULL
CREATE TABLE [Configuration].[MetricSeries] (
    [Id]                         UNIQUEIDENTIFIER NOT NULL,
    [Generation]                 BIGINT           NOT NULL,
    [MeasurementProfileId]       UNIQUEIDENTIFIER NULL,
    [ResultValueSpecificationId] UNIQUEIDENTIFIER NULL,
    [MetricKind]                 NVARCHAR(4)      NULL,
    [MeasurementIsEnabled]       BIT              NOT NULL,
    [MeasureByJobClientId]       UNIQUEIDENTIFIER NULL,
    [MeasurementDefinitionId]    UNIQUEIDENTIFIER NULL,
    [SiteDefinitionId]           UNIQUEIDENTIFIER NULL,
    [SerializedProperties]       NVARCHAR(MAX)    NULL,
    [DisplayName]                NVARCHAR(255)    NULL,
    [Notes]                      NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_MetricSeries] PRIMARY KEY ([Id])
);
