-- Indexes the time zones the server knows (UTC first on a new database); existing indexes never change,
-- new ids are appended.
INSERT INTO [Configuration].[TimeZoneIndexes] ([Index], [CurrentName])
SELECT (SELECT ISNULL(MAX([Index]), -1) FROM [Configuration].[TimeZoneIndexes])
       + ROW_NUMBER() OVER (ORDER BY CASE WHEN Z.[name] = N'UTC' THEN 0 ELSE 1 END, Z.[name]),
       Z.[name]
FROM sys.time_zone_info AS Z
WHERE NOT EXISTS (SELECT 1 FROM [Configuration].[TimeZoneIndexes] AS X WHERE X.[CurrentName] = Z.[name]);
