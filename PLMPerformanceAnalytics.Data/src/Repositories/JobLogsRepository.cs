/*
 * Reads a single job log by metric series id and measure timestamp, and stores one through
 * insert-or-update. The SELECT text is built from the JobLog mapping info and kept in a static
 * field shared by all instances.
 */
using Dapper;
using PLMPerformanceAnalytics.Model.Data;
using System.Data;

namespace PLMPerformanceAnalytics.Data.Repositories;

public class JobLogsRepository
{
   private readonly IDatabaseAccess databaseAccess;
   private static string? getBySql;

   internal JobLogsRepository(IDatabaseAccess databaseAccess)
   {
      this.databaseAccess = databaseAccess;
   }

   public async Task<JobLog?> GetBy(Guid metricSerieId, long measureTimestampId)
   {
      EntityMappingInfo mappingInfo = EntityMappingInfo.GetFor(typeof(JobLog));
      // ??= builds the SQL only on the first call; later calls reuse it.
      string sql = getBySql ??= $@"SELECT {mappingInfo.SelectColumnNames}
FROM {mappingInfo.SchemaTableName}
WHERE MetricSerieId = @metricSerieId AND MeasureTimestampUtc = @measureTimestampUtc";
      var sqlParameter = new DynamicParameters();
      sqlParameter.Add("metricSerieId", metricSerieId);
      // The long timestamp id is converted to a UTC DateTime by the ToDateTime extension and sent
      // as DateTime2 to match MeasureTimestampUtc.
      sqlParameter.Add("measureTimestampUtc", measureTimestampId.ToDateTime(DateTimeKind.Utc), DbType.DateTime2);

      // Returns null when no row matches.
      return await databaseAccess.QueryFirstOrDefault<JobLog>(sql, sqlParameter);
   }

   public async Task Store(JobLog jobLog)
   {
      await databaseAccess.InsertOrUpdate(jobLog);
   }
}
