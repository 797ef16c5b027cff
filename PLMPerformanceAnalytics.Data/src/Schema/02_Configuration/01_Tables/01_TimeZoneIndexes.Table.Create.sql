-- Short index of every known time zone id; metrics and aggregations store the index (TimeZoneInfoSource).
IF OBJECT_ID(N'[Configuration].[TimeZoneIndexes]', N'U') IS NULL
CREATE TABLE [Configuration].[TimeZoneIndexes] (
    [Index]       SMALLINT      NOT NULL,
    [CurrentName] NVARCHAR(100) NOT NULL,
    CONSTRAINT [PK_TimeZoneIndexes] PRIMARY KEY ([Index]),
    CONSTRAINT [UQ_TimeZoneIndexes_CurrentName] UNIQUE ([CurrentName])
);
