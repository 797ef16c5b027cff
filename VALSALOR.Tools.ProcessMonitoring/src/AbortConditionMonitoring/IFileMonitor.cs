using System;

namespace VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring {

  /// <summary>
  /// Tails a text file beside the monitored process; it is started once the process is located.
  /// </summary>
  public interface IFileMonitor : IDisposable {

    delegate void FileMonitoringEventEventHandler(object sender, FileMonitoring.FileMonitoringEventArgs e);

    event FileMonitoringEventEventHandler FileMonitoringEvent;

    /// <summary>
    /// Starts tailing. includingOlderFiles false: files last written before processStartTime are not
    /// taken. tailForceMilliseconds 0: read only on detected changes. fileWaitTimeSec -1: wait for the
    /// file without end.
    /// </summary>
    void StartMonitoring(bool includingOlderFiles, int tailForceMilliseconds, int fileWaitTimeSec, DateTime processStartTime);

    void StopMonitoring();

    /// <summary>The Tctp id read from the tailed NX syslog ("" while none was seen).</summary>
    string TCServerTctpId { get; }
  }
}
