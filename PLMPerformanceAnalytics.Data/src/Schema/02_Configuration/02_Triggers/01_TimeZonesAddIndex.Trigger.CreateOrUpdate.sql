-- Gives every time zone added to Configuration.TimeZones an index in Configuration.TimeZoneIndexes if it has none
-- (time zone ids that the server's sys.time_zone_info does not list, e.g. IANA ids of a Linux host).
CREATE OR ALTER TRIGGER [Configuration].[TimeZonesAddIndex]
ON [Configuration].[TimeZones]
AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO [Configuration].[TimeZoneIndexes] ([Index], [CurrentName])
    SELECT (SELECT ISNULL(MAX([Index]), -1) FROM [Configuration].[TimeZoneIndexes]) + ROW_NUMBER() OVER (ORDER BY I.[Id]), I.[Id]
    FROM inserted AS I
    WHERE NOT EXISTS (SELECT 1 FROM [Configuration].[TimeZoneIndexes] AS X WHERE X.[CurrentName] = I.[Id]);
END
