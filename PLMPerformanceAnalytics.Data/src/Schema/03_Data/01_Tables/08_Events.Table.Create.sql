-- Model.Data.Event; SerializedProperties is XML because EventsRepository queries it with value().
IF OBJECT_ID(N'[Data].[Events]', N'U') IS NULL
CREATE TABLE [Data].[Events] (
    [Id]                   UNIQUEIDENTIFIER NOT NULL,
    [Generation]           BIGINT           NOT NULL,
    [BeginTimestampUtc]    DATETIME2(7)     NOT NULL,
    [EndTimestampUtc]      DATETIME2(7)     NOT NULL,
    [SerializedProperties] XML              NULL,
    [DisplayName]          NVARCHAR(255)    NULL,
    [Notes]                NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_Events] PRIMARY KEY ([Id])
);
