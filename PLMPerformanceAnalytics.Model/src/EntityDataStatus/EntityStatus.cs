namespace PLMPerformanceAnalytics.Model.EntityDataStatus;

/// <summary>
/// Unchanged is 0, the default value.
/// </summary>
public enum EntityStatus
{
    /// <summary>
    /// Default state when read from DB.
    /// </summary>
    Unchanged,

    /// <summary>
    /// The item is new.
    /// </summary>
    New,

    /// <summary>
    /// The item has been changed since it has been readed from DB (which is optimistic right now since as soon the setter fires, the item is dirty).
    /// </summary>
    Dirty,

    /// <summary>
    /// Marked for deletion.
    /// </summary>
    Deleted
}
