/*
 * Loads events filtered by visibility, related measurement profile and time window in two steps. A
 * SQL query first picks matching ids, reading the filter values out of each row's
 * SerializedProperties XML. The base Repository's GetByIds then loads the full entities. Six SQL
 * variants are built on the first filtered call from the entity mapping info and kept in instance
 * fields. After loading, FinalizeLoadedEntities fills in each event's measurement profile and
 * metric series from the shared Context repositories.
 */
using Dapper;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model.Configuration;
using System.Data;

namespace PLMPerformanceAnalytics.Data.Repositories;

using Event = PLMPerformanceAnalytics.Model.Data.Event;

public class EventsRepository : Repository<Event>
{
   public record GetByConditions(bool? IsVisible = default, MeasurementProfile? RelatedToMeasurementProfile = default, bool IncludeMeasurementProfileIndependentEvents = true, PeriodOfTime? PeriodOfTime = default)
   {
      /// <summary>
      /// &amp;&amp; binds tighter than ||, so a period counts only when it is non-zero.
      /// IncludeMeasurementProfileIndependentEvents alone never counts as a condition.
      /// </summary>
      public bool IsAnyConditionSet => IsVisible is not null || RelatedToMeasurementProfile is not null || PeriodOfTime is not null && !PeriodOfTime.Value.IsZero;
   }

   private string? getByIsVisibleSql;
   private string? getByMeasurementProfileSql;
   private string? getByMeasurementProfileOrUnboundSql;
   private string? getByIsVisibleAndMeasurementProfileSql;
   private string? getByIsVisibleAndMeasurementProfileOrUnboundSql;
   private string? getByPeriodOfTimeOnlySql;

   internal EventsRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
   {
   }

   protected override bool CanUseCachingAndSingletonEntities => true;

