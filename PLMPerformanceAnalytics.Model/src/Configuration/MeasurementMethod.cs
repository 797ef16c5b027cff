namespace PLMPerformanceAnalytics.Model.Configuration;

/// <summary>
/// Script is the default value 0.
/// </summary>
public enum MeasurementMethod
{
    /// <summary>
    /// Classic Script mode which handles different entry points as scripts that have an exitcode etc
    /// </summary>
    Script,

    /// <summary>
    /// The execution result of the free ping command of the respective operating system.
    /// </summary>
    Ping
}
