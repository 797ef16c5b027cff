/*
 * Provides a generic repository that loads, stores and deletes one entity type through a database
 * access object. It can keep a static cache per entity type keyed by Id, so repeated loads hand
 * out a single shared instance. Before a cached instance is reused, the repository checks it
 * against the database Generation value. Rows found to be deleted are evicted, and newer rows are
 * copied into the existing instance. Store and Delete use the same Generation lookup to refuse
 * writes over concurrent changes. Loaded results pass through the FinalizeLoadedEntities hook and
 * are then registered in the All cache.
 */
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;
using Valsalor.Library.Extensions.Core;
using Nito.AsyncEx.Synchronous;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Data;

public abstract class Repository<TEntity> : Repository, IRepository
    where TEntity : Entity
{
    /// <summary>
    /// The null-conditional calls in AllCacheAdd and AllCacheRemove let this be null, and then
    /// nothing is registered.
    /// </summary>
    private static readonly All.IAllCache AllCache = All.GetFor<TEntity>();
    /// <summary>
    /// Static, so one dictionary is shared by every repository instance with the same TEntity.
    /// Every read and write of it goes through CacheLock.
    /// </summary>
    private static readonly Dictionary<Guid, TEntity> Cache = new();
    private static readonly object CacheLock = new();
    
    protected readonly IDatabaseAccess DatabaseAccess;
    protected readonly Context Context;

    /// <summary>
    /// Set by each subclass. CachingAndSingletonEntitiesIsEnabled combines it with
    /// AllowCachingAndSingletonEntities, and only when both are true is Cache used.
    /// </summary>
    protected abstract bool CanUseCachingAndSingletonEntities { get; }

    protected Repository(IDatabaseAccess databaseAccess, Context context)
    {
        DatabaseAccess = databaseAccess;
        Context = context;
    }

    private static void AllCacheAdd(IEnumerable<Entity> entitiesToAdd)
    {
        // Only entities implementing IDataStatusEntity are forwarded; other entities are silently
        // skipped.
        AllCache?.TryAddRange(entitiesToAdd.OfType<IDataStatusEntity>());
    }

    private static void AllCacheRemove(IEnumerable<Entity> entitiesToRemove)
    {
        AllCache?.TryRemoveRange(entitiesToRemove.OfType<IDataStatusEntity>());
    }


    public Type EntityType => typeof(TEntity);

    public IDbTransaction BeginTransaction()
    {
        return DatabaseAccess.BeginTransaction();
    }
    
    /// <summary>
    /// The explicit interface members below forward to the typed methods. The Store and Delete
    /// casts throw InvalidCastException when given an entity of another type.
    /// </summary>
    Entity IRepository.CreateNew()
    {
        return CreateNew();
    }

    async Task<Entity> IRepository.GetById(Guid id, DatabaseAccessOptions? databaseAccessOptions)
    {
        return await GetById(id, databaseAccessOptions);
    }

    async Task<ICollection<Entity>> IRepository.GetByIds(IEnumerable<Guid> ids, DatabaseAccessOptions? databaseAccessOptions)
    {
        return (await GetByIds(ids, databaseAccessOptions)).OfType<Entity>().ToList();
    }

    async Task<ICollection<Entity>> IRepository.GetAll(DatabaseAccessOptions? databaseAccessOptions)
    {
        return (await GetAll(databaseAccessOptions)).OfType<Entity>().ToList();
    }

    async Task IRepository.Store(Entity entity, DatabaseAccessOptions? databaseAccessOptions)
    {
        await Store((TEntity)entity, false, databaseAccessOptions);
    }

    async Task IRepository.Store(Entity entity, bool ignoreGeneration, DatabaseAccessOptions? databaseAccessOptions)
    {
        await Store((TEntity)entity, ignoreGeneration, databaseAccessOptions);
    }

    async Task IRepository.Delete(Entity entity, DatabaseAccessOptions? databaseAccessOptions)
    {
        await Delete((TEntity)entity, false, databaseAccessOptions);
    }

    async Task IRepository.Delete(Entity entity, bool ignoreGeneration, DatabaseAccessOptions? dbAccessOptions)
    {
        await Delete((TEntity)entity, ignoreGeneration, dbAccessOptions);
    }

    /// <summary>
    /// Called after entities are loaded from the database, before they are returned. With caching
    /// enabled, GetByIds and GetAll call it only for newly cached or refreshed instances, not for
    /// reused ones.
    /// </summary>
    protected virtual Task FinalizeLoadedEntities(ICollection<TEntity> entities, DatabaseAccessOptions? databaseAccessOptions)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolves a reference property for a batch in one query. If TRef equals TEntity, references
    /// pointing at members of the same batch are taken from the batch and not queried. Example: A
    /// refers to B and B refers to C, all in a batch of A and B. Then refIds is [B, C], only C is
    /// fetched, and A gets the batch instance of B.
    /// </summary>
    protected async Task LoadMissingReferences<TRef>(ICollection<TEntity> entities, Func<TEntity, Guid?> getRefId, Func<TEntity, TRef?> getRefEntity,
        Action<TEntity, TRef> setRefEntity, Repository<TRef> refRepository, DatabaseAccessOptions? databaseAccessOptions = null)
        where TRef : Entity
    {
        var refIds = entities.Select(getRefId).Where(x => x.HasValue).Select(x => x!.Value).Distinct().ToList();
        var nonSelfReferencedIds = refIds.ToList();
        // With no referenced ids there is nothing to load, and the repository is never queried.
        if (refIds.Count == 0) return;
        
        ICollection<TRef> selfReferencedEntities = Array.Empty<TRef>();
        if (typeof(TEntity) == typeof(TRef))
        {
            var entityIds = entities.Select(x => x.Id).ToList();
            var selfReferencedIds = refIds.Where(entityIds.Contains).ToList();
            selfReferencedEntities = entities.OfType<TRef>().Where(x => selfReferencedIds.Contains(x.Id)).ToList();
            nonSelfReferencedIds = refIds.Where(x => !selfReferencedIds.Contains(x)).ToList();
        }
        
        var refEntities = await refRepository.GetByIds(nonSelfReferencedIds, databaseAccessOptions);

        foreach (var entity in entities)
        {
            var currentRefId = getRefId(entity);
            if (currentRefId == null) continue;
            
            var currentRef = getRefEntity(entity);
            var loadedRef = refEntities.Concat(selfReferencedEntities).FirstOrDefault(x => x.Id == currentRefId);
            
            // A property already holding the loaded instance is left alone. A reference that could
            // not be loaded keeps its current value and is not cleared.
            if (ReferenceEquals(currentRef, loadedRef)) continue;
            if (loadedRef == null) continue;
            setRefEntity(entity, loadedRef);
        }
    }

    /// <summary>
    /// Looked up on the first CreateNew for each closed type and reused afterwards.
    /// </summary>
    private static ConstructorInfo? entityConstructorInfo;

    /// <summary>
    /// Requires a public constructor taking a single Guid. The new entity is registered in the All
    /// cache right away, before it is ever stored, but it is not added to Cache.
    /// </summary>
    public static TEntity CreateNew()
    {
        if (entityConstructorInfo == null)
        {
            entityConstructorInfo = typeof(TEntity).GetConstructor(BindingFlags.Instance | BindingFlags.Public, [typeof(Guid)]);
        }

        if (entityConstructorInfo == null)
            throw new InvalidOperationException("Cannot create a new instance of " + typeof(TEntity).Name + ". Constructor with single Guid argument not found.");
        
        var id = IdGenerator.NewSequentialId();
        var entity = (TEntity) entityConstructorInfo.Invoke([id]);
        AllCacheAdd([entity]);
        return entity;
    }

    /// <summary>
    /// Reloads by calling GetById and discarding the result. When the database Generation is
    /// higher, GetById copies the row into the cached instance, so callers holding that instance
    /// see the new values.
    /// </summary>
    public async Task ReloadCachedEntityAsync<TDataStatusEntity>(TDataStatusEntity dataStatusEntity)
        where TDataStatusEntity : TEntity, IDataStatusEntity
    {
        await GetById(dataStatusEntity.Id);
    }
    
    public void ReloadCachedEntity<TDataStatusEntity>(TDataStatusEntity dataStatusEntity)
        where TDataStatusEntity : TEntity, IDataStatusEntity
    {
        // Blocks the calling thread until the synchronous load completes; an exception is rethrown
        // without the AggregateException wrapper.
        GetById(dataStatusEntity.Id, DatabaseAccessOptions.Synchronously()).WaitAndUnwrapException();
    }


    /// <summary>
    /// A cache hit still costs one Generation query. On a miss or an outdated entry, the row is
    /// loaded, merged into the cache, finalized and returned. Returns null when no row exists.
    /// </summary>
    public async Task<TEntity?> GetById(Guid id, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        var (found, cachedEntity) = await GetCachedEntityIfNotOutdatedByDatabaseGeneration(id, databaseAccessOptions);
        if (found) return cachedEntity!;

        var dbEntity = await DatabaseAccess.GetById<TEntity>(id, databaseAccessOptions);
        if (dbEntity == null) return null;
        
        var result = dbEntity;
        if (CachingAndSingletonEntitiesIsEnabled)
        {
            // With caching enabled, this can return an already cached instance that the fresh row
            // was copied into, not dbEntity itself.
            var (cachedResult, _) = UpdateCacheWithEntity(dbEntity);
            result = cachedResult;
        }

        await FinalizeLoadedEntities([result], databaseAccessOptions);
        
        AllCacheAdd([result]);
        return result;
    }

    private static string? getByIdsSelect;

    public async Task<ICollection<TEntity>> GetByIds(IEnumerable<Guid> ids, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        // Ids found to be deleted in the database are neither returned nor queried again. Outdated
        // cached ids are returned in idsNotInCache, so they are reloaded below.
        var (cachedEntities, idsNotInCache) = await GetCachedEntitiesNotOutdatedByDatabaseGeneration(ids.ToList(), databaseAccessOptions);

        var mappingInfo = EntityMappingInfo.GetFor<TEntity>();
        // Built once per closed type from the mapping info and reused for every call.
        getByIdsSelect ??= $"SELECT {mappingInfo.SelectColumnNames} FROM [{mappingInfo.SchemaName}].[{mappingInfo.TableName}] WHERE Id IN @Ids";
        
        var dbEntities = await DatabaseAccess.Query<TEntity>(getByIdsSelect, new
        {
            Ids = idsNotInCache
        }, databaseAccessOptions);
        var result = await GetFinalizedAndOptionallyCachedResult(dbEntities, cachedEntities, databaseAccessOptions);
        
        AllCacheAdd(result);
        return result;
    }

    /// <summary>
    /// Loads every row. Cached instances are kept only if their Id still exists in the database.
    /// Rows with a newer Generation refresh the cached instance through
    /// GetFinalizedAndOptionallyCachedResult.
    /// </summary>
    public async Task<ICollection<TEntity>> GetAll(DatabaseAccessOptions? databaseAccessOptions = null)
    {
        var cachedEntities = Array.Empty<TEntity>();
        if (CachingAndSingletonEntitiesIsEnabled)
        {
            lock (CacheLock)
            {
                cachedEntities = Cache.Values.ToArray();
            }
        }

        var dbEntities = (await DatabaseAccess.GetAll<TEntity>(databaseAccessOptions)).ToList();
        var dbIds = dbEntities.Select(x => x.Id).ToHashSet();
        // Cached entries whose rows are gone are dropped from the result, but they are not evicted
        // from Cache here.
        cachedEntities = cachedEntities.Where(x => dbIds.Contains(x.Id)).ToArray();
        var result = await GetFinalizedAndOptionallyCachedResult(dbEntities, cachedEntities, databaseAccessOptions);
        
        AllCacheAdd(result);
        return result;
    }

    /// <summary>
    /// Without caching, all database rows are finalized and returned as loaded. With caching, only
    /// entries that UpdateCacheWithEntities reports as newly added or refreshed are finalized.
    /// Those are returned together with the caller's cached entities that are not among them.
    /// </summary>
    private async Task<ICollection<TEntity>> GetFinalizedAndOptionallyCachedResult(IEnumerable<TEntity> dbEntities, ICollection<TEntity> cachedEntities, DatabaseAccessOptions? databaseAccessOptions)
    {
        if (!CachingAndSingletonEntitiesIsEnabled)
        {
            var dbEntitiesList = dbEntities.ToList();
            await FinalizeLoadedEntities(dbEntitiesList, databaseAccessOptions);
            return dbEntitiesList;
        }
        
        var newCachedEntities = UpdateCacheWithEntities(dbEntities).newCachedEntities;
        await FinalizeLoadedEntities(newCachedEntities, databaseAccessOptions);
        return [..cachedEntities.Where(x => !newCachedEntities.Contains(x)), ..newCachedEntities];
    }

    public async Task Store(TEntity entity, bool ignoreGeneration = false, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        // For Store, an equal Generation is refused, so the entity must carry a Generation above
        // the stored one. Example: an entity at 6 over a database row at 5 passes, while 5 over 5
        // throws DBConcurrencyException.
        if (!ignoreGeneration)
            await CheckGenerationStatusAgainstDatabase("store", entity, true, databaseAccessOptions);
        
        try
        {
            var rowsAffected = await DatabaseAccess.InsertOrUpdate(entity, databaseAccessOptions);
            // Any row count other than exactly one is treated as a failure. That error and any
            // database exception are wrapped in a DataException naming the entity.
            if (rowsAffected != 1)
                throw new Exception("No records were affected on the database.");
        }
        catch (Exception ex)
        {
            throw new DataException($"Failed to store the entity {entity}. {ex.Message}", ex);
        }

        // Reached only after a successful write. The cache is not touched here; a stored instance
        // already in Cache is the cached one.
        if (entity is IDataStatusEntity dataStatusEntity)
        {
            dataStatusEntity.GetDataStatus().SetToUnchanged();
        }
    }

    public async Task Delete(TEntity entity, bool ignoreGeneration = false, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        // Falls back to the default options, so the two Keep flags below are always read from a
        // non-null object.
        var dbAccessOptions = databaseAccessOptions ?? DatabaseAccessOptions.Default;
        // For Delete, an equal Generation is allowed and only a higher database Generation is
        // refused. Example: an entity at 5 against a database row at 5 is deleted.
        if (!ignoreGeneration)
            await CheckGenerationStatusAgainstDatabase("delete", entity, false, dbAccessOptions);

        try
        {
            var rowsAffected = await DatabaseAccess.Delete(entity, dbAccessOptions);
            if (rowsAffected != 1)
                throw new Exception("No records were affected on the database.");
        }
        catch (Exception ex)
        {
            throw new DataException($"Failed to delete the entity {entity}. {ex.Message}", ex);
        }

        if (entity is IDataStatusEntity dataStatusEntity && !dbAccessOptions.KeepEntityDataStatusOnDelete)
        {
            dataStatusEntity.GetDataStatus().SetToDeleted();
        }

        // Removal from Cache is skipped when caching is disabled; see TryRemoveFromCache.
        if (!dbAccessOptions.KeepEntityInCacheOnDelete)
        {
            TryRemoveFromCache(entity.Id);
        }
    }

    private async Task CheckGenerationStatusAgainstDatabase(string action, TEntity entity, bool throwForEqualGeneration,
        DatabaseAccessOptions? databaseAccessOptions = null)
    {
        // Types without data status have no Generation, so no check is made. A missing row also
        // passes the check.
        if (!IsGenerationStatusEntity)
            return;
        var (found, dbGeneration) = await GetEntityGenerationFromDatabase(entity.Id, databaseAccessOptions);
        if (found)
        {
            if (entity is IDataStatusEntity dataStatus
                && (!throwForEqualGeneration ? dbGeneration > dataStatus.Generation : dbGeneration >= dataStatus.Generation))
                throw new DBConcurrencyException($"Refused to {action} the entity {entity}.\nThe database record has since been modified by another user.");
        }
    }

    public bool CachingAndSingletonEntitiesIsEnabled => AllowCachingAndSingletonEntities && CanUseCachingAndSingletonEntities;
    
    /// <summary>
    /// Runs under CacheLock and returns the instance the caller should use, plus wasCached. An
    /// unseen Id is added as is. A type without data status keeps the cached instance and ignores
    /// the new row. A row whose Generation is not newer returns the passed-in entity with wasCached
    /// true. A newer row, such as cached 3 and loaded 4, is copied into the cached instance, which
    /// is returned with wasCached false.
    /// </summary>
    private (TEntity cachedResult, bool wasCached) UpdateCacheWithEntity(TEntity entity)
    {
        lock (CacheLock)
        {
            if (!Cache.TryGetValue(entity.Id, out var cachedEntity))
            {
                Cache.Add(entity.Id, entity);
                return (entity, false);
            }

            if (!IsGenerationStatusEntity)
                return (cachedEntity, true);

            var cachedDsEntity = (IDataStatusEntity) cachedEntity;
            var newDsEntity = (IDataStatusEntity) entity;
            if (newDsEntity.Generation <= cachedDsEntity.Generation)
                return (entity, true);

            // Copying into the existing object keeps every holder of the cached instance pointing
            // at current data.
            entity.CopyPropertiesTo(cachedEntity);

            cachedDsEntity.GetDataStatus().SetGeneration(newDsEntity.Generation);
            // After the copy, the cached instance matches the database, so its Generation and
            // status are reset to match that row.
            cachedDsEntity.GetDataStatus().SetEntityStatus(EntityStatus.Unchanged);

            return (cachedEntity, false);
        }
    }
    
    /// <summary>
    /// newCachedEntities holds only the entries added or refreshed by this call. Those are the ones
    /// GetFinalizedAndOptionallyCachedResult finalizes.
    /// </summary>
    private (ICollection<TEntity> allCachedEntities, ICollection<TEntity> newCachedEntities) UpdateCacheWithEntities(IEnumerable<TEntity> entities)
    {
        var result = new List<TEntity>();
        var newResult = new List<TEntity>();
        foreach (var entity in entities)
        {
            var (actualEntity, wasCached) = UpdateCacheWithEntity(entity);
            result.Add(actualEntity);
            if (!wasCached)
                newResult.Add(actualEntity);
        }
        return (result, newResult);
    }
    
    /// <summary>
    /// Only the dictionary lookup is done under the lock; the database query runs outside it. A
    /// missing row evicts the entry and marks it deleted. A higher database Generation reports not
    /// found while leaving the stale instance cached, so GetById reloads and updates it in place.
    /// </summary>
    private async Task<(bool found, TEntity? cachedEntity)> GetCachedEntityIfNotOutdatedByDatabaseGeneration(Guid id, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        if (!CachingAndSingletonEntitiesIsEnabled) 
            return (false, null);

        TEntity? cachedEntity;
        lock (CacheLock)
        {
            if (!Cache.TryGetValue(id, out cachedEntity))
                return (false, null);
        }
        
        var (found, dbGeneration) = await GetEntityGenerationFromDatabase(id, databaseAccessOptions);
        if (!found)
        {
            if (cachedEntity is IDataStatusEntity dataStatusEntity)
                dataStatusEntity.GetDataStatus().SetToDeleted();
            TryRemoveFromCache(id);
            return (false, default);
        }

        if (cachedEntity is IDataStatusEntity cachedDsEntity)
        {
            // if the database generation is higher than the cached one, we should reload the entity from the database
            if (dbGeneration > cachedDsEntity.Generation)
                return (false, default);
            return (true, cachedEntity);
        }

        // For types without data status, any existing row makes the cached instance count as
        // current.
        return (true, cachedEntity);
    }

    /// <summary>
    /// Batch form of the single-id check, using one Generation query for all cached ids. Example:
    /// for ids a, b and c, where a is cached and current, b is cached but outdated, and c is
    /// uncached, the cached result is [a] and the ids to load are [b, c]. An id whose row was
    /// deleted is in neither list.
    /// </summary>
    protected async Task<(ICollection<TEntity> cachedEntities, ICollection<Guid> currentIdsNotInCache)> GetCachedEntitiesNotOutdatedByDatabaseGeneration(
        ICollection<Guid> ids, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        if (!CachingAndSingletonEntitiesIsEnabled)
            return (Array.Empty<TEntity>(), ids);
        
        var cachedEntities = new Dictionary<Guid, TEntity>();
        var deletedEntityIds = new List<Guid>();
        lock (CacheLock)
        {
            foreach (var id in ids)
            {
                if (Cache.TryGetValue(id, out var cachedEntity))
                {
                    cachedEntities.Add(id, cachedEntity);
                }
            }
        }

        var cachedEntityIds = cachedEntities.Keys.ToList();
        var generationForCachedEntities = await GetEntityGenerationsFromDatabase(cachedEntityIds, databaseAccessOptions);
        // Iterates a copy because the loop removes ids from cachedEntityIds.
        foreach (var cachedEntityId in cachedEntityIds.ToList())
        {
            if (!generationForCachedEntities.TryGetValue(cachedEntityId, out var dbGeneration))
            {
                // the entity has been deleted from the database and we should remove it from the cache
                if (cachedEntities[cachedEntityId] is IDataStatusEntity dataStatusEntity)
                    dataStatusEntity.GetDataStatus().SetToDeleted();
                cachedEntities.Remove(cachedEntityId);
                cachedEntityIds.Remove(cachedEntityId);
                TryRemoveFromCache(cachedEntityId);
                deletedEntityIds.Add(cachedEntityId);
                continue;
            }

            if (!IsGenerationStatusEntity)
                continue;
            
            var cachedDsEntity = (IDataStatusEntity) cachedEntities[cachedEntityId];
            if (dbGeneration > cachedDsEntity.Generation)
            {
                // the entity has been updated on the database and we should reload it
                cachedEntities.Remove(cachedEntityId);
                cachedEntityIds.Remove(cachedEntityId);
            }
        }
        
        var idsNotInCache = ids.Where(x => !cachedEntities.ContainsKey(x) && !deletedEntityIds.Contains(x)).ToList();
        var resultList = cachedEntities.Values.ToList();
        return (resultList, idsNotInCache);
    }
    
    /// <summary>
    /// Clears only the entity cache; the All cache is not touched.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ClearCache()
    {
        lock (CacheLock)
        {
            Cache.Clear();
        }
    }

    public void RemoveFromCache(Entity entity)
    {
        TryRemoveFromCache(entity.Id);
    }

    /// <summary>
    /// Does nothing when caching is disabled, even if entries were added while it was enabled.
    /// </summary>
    private void TryRemoveFromCache(Guid entityId)
    {
        if (!CachingAndSingletonEntitiesIsEnabled)
            return;
        
        lock (CacheLock)
        {
            if (Cache.ContainsKey(entityId))
            {
                Cache.Remove(entityId);
            }
        }
    }

    /// <summary>
    /// Any result whose id differs from the requested one, including the default returned when no
    /// row matches, counts as not found.
    /// </summary>
    private async Task<(bool found, long? generation)> GetEntityGenerationFromDatabase(Guid id, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        var sql = GetEntityGenerationSql();
        var result = await DatabaseAccess.QueryFirstOrDefault<(Guid id, long generation)>(sql, new
        {
            Id = id
        }, databaseAccessOptions);
        if (result.id != id)
            return (false, null);
        return (true, result.generation);
    }
    
    /// <summary>
    /// Ids with no matching row are simply absent from the dictionary, and callers treat that as
    /// deleted.
    /// </summary>
    private async Task<Dictionary<Guid, long>> GetEntityGenerationsFromDatabase(ICollection<Guid> ids, DatabaseAccessOptions? databaseAccessOptions = null)
    {
        var sql = GetEntityGenerationsSql();
        var result = await DatabaseAccess.Query<(Guid id, long generation)>(sql, new
        {
            Ids = ids
        }, databaseAccessOptions);
        
        return result.ToDictionary(x => x.id, x => x.generation);
    }
    
    private static string? entityGenerationSql;
    private static string GetEntityGenerationSql()
    {
        if (entityGenerationSql is null)
        {
            EnsureEntityGenerationSql();
        }
        return entityGenerationSql!;
    }
    
    private static string? entityGenerationsSql;
    private static string GetEntityGenerationsSql()
    {
        if (entityGenerationsSql is null)
        {
            EnsureEntityGenerationSql();
        }
        return entityGenerationsSql!;
    }
    
    private static void EnsureEntityGenerationSql()
    {
        var mappingInfo = EntityMappingInfo.GetFor<TEntity>();
    
        var sqlBuilder = new StringBuilder();
        sqlBuilder.Append("SELECT Id, ");
        if (!IsGenerationStatusEntity)
            sqlBuilder.Append("0 As ");
        sqlBuilder.Append($"Generation FROM [{mappingInfo.SchemaName}].[{mappingInfo.TableName}]");

        entityGenerationSql = sqlBuilder + " WHERE Id = @Id";
        entityGenerationsSql = sqlBuilder + " WHERE Id IN @Ids";
    }
    
    
    private static bool? isGenerationStatusEntity;
    /// <summary>
    /// Evaluated on first use and then cached per closed type. It decides whether Generation values
    /// exist and are compared.
    /// </summary>
    private static bool IsGenerationStatusEntity => isGenerationStatusEntity ??= EvaluateIsGenerationStatusEntity();

    private static bool EvaluateIsGenerationStatusEntity()
    {
        return typeof(TEntity).IsImplementationOf<IDataStatusEntity>();
    }
}
