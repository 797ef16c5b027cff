/*
 * Exposes measurement profiles through the generic Repository base and adds only an opt-in to
 * caching and singleton entities; the internal constructor passes database access and context
 * straight to the base.
 */
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;

#pragma warning disable CS1573

namespace PLMPerformanceAnalytics.Data.Repositories
{
    /// <summary>
    /// Provides access to <see cref="MeasurementProfile"/>s.
    /// </summary>
    public class MeasurementProfilesRepository : Repository<MeasurementProfile>
    {
        /// <summary>
        /// <see cref="Repository{TEntity}.Repository(IDatabaseAccess, Context)"/>
        /// </summary>
        internal MeasurementProfilesRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
        {
        }

        protected override bool CanUseCachingAndSingletonEntities => true;
    }
}
