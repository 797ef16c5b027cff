/*
 * Entities that expose an id, a generation and their change-tracking status object.
 */
using System;

namespace PLMPerformanceAnalytics.Model.EntityDataStatus;

public interface IDataStatusEntity
{
    Guid Id { get; }

    long Generation { get; }

    IEntityDataStatus GetDataStatus();
}
