namespace PLMPerformanceAnalytics.Model.Configuration;

/// <summary>
/// None is 0, so a default or unset value means not attached.
/// </summary>
public enum MetricKind
{
    /// <summary>
    /// Methods that are not attached yet
    /// </summary>
    None = 0,

    /// <summary>
    /// Performance related measurements like xretrieve, getobjects, saveerx
    /// </summary>
    Performance,

    /// <summary>
    /// Users related measurements like ActiveUsersLast10m, ActiveUsersLast30m, ActiveUsersLast1h, ActiveUsersLast7d, ActiveUsersLast30d, ActiveUsersLast4h, ActiveUsersLast1d
    /// </summary>
    UserCount,

    /// <summary>
    /// Availability related measurements which is the Ping method
    /// </summary>
    Ping
}