   public async Task<ICollection<Event>> GetBy(GetByConditions conditions, DatabaseAccessOptions? databaseAccessOptions = null)
   {
      // With no condition set, no id query runs and every event is returned.
      if (!conditions.IsAnyConditionSet)
         return await GetAll(databaseAccessOptions);

      bool? isVisible = conditions.IsVisible;
      // A missing period widens the window to the full UTC range, so the time clause that every
      // variant contains still applies.
      DateTime fromDateTimeUtc = conditions.PeriodOfTime?.BeginUtc ?? DateTimeExtensions.MinUtcDateTime;
      DateTime toDateTimeUtc = conditions.PeriodOfTime?.EndUtc ?? DateTimeExtensions.MaxUtcDateTime;
      Guid? measurementProfileId = conditions.RelatedToMeasurementProfile?.Id;
      // With no profile given, Guid.Empty stands in so the "or unbound" variant is chosen. For
      // example, only a period plus the default true flag yields
      // getByMeasurementProfileOrUnboundSql, which matches events with no profile at all.
      if (measurementProfileId is null && conditions.IncludeMeasurementProfileIndependentEvents)
         measurementProfileId = Guid.Empty;

      // All six fields are assigned together in this block, so checking one of them is enough.
      if (getByIsVisibleSql == null)
      {
         EntityMappingInfo mappingInfo = EntityMappingInfo.GetFor<Event>();
         string beginTimestampColumnName = mappingInfo.GetColumnName(nameof(Event.BeginTimestampUtc));
         string endTimestampColumnName = mappingInfo.GetColumnName(nameof(Event.EndTimestampUtc));

         // TRY_CAST turns XML values that do not convert into NULL. The WHERE keeps events that
         // overlap the window: they end strictly after its start and begin strictly before its
         // end.
         string selectIdsSql = $@"SELECT Id
     , TRY_CAST(SerializedProperties.value('({nameof(Event)}Properties/{nameof(Event.IsVisible)})[1]', 'NVARCHAR(100)') AS BIT) AS IsVisible
     , TRY_CAST(SerializedProperties.value('({nameof(Event)}Properties/{nameof(Event.RelatedToMeasurementProfileId)})[1]', 'NVARCHAR(100)') AS UNIQUEIDENTIFIER) AS RelatedToMeasurementProfileId
     , TRY_CAST(SerializedProperties.value('({nameof(Event)}Properties/{nameof(Event.RelatedToMetricSerieId)})[1]', 'NVARCHAR(100)') AS UNIQUEIDENTIFIER) AS RelatedToMetricSerieId
FROM [{mappingInfo.SchemaName}].[{mappingInfo.TableName}]
WHERE [{endTimestampColumnName}] > @fromDateTimeUtc AND [{beginTimestampColumnName}] < @toDateTimeUtc";
         // The LEFT JOIN lets an event linked only to a metric series take that series' profile
         // via COALESCE, while still keeping events with no series.
         string queryByConditionSql = $"SELECT Q.Id FROM ({selectIdsSql}) Q \r\nLEFT JOIN Configuration.MetricSeries MS ON MS.Id=Q.RelatedToMetricSerieId\r\nWHERE ";

         const string isVisibleConditionSql = "Q.IsVisible = @isVisible";
         const string measurementProfileConditionSql = "COALESCE(Q.RelatedToMeasurementProfileId, MS.MeasurementProfileId) = @measurementProfileId";
         // An event counts as unbound when it has neither its own profile nor one reached through
         // its metric series.
         const string measurementProfileOrUnboundConditionSql = "(Q.RelatedToMeasurementProfileId IS NULL AND MS.MeasurementProfileId IS NULL)";

         getByIsVisibleSql = queryByConditionSql + " " + isVisibleConditionSql;
         getByMeasurementProfileSql = queryByConditionSql + " " + measurementProfileConditionSql;
         getByMeasurementProfileOrUnboundSql = $"{queryByConditionSql} {measurementProfileConditionSql} OR {measurementProfileOrUnboundConditionSql}";
         getByIsVisibleAndMeasurementProfileSql = $"{queryByConditionSql} {isVisibleConditionSql} AND {measurementProfileConditionSql}";
         getByIsVisibleAndMeasurementProfileOrUnboundSql = $"{queryByConditionSql} {isVisibleConditionSql} AND ({measurementProfileConditionSql} OR {measurementProfileOrUnboundConditionSql})";
         // "1 = 1" completes the trailing WHERE when only the time window filters.
         getByPeriodOfTimeOnlySql = queryByConditionSql + " 1 = 1";
      }

      var sql = string.Empty;
      var sqlParameter = new DynamicParameters();
      // DateTime2 is set explicitly; it covers the full .NET DateTime range, which SQL Server's
      // datetime type does not.
      sqlParameter.Add("fromDateTimeUtc", fromDateTimeUtc, DbType.DateTime2);
      sqlParameter.Add("toDateTimeUtc", toDateTimeUtc, DbType.DateTime2);

      // Branch order picks the variant. Visibility and profile use the combined query, where the
      // flag decides whether unbound events also match. Each of the next two branches handles one
      // condition. Only the period remains in the last branch.
      if (isVisible != null && measurementProfileId != null)
      {
         // The null-forgiving operators rely on the lazy build above having run.
         sql = conditions.IncludeMeasurementProfileIndependentEvents ? getByIsVisibleAndMeasurementProfileOrUnboundSql! : getByIsVisibleAndMeasurementProfileSql!;
         sqlParameter.Add("isVisible", isVisible, DbType.Boolean);
         sqlParameter.Add("measurementProfileId", measurementProfileId, DbType.Guid);
      }
      else if (isVisible != null)
      {
         sql = getByIsVisibleSql!;
         sqlParameter.Add("isVisible", isVisible, DbType.Boolean);

      }
      else if (measurementProfileId != null)
      {
         sql = conditions.IncludeMeasurementProfileIndependentEvents ? getByMeasurementProfileOrUnboundSql! : getByMeasurementProfileSql!;
         sqlParameter.Add("measurementProfileId", measurementProfileId, DbType.Guid);
      }
      else
      {
         sql = getByPeriodOfTimeOnlySql!;
      }

      ICollection<Guid> ids = await DatabaseAccess.Query<Guid>(sql, sqlParameter, databaseAccessOptions);

      // The second step loads full entities for the collected ids.
      return await GetByIds(ids, databaseAccessOptions);
   }

   /// <summary>
   /// Skips empty results. Otherwise it resolves each event's profile and series references, given
   /// as id getter, current value, setter and source repository.
   /// </summary>
   protected override async Task FinalizeLoadedEntities(ICollection<Event> entities, DatabaseAccessOptions? databaseAccessOptions)
   {
      if (entities.Count == 0)
         return;

      await LoadMissingReferences<MeasurementProfile>(entities, e => e.RelatedToMeasurementProfileId, e => e.RelatedToMeasurementProfile, (e, r) => e.RelatedToMeasurementProfile = r, Context.MeasurementProfiles, databaseAccessOptions);
      await LoadMissingReferences<MetricSerie>(entities, e => e.RelatedToMetricSerieId, e => e.RelatedToMetricSerie, (e, r) => e.RelatedToMetricSerie = r, Context.MetricSeries, databaseAccessOptions);
   }
}
