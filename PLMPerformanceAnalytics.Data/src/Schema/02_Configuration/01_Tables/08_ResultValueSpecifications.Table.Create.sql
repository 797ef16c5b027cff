-- Model.Configuration.ResultValueSpecification
IF OBJECT_ID(N'[Configuration].[ResultValueSpecifications]', N'U') IS NULL
CREATE TABLE [Configuration].[ResultValueSpecifications] (
    [Id]                   UNIQUEIDENTIFIER NOT NULL,
    [Generation]           BIGINT           NOT NULL,
    [ValidMinResultValue]  REAL             NULL,
    [ValidMaxResultValue]  REAL             NULL,
    [SerializedProperties] NVARCHAR(MAX)    NULL,
    [DisplayName]          NVARCHAR(255)    NULL,
    [Notes]                NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_ResultValueSpecifications] PRIMARY KEY ([Id])
);
