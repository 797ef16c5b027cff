/*
 * Declares the repository for SiteDefinition entities on the generic Repository base, switching on
 * its caching and singleton-entity setting.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using System;

namespace PLMPerformanceAnalytics.Data.Repositories;

public class SiteDefinitionsRepository : Repository<SiteDefinition>
{
    internal SiteDefinitionsRepository(IDatabaseAccess databaseAccess, Context context) : base(databaseAccess, context)
    {
    }

    protected override Boolean CanUseCachingAndSingletonEntities => true;
}
