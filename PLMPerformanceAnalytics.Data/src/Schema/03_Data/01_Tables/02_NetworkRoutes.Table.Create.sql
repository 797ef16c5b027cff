-- Network routes of ping results, keyed by the XxHash64 of the route text (PingResultsRepository).
IF OBJECT_ID(N'[Data].[NetworkRoutes]', N'U') IS NULL
CREATE TABLE [Data].[NetworkRoutes] (
    [HashKey] BINARY(8)     NOT NULL,
    [Route]   NVARCHAR(MAX) NOT NULL,
    CONSTRAINT [PK_NetworkRoutes] PRIMARY KEY ([HashKey])
);
