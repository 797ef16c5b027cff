/*
 * Declares a non-generic repository contract over the base Entity type. The concrete entity type
 * is exposed only at runtime through EntityType, so callers can create, load, store, delete and
 * uncache entities without knowing the concrete class. Each data method takes optional
 * DatabaseAccessOptions.
 */
using System.Data;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Data;

/// <summary>
/// A strongly typed repository specified by its entity Type parameter.
/// </summary>
public interface IRepository
{
    Type EntityType { get; }

    Entity CreateNew();
    IDbTransaction BeginTransaction();

    Task<Entity?> GetById(Guid id, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<ICollection<Entity>> GetByIds(IEnumerable<Guid> ids, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<ICollection<Entity>> GetAll(DatabaseAccessOptions? databaseAccessOptions = null);

    Task Store(Entity entity, DatabaseAccessOptions? databaseAccessOptions = null);

    /// <summary>
    /// Overload that adds an explicit ignoreGeneration flag, which the shorter Store leaves to the
    /// implementation.
    /// </summary>
    Task Store(Entity entity, bool ignoreGeneration, DatabaseAccessOptions? databaseAccessOptions = null);

    Task Delete(Entity entity, DatabaseAccessOptions? databaseAccessOptions = null);

    Task Delete(Entity entity, bool ignoreGeneration, DatabaseAccessOptions? databaseAccessOptions = null);

    void RemoveFromCache(Entity entity);
}
