-- Model.Configuration.SiteDefinition
IF OBJECT_ID(N'[Configuration].[SiteDefinitions]', N'U') IS NULL
CREATE TABLE [Configuration].[SiteDefinitions] (
    [Id]                   UNIQUEIDENTIFIER NOT NULL,
    [Generation]           BIGINT           NOT NULL,
    [SiteId]               NVARCHAR(50)     NOT NULL,
    [IsEnabled]            BIT              NOT NULL,
    [DisplayName]          NVARCHAR(255)    NULL,
    [SerializedProperties] NVARCHAR(MAX)    NULL,
    [Notes]                NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_SiteDefinitions] PRIMARY KEY ([Id])
);
