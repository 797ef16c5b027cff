/*
 * Reads and writes measure job results through IDatabaseAccess using hand-built SQL, with table
 * and column names taken from EntityMappingInfo for MeasureJobResult. One query returns the newest
 * row of one series by generation time. A combined query returns one row per series, whose result
 * value and timestamp id come from the newest row that has a value when there is one. Store writes
 * a result and then prunes that series to the newest ten valued and ten value-less rows. The
 * generated SQL strings are cached in static fields on first use, so every instance shares them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Provides access to stored <see cref="MeasureJobResult"/>s.
    /// </summary>
    public class MeasureJobResultsRepository
    {
        /// <summary>
        /// Set once by the internal constructor and used by every query and command in this class.
        /// </summary>
        private readonly IDatabaseAccess databaseAccess;

        /// <summary>
        /// Initializes a new instance that uses <paramref name="databaseAccess"/> to access the database.
        /// </summary>
        internal MeasureJobResultsRepository(IDatabaseAccess databaseAccess)
        {
            this.databaseAccess = databaseAccess;
        }

        #region Query Job Results of a certain MetricSerie

        /// <summary>
        /// Gets the latest <see cref="MeasureJobResult"/> of a <see cref="MetricSerie"/>.
        /// </summary>
        /// <param name="metricSerie">The <see cref="MetricSerie"/>.</param>
        /// <returns>A task that on completion provides the <see cref="MeasureJobResult"/> as it's
        /// result.</returns>
        public async Task<MeasureJobResult> GetLatestByMetricSerie(MetricSerie metricSerie)
        {
            var mappingType = typeof(MeasureJobResult);
            var mappingInfo = EntityMappingInfo.GetFor(mappingType);
            // TOP 1 with ORDER BY JobGenerationTimestampUtc DESC picks the most recently generated
            // row, not the one with the highest MeasureTimestampId as in the combined query below;
            // the WHERE column is built from nameof as "MetricSerieId".
            var cmdSql = $"SELECT TOP 1 {mappingInfo.SelectColumnNames}" +
                         $"\r\nFROM {mappingInfo.SchemaTableName}" +
                         $"\r\nWHERE {nameof(MetricSerie)}Id = @metricSerieId" +
                         $"\r\nORDER BY {nameof(MeasureJobResult.JobGenerationTimestampUtc)} DESC";
            // metricSerie is dereferenced here, so it must not be null; no access options are
            // passed.
            return await databaseAccess.QueryFirstOrDefault<MeasureJobResult>(cmdSql,
                    new
                    {
                        metricSerieId = metricSerie.Id,
                    }, null);
        }

        /// <summary>
        /// A null id list selects the unfiltered SQL variant, covering every series that has at
        /// least one result with a non-null MeasureTimestampId; the sync branch blocks on Result,
        /// which surfaces failures wrapped in an AggregateException.
        /// </summary>
        public async Task<ICollection<MeasureJobResult>> GetLatestOfAllMetricSeries(DatabaseAccessOptions databaseAccessOptions = null)
        {
            return databaseAccessOptions.SpecifiesAsyncExecutionMode() ?
                await GetLatestOfMetricSeries(null, databaseAccessOptions) :
                GetLatestOfMetricSeries(null, databaseAccessOptions).Result;
        }
        public async Task<ICollection<MeasureJobResult>> GetLatestOfMetricSeries(IEnumerable<Guid> metricSeriesIds, DatabaseAccessOptions databaseAccessOptions = null)
        {
            // Materialized once so that the null check choosing the SQL variant and the bound
            // parameter see the same list; an empty but non-null list still picks the filtered
            // variant.
            var idList = metricSeriesIds?.ToList();

            var sql = GetLatestOfMetricSeriesSql(idList != null);

            // The sync branch uses GetAwaiter().GetResult(), which rethrows the original exception
            // instead of an AggregateException.
            return databaseAccessOptions.SpecifiesAsyncExecutionMode() 
                ? await databaseAccess.Query<MeasureJobResult>(sql, new { metricSerieIds = idList }, databaseAccessOptions)
                : databaseAccess.Query<MeasureJobResult>(sql, new { metricSerieIds = idList }, databaseAccessOptions).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Both variants are assigned together at the end of GetLatestOfMetricSeriesSql, so either
        /// both are null or both are set.
        /// </summary>
        private static string getLatestOfMetricSeriesSqlWithIdList;
        private static string getLatestOfMetricSeriesSqlWithoutIdList;
        private static string GetLatestOfMetricSeriesSql(bool withIdList)
        {
            // Only a fully built pair is returned from cache; until then the whole SQL text is
            // built and both variants are stored.
            if (getLatestOfMetricSeriesSqlWithIdList != null && getLatestOfMetricSeriesSqlWithoutIdList != null)
                return withIdList ? getLatestOfMetricSeriesSqlWithIdList : getLatestOfMetricSeriesSqlWithoutIdList;

            var mappingInfo = EntityMappingInfo.GetFor(typeof(MeasureJobResult));
            var jobGenerationTimestampUtcColumnName = mappingInfo.GetColumnName(nameof(MeasureJobResult.JobGenerationTimestampUtc));
            var resultValueColumnName = mappingInfo.GetColumnName(nameof(MeasureJobResult.ResultValue));
            var timestampIdColumnName = mappingInfo.GetColumnName(nameof(MeasureJobResult.MeasureTimestampId));
            // Yields one "[RES].[col] AS [Prop]" entry per mapped property joined by ", ", e.g.
            // "[RES].[ResultValue] AS [ResultValue]"; the Replace calls below rely on exactly this
            // "[RES].[col]" shape.
            var select = mappingInfo.GetFormattedColumnPropertyNames("[RES].[{ColumnName}] AS [{PropertyName}]", ", ", EntityMappingInfo.MappingInfoSet.AllMappedProperties);
            
            // replace `RES_VAL.ResultValue` with a COALESCE for `RES_VAL` or `RES` depending on wheter `RES_VAL` has been used by an OUTER JOIN 
            select = select.Replace("[RES].[" + resultValueColumnName + "]", $"COALESCE([RES_VAL].[{resultValueColumnName}], [RES].[{resultValueColumnName}])");
            // After both replacements the timestamp id and value come from RES_VAL, the newest row
            // with a non-null ResultValue, and fall back to RES when the LEFT JOIN found none; all
            // other columns still come from RES, the newest row by MeasureTimestampId.
            select = select.Replace("[RES].[" + timestampIdColumnName + "]", $"COALESCE([RES_VAL].[{timestampIdColumnName}], [RES].[{timestampIdColumnName}])");
            
            // the source (first SELECT, using a CTE) has to differ depending on wheter we have an ID-list or not
            #region Define SQL
            var sql = $"\r\n" +
                      "-- Source for MetricSerieIds\r\n" +
                      "WITH Series AS (\r\n" +
                      "    SELECT MS.Id AS MetricSerieId\r\n" +
                      "    FROM Configuration.MetricSeries MS\r\n" +
                      "    WHERE #ID-LIST-WHERE# \r\n" +
                      "          EXISTS (SELECT 1 FROM Data.MeasureJobResults R WHERE R.MetricSerieId = MS.Id AND R.MeasureTimestampId IS NOT NULL)\r\n" +
                      ")\r\n" +
                      "\r\n" +
                      "-- Result selector\r\n" +
                      $"SELECT {select}\r\n" +
                      "FROM Series S\r\n" +
                      "\r\n" +
                      "-- Query latest result TimestampId by MetricSerieId (may be DNF)\r\n" +
                      "CROSS APPLY (\r\n" +
                      "    SELECT TOP (1) R.MetricSerieId, \r\n" +
                      $"                   R.{jobGenerationTimestampUtcColumnName}\r\n" +
                      "    FROM Data.MeasureJobResults R\r\n" +
                      "    WHERE R.MetricSerieId = S.MetricSerieId\r\n" +
                      $"    ORDER BY R.{timestampIdColumnName} DESC\r\n" +
                      ") Q\r\n" +
                      "\r\n" +
                      "-- Load result data (may be DNF)\r\n" +
                      $"JOIN {mappingInfo.SchemaTableName} RES \r\n" +
                      $"  ON RES.MetricSerieId = Q.MetricSerieId AND RES.{jobGenerationTimestampUtcColumnName} = Q.{jobGenerationTimestampUtcColumnName}\r\n" +
                      "\r\n" +
                      "-- Query latest valid result value and TimestampId by MetricSerieId\r\n" +
                      "OUTER APPLY (\r\n" +
                      "    SELECT TOP (1) R.MetricSerieId, \r\n" +
                      "                   R.JobGenerationTimestampUtc\r\n" +
                      "    FROM Data.MeasureJobResults R\r\n" +
                      "    WHERE R.MetricSerieId = S.MetricSerieId AND R.ResultValue IS NOT NULL\r\n" +
                      "    ORDER BY R.MeasureTimestampId DESC\r\n" +
                      ") Q_VAL\r\n" +
                      "\r\n" +
                      "-- Load latest valid result value if any\r\n" +
                      "LEFT JOIN [Data].[MeasureJobResults] RES_VAL\r\n" +
                      "  ON RES_VAL.MetricSerieId = Q_VAL.MetricSerieId AND RES_VAL.JobGenerationTimestampUtc = Q_VAL.JobGenerationTimestampUtc\r\n";
            #endregion

            // With a list the WHERE becomes "MS.Id IN @metricSerieIds AND EXISTS(...)"; the
            // trailing AND is what joins the filter to the EXISTS clause.
            getLatestOfMetricSeriesSqlWithIdList = sql.Replace("#ID-LIST-WHERE#", "MS.Id IN @metricSerieIds AND ");
            // Without a list the placeholder is removed entirely and the WHERE consists of the
            // EXISTS clause alone.
            getLatestOfMetricSeriesSqlWithoutIdList = sql.Replace("#ID-LIST-WHERE#", "");

            return withIdList ? getLatestOfMetricSeriesSqlWithIdList : getLatestOfMetricSeriesSqlWithoutIdList;
        }

        #endregion

        #region Store Job Result and cleanup outdated Job Results

        /// <summary>
        /// Cleanup script built on the first Store call and shared by all instances afterwards.
        /// </summary>
        private static string cleanupOutdatedMeasureResultsSql;

        /// <summary>
        /// The insert or update runs before the cleanup, so the new row counts among the ten kept;
        /// if the cleanup throws, the write has already finished.
        /// </summary>
        public async Task Store(MeasureJobResult measureJobResult)
        {
            // The column name is only needed when the cleanup script is first built, but it is
            // resolved on every call.
            var mappingInfo = EntityMappingInfo.GetFor(typeof(MeasureJobResult));
            var jobGenerationTimestampUtcColumnName = mappingInfo.GetColumnName(nameof(MeasureJobResult.JobGenerationTimestampUtc));

            try
            {
                await databaseAccess.InsertOrUpdate<MeasureJobResult>(measureJobResult, null);
            }
            catch (Exception ex)
            {
                // The message embeds the result's string form, and the original exception is kept
                // as the inner exception.
                throw new Exception($"Failed to store latest {nameof(MeasureJobResult)} ({measureJobResult}): {ex.Message}", ex);
            }

            // cleanup old Job Results
            if (cleanupOutdatedMeasureResultsSql == null)
            {
                // Takes @cut as the oldest of the newest @keepLatestN generation timestamps for
                // the series and deletes rows strictly older than it. With 15 rows t1..t15 and N =
                // 10, the TOP gives t6..t15, @cut = t6, and t1..t5 are deleted. With 3 rows @cut =
                // t1 and nothing is deleted. With no rows MIN yields NULL and the IF skips the
                // DELETE.
                var commonCommand = "\r\n" +
                                    "-- Select the oldest timestamp from ...\r\n" +
                                    $"SELECT @cut = MIN(x.{ jobGenerationTimestampUtcColumnName })\r\n" +
                                    "FROM (\r\n" +
                                    "  -- ...get n newest Timestamps by MetricSerieId\r\n" +
                                    $"  SELECT TOP (@keepLatestN) { jobGenerationTimestampUtcColumnName }\r\n" +
                                    $"  FROM { mappingInfo.SchemaTableName }\r\n" +
                                    "  WHERE MetricSerieId = @metricSerieId AND ResultValue #ResultValueNull#\r\n" +
                                    $"  ORDER BY { jobGenerationTimestampUtcColumnName } DESC\r\n" +
                                    ") AS x;\r\n" +
                                    "\r\n" +
                                    "IF @cut IS NOT NULL\r\n" +
                                    "BEGIN\r\n" +
                                    "\r\n" +
                                    "    -- Delete all results older than the cutoff timestamp\r\n" +
                                    "    DELETE t\r\n" +
                                    $"    FROM { mappingInfo.SchemaTableName } AS t\r\n" +
                                    "    WHERE t.MetricSerieId = @metricSerieId AND t.ResultValue #ResultValueNull#\r\n" +
                                    $"      AND t.{ jobGenerationTimestampUtcColumnName } < @cut;\r\n" +
                                    "  \r\n" +
                                    "END\r\n" +
                                    "  ";
                // Valued and value-less (DNF) rows are pruned separately, so each group keeps up
                // to N rows. @cut is declared once, and step 2's SELECT reassigns it; MIN over no
                // rows still returns one NULL row, so a value from step 1 cannot carry over.
                cleanupOutdatedMeasureResultsSql = "DECLARE @cut DATETIME2;\r\n" +
                                                   "\r\n" +
                                                   "-- STEP 1: Cleanup valid result values\r\n" +
                                                   commonCommand.Replace("#ResultValueNull#", "IS NOT NULL") + "\r\n" +
                                                   "\r\n" +
                                                   "-- STEP 2: Cleanup invalid result values (DNF)\r\n" +
                                                   commonCommand.Replace("#ResultValueNull#", "IS NULL");
            }

            try
            {
                // keepLatestN = 10 sets how many rows of each group survive per series.
                await databaseAccess.Execute(cleanupOutdatedMeasureResultsSql,
                    new
                    {
                        metricSerieId = measureJobResult.MetricSerieId,
                        keepLatestN = 10
                    }, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to cleanup outdated job results: : " + ex.Message, ex);
            }
        }

        #endregion
    }
}
