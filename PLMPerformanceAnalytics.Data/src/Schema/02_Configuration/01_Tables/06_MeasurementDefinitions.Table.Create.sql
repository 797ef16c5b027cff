-- Model.Configuration.MeasurementDefinition
IF OBJECT_ID(N'[Configuration].[MeasurementDefinitions]', N'U') IS NULL
CREATE TABLE [Configuration].[MeasurementDefinitions] (
    [Id]                    UNIQUEIDENTIFIER NOT NULL,
    [Generation]            BIGINT           NOT NULL,
    [CmdToolsParametersXml] NVARCHAR(MAX)    NULL,
    [SerializedProperties]  NVARCHAR(MAX)    NULL,
    [DisplayName]           NVARCHAR(255)    NULL,
    [Notes]                 NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_MeasurementDefinitions] PRIMARY KEY ([Id])
);
