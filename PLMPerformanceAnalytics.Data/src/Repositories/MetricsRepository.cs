/*
 * Reads, stores, bulk-imports and deletes metric records of metric series, using an injected
 * database access object for plain queries and the shared context's connection for bulk work.
 * Reads build their SQL once from the Metric entity mapping, keep it in static fields and filter
 * by series, by an optional result-value range and by an optional timestamp-id range. Every
 * returned metric is then pointed back at the caller's MetricSerie instance. GetByMetricSeries
 * runs GetByMetricSerie once per series, each on its own context, and
 * BatchImportWithoutAggregation streams export records into session temp tables before a stored
 * procedure consumes them for one series.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using Valsalor.Library.Database.BulkImport;
using Valsalor.Library.Extensions.Core;
using Microsoft.Data.SqlClient;
using static PLMPerformanceAnalytics.Data.Export.ExportTypes;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using static PLMPerformanceAnalytics.Data.Repositories.PingResultsRepository;

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Instances hold only the two injected references, while the cached SQL strings are static and
    /// so are shared by every instance and every thread.
    /// </summary>
    public class MetricsRepository
    {
        /// <summary>
        /// Runs every Dapper-style query, insert-or-update and execute call in this repository,
        /// passing through the caller's DatabaseAccessOptions.
        /// </summary>
        private readonly IDatabaseAccess databaseAccess;
        /// <summary>
        /// Supplies the raw DbConnection for bulk import and the per-item separate-context helper
        /// used by GetByMetricSeries.
        /// </summary>
        private readonly Context context;

        // Cached, just as an optimization because it takes some time
        // to refelect and get the table name and column list.
        private static string resultValueColumnName;
        /// <summary>
        /// Filled together with resultValueColumnName and selectSqlWithPeriodOfTime on the first
        /// GetByMetricSerie call that finds either SQL field null.
        /// </summary>
        private static string selectSql;
        /// <summary>
        /// Same text as selectSql plus an inclusive BETWEEN on MeasureTimestampId, so metrics
        /// exactly at the period's begin or end ids are returned.
        /// </summary>
        private static string selectSqlWithPeriodOfTime;

        internal MetricsRepository(IDatabaseAccess databaseAccess, Context context)
        {
            this.databaseAccess = databaseAccess;
            this.context = context;
        }

        /// <summary>
        /// By default, the range of result values is used to filter the returned records.
        /// The validMinResultValue and validMaxResultValue are used first.
        /// If these are undefined, then the axisMinValue and axisMaxValue are used.
        /// If these are also undefined, then no filtering is performed on the result values.
        /// The range of result values can be changed to never apply 
        /// any filtering or to only use the axis range minimum/maximum values.
        /// See MetricsRepository.GetByMetricSerieOptions for details.
        /// </summary>
        public async Task<ICollection<Metric>> GetByMetricSerie(
            MetricSerie metricSerie,
            PeriodOfTime? periodOfTime = null,
            DatabaseAccessOptions? databaseAccessOptions = null
        )
        {
            // Both Ignore flags keep their default of false here, so the full
            // valid-range-then-axis-range fallback applies.
            return await GetByMetricSerie(
                metricSerie,
                new GetByMetricSerieOptions() { PeriodOfTime = periodOfTime },
                databaseAccessOptions
            );
        }

        /// <summary>
        /// Init-only options for the overload below, and a fresh instance with no properties set
        /// behaves exactly like the simple overload with no period.
        /// </summary>
        public record GetByMetricSerieOptions
        {
            public PeriodOfTime? PeriodOfTime { get; init; } = null;

            /// <summary>
            /// By default, the range of result values is used to filter the returned records.
            /// The validMinResultValue and validMaxResultValue are used first.
            /// If these are undefined, then the axisMinValue and axisMaxValue are used.
            /// If these are also undefined, then no filtering is performed on the result values.
            /// The range of result values can be changed to never apply 
            /// any filtering or to only use the axis range minimum/maximum values.
            /// </summary>
            public bool IgnoreValidResultValueRange { get; init; } = false;

            /// <summary>
            /// By default, the range of result values is used to filter the returned records.
            /// The validMinResultValue and validMaxResultValue are used first.
            /// If these are undefined, then the axisMinValue and axisMaxValue are used.
            /// If these are also undefined, then no filtering is performed on the result values.
            /// The range of result values can be changed to never apply 
            /// any filtering or to only use the axis range minimum/maximum values.
            /// </summary>
            public bool IgnoreAxisValueRange { get; init; } = false;
        }

        /// <summary>
        /// Works out the min and max bounds, picks the SQL with or without the time window,
        /// queries, then assigns metricSerie to every result before returning the same collection.
        /// </summary>
        public async Task<ICollection<Metric>> GetByMetricSerie(
            MetricSerie metricSerie,
            GetByMetricSerieOptions options,
            DatabaseAccessOptions? databaseAccessOptions = null
        )
        {
            string sql = null;
            object sqlValues = null;

            // If either cached string is null, all three statics are rebuilt, because the
            // result-value column name is also baked into the SQL text.
            if (selectSql == null || selectSqlWithPeriodOfTime == null)
            {
                var metricMapInfo = EntityMappingInfo.GetFor(typeof(Metric));
                resultValueColumnName = metricMapInfo.GetColumnName(nameof(Metric.ResultValue));

                // Each bound is skipped when its parameter is NULL, so a series with only a
                // minimum filters from below only, and both comparisons include the bound itself.
                selectSql =
                    $"""
                        SELECT {metricMapInfo.SelectColumnNames} 
                        FROM {metricMapInfo.SchemaTableName} 
                        WHERE MetricSerieId = @metricSerieId
                          AND (@validMinResultValue IS NULL OR {resultValueColumnName} >= @validMinResultValue)
                          AND (@validMaxResultValue IS NULL OR {resultValueColumnName} <= @validMaxResultValue)
                        """;

                selectSqlWithPeriodOfTime =
                    selectSql + " AND ([MeasureTimestampId] BETWEEN @fromMeasureTimestampId AND @toMeasureTimestampId)";
            }

            // Both bounds start null, and each one is filled independently by the first source
            // below that has a value.
            float? validMinResultValue = null;
            float? validMaxResultValue = null;
            if (!options.IgnoreValidResultValueRange)
            {
                // Valid limits take priority, and a null ResultValueSpecification leaves both
                // bounds null.
                validMinResultValue ??= metricSerie.ResultValueSpecification?.ValidMinResultValue;
                validMaxResultValue ??= metricSerie.ResultValueSpecification?.ValidMaxResultValue;
            }
            // `??=` only fills a bound still null, so with ValidMin 0, ValidMax null, AxisMin -5
            // and AxisMax 100 the query uses min 0 and max 100; with IgnoreValidResultValueRange
            // it uses -5 and 100; with both flags set no filtering happens.
            if (!options.IgnoreAxisValueRange)
            {
                validMinResultValue ??= metricSerie.ResultValueSpecification?.AxisMinValue;
                validMaxResultValue ??= metricSerie.ResultValueSpecification?.AxisMaxValue;
            }

            if (options.PeriodOfTime is not null)
            {
                // The period's UTC begin and end are converted to timestamp ids, because the
                // window is compared against MeasureTimestampId rather than a date column.
                sql = selectSqlWithPeriodOfTime;
                sqlValues = new
                {
                    metricSerieId = metricSerie.Id,
                    fromMeasureTimestampId = options.PeriodOfTime.Value.BeginUtc.ToTimestampId(),
                    toMeasureTimestampId = options.PeriodOfTime.Value.EndUtc.ToTimestampId(),
                    validMinResultValue,
                    validMaxResultValue
                };
            }
            else
            {
                sql = selectSql;
                sqlValues = new
                {
                    metricSerieId = metricSerie.Id,
                    validMinResultValue,
                    validMaxResultValue
                };
            }

            // Parameters are bound by name from the anonymous object, so the property names must
            // match the @names in the SQL.
            var metrics = await databaseAccess.Query<Metric>(sql, sqlValues, databaseAccessOptions);

            // When there are many records, performing in parallel is much faster.
            // making sure that each element doesn't share the same reference to a MetricSerie
            // instance each having their own would take WAY too much time and effort because
            // of using navigational properties. This approach is a compromise, and not the norm.
            if (metrics.Count < 50_000)
            {
                foreach (var metric in metrics)
                {
                    metric.MetricSerie = metricSerie;
                }
            }
            else
            {
                Parallel.ForEach(
                    metrics,
                    metric =>
                    {
                        metric.MetricSerie = metricSerie;
                    }
                );
            }

            return metrics;
        }

        /// <summary>
        /// Returns one entry per series, keyed by the MetricSerie instance, and ToDictionary throws
        /// if two input items compare equal as keys.
        /// </summary>
        public async Task<IDictionary<MetricSerie, ICollection<Metric>>> GetByMetricSeries(
            ICollection<MetricSerie> metricSeries,
            PeriodOfTime? periodOfTime = null
        )
        {
            // The helper hands periodOfTime back to the lambda as processPeriodOfTime, along with
            // a separate context for each series.
            var metricsList = await context.ProcessEachItemWithSeparateContext(
                metricSeries,
                async (metricSerie, processPeriodOfTime, processContext) =>
                {
                    // Calls the repository of the per-item context, not this instance, so each
                    // query runs on that context's own database access.
                    var metrics = await processContext.Metrics.GetByMetricSerie(
                        metricSerie,
                        processPeriodOfTime
                    );
                    return (metricSerie, metrics);
                },
                periodOfTime
            );
            // Item2 is the metrics collection from the tuple returned by the lambda.
            return metricsList.ToDictionary(x => x.metricSerie, x => x.Item2);
        }

        /// <summary>
        /// Reads pre-aggregated rows instead of raw metrics, returning the earliest-to-latest UTC
        /// span and the summed metric count across all given series.
        /// </summary>
        public async Task<(PeriodOfTime timePeriodUtc, int metricCount)> GetMinMaxMetricTimestamps(
            ICollection<MetricSerie> metricSeries
        )
        {
            // Returning early for an empty collection also keeps the SQL from getting an empty `IN
            // ()` list.
            if (metricSeries.Count == 0)
                return (PeriodOfTime.Zero, 0);
            // One numbered parameter per series, so three series give `IN (@ms0, @ms1, @ms2)` with
            // each id bound as a Guid rather than pasted into the SQL.
            var metricSerieIdParameters = metricSeries
                .Select((x, i) => ($"@ms{i}", x.Id))
                .ToList();
            var metricSerieIdParamsList = string.Join(", ", metricSerieIdParameters.Select(x => x.Item1));
            var dapperParameters = new DynamicParameters();
            // Only aggregation rows for the UTC time zone index are counted, so each metric is
            // counted under one time zone.
            dapperParameters.Add(
                "utcTimeZoneIndex",
                TimeZoneInfoSource.UtcTimeZoneIndex,
                DbType.Int16,
                ParameterDirection.Input
            );
            foreach (var metricSerieIdParameter in metricSerieIdParameters)
            {
                dapperParameters.Add(metricSerieIdParameter.Item1, metricSerieIdParameter.Item2, DbType.Guid, ParameterDirection.Input);
            }

            var sql =
                "SELECT MIN(EarliestMeasureTimestampUtc) AS MinMeasureTimestampUtc, " +
                "       MAX(LatestMeasureTimestampUtc) AS MaxMeasureTimestampUtc, " +
                "       SUM(MetricCount) AS MetricsCount " +
                $"FROM Data.AggregatedMetrics " +
                $"WHERE MetricSerieId IN ({metricSerieIdParamsList}) AND AggregationTimeZoneIndex = @utcTimeZoneIndex";

            // Result columns bind to MinMaxMeasureTimestamps by their aliases, so renaming an
            // alias or a record parameter breaks the mapping.
            var minMaxValues = await databaseAccess
                .QueryFirstOrDefault<MinMaxMeasureTimestamps>(
                    sql,
                    dapperParameters
                );

            // The aggregate query returns a row even when nothing matches, but with NULL MIN and
            // MAX, which the next check turns into the zero result.
            if (minMaxValues == null)
                return (PeriodOfTime.Zero, 0);

            if (minMaxValues.MinMeasureTimestampUtc is null || minMaxValues.MaxMeasureTimestampUtc is null)
                return (PeriodOfTime.Zero, 0);    

            // The returned period is built in UTC, because the aggregated timestamps are selected
            // for the UTC index.
            return (
                new PeriodOfTime(
                    minMaxValues.MinMeasureTimestampUtc.Value,
                    minMaxValues.MaxMeasureTimestampUtc.Value,
                    TimeZoneInfo.Utc
                ),
                minMaxValues.MetricsCount
            );
        }

        /// <summary>
        /// Nullable timestamps let an all-NULL aggregate row load, and the caller checks them
        /// before use.
        /// </summary>
        private record MinMaxMeasureTimestamps(
            DateTime? MinMeasureTimestampUtc,
            DateTime? MaxMeasureTimestampUtc,
            int MetricsCount);

        /// <summary>
        /// Expects InsertOrUpdate to report exactly one affected record, and any other count, like
        /// any exception, surfaces as a DataException that includes the metric's text and the inner
        /// message.
        /// </summary>
        public async Task Store(Metric metric, DatabaseAccessOptions? databaseAccessOptions = null)
        {
            try
            {
                var operationResult = await databaseAccess.InsertOrUpdate(
                    metric,
                    databaseAccessOptions
                );
                if (operationResult != 1)
                {
                    throw new Exception($"No records were affected on the database.");
                }
            }
            catch (Exception ex)
            {
                throw new DataException($"Failed to store the entity {metric}. {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Presents ExportMetric items as rows for SQL bulk copy, where most columns are read
        /// straight from properties and three are computed from caller-supplied lookup tables.
        /// </summary>
        private class MetricResultValuesDataReader : ObjectDataReader<ExportMetric>
        {
            private readonly IDictionary<short, short?> timeZoneIndexMapping;
            private readonly IDictionary<int, JobClient> jobClientMapping;
            private readonly IDictionary<int, NetworkRoute>? networkRouteMapping;
            /// <summary>
            /// These three names tie the field definitions to the switch in GetFieldValue, so both
            /// places must use the same constant.
            /// </summary>
            private const string MeasureTimeZoneIndexFieldName = "MeasureTimeZoneIndex";
            private const string MeasuredByJobClientIdFieldName = "MeasuredByJobClientId";
            private const string PingRouteHashFieldName = "PingRouteHash";

            public MetricResultValuesDataReader(
                IEnumerable<ExportMetric> metricValues,
                bool includePingResults,
                IDictionary<short, short?> importTimeZoneIndexMapping,
                IDictionary<int, JobClient> jobClientMapping,
                IDictionary<int, NetworkRoute>? networkRouteMapping)
                : base(metricValues, BuildFieldDefinitions(includePingResults))
            {
                this.timeZoneIndexMapping = importTimeZoneIndexMapping;
                this.jobClientMapping = jobClientMapping;
                this.networkRouteMapping = networkRouteMapping;
            }

            /// <summary>
            /// Always defines four metric fields, and for ping series appends eleven ping fields,
            /// giving fifteen in total.
            /// </summary>
            private static ObjectFieldDefinition<ExportMetric>[] BuildFieldDefinitions(bool includePingResults)
            {
                var metricsFields = new ObjectFieldDefinition<ExportMetric>[]
                {
                    new(x => x.MeasureTimestampId, SqlDbType.BigInt) { IsPrimaryKey = true },
                    new(
                        MeasureTimeZoneIndexFieldName,
                        clrType: typeof(short),
                        sqlDbType: null,
                        fieldValueGetter: null
                    ),
                    new(x => x.MetricResultValue, "ResultValue") { IsNullable = false },
                    new(
                        MeasuredByJobClientIdFieldName,
                        clrType: typeof(Guid?),
                        sqlDbType: null,
                        fieldValueGetter: null
                    )
                };
                // Non-ping series skip every Ping column, so their temp table has only the four
                // metric columns.
                if (!includePingResults)
                    return metricsFields;
                
                var pingResultsFields = new ObjectFieldDefinition<ExportMetric>[]
                {
                    new(x => x.PingSentCount),
                    new(x => x.PingReceivedCount),
                    new(x => x.PingMinimumRoundTripMilliseconds),
                    new(x => x.PingMaximumRoundTripMilliseconds),
                    new(x => x.PingAverageRoundTripMilliseconds),
                    new(x => x.PingStandardDeviationMilliseconds),
                    new(x => x.PingPayloadSizeBytes),
                    new(x => x.PingSourceIpAddressBytes, SqlDbType.VarBinary) { MaxLength = 16 },
                    new(x => x.PingDestinationIpAddressBytes, SqlDbType.VarBinary) { MaxLength = 16 },
                    new(x => x.PingHopCount),
                    new(
                        PingRouteHashFieldName,
                        clrType: typeof(byte[]),
                        SqlDbType.Binary,
                        fieldValueGetter: null
                    ) { MaxLength = 8 },
                };

                return metricsFields.Concat(pingResultsFields).ToArray();
            }

            /// <summary>
            /// Only reached for the computed fields, and any other name throws, since
            /// property-backed fields are read elsewhere.
            /// </summary>
            public override object? GetFieldValue(int i)
            {
                var fieldName = GetName(i);
                return fieldName switch
                {
                    MeasureTimeZoneIndexFieldName => GetMeasureTimeZoneIndex(),
                    MeasuredByJobClientIdFieldName => GetMeasuredByJobClientId(),
                    PingRouteHashFieldName => GetPingRouteHash(),
                    _ => throw new IndexOutOfRangeException("All other values are read using the AutoFieldGetter direct from the source property.")
                };
            }

            /// <summary>
            /// Translates the export's time zone index through the import mapping, falling back to
            /// the UTC index when the key is missing or maps to null; for example, an index of 3
            /// mapped to null is stored as UTC.
            /// </summary>
            private short GetMeasureTimeZoneIndex()
            {
                var tzIndex = CurrentItem.MetricMeasureTimeZoneIndex;
                if (!timeZoneIndexMapping.TryGetValue(tzIndex, out var mappedMeasureTimeZoneIndex) ||
                    mappedMeasureTimeZoneIndex == null)
                {
                    return TimeZoneInfoSource.UtcTimeZoneIndex;
                }
                return mappedMeasureTimeZoneIndex.Value;
            }

            /// <summary>
            /// A missing client index, a null JobClient or an empty Guid all become null, so the
            /// column is written as NULL rather than an empty Guid.
            /// </summary>
            private Guid? GetMeasuredByJobClientId()
            {
                Guid? jobClientId = default;
                if (jobClientMapping.TryGetValue(CurrentItem.MetricExportJobClientIndex, out var jobClient))
                {
                    jobClientId = jobClient?.Id;
                }
                if (jobClientId == Guid.Empty)
                {
                    jobClientId = null;
                }
                return jobClientId;
            }

            /// <summary>
            /// Returns null when no route mapping was given, when the metric has no route index, or
            /// when that index is unknown; otherwise it returns the route's HashKey.
            /// </summary>
            private byte[]? GetPingRouteHash()
            {
                if (networkRouteMapping == null)
                {
                    return null;
                }
                var routeIndex = CurrentItem.PingRouteIndex;
                if (routeIndex == null)
                {
                    return null;
                }
                if (!networkRouteMapping.TryGetValue(routeIndex.Value, out var route))
                {
                    return null;
                }
                return route.HashKey;
            }
        }

        /// <summary>
        /// Requires the context's connection to be a SqlConnection, and it is used together with
        /// the options' transaction if that is a SqlTransaction, null otherwise.
        /// </summary>
        public async Task BatchImportWithoutAggregation(
            MetricSerie metricSerie,
            IEnumerable<ExportMetric> importMetrics,
            IDictionary<short, short?> importTimeZoneIndexMapping,
            IDictionary<int, JobClient> jobClientMapping,
            IDictionary<int, NetworkRoute>? networkRouteMapping,
            DatabaseAccessOptions? databaseAccessOptions,
            CancellationToken cancellationToken
        )
        {
            if (context.DbConnection is not SqlConnection sqlConnection)
            {
                throw new Exception("The context does not provide a SqlConnection instance.");
            }

            // Decides whether the Ping columns are added to the metrics temp table.
            var includePingResults = metricSerie.MetricKind == MetricKind.Ping;
            var sqlTransaction = databaseAccessOptions?.Transaction as SqlTransaction;

            SqlBulkDataImporter<NetworkRoute>? routesBulkImporter = null;
            if (networkRouteMapping != null)
            {
                // The reader is disposed when the if block ends, after its bulk copy has finished.
                using var networkRoutesReader = new ObjectDataReader<NetworkRoute>(
                    networkRouteMapping.Values,
                    new(p => p.HashKey) { IsPrimaryKey = true },
                    new ObjectFieldDefinition<NetworkRoute>(p => p.Route)
                );

                // Names starting with # are SQL Server local temp tables, seen only by this
                // connection's session, which is why the stored procedure below must run on the
                // same connection.
                routesBulkImporter = new SqlBulkDataImporter<NetworkRoute>(
                        sqlConnection,
                        networkRoutesReader,
                        destinationTableName: "#RoutesImportSource"
                );

                // Routes are loaded before the metrics, so their table already exists when the
                // procedure runs, and the table is created before anything is copied into it.
                await routesBulkImporter.CreateDestinationTableAsync(sqlTransaction, cancellationToken);
                await routesBulkImporter.BulkCopyAsync(sqlTransaction, cancellationToken);
            }

            // Reads importMetrics lazily as bulk copy pulls rows, resolving time zones, job
            // clients and route hashes for each row.
            using var resultValuesReader = new MetricResultValuesDataReader(
                importMetrics,
                includePingResults,
                importTimeZoneIndexMapping,
                jobClientMapping,
                networkRouteMapping);

            var bulkImporter =
                new SqlBulkDataImporter<ExportMetric>(
                    sqlConnection,
                    resultValuesReader,
                    destinationTableName: "#MetricsImportSource"
                );

            await bulkImporter.CreateDestinationTableAsync(sqlTransaction, cancellationToken);
            await bulkImporter.BulkCopyAsync(sqlTransaction, cancellationToken);

            // Same connection and transaction as the bulk copies, so the procedure can see both
            // temp tables and its work joins the caller's transaction.
            var command = sqlConnection.CreateCommand();
            command.Transaction = sqlTransaction;
            command.CommandText = "Data.ImportMetricResultValues";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@metricSerieId", metricSerie.Id);
            // Passes true for removeNonMatchingMetrics on every call from this method.
            command.Parameters.AddWithValue("@removeNonMatchingMetrics", true);

            await command.ExecuteNonQueryAsync(cancellationToken);

            // The temp tables are dropped only after the procedure call returns successfully.
            await bulkImporter.DropDestinationTableAsync(sqlTransaction, cancellationToken);

            if (routesBulkImporter != null)
                await routesBulkImporter.DropDestinationTableAsync(sqlTransaction, cancellationToken);

        }

        /// <summary>
        /// Runs the Data.DeleteMetrics procedure for the series id and returns whatever count
        /// Execute reports, turning any failure into a DataException that names the series.
        /// </summary>
        public async Task<int> DeleteAllOf(
            MetricSerie metricSerie,
            DatabaseAccessOptions? databaseAccessOptions = null
        )
        {
            try
            {
                var parameters = new
                {
                    metricSerieId = metricSerie.Id
                };
                return await databaseAccess.Execute(
                    "EXEC Data.DeleteMetrics @metricSerieId",
                    parameters,
                    databaseAccessOptions
                );
            }
            catch (Exception ex)
            {
                throw new DataException(
                    $"Failed to delete all metrics of metric serie {metricSerie}. {ex.Message}",
                    ex
                );
            }
        }
    }
}
