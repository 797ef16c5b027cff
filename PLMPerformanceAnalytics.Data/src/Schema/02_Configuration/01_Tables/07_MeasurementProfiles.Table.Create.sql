-- Model.Configuration.MeasurementProfile
IF OBJECT_ID(N'[Configuration].[MeasurementProfiles]', N'U') IS NULL
CREATE TABLE [Configuration].[MeasurementProfiles] (
    [Id]          UNIQUEIDENTIFIER NOT NULL,
    [Generation]  BIGINT           NOT NULL,
    [DisplayName] NVARCHAR(255)    NULL,
    [Notes]       NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_MeasurementProfiles] PRIMARY KEY ([Id])
);
