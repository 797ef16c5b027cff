/*
 * Finds job clients by host name in two steps. An id query is built once from the entity mapping
 * info, and the base class's GetByIds then loads the full entities.
 */
using Dapper;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Data.Repositories;

public class JobClientsRepository : Repository<JobClient>
{
   private string? getByHostNameSelectIds;

   internal JobClientsRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
   {
   }

   public async Task<ICollection<JobClient>> GetByHostName(string hostName, DatabaseAccessOptions? databaseAccessOptions = null)
   {
      EntityMappingInfo mappingInfo = EntityMappingInfo.GetFor<JobClient>();

      if (getByHostNameSelectIds == null)
      {
         // The table comes from mapping info, but the column is the HostName property name itself,
         // not a mapped column name.
         getByHostNameSelectIds = $"SELECT Id FROM [{mappingInfo.SchemaName}].[{mappingInfo.TableName}] WHERE {nameof(JobClient.HostName)} = @HostName";
      }

      // The host name is bound as a parameter, not written into the SQL text.
      ICollection<Guid> ids = await DatabaseAccess.Query<Guid>(getByHostNameSelectIds, new { HostName = hostName }, databaseAccessOptions);

      return await GetByIds(ids, databaseAccessOptions);
   }

   protected override bool CanUseCachingAndSingletonEntities => true;
}
