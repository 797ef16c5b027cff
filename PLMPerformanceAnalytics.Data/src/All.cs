using System.Collections;
using System.Collections.ObjectModel;

using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

using Event = PLMPerformanceAnalytics.Model.Data.Event;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Process-wide static caches of configuration entities, shared by every context.
    /// </summary>
    public static class All
    {
        public interface IAllCache
        {
            void TryAddRange(IEnumerable<IDataStatusEntity> entitiesToAdd);
            void TryRemoveRange(IEnumerable<IDataStatusEntity> entitiesToRemove);

            IEnumerable<Entity> Entities { get; }
            IList EntitiesCollection { get; }
            Type EntityType { get; }
        }

        /// <summary>
        /// Loads every entity of one type on first read, then keeps itself in step through
        /// AddRange, RemoveRange and data-status events.
        /// </summary>
        public class AllCache<TEntity> : IAllCache where TEntity : IDataStatusEntity
        {
            // Fetch entities of type TEntity from database only once for performance.
            // The 'All<TEntity>.Entities' collection is (should be) sync'ed with the data in the database, and used instead of fetching the same data again.
            // The Entity and Collection is initialized on first use.
            // The Entity and Collection is advertised as ReadOnly, and modifying it will result in Exception. If you want to use the Collection then use it read-only.
            //  - Hopefully the whole record (entity) is in cache, minimizing reliance on reading from the database.
            //  - The cache avoids re-reading the same data repeatedly.
            //  - The Entity and collection is 'read only', if you need to modify the Entity then take a copy of it.
            //
            // Thread safety and race conditions
            //  As all - but some CRUD operations are expected to be single-thread, possibly in addition to other readers - then there is a risk of race condition if they are not.
            //  However this is not expected at present.

            private ObservableCollection<TEntity>? cache;
            private ReadOnlyObservableCollection<TEntity>? entities;
            private Type? entityType;
            private readonly object cacheLock = new();

            private ObservableCollection<TEntity> Cache
            {
                // The first read runs a synchronous database load on a fresh context.
                get => cache ??= InitializeCache();
            }

            public ReadOnlyObservableCollection<TEntity> Entities
            {
                get => entities ??= InitializeEntities();
            }

            /// <summary>
            /// Goes through Cache, so reading it can trigger the initial load.
            /// </summary>
            IEnumerable<Entity> IAllCache.Entities => Cache.OfType<Entity>();
            IList IAllCache.EntitiesCollection => Entities;

            public Type EntityType
            {
                get => entityType ??= typeof(TEntity);
            }

            private ObservableCollection<TEntity> InitializeCache()
            {
                using var context = Session.GetContext();
                // Blocks on the result, so a load failure surfaces from the Cache getter.
                var cacheEntries = Repository
                                    .GetRepositoryFor(typeof(TEntity), context)
                                    .GetAll((DatabaseAccessOptions)ExecutionMode.Synchronously)
                                    .Result
                                    .OfType<TEntity>()
                                    .ToList();

                foreach (var entity in cacheEntries)
                {
                    // Each cached entity is subscribed so that marking it Deleted removes it from
                    // the cache.
                    entity.GetDataStatus().DataStatusChanged += OnEntityDataStatusChanged;
                }

                return new ObservableCollection<TEntity>(cacheEntries);
            }

            private ReadOnlyObservableCollection<TEntity> InitializeEntities()
            {
                return new ReadOnlyObservableCollection<TEntity>(Cache);
            }

            public void Add(TEntity entity) => AddRange(new[] { entity });

            public void AddRange(IEnumerable<TEntity> entitiesToAdd)
            {
                // Before the first load nothing is recorded, because that load will read the
                // current database rows anyway.
                if (cache is null)
                {
                    return;
                }

                lock (cacheLock)
                {
                    // Entities already present are skipped, so adding twice neither duplicates an
                    // entry nor subscribes twice.
                    foreach (var entity in entitiesToAdd.Where(x => !Cache.Contains(x)))
                    {
                        Cache.Add(entity);
                        entity.GetDataStatus().DataStatusChanged += OnEntityDataStatusChanged;
                    }
                }
            }

            public void Remove(TEntity entity) => RemoveRange(new[] { entity });

            public void RemoveRange(IEnumerable<TEntity> entitiesToRemove)
            {
                if (cache is null)
                {
                    return;
                }

                lock (cacheLock)
                {
                    foreach (var entity in entitiesToRemove.Where(Cache.Contains))
                    {
                        // Unsubscribes before removing so that a removed entity no longer holds
                        // the cache through its event.
                        entity.GetDataStatus().DataStatusChanged -= OnEntityDataStatusChanged;
                        Cache.Remove(entity);
                    }
                }
            }

            private void OnEntityDataStatusChanged(object? sender, EntityDataStatusChangedEventArgs e)
            {
                // Only a status change to Deleted removes the entity; other changes leave it
                // cached.
                if (e.EntityStatusChanged && e.NewEntityStatus == EntityStatus.Deleted)
                {
                    Remove((TEntity)e.Entity);
                }
            }

            /// <summary>
            /// Entities of any other type are ignored by the OfType filter.
            /// </summary>
            void IAllCache.TryAddRange(IEnumerable<IDataStatusEntity> entitiesToAdd)
            {
                AddRange(entitiesToAdd.OfType<TEntity>());
            }

            void IAllCache.TryRemoveRange(IEnumerable<IDataStatusEntity> entitiesToRemove)
            {
                RemoveRange(entitiesToRemove.OfType<TEntity>());
            }
        }

        public static readonly AllCache<JobClient> JobClients = new();
        public static readonly AllCache<SiteDefinition> SiteDefinitions = new();
        public static readonly AllCache<MeasurementDefinition> MeasurementDefinitions = new();
        public static readonly AllCache<MeasurementProfile> MeasurementProfiles = new();
        public static readonly AllCache<ResultValueSpecification> ResultValueSpecifications = new();
        public static readonly AllCache<MetricSerie> MetricSeries = new();
        public static readonly AllCache<MetricSerieStep> MetricSerieSteps = new();
        public static readonly AllCache<Event> Events = new ();

        /// <summary>
        /// Returns null for entity types that have no cache.
        /// </summary>
        public static IAllCache? GetFor<TEntity>()
            where TEntity: Entity
        {
            if (typeof(TEntity) == typeof(JobClient))
            {
                return JobClients;
            }

            if (typeof(TEntity) == typeof(SiteDefinition))
            {
                return SiteDefinitions;
            }

            if (typeof(TEntity) == typeof(MeasurementDefinition))
            {
                return MeasurementDefinitions;
            }

            if (typeof(TEntity) == typeof(MeasurementProfile))
            {
                return MeasurementProfiles;
            }

            if (typeof(TEntity) == typeof(ResultValueSpecification))
            {
                return ResultValueSpecifications;
            }

            if (typeof(TEntity) == typeof(MetricSerie))
            {
                return MetricSeries;
            }

            if (typeof(TEntity) == typeof(MetricSerieStep))
            {
                return MetricSerieSteps;
            }
            
            if (typeof(TEntity) == typeof(Event))
            {
                return Events;
            }

            return null;
        }
    }
}
