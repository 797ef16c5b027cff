/*
 * Maps a configuration entity type to the matching repository property of a given context. The
 * generic overloads forward to the Type-based ones, and the throwing variant wraps the Try
 * variant.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PLMPerformanceAnalytics.Data 
{
    public abstract class Repository
    {
        /// <summary>
        /// Static, so one setting is shared by every caller in the process; it defaults to true.
        /// </summary>
        public static bool AllowCachingAndSingletonEntities { get; set; } = true;

        public static IRepository GetRepositoryFor<TConfigurationEntity>(Context fromContext)
        where TConfigurationEntity : ConfigurationEntity
        {
            return GetRepositoryFor(typeof(TConfigurationEntity), fromContext);
        }
        public static bool TryGetRepositoryFor<TConfigurationEntity>(Context fromContext, [MaybeNullWhen(false)] out IRepository repository)
        where TConfigurationEntity : ConfigurationEntity
        {
            return TryGetRepositoryFor(typeof(TConfigurationEntity), fromContext, out repository);
        }
        public static IRepository GetRepositoryFor(Type entityType, Context fromContext)
        {
            // An unmapped type raises InvalidOperationException naming the type instead of
            // returning null.
            if(!TryGetRepositoryFor(entityType, fromContext, out var repository))
                throw new InvalidOperationException($"Cannot get repository instance for ConfigurationEntity implementation {entityType.Name}.");
            return repository;
        }
        /// <summary>
        /// Matches exact types only, so a subclass of a mapped entity finds no repository. Eight
        /// entity types are mapped, and because this overload accepts any Type, a type outside
        /// ConfigurationEntity simply yields false.
        /// </summary>
        public static bool TryGetRepositoryFor(Type entityType, Context fromContext, [MaybeNullWhen(false)] out IRepository repository)
        {
            // The out parameter must be set on every path, so it starts null and stays null for an
            // unmapped type.
            repository = null;
            if (entityType == typeof(JobClient))
            {
                repository = fromContext.JobClients;
            }
            else if (entityType == typeof(SiteDefinition))
                repository = fromContext.SiteDefinitions;
            else if (entityType == typeof(MeasurementDefinition))
                repository = fromContext.MeasurementDefinitions;
            else if (entityType == typeof(MeasurementProfile))
                repository = fromContext.MeasurementProfiles;
            else if (entityType == typeof(Model.Data.Event))
                repository = fromContext.Events;
            else if (entityType == typeof(MetricSerie))
                repository = fromContext.MetricSeries;
            else if (entityType == typeof(MetricSerieStep))
                repository = fromContext.MetricSerieSteps;
            else if (entityType == typeof(ResultValueSpecification))
                repository = fromContext.ResultValueSpecifications;

            // Also false when the matched context property itself returns null.
            return repository != null;
        }
    }
}
