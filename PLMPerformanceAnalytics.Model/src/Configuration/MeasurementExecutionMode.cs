using System;

namespace PLMPerformanceAnalytics.Model.Configuration;

/// <summary>
/// The kind of run a measurement is meant for. The job generator hands a measurement only to a job
/// client whose mode accepts it; RealMeasurement is 0, the default, and every client mode accepts it.
/// </summary>
public enum MeasurementExecutionMode
{
    /// <summary>
    /// Real measurement; the only mode a LIVE job client accepts.
    /// </summary>
    RealMeasurement = 0,

    /// <summary>
    /// Run by job clients in LOCAL_TEST mode.
    /// </summary>
    LocalTest = 1,

    /// <summary>
    /// Run by job clients in DEMO mode.
    /// </summary>
    Demo = 2,

    /// <summary>
    /// Run by job clients in RANDOM_WAIT mode.
    /// </summary>
    TimeJitter = 3,
}
