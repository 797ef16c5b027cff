-- Schema of the configuration entities, settings and time zones.
IF SCHEMA_ID(N'Configuration') IS NULL
    EXEC (N'CREATE SCHEMA [Configuration]');
