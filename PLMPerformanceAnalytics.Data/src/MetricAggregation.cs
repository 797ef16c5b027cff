/*
 * Computes per-day statistics of stored metric values for each metric serie in each configured
 * time zone and writes them back to SQL Server. The public entry points open a context and pass a
 * list of series into one pipeline. That pipeline first registers job-client or local time zones
 * that are not yet configured, then deletes aggregations whose time zone is no longer configured,
 * then aggregates every serie for every zone, and finally imports the results. Aggregation loads a
 * serie's raw metrics, with optional value-range filters, and fans out over time zones in
 * parallel. Within each zone it groups metrics by their local calendar date and reduces each group
 * to count, min, max, mean, sample standard deviation and earliest/latest timestamps. Import sends
 * each serie and zone pair to a stored procedure as a streamed table-valued parameter, optionally
 * inside a caller's transaction.
 */
using System.Collections;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Collections.Concurrent;
using Valsalor.InfoSys;
using PLMPerformanceAnalytics.Model.Data;
using System.Data.Common;
using PLMPerformanceAnalytics.Model.Configuration;
using Microsoft.Data.SqlClient.Server;
using SimdLinq;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Holds no state; a context is taken from Session per call and disposed when the call that
    /// opened it ends.
    /// </summary>
    public static class MetricAggregation
    {
        /// <summary>
        /// Runs the full pipeline over every stored metric serie without a transaction.
        /// </summary>
        public static async Task UpdateAllAggregatedMetrics(IInfoSys? infoSys = null, CancellationToken? cancellationToken = null)
        {
            await UpdateAllAggregatedMetrics(transaction: null, infoSys: infoSys, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Loads every serie and hands them to the shared pipeline; with no series stored, the
        /// pipeline logs and returns after loading the configured zones.
        /// </summary>
        public static async Task UpdateAllAggregatedMetrics(IDbTransaction? transaction, IInfoSys? infoSys = null, CancellationToken? cancellationToken = null)
        {
            using Context context = Session.GetContext();

            // Load all metric series.
            ICollection<MetricSerie> metricSeries = await context.MetricSeries.GetAll();

            await UpdateAggregatedMetrics(context, metricSeries, transaction, infoSys, cancellationToken);
        }

        /// <summary>
        /// Wraps the single serie in a one-element collection so it goes through the same pipeline,
        /// including time zone registration and the removal of stale aggregations, which is not
        /// limited to this serie.
        /// </summary>
        public static async Task UpdateAggregatedMetrics(MetricSerie metricSerie, IInfoSys? infoSys = null, CancellationToken? cancellationToken = null)
        {
            using Context context = Session.GetContext();
            await UpdateAggregatedMetrics(context, [metricSerie], transaction: null, infoSys, cancellationToken);
        }

        /// <summary>
        /// The transaction is handed only to the import step; time zone registration and
        /// stale-aggregation removal do not receive it.
        /// </summary>
        public static async Task UpdateAggregatedMetrics(MetricSerie metricSerie, IDbTransaction transaction, IInfoSys? infoSys = null, CancellationToken? cancellationToken = null)
        {
            using Context context = Session.GetContext();
            await UpdateAggregatedMetrics(context, [metricSerie], transaction, infoSys, cancellationToken);
        }

        private static async Task UpdateAggregatedMetrics(
            Context context,
            ICollection<MetricSerie> metricSeries, 
            IDbTransaction? transaction = null,
            IInfoSys? infoSys = null, 
            CancellationToken? cancellationToken = null)
        {
            // Load all known time zones.
            ICollection<TimeZoneInfo> timeZoneInfos = await context.TimeZones.GetConfiguredTimeZones();

            // Configured zones are loaded before this check, so an empty series list still costs
            // one query but stores and deletes nothing.
            if (metricSeries.Count == 0)
            {
                infoSys?.Ex.Print("Skipping metrics aggregation. There are not configured MetricSeries available.");
                return;
            }

            // Fetch time zones from all job clients and check, if they are already known.
            // Unknown time zones will be stored in the database.
            List<TimeZoneInfo> unknownTimeZoneInfos = (await context.JobClients.GetAll())
                                                      .Select(x => x.TimeZoneInfo)
                                                      .Concat([TimeZoneInfo.Local])
                                                      .Where(x => x != null) // With TimeZoneInfo source generation time zones of job clients coming from the application internal database might never be null.
                                                      .Select(x => x!)
                                                      .DistinctBy(x => x.Id)
                                                      .ToList()
                                                      .Where(x => !timeZoneInfos.Contains(x))
                                                      .ToList();

            // Add unknown time zones to the database.
            foreach (TimeZoneInfo unknownTimeZoneInfo in unknownTimeZoneInfos)
            {
                // The unknown set is built from job-client zones plus the local zone, with nulls
                // dropped, deduplicated by Id and then checked with TimeZoneInfo equality against
                // the configured list. The in-memory list is extended together with the table so
                // that the aggregation below already covers the new zone in this run.
                timeZoneInfos.Add(unknownTimeZoneInfo);

                await context.TimeZones.StoreConfiguredTimeZone(unknownTimeZoneInfo);
            }

            // A non-null token is fixed here so that the .Value accesses below cannot throw.
            cancellationToken ??= CancellationToken.None;

            // Because one of the time zones managed by job clients can be removed from the application,
            // we remove aggregations with time zones, which are not known to the application.
            int removedUnknownAggregatedMetricsCount = await RemoveAggregationsForUnconfiguredTimeZones(cancellationToken.Value);
            // The delete statement has no serie filter, so this removal applies to every serie,
            // not only the ones passed in.
            if (removedUnknownAggregatedMetricsCount > 0)
            {
                infoSys?.Ex.Print($"Removed {removedUnknownAggregatedMetricsCount} aggregated metrics for unconfigured timezones.");
            }

            // Aggregate metrics for the selected metric series and all known time zones.
            var aggregatedMetricsByMetricSeriesAndTimeZones = 
                await AggregateMetricsForMultipleMetricSeriesAndTimeZones(
                    metricSeries, timeZoneInfos, infoSys, cancellationToken: cancellationToken.Value);

            // Import aggregated metrics to the database.
            await ImportAggregatedMetricsToDatabase(aggregatedMetricsByMetricSeriesAndTimeZones, transaction, infoSys);

            infoSys?.Ex.Print("Metric aggregation completed.");
        }

        /// <summary>
        /// Removed all aggregations for which the aggregation time zone isn't configured for the 
        /// application anymore.
        /// </summary>
        private static async Task<int> RemoveAggregationsForUnconfiguredTimeZones(CancellationToken cancellationToken)
        {
            using Context context = Session.GetContext();

            // The raw delete needs a SqlClient connection; any other provider is rejected with a
            // plain exception.
            if (context.DbConnection is not SqlConnection connection)
            {
                throw new Exception("The context does not provide a SqlConnection instance.");
            }

            // Opened explicitly because command execution needs an open connection.
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();

            // The join maps each row's AggregationTimeZoneIndex to the zone name recorded for that
            // index. The row is deleted when no configured zone has that name. Rows whose index
            // has no entry in TimeZoneIndexes find no join partner and stay.
            command.CommandText = @"DELETE AGG
FROM Data.AggregatedMetrics AS AGG
JOIN Configuration.TimeZoneIndexes AS TZI
  ON TZI.[Index] = AGG.AggregationTimeZoneIndex
WHERE NOT EXISTS (
  SELECT 1
  FROM Configuration.TimeZones AS TZ
  WHERE TZ.Id = TZI.CurrentName
);";
            command.CommandType = CommandType.Text;

            // Returns the number of affected rows, which the caller only logs.
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }

        /// <summary>
        /// Imports the aggregated metrics into the database.
        /// </summary>
        /// <param name="aggregatedMetricsByMetricSeriesAndTimeZones">A dictionary with aggregated metrics grouped by metric serie and aggregation time zone.</param>
        /// <param name="transaction">Optional transaction to use for the import.</param>
        /// <param name="infoSys">Optional InfoSys instance for logging.</param>
        public static async Task ImportAggregatedMetricsToDatabase(
            AggregatedMetricsByMetricSeriesAndTimeZones aggregatedMetricsByMetricSeriesAndTimeZones,
            IDbTransaction? transaction = null,
            IInfoSys? infoSys = null)
        {
            infoSys?.Ex.Print($"Importing aggregated metrics for {aggregatedMetricsByMetricSeriesAndTimeZones.DistinctMetricSerieAndAggregationTimeZoneCount} metric series and timezones into the database...");

            // Import aggregated metrics to the database.
            var allAggregatedMetrics = aggregatedMetricsByMetricSeriesAndTimeZones.GetAll();

            // The name width and the last-serie tracking only serve the log output.
            int maxDisplayNameLength = 0;
            MetricSerie? lastMetricSerie = null;

            if (infoSys != null)
            {
                // Materialized only when logging, because Max and the per-serie Where below walk
                // the sequence again; without logging it is enumerated once.
                allAggregatedMetrics = allAggregatedMetrics.ToList();

                maxDisplayNameLength = allAggregatedMetrics.Max(x => x.metricSerie.DisplayName.Length);
            }

            foreach (var aggregatedMetrics in allAggregatedMetrics)
            {
                // A header line is printed each time the serie differs from the previous entry, so
                // adjacent entries of one serie share a header. Its count sums the aggregation
                // days over all zones of that serie; two zones with 30 and 31 days give 61.
                if (infoSys != null && !aggregatedMetrics.metricSerie.Equals(lastMetricSerie))
                {
                    int aggregationCount = allAggregatedMetrics.Where(x => x.metricSerie == aggregatedMetrics.metricSerie).Sum(x => x.aggregatedMetricsByAggregationDate.Count);
                    infoSys.Ex.Print($" - storing {aggregationCount,7:N0} aggregations for metric serie {aggregatedMetrics.metricSerie.DisplayName.PadRight(maxDisplayNameLength, ' ')}");
                    lastMetricSerie = aggregatedMetrics.metricSerie;
                }

                // Each serie and zone pair is imported in its own procedure call with
                // removeMissingAggregationGroups set, all under the same optional transaction.
                await ImportAggregatedMetricsToDatabase(
                    metricSerie: aggregatedMetrics.metricSerie,
                    aggregationTimeZoneInfo: aggregatedMetrics.timeZoneInfo,
                    aggregatedMetricsByAggregationDates: aggregatedMetrics.aggregatedMetricsByAggregationDate,
                    removeMissingAggregationGroups: true,
                    transaction: transaction);
            }
        }

        /// <summary>
        /// Sends one serie and zone pair to Data.ImportAggregatedMetrics. The serie Id and the zone
        /// Id travel as scalar parameters, and the per-day rows travel as a table-valued parameter.
        /// </summary>
        public static async Task ImportAggregatedMetricsToDatabase(
            MetricSerie metricSerie, 
            TimeZoneInfo aggregationTimeZoneInfo,
            ICollection<AggregatedMetrics> aggregatedMetricsByAggregationDates,
            bool removeMissingAggregationGroups,
            IDbTransaction? transaction)
        {
            // If there are no aggregated metrics to import, skip the import.
            if (aggregatedMetricsByAggregationDates.Count == 0)
                return;

            using Context context = Session.GetContext();

            // A passed SqlTransaction carries its own connection, which the command must use.
            SqlConnection? connection = (transaction as SqlTransaction)?.Connection;
            // Only the fallback path opens a connection; a SqlTransaction is always bound to an
            // already open connection.
            if (connection == null)
            {
                if (context.DbConnection is not SqlConnection contextConnection)
                {
                    throw new Exception("The context does not provide a SqlConnection instance.");
                }

                connection = contextConnection;
                await connection.OpenAsync();
            }

            await using var command = connection.CreateCommand();

            command.CommandText = "Data.ImportAggregatedMetrics";
            command.CommandType = CommandType.StoredProcedure;
            // This is null when no SqlTransaction was passed, so the command then runs on its own;
            // any other IDbTransaction implementation is ignored here.
            command.Transaction = transaction as SqlTransaction;

            // Add parameters to the command via parameters of the sql query.
            command.Parameters.AddWithValue("@metricSerieId", metricSerie.Id);
            command.Parameters.AddWithValue("@aggregationTimeZoneId", aggregationTimeZoneInfo.Id);

            // Add the aggregated metrics as a table-valued parameter.
            var aggregatedMetricsTable = CreateSqlDataRecords(aggregatedMetricsByAggregationDates);

            // The type name must name the table type the procedure declares, with columns in the
            // same order as the metadata in CreateSqlDataRecords.
            var aggregatedMetricsParameter = command.Parameters.AddWithValue("@aggregatedMetrics", aggregatedMetricsTable);
            aggregatedMetricsParameter.SqlDbType = SqlDbType.Structured;
            aggregatedMetricsParameter.TypeName = "Data.AggregatedMetricImportType";

            command.Parameters.AddWithValue("@removeMissingAggregationGroups", removeMissingAggregationGroups);

            // The record sequence is enumerated while the command executes, not before.
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Streams rows for the table-valued parameter. A single SqlDataRecord is overwritten for
        /// every element, so each yielded row must be read before the enumerator advances.
        /// Collecting the sequence into a list would leave every entry showing the last row's
        /// values.
        /// </summary>
        private static IEnumerable<SqlDataRecord> CreateSqlDataRecords(IEnumerable<AggregatedMetrics> aggregatedMetricsByAggregationDates)
        {
            // Column order and types must match Data.AggregatedMetricImportType. The serie and the
            // aggregation zone are not columns, because the procedure receives them as scalar
            // parameters.
            SqlMetaData[] sqlMetadata =
            [
                new SqlMetaData("AggregationDate", SqlDbType.Date), // from 1.1.0001 to 31.12.9999
                new SqlMetaData("MetricCount", SqlDbType.Int), // -2,147,483,648; 2,147,483,647
                new SqlMetaData("MinResultValue", SqlDbType.Real), // -3.40E + 38 through -1.18E - 38, 0 and 1.18E - 38 through 3.40E + 38
                new SqlMetaData("MaxResultValue", SqlDbType.Real), // -3.40E + 38 through -1.18E - 38, 0, and 1.18E - 38 through 3.40E + 38
                new SqlMetaData("AverageResultValue", SqlDbType.Float), // -1.79E+308 to -2.23E-308, 0 and 2.23E-308 to 1.79E+308
                new SqlMetaData("StandardDeviation", SqlDbType.Float), // -1.79E+308 to -2.23E-308, 0 and 2.23E-308 to 1.79E+308
                new SqlMetaData("EarliestMeasureTimestampUtc", SqlDbType.DateTime2), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar). Date and time are stored in UTC time zone.
                new SqlMetaData("LatestMeasureTimestampUtc", SqlDbType.DateTime2), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar). Date and time are stored in UTC time zone.
                new SqlMetaData("MeasureTimeZoneIndex", SqlDbType.SmallInt),
                new SqlMetaData("EarliestMeasureTimestampAtAggregationTimeZone", SqlDbType.DateTimeOffset), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar).
                new SqlMetaData("LatestMeasureTimestampAtAggregationTimeZone", SqlDbType.DateTimeOffset), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar).
                new SqlMetaData("EarliestMeasureTimestampAtMeasureTimeZone", SqlDbType.DateTimeOffset), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar).
                new SqlMetaData("LatestMeasureTimestampAtMeasureTimeZone", SqlDbType.DateTimeOffset), // 00:00:00 on January 1, 0001 through 23:59:59 on December 31, 9999 (Gregorian calendar).
            ];
            var record = new SqlDataRecord(sqlMetadata);

            foreach (var aggregatedMetricsByAggregationDate in aggregatedMetricsByAggregationDates)
            {
                // Starts at -1 so the first pre-increment yields ordinal 0 and each setter writes
                // the next column in metadata order. Inserting or reordering a column therefore
                // requires the setter list to change at the same position.
                int curMetadataIndex = -1;

                record.SetDateTime(++curMetadataIndex, aggregatedMetricsByAggregationDate.AggregationDate);
                record.SetInt32(++curMetadataIndex, aggregatedMetricsByAggregationDate.MetricCount);
                // In SQL Server, Real is single precision, so these columns take float through
                // SetFloat, while the Float columns below take double through SetDouble.
                record.SetFloat(++curMetadataIndex, aggregatedMetricsByAggregationDate.MinResultValue);
                record.SetFloat(++curMetadataIndex, aggregatedMetricsByAggregationDate.MaxResultValue);
                record.SetDouble(++curMetadataIndex, aggregatedMetricsByAggregationDate.AverageResultValue);
                record.SetDouble(++curMetadataIndex, aggregatedMetricsByAggregationDate.StandardDeviation);
                record.SetDateTime(++curMetadataIndex, aggregatedMetricsByAggregationDate.EarliestMeasureTimestampUtc);
                record.SetDateTime(++curMetadataIndex, aggregatedMetricsByAggregationDate.LatestMeasureTimestampUtc);
                record.SetSqlInt16(++curMetadataIndex, aggregatedMetricsByAggregationDate.MeasureTimeZoneIndex);
                record.SetDateTimeOffset(++curMetadataIndex, aggregatedMetricsByAggregationDate.EarliestMeasureTimestampAtAggregationTimeZone);
                record.SetDateTimeOffset(++curMetadataIndex, aggregatedMetricsByAggregationDate.LatestMeasureTimestampAtAggregationTimeZone);
                record.SetDateTimeOffset(++curMetadataIndex, aggregatedMetricsByAggregationDate.EarliestMeasureTimestampAtMeasureTimeZone);
                record.SetDateTimeOffset(++curMetadataIndex, aggregatedMetricsByAggregationDate.LatestMeasureTimestampAtMeasureTimeZone);

                yield return record;
            }
        }



        /// <summary>
        /// Aggregates metrics for the provided metric series and time zones.
        /// </summary>
        /// <returns>Dictionary where the key is a tuple consisting of a metric serie and an aggregation time zone info and the value are the aggregated metrics.</returns>
        public static async Task<AggregatedMetricsByMetricSeriesAndTimeZones> AggregateMetricsForMultipleMetricSeriesAndTimeZones(
            ICollection<MetricSerie> metricSeries,
            ICollection<TimeZoneInfo> aggregationTimeZoneInfos,
            IInfoSys? infoSys = null, 
            CancellationToken? cancellationToken = null)
        {
            // The token is normalized here so that the .Value calls below are safe.
            cancellationToken ??= CancellationToken.None;

            infoSys?.Ex.Print($"Aggregating metrics from {metricSeries.Count} metric series and {aggregationTimeZoneInfos.Count} timezones.");

            using Context context = Session.GetContext();

            // Keyed by the serie object and the zone object; if a zone appears twice in the input,
            // the later result for that key replaces the earlier one.
            var res = new Dictionary<(MetricSerie metricSerie, TimeZoneInfo timeZoneInfo), ICollection<AggregatedMetrics>>();

            // Used only to pad display names so that the log lines align.
            int maxDisplayNameLength = metricSeries.Max(x => x.DisplayName.Length);

            try
            {
                // Series run one after another, and each loads its full metric set into memory
                // before the parallel per-zone step. Cancellation is checked only between these
                // steps, not inside them.
                foreach (var metricSerie in metricSeries)
                {
                    infoSys?.Ex.Print($" - metric serie {metricSerie.DisplayName.PadRight(maxDisplayNameLength, ' ')} ");

                    // Load all metrics for the given metric serie from the database.
                    infoSys?.Ex.Print($" loading metrics...", addEoL: true);

                    // The loaded collection is only enumerated afterwards, shared by all parallel
                    // zone workers.
                    ICollection<AggregatableMetric> metrics = await LoadAggregatableMetrics(metricSerie, context);

                    infoSys?.Ex.Print($" {metrics.Count,10:N0} metrics loaded.", addEoL: true);

                    // Abort aggregation process, in case the cancellation token triggered.
                    cancellationToken.Value.ThrowIfCancellationRequested();

                    infoSys?.Ex.Print($" Aggregating...", addEoL: true);

                    // Aggregate loaded metrics.
                    ICollection<TimeZoneAggregatedMetrics> aggregatedMetricsByTimeZone =
                        AggregateMetricsForMultipleTimeZones(metricSerie, metrics, aggregationTimeZoneInfos);

                    infoSys?.Ex.Print(" done.", addEoL: true);

                    // Abort aggregation process, in case the cancellation token triggered.
                    cancellationToken.Value.ThrowIfCancellationRequested();

                    // Fill the aggregated metrics into the result dictionary.
                    foreach (var aggregatedMetrics in aggregatedMetricsByTimeZone)
                    {
                        var aggregationTimeZoneInfo = aggregatedMetrics.AggregationTimeZoneInfo;
                        var aggregatedMetricsByAggregationDate = aggregatedMetrics.AggregatedMetrics;

                        var key = (metricSerie, aggregationTimeZoneInfo);
                        res[key] = aggregatedMetricsByAggregationDate;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, cancellation included, is logged only as an empty line and then
                // rethrown unchanged, so the caller receives no partial result.
                infoSys?.Ex.Print("");

                throw;
            }

            // Wrapped read-only so that consumers of the result cannot change the grouping.
            return new AggregatedMetricsByMetricSeriesAndTimeZones(res.AsReadOnly());
        }

        /// <summary>
        /// Loads all metrics for the given metric serie from the database.
        /// </summary>
        private static async Task<ICollection<AggregatableMetric>> LoadAggregatableMetrics(MetricSerie metricSerie, Context context)
        {
            // Only the three columns used by aggregation are read. Rows come unordered, and the
            // grouping below does not depend on their order.
            string sql = @"SELECT MeasureTimestampUtc, ResultValue, MeasureTimeZoneIndex
FROM Data.Metrics
WHERE MetricSerieId = @metricSerieId";

            float? validMinResultValue = metricSerie.ResultValueSpecification?.ValidMinResultValue;
            if (validMinResultValue != null)
            {
                // Bounds are inclusive and are appended only when configured. With a minimum of 0
                // and no maximum, the query ends with "AND ResultValue >= @validMinResultValue",
                // so negative values never enter any statistic.
                sql += @" AND ResultValue >= @validMinResultValue";
            }
            
            float? validMaxResultValue = metricSerie.ResultValueSpecification?.ValidMaxResultValue;
            if (validMaxResultValue != null)
            {
                sql += @" AND ResultValue <= @validMaxResultValue";
            }

            // Both bound parameters are always passed; a null one simply goes unreferenced by the
            // text.
            return await context.Database.Query<AggregatableMetric>(sql, new { metricSerieId = metricSerie.Id, validMinResultValue, validMaxResultValue });
        }

        /// <summary>
        /// Aggregates metrics for the provided metric serie and time zones.
        /// </summary>
        /// <returns>Dictionary where the key is the aggregation time zone info and the value the aggregated metrics.</returns>
        public static ICollection<TimeZoneAggregatedMetrics> AggregateMetricsForMultipleTimeZones(MetricSerie metricSerie, ICollection<AggregatableMetric> metrics, ICollection<TimeZoneInfo> aggregationTimeZoneInfos)
        {
            // We parallelize on the level of time zones.
            var res = new ConcurrentBag<TimeZoneAggregatedMetrics>();

            // Aggregate metrics for each time zone on its own and add them to the result dictionary.
            Parallel.ForEach(aggregationTimeZoneInfos, (aggregationTimeZoneInfo) =>
            {
                // ToList forces the lazy per-zone iterator to run inside this parallel worker
                // instead of later, when the result is enumerated.
                var timeZoneAggregatedMetrics =
                    AggregateMetricsForSingleTimeZone(metricSerie, metrics, aggregationTimeZoneInfo)
                    .ToList();

                var timeZoneAggregatedMetricsItem = new TimeZoneAggregatedMetrics(aggregationTimeZoneInfo, timeZoneAggregatedMetrics);

                // ConcurrentBag takes adds from parallel workers; its order does not follow the
                // input zones, so callers must not rely on zone order.
                res.Add(timeZoneAggregatedMetricsItem);
            });

            // Parallel.ForEach returns only after every zone has finished, so the copy is
            // complete.
            return res.ToList();
        }

        /// <summary>
        /// Aggregates metrics for the provided metric serie and aggregation time zone.
        /// </summary>
        /// <returns>List of aggregated metrics.</returns>
        public static IEnumerable<AggregatedMetrics> AggregateMetricsForSingleTimeZone(MetricSerie metricSerie, ICollection<AggregatableMetric> metrics, TimeZoneInfo aggregationTimeZoneInfo)
        {
            // Metrics are first grouped by measure date at the aggregation time zone.
            var metricsGroupedByMeasureDateAtAggregationTimeZone = new Dictionary<DateTime, List<AggregatableMetric>>();

            // The previous metric's group is cached so that runs of metrics on the same local date
            // skip the dictionary lookup. The null check covers the first metric, whose date could
            // otherwise match the MinValue starting value.
            DateTime lastMeasureDateAtAggregationTimeZone = DateTime.MinValue;
            List<AggregatableMetric>? lastMetrics = null;
            foreach (var metric in metrics)
            {
                // Grouping is by calendar date in the aggregation zone, not in UTC. A metric at
                // 23:30 UTC falls on the next local day in a zone at UTC+2 and on the same day in
                // a zone at UTC-5.
                var measureDateAtAggregationTimeZone = TimeZoneInfo.ConvertTimeFromUtc(metric.MeasureTimestampUtc, aggregationTimeZoneInfo).Date;

                if (lastMetrics == null || lastMeasureDateAtAggregationTimeZone != measureDateAtAggregationTimeZone)
                {
                    if (!metricsGroupedByMeasureDateAtAggregationTimeZone.TryGetValue(measureDateAtAggregationTimeZone, out lastMetrics))
                    {
                        metricsGroupedByMeasureDateAtAggregationTimeZone.Add(measureDateAtAggregationTimeZone, lastMetrics = new List<AggregatableMetric>());
                    }

                    lastMeasureDateAtAggregationTimeZone = measureDateAtAggregationTimeZone;
                }

                // Each group is created together with its first metric, so no group passed on
                // below is empty.
                lastMetrics.Add(metric);
            }

            // For each aggregation group, create an aggregated metrics record.
            foreach (var metricsGroupedByMeasureDateAtAggregationTimeZoneItem in metricsGroupedByMeasureDateAtAggregationTimeZone)
            {
                // As an iterator, this method groups nothing until the caller starts enumerating.
                // Results come out in dictionary order, which is not guaranteed to be sorted by
                // date.
                var aggregatedMetrics = AggregateMetricsForSingleTimeZoneAndDate(
                    metricSerie,
                    metricsGroupedByMeasureDateAtAggregationTimeZoneItem.Value,
                    metricsGroupedByMeasureDateAtAggregationTimeZoneItem.Key,
                    aggregationTimeZoneInfo);

                yield return aggregatedMetrics;
            }
        }

        /// <summary>
        /// Called only with the non-empty groups built above, which MinMax and Average below depend
        /// on.
        /// </summary>
        private static AggregatedMetrics AggregateMetricsForSingleTimeZoneAndDate(MetricSerie metricSerie, ICollection<AggregatableMetric> metrics, DateTime measureDateAtAggregationTimeZone, TimeZoneInfo aggregationTimeZoneInfo)
        {
            var metricValues = new List<float>();

            DateTime earliestMetricTimestamp = DateTime.MaxValue;
            TimeZoneInfo? earliestMetricTimeZoneInfo = null;

            DateTime latestMetricTimestamp = DateTime.MinValue;
            TimeZoneInfo? latestMetricTimeZoneInfo = null;

            // Taken from the first metric of the group; other metrics in the same group may carry
            // a different measure zone that this value does not show.
            short? measureTimeZoneIndex = null;

            // The aggregation zone's index is resolved once per group and stored on the record.
            short aggregationTimeZoneIndex = TimeZoneInfoSource.FindTimeZoneIndex(aggregationTimeZoneInfo);

            foreach (var metric in metrics)
            {
                measureTimeZoneIndex ??= metric.MeasureTimeZoneIndex;

                // Strict comparisons keep the first metric when several share the earliest or
                // latest timestamp, so that metric's measure zone is the one used.
                if (metric.MeasureTimestampUtc < earliestMetricTimestamp)
                {
                    earliestMetricTimestamp = metric.MeasureTimestampUtc;
                    // Each extreme remembers the zone it was measured in, so that it can be shown
                    // at its own local time below.
                    earliestMetricTimeZoneInfo = TimeZoneInfoSource.TimeZoneInfosByIndex[metric.MeasureTimeZoneIndex];
                }
                if (metric.MeasureTimestampUtc > latestMetricTimestamp)
                {
                    latestMetricTimestamp = metric.MeasureTimestampUtc;
                    latestMetricTimeZoneInfo = TimeZoneInfoSource.TimeZoneInfosByIndex[metric.MeasureTimeZoneIndex];
                }

                metricValues.Add(metric.ResultValue);
            }

            // Both extremes are members of the group, so both fall on the group's aggregation date
            // when expressed in the aggregation zone.
            var earliestMetricTimestampAtAggregationTimeZone = TimeZoneInfo.ConvertTimeFromUtc(earliestMetricTimestamp, aggregationTimeZoneInfo);
            var latestMetricTimestampAtAggregationTimeZone = TimeZoneInfo.ConvertTimeFromUtc(latestMetricTimestamp, aggregationTimeZoneInfo);

            // When no measure zone was found for an extreme, its UTC value is kept.
            var earliestMetricTimestampAtMeasureTimeZone = earliestMetricTimeZoneInfo != null ? TimeZoneInfo.ConvertTimeFromUtc(earliestMetricTimestamp, earliestMetricTimeZoneInfo) : earliestMetricTimestamp;
            var latestMetricTimestampAtMeasureTimeZone = latestMetricTimeZoneInfo != null ? TimeZoneInfo.ConvertTimeFromUtc(latestMetricTimestamp, latestMetricTimeZoneInfo) : latestMetricTimestamp;
            
            (float minMetricValue, float maxMetricValue) = metricValues.MinMax();
            float avgMetricValue = metricValues.Average();

            // The float mean is passed in, so deviations are measured from the same rounded value
            // that is stored.
            var standardDeviation = CalculateStandardDeviation(average: avgMetricValue, metricValues);

            var aggregatedMetrics = new AggregatedMetrics(
                metricSerieId: metricSerie.Id,
                aggregationTimeZoneIndex: aggregationTimeZoneIndex,
                aggregationDate: measureDateAtAggregationTimeZone,
                metricCount: metrics.Count,
                minResultValue: minMetricValue,
                maxResultValue: maxMetricValue,
                averageResultValue: avgMetricValue,
                standardDeviation: standardDeviation,
                earliestMeasureTimestampUtc: earliestMetricTimestamp,
                latestMeasureTimestampUtc: latestMetricTimestamp,
                measureTimeZoneIndex: measureTimeZoneIndex ?? TimeZoneInfoSource.UtcTimeZoneIndex,
                earliestMeasureTimestampAtAggregationTimeZone: earliestMetricTimestampAtAggregationTimeZone,
                latestMeasureTimestampAtAggregationTimeZone: latestMetricTimestampAtAggregationTimeZone,
                earliestMeasureTimestampAtMeasureTimeZone: earliestMetricTimestampAtMeasureTimeZone,
                latestMeasureTimestampAtMeasureTimeZone: latestMetricTimestampAtMeasureTimeZone);

            // Attaches the serie object to the record in addition to the Id passed above.
            aggregatedMetrics.SetMetricSerie(metricSerie);

            return aggregatedMetrics;
        }

        /// <summary>
        /// Sample standard deviation with n − 1 in the denominator. For values 2, 4 and 6, the mean
        /// is 4, the squared differences sum to 8, and 8 / 2 = 4 gives a result of 2.
        /// </summary>
        private static float CalculateStandardDeviation(float average, IList<float> values)
        {
            // One value, or none, returns 0 instead of dividing by zero.
            if (values.Count < 2)
                return 0;

            double sumOfSquaredDifferences = 0;
            for (int i = 0; i < values.Count; ++i)
            {
                float delta = values[i] - average;
                // Each square is computed in float and then added to the double sum.
                sumOfSquaredDifferences += delta * delta;
            }

            // Narrowed back to float to match the record's field.
            return Convert.ToSingle(Math.Sqrt(sumOfSquaredDifferences / (values.Count - 1)));
        }
    }
}
