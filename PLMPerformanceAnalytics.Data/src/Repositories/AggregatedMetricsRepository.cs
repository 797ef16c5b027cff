/*
 * Reads pre-aggregated statistics rows (count, min, max, average, standard deviation, earliest and
 * latest timestamps) for one metric series in one aggregation time zone, optionally limited to a
 * date range. The time zone is sent as the index returned by TimeZoneInfoSource.FindTimeZoneIndex.
 * A period given in UTC is first converted into that zone to form the date bounds. The query runs
 * through IDatabaseAccess with the caller's options passed unchanged, and the given series object
 * is then attached to every returned row.
 */
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.Data.Repositories
{
   public class AggregatedMetricsRepository
   {
      private readonly IDatabaseAccess databaseAccess;

      /// <summary>
      /// Both queries return the same columns; this one filters only by series and time zone index.
      /// </summary>
      private const string SelectSql = @"SELECT MetricSerieId, AggregationTimeZoneIndex, AggregationDate
     , MetricCount, MinResultValue, MaxResultValue, AverageResultValue, StandardDeviation
     , earliestMeasureTimestampUtc, latestMeasureTimestampUtc, measureTimeZoneIndex
     , earliestMeasureTimestampAtAggregationTimeZone 
     , latestMeasureTimestampAtAggregationTimeZone
     , earliestMeasureTimestampAtMeasureTimeZone
     , latestMeasureTimestampAtMeasureTimeZone
FROM Data.AggregatedMetrics
WHERE MetricSerieId = @metricSerieId AND AggregationTimeZoneIndex = @aggregationTimeZoneIndex";
      /// <summary>
      /// Adds an inclusive BETWEEN on AggregationDate, bound to the zone-local fromDate and toDate
      /// computed in GetByMetricSerie.
      /// </summary>
      private const string SelectSqlWithPeriodOfTime = @"SELECT MetricSerieId, AggregationTimeZoneIndex, AggregationDate
     , MetricCount, MinResultValue, MaxResultValue, AverageResultValue, StandardDeviation
     , earliestMeasureTimestampUtc, latestMeasureTimestampUtc, measureTimeZoneIndex
     , earliestMeasureTimestampAtAggregationTimeZone 
     , latestMeasureTimestampAtAggregationTimeZone
     , earliestMeasureTimestampAtMeasureTimeZone
     , latestMeasureTimestampAtMeasureTimeZone
FROM Data.AggregatedMetrics
WHERE MetricSerieId = @metricSerieId AND AggregationTimeZoneIndex = @aggregationTimeZoneIndex AND ([AggregationDate] BETWEEN @fromDate AND @toDate)";

      /// <summary>
      /// Internal, so instances can only be created inside this assembly.
      /// </summary>
      internal AggregatedMetricsRepository(IDatabaseAccess databaseAccess)
      {
         this.databaseAccess = databaseAccess;
      }

      public async Task<ICollection<AggregatedMetrics>> GetByMetricSerie(MetricSerie metricSerie, TimeZoneInfo aggregationTimeZoneInfo, PeriodOfTime? periodOfTime = default, DatabaseAccessOptions? databaseAccessOptions = null)
      {
         string sql;
         object sqlParameter;

         if (periodOfTime is not null)
         {
            //Note that simply using .Date gets you a date that has the correct date for the applicable time zone. But the date still has the kind unspecified.
            DateTime fromDate = TimeZoneInfo.ConvertTimeFromUtc(periodOfTime.Value.BeginUtc, aggregationTimeZoneInfo).Date;
            // Unlike fromDate, toDate is not cut to .Date and keeps its local time of day, so the
            // upper bound reaches into the end's local day. For example, 22:30 UTC in a UTC+2 zone
            // becomes 00:30 of the next local day.
            DateTime toDate = TimeZoneInfo.ConvertTimeFromUtc(periodOfTime.Value.EndUtc, aggregationTimeZoneInfo);
            sql = SelectSqlWithPeriodOfTime;
            sqlParameter = new { metricSerieId = metricSerie.Id, aggregationTimeZoneIndex= TimeZoneInfoSource.FindTimeZoneIndex(aggregationTimeZoneInfo), fromDate, toDate };
         }
         else
         {
            sql = SelectSql;
            // Without a period, the same parameters are sent minus the two dates.
            sqlParameter = new { metricSerieId = metricSerie.Id, aggregationTimeZoneIndex= TimeZoneInfoSource.FindTimeZoneIndex(aggregationTimeZoneInfo) };
         }

         // Rows come back without their series object; only the id column links them to
         // metricSerie.
         ICollection<AggregatedMetrics> result = await databaseAccess.Query<AggregatedMetrics>(sql, sqlParameter, databaseAccessOptions);

         // Under 50,000 rows a plain loop is used. At 50,000 or more, Parallel.ForEach spreads the
         // work across threads. Each iteration writes only to its own row and assigns the same
         // reference, so the result is the same either way.
         if (result.Count < 50_000)
         {
            foreach (var metric in result)
               metric.MetricSerie = metricSerie;
         }
         else
         {
            Parallel.ForEach(result, metric => { metric.MetricSerie = metricSerie; });
         }

         return result.AsCollection();
      }
   }
}
