using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Provides access to <see cref="MeasurementDefinition"/>s.
    /// </summary>
    public class MeasurementDefinitionsRepository : Repository<MeasurementDefinition>
    {
        /// <summary>
        /// <see cref="Repository{TEntity}.Repository(IDatabaseAccess, Context)"/>
        /// </summary>
        internal MeasurementDefinitionsRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
        {
        }

        /// <summary>
        /// Definitions are served from the cache and shared as single instances, so callers see the
        /// same object for one id.
        /// </summary>
        protected override bool CanUseCachingAndSingletonEntities => true;
    }
}
