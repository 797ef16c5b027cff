-- Time zones the metrics are aggregated for (TimeZonesRepository).
IF OBJECT_ID(N'[Configuration].[TimeZones]', N'U') IS NULL
CREATE TABLE [Configuration].[TimeZones] (
    [Id]          NVARCHAR(100) NOT NULL,
    [DisplayName] NVARCHAR(255) NULL,
    CONSTRAINT [PK_TimeZones] PRIMARY KEY ([Id])
);
