/*
 * Defines an execution-mode choice and the context contract. The context groups the database
 * access layer and its connection, reading and writing the stored schema version, and one typed
 * repository per kind of data, from settings and definitions through metrics, events and job logs.
 */
using Dapper;
using PLMPerformanceAnalytics.Data.Repositories;
using System.Data;

namespace PLMPerformanceAnalytics.Data;

public enum ExecutionMode
{
    Async,
    Synchronously
}

public interface IContext
{
    IDatabaseAccess Database { get; }

    IDbConnection DbConnection { get; }

    /// <summary>
    /// Nullable, so callers must handle a missing version.
    /// </summary>
    int? GetPpaDatabaseVersion();

    void SetPpaDatabaseVersion(int newVersion);

    SettingsRepository Settings { get; }

    TimeZonesRepository TimeZones { get; }

    JobClientsRepository JobClients { get; }

    SiteDefinitionsRepository SiteDefinitions { get; }

    MeasurementDefinitionsRepository MeasurementDefinitions { get; }

    MeasurementProfilesRepository MeasurementProfiles { get; }

    ResultValueSpecificationsRepository ResultValueSpecifications { get; }

    MetricSeriesRepository MetricSeries { get; }

    MetricSerieStepsRepository MetricSerieSteps { get; }
    MetricsRepository Metrics { get; }

    PingResultsRepository PingResults { get; }

    AggregatedMetricsRepository AggregatedMetrics { get; }

    EventsRepository Events { get; }

    MeasureJobResultsRepository MeasureJobResults { get; }

    JobLogsRepository JobLogs { get; }
}
