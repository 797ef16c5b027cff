using System.Data;
using System.Diagnostics.CodeAnalysis;

using Dapper;

using Microsoft.Data.SqlClient;

using PLMPerformanceAnalytics.Data.Repositories;

using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using System.ComponentModel;
using Nito.AsyncEx.Synchronous;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// A session over one database connection; repositories are created on first access and reused
    /// for the life of the context, and disposing it disposes the connection.
    /// </summary>
    public class Context : IDisposable, IContext
    {
        private readonly IDatabaseAccess databaseAccess;
        private readonly IDbConnection connection;
        private SettingsRepository? settings;
        private TimeZonesRepository? timeZones;
        private JobClientsRepository? jobClients;
        private SiteDefinitionsRepository? siteDefinitions;
        private MeasurementDefinitionsRepository? measurementDefinitions;
        private MeasurementProfilesRepository? measurementProfiles;
        private ResultValueSpecificationsRepository? resultValueSpecificationsRepository;
        private MetricSeriesRepository? metricSeries;
        private MetricSerieStepsRepository? metricSerieSteps;
        private MetricsRepository? metrics;
        private PingResultsRepository? pingResults;
        private AggregatedMetricsRepository? aggregatedMetrics;
        private EventsRepository? events;
        private MeasureJobResultsRepository? measureJobResults;
        private JobLogsRepository? jobLogs;

        public IDatabaseAccess Database => databaseAccess;
        public IDbConnection? DbConnection => connection;
        public SqlConnection SqlConnection => connection as SqlConnection ?? throw new Exception("The contest does not provide a SqlConnection.");
        
        // PPA database versioning related methods:

        public int? GetPpaDatabaseVersion()
        {
            // Return the PPA database version
            var sql = "SELECT TRY_PARSE(CAST(value AS NVARCHAR) AS INT) FROM sys.extended_properties WHERE class_desc = 'DATABASE' AND name = 'PPA_DatabaseVersion'";
            // Returns null when the extended property does not exist or its value does not parse
            // as an integer, which SetPpaDatabaseVersion uses to choose between adding and
            // updating.
            return Database.QueryFirstOrDefault<int?>(sql, null, DatabaseAccessOptions.Synchronously()).WaitAndUnwrapException();
        }

        public void SetPpaDatabaseVersion(int newVersion)
        {
            // Set the PPA database version with the specified version.

            var currentVersion = GetPpaDatabaseVersion();
            // Adding an existing extended property or updating a missing one fails, so the current
            // value decides which procedure runs.
            string procName = currentVersion == null ?
                "sp_addextendedproperty" :
                "sp_updateextendedproperty";
            // Note value is "injected" because extended properties don't support parameterized values
            var sql = $"EXEC {procName} @name = N'PPA_DatabaseVersion', @value = {newVersion};";
            // The version is an int, so only digits and a sign can reach the formatted statement.
            Database.Execute(sql, null, DatabaseAccessOptions.Synchronously()).WaitAndUnwrapException();
        }

        internal Context(string connectionString) : this(new SqlConnection(connectionString))
        {
        }

        internal Context(IDbConnection connection)
        {
            this.connection = connection;
            this.databaseAccess = new DatabaseAccess(connection);
        }

        /// <summary>
        /// Built from an IDatabaseAccess alone, there is no connection, so TryDatabaseConnection
        /// returns false and Settings and TimeZones throw.
        /// </summary>
        public Context(IDatabaseAccess databaseAccess)
        {
            connection = null;
            this.databaseAccess = databaseAccess;
        }
        
        /// <summary>
        /// Clears all internal caches in the context. This is strictly related to the PPA v4.2 upgrade process, which involves migrating non-string primary keys of existing PPA entities. 
        /// This method is intended for internal use during that process only and is flagged accordingly to hide it from IntelliSense, 
        /// when used by client tools external to PPA and PPA's internal tools not related to the upgrade please be aware of this methodology
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ClearCache()
        {
            // Only these four repositories are cleared; any other cached data stays as it is.
            JobClients.ClearCache();
            MeasurementProfiles.ClearCache();
            MetricSeries.ClearCache();
            MetricSerieSteps.ClearCache();
        }

        public bool TryDatabaseConnection(bool throwOnFailure = false) => TryDatabaseConnection(throwOnFailure, out _);

        public bool TryDatabaseConnection([MaybeNullWhen(true)] out string? failResult) => TryDatabaseConnection(false, out failResult);

        /// <summary>
        /// With throwOnFailure set, a missing connection or a failed open throws instead of
        /// returning false with a message.
        /// </summary>
        private bool TryDatabaseConnection(bool throwOnFailure, [MaybeNullWhen(true)] out string? failResult)
        {
            // Prevent opening connections if we do not have a connection, as caller can try when they use other Context constructors (only SqlConnection at the time of writing).
            // Caller have the option to set parameter 'bool throwOnFailure = true' to have exception thrown back.

            if (connection is null)
            {
                failResult = "No IDbConnection available.";
                if (throwOnFailure)
                {
                    throw new Exception(failResult);
                }
                else
                {
                    return false;
                }
            }

            // An already open connection is left untouched rather than being closed by the probe
            // below.
            if (connection.State == ConnectionState.Open)
            {
                failResult = null;
                return true; // Already connected, you don't need to try.
            }

            try
            {
                // Opens and closes straight away only to prove reachability, leaving the
                // connection closed as it was found.
                connection.Open();
                connection.Close();

                failResult = null;
                return true;
            }
            catch (Exception ex)
            {
                if (throwOnFailure)
                {
                    throw;
                }

                failResult = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Settings and TimeZones need a raw connection, unlike the repositories below, which work
        /// through databaseAccess.
        /// </summary>
        public SettingsRepository Settings => settings ??= new SettingsRepository(DbConnection ?? throw new InvalidOperationException("Cannot create the SettingsRepository without a valid DbConnection."));

        public TimeZonesRepository TimeZones => timeZones ??= new TimeZonesRepository(DbConnection ?? throw new InvalidOperationException("Cannot create the TimeZonesRepository without a valid DbConnection."));

        public JobClientsRepository JobClients => jobClients ??= new JobClientsRepository(databaseAccess, this);

        public SiteDefinitionsRepository SiteDefinitions => siteDefinitions ??= new SiteDefinitionsRepository(databaseAccess, this);

        public MeasurementDefinitionsRepository MeasurementDefinitions => measurementDefinitions ??= new MeasurementDefinitionsRepository(databaseAccess, this);

        public MeasurementProfilesRepository MeasurementProfiles => measurementProfiles ??= new MeasurementProfilesRepository(databaseAccess, this);

        public ResultValueSpecificationsRepository ResultValueSpecifications => resultValueSpecificationsRepository ??= new ResultValueSpecificationsRepository(databaseAccess, this);

        public MetricSeriesRepository MetricSeries => metricSeries ??= new MetricSeriesRepository(databaseAccess, this);

        public MetricSerieStepsRepository MetricSerieSteps => metricSerieSteps ??= new MetricSerieStepsRepository(databaseAccess, this);

        public MetricsRepository Metrics => metrics ??= new MetricsRepository(databaseAccess, this);

        public PingResultsRepository PingResults => pingResults ??= new PingResultsRepository(databaseAccess, this);

        /// <summary>
        /// AggregatedMetrics, MeasureJobResults and JobLogs get no back reference to this context.
        /// </summary>
        public AggregatedMetricsRepository AggregatedMetrics => aggregatedMetrics ??= new AggregatedMetricsRepository(databaseAccess);

        public EventsRepository Events => events ??= new EventsRepository(databaseAccess, this);

        public MeasureJobResultsRepository MeasureJobResults => measureJobResults ??= new MeasureJobResultsRepository(databaseAccess);

        public JobLogsRepository JobLogs => jobLogs ??= new JobLogsRepository(databaseAccess);

        /// <summary>
        /// Every item runs at once; the first uses this context and each further item gets its own
        /// context, so item count equals the number of connections opened at the same time.
        /// </summary>
        public async Task<ICollection<TProcessResult>> ProcessEachItemWithSeparateContext<TItem, TProcessResult, TProcessArguments>(ICollection<TItem> itemsToProcess, Func<TItem, TProcessArguments, Context, Task<TProcessResult>> process, TProcessArguments processArguments)
        {
            // Create and await all iteration processes in parallel on each own, separate IContext instances (new connection).
            List<Context> separateContexts = new List<Context>();
            List<Task<TProcessResult>> processTasks = new List<Task<TProcessResult>>();

            try
            {
                // Process the jobs in parallel
                foreach (var item in itemsToProcess)
                {
                    Context context;

                    // An empty list means this is the first item, so it reuses this context
                    // instead of opening a new one.
                    if (separateContexts.Count == 0)
                    {
                        // Pass the original context into the first process
                        context = this;
                    }
                    else
                    {
                        // Create new SQL connection for each task, so they can all run in parallel without queueing on the same connection
                        context = Session.GetContext();
                    }
                    // Added before the task starts so that finally can dispose the context even
                    // when invoking process throws.
                    separateContexts.Add(context);

                    var processTask = process.Invoke(item, processArguments, context);
                    processTasks.Add(processTask);
                }

                // Wait for all process functions to finish
                return await Task.WhenAll(processTasks);
            }
            finally
            {
                // Runs after every task has finished, or after a failure, so no context is
                // disposed while a task still uses it.
                foreach (var contextToDispose in separateContexts)
                {
                    // Do not dispose the original DataContext
                    if (contextToDispose != this)
                    {
                        contextToDispose.Dispose();
                    }
                }
            }
        }

        public void Dispose() => connection?.Dispose();
    }
}
