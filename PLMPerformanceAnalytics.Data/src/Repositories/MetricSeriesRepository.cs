/*
 * Exposes metric series with caching and singleton entities enabled. GetByJobClient first selects
 * the Ids of series whose mapped MeasureByJobClientId column equals the client's Id, then loads
 * them through the base GetByIds. After loading, FinalizeLoadedEntities resolves five references,
 * each with its own Context repository: measurement profile, result value specification,
 * measurement definition, job client and site definition.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

#pragma warning disable CS1573

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Provides access to <see cref="MetricSerie"/>s.
    /// </summary>
    public class MetricSeriesRepository : Repository<MetricSerie>
    {
        /// <summary>
        /// <see cref="Repository{TEntity}.Repository(IDatabaseAccess, Context)"/>
        /// </summary>
        internal MetricSeriesRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
        {
        }

        protected override bool CanUseCachingAndSingletonEntities => true;

        #region Measure By Job Client

        /// <summary>
        /// Per-instance cache set by ??= on first use; the column name inside it comes from the
        /// mapping, not from a literal.
        /// </summary>
        private string getByJobClientSelectIds;

        public async Task<ICollection<MetricSerie>> GetByJobClient(JobClient measureByJobClient, DatabaseAccessOptions databaseAccessOptions = null)
        {
            var entityMappingInfo = EntityMappingInfo.GetFor<MetricSerie>();
            var jobClientIdColumnName = entityMappingInfo.GetColumnName(nameof(MetricSerie.MeasureByJobClientId));
            // The @MeasureByJobClientId parameter name must match the anonymous object's property
            // below.
            getByJobClientSelectIds ??= $"SELECT Id FROM [{entityMappingInfo.SchemaName}].[{entityMappingInfo.TableName}] WHERE [{jobClientIdColumnName}] = @MeasureByJobClientId";

            // measureByJobClient is dereferenced, so it must not be null; the id sequence is
            // passed on to GetByIds as returned, without ToList.
            var metricSerieIds = await DatabaseAccess.Query<Guid>(getByJobClientSelectIds,
                new { MeasureByJobClientId = measureByJobClient.Id }, databaseAccessOptions);

            return await GetByIds(metricSerieIds, databaseAccessOptions);
        }

        #endregion

        #region Load MetricSerie

        protected override async Task FinalizeLoadedEntities(ICollection<MetricSerie> entities, DatabaseAccessOptions databaseAccessOptions)
        {
            // An empty collection skips all five reference loads.
            if (entities.Count == 0)
                return;

            // The five calls are awaited one after another, in this order, all with the caller's
            // access options; each passes the key selector, reference getter, setter and source
            // repository for one reference.
            await LoadMissingReferences(entities, e => e.MeasurementProfileId, e => e.MeasurementProfile, (e, v) => { e.MeasurementProfile = v; }, Context.MeasurementProfiles, databaseAccessOptions);
            await LoadMissingReferences(entities, e => e.ResultValueSpecificationId, e => e.ResultValueSpecification, (e, v) => { e.ResultValueSpecification = v; }, Context.ResultValueSpecifications, databaseAccessOptions);
            await LoadMissingReferences(entities, e => e.MeasurementDefinitionId, e => e.MeasurementDefinition, (e, v) => { e.MeasurementDefinition = v; }, Context.MeasurementDefinitions, databaseAccessOptions);
            await LoadMissingReferences(entities, e => e.MeasureByJobClientId, e => e.MeasureByJobClient, (e, v) => { e.MeasureByJobClient = v; }, Context.JobClients, databaseAccessOptions);
            await LoadMissingReferences(entities, e => e.SiteDefinitionId, e => e.SiteDefinition, (e, v) => { e.SiteDefinition = v; }, Context.SiteDefinitions, databaseAccessOptions);
        }

        #endregion
    }
}
