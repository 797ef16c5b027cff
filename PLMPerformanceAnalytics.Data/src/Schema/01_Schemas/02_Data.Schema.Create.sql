-- Schema of the measured data: metrics, ping results, aggregations, job results, job logs and events.
IF SCHEMA_ID(N'Data') IS NULL
    EXEC (N'CREATE SCHEMA [Data]');
