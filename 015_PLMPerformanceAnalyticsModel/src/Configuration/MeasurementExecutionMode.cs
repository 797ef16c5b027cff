using System;

namespace PLMPerformanceAnalytics.Model.Configuration;

/// <summary>
/// Flags values: Normal is 0, so it means that no flag is set. The values 1, 2, 4 and 16 can be
/// combined; 8 is not used.
/// </summary>
[Flags]
public enum MeasurementExecutionMode
{
    /// <summary>
    /// Normal Mode without any Debug or Test option
    /// </summary>
    Normal = 0,

    /// <summary>
    /// Debug and or Test mode
    /// </summary>
    DebugOrTest = 1,

    /// <summary>
    /// Debug mode. Starts a "real" measurement, but nothing will be saved to the database. Errors are thrown and more logs are written.
    /// You can break the value box to see the result value before it would normaly be passed on.
    /// </summary>
    Debug = 2,

    /// <summary>
    /// Test mode. Starts a "fake" measurement and no interaction with the backend or database will be done. A random value will be generted for the defined mock value type.
    /// </summary>
    Test = 1 << 2,

    /// <summary>
    /// Pass on to Debug AND Test
    /// </summary>
    TestAndDebug = 1 << 4,
}
