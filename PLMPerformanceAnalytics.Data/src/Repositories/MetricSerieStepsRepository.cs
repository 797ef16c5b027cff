/*
 * Loads metric serie steps in two stages: an Id query on the mapped table filtered by
 * MetricSerieId, then the base GetByIds load with the same access options. The
 * FinalizeLoadedEntities override then hands the steps to LoadMissingReferences with the
 * MetricSerieId key, MetricSerie getter and setter, and Context.MetricSeries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PLMPerformanceAnalytics.Model.Configuration;

#pragma warning disable CS1573

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Provides access to <see cref="MetricSerieStep"/>s.
    /// </summary>
    public class MetricSerieStepsRepository : Repository<MetricSerieStep>
    {
        /// <summary>
        /// <see cref="Repository{TEntity}.Repository(IDatabaseAccess, Context)"/>
        /// </summary>
        internal MetricSerieStepsRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
        {
        }

        #region Query MetricSerieSteps

        /// <summary>
        /// Per-instance cache filled by ??= on the first call; later calls reuse the text.
        /// </summary>
        private string getByMetricSerieSelectId;

        public async Task<ICollection<MetricSerieStep>> GetAllByMetricSerie(MetricSerie metricSerie, DatabaseAccessOptions databaseAccessOptions = null)
        {
            var entityInfo = EntityMappingInfo.GetFor<MetricSerieStep>();
            getByMetricSerieSelectId ??= $"SELECT Id FROM [{entityInfo.SchemaName}].[{entityInfo.TableName}] WHERE MetricSerieId = @metricSerieId";

            // metricSerie is dereferenced, so it must not be null; ToList materializes the ids
            // before they are passed to GetByIds.
            var metricSerieStepIds = (await DatabaseAccess.Query<Guid>(getByMetricSerieSelectId,
                new { metricSerieId = metricSerie.Id }, databaseAccessOptions)).ToList();

            return await GetByIds(metricSerieStepIds, databaseAccessOptions);
        }

        protected override async Task FinalizeLoadedEntities(ICollection<MetricSerieStep> entities, DatabaseAccessOptions databaseAccessOptions)
        {
            // An empty load returns at once, without any reference lookup.
            if (entities.Count == 0)
                return;

            await LoadMissingReferences(entities, e => e.MetricSerieId, e => e.MetricSerie, (e, v) => { e.MetricSerie = v; }, Context.MetricSeries, databaseAccessOptions);
        }

        protected override bool CanUseCachingAndSingletonEntities => true;

        #endregion
    }
}
