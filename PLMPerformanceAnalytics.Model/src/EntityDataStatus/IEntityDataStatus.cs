using System;

namespace PLMPerformanceAnalytics.Model.EntityDataStatus;

/// <summary>
/// Defines members related to the data update status.
/// </summary>
public interface IEntityDataStatus
{
    /// <summary>
    /// Gets the current generation in the data status. Only IDataStatusEntity having the same ID AND same generation are allowed to be inserted.
    /// </summary>
    long Generation { get; }

    /// <summary>
    /// Sets the data status generation to the given value.
    /// </summary>
    /// <param name="generation">The generation.</param>
    void SetGeneration(long generation);

    /// <summary>
    /// Gets the current entity status.
    /// </summary>
    EntityStatus EntityStatus { get; }

    /// <summary>
    /// Sets the entity status.
    /// </summary>
    /// <param name="newEntityStatus">The new entity status.</param>
    void SetEntityStatus(EntityStatus newEntityStatus);

    /// <summary>
    /// Sets the data status to unchanged.
    /// </summary>
    void SetToUnchanged();

    /// <summary>
    /// Sets the data status to deleted.
    /// </summary>
    void SetToDeleted();

    /// <summary>
    /// Event handler for data status changes.
    /// </summary>
    event EventHandler<EntityDataStatusChangedEventArgs> DataStatusChanged;
}
