using System;
using System.Diagnostics;
using VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring;

namespace VALSALOR.Tools.ProcessMonitoring.ProcessLocation {

  public class SearchingForProcessEventArgs : EventArgs {
    public SearchingForProcessEventArgs(TimeSpan waitTime) {
      WaitTime = waitTime;
    }

    /// <summary>TimeSpan.MinValue: the process has to run already.</summary>
    public TimeSpan WaitTime { get; }
  }

  public class ProcessLocatedEventArgs : EventArgs {
    public ProcessLocatedEventArgs(Process locatedProcess, IFileMonitor fileMonitor) {
      LocatedProcess = locatedProcess;
      FileMonitor = fileMonitor;
    }

    public Process LocatedProcess { get; }

    /// <summary>The file monitor to start now; null when no file is tailed.</summary>
    public IFileMonitor FileMonitor { get; }
  }

  /// <summary>Raised on every pass; the handler may ask to cancel monitoring or to kill the process.</summary>
  public class ProcessMonitoringLoopEventArgs : EventArgs {
    public bool CancelMonitoring { get; set; }

    public bool KillMonitoredProcess { get; set; }
  }

  public class KillingProcessEventArgs : EventArgs {
    public KillingProcessEventArgs(Process process, bool simulateKilling, bool includingChildProcesses) {
      Process = process;
      SimulateKilling = simulateKilling;
      IncludingChildProcesses = includingChildProcesses;
    }

    public Process Process { get; }

    public bool SimulateKilling { get; }

    public bool IncludingChildProcesses { get; }
  }
}
