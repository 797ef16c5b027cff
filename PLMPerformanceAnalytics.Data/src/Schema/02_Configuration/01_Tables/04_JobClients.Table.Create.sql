-- Model.Configuration.JobClient
IF OBJECT_ID(N'[Configuration].[JobClients]', N'U') IS NULL
CREATE TABLE [Configuration].[JobClients] (
    [Id]                   UNIQUEIDENTIFIER NOT NULL,
    [Generation]           BIGINT           NOT NULL,
    [IsEnabled]            BIT              NOT NULL,
    [HostName]             NVARCHAR(255)    NOT NULL,
    [HostDnsName]          NVARCHAR(255)    NOT NULL,
    [SerializedProperties] NVARCHAR(MAX)    NULL,
    [DisplayName]          NVARCHAR(255)    NULL,
    [Notes]                NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_JobClients] PRIMARY KEY ([Id])
);
