using System;
using System.Collections.Generic;
using System.Diagnostics;
using VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring;
using VALSALOR.Tools.ProcessMonitoring.Configuration;

namespace VALSALOR.Tools.ProcessMonitoring.ProcessLocation {

  public interface IProcessMonitor {

    delegate void SearchingForProcessEventHandler(object sender, SearchingForProcessEventArgs e);
    delegate void ProcessLocatedEventHandler(object sender, ProcessLocatedEventArgs e);
    delegate void AbortConditionMonitorTriggeredEventHandler(object sender, AbortConditionMonitorTriggeredEventArgs e);
    delegate void ProcessMonitoringStartedEventHandler(object sender, ProcessMonitoringStartedEventArgs e);
    delegate void ProcessMonitoringLoopEventHandler(object sender, ProcessMonitoringLoopEventArgs e);
    delegate void KillingProcessEventHandler(object sender, KillingProcessEventArgs e);

    event SearchingForProcessEventHandler SearchingForProcess;
    event ProcessLocatedEventHandler ProcessLocated;
    event AbortConditionMonitorTriggeredEventHandler AbortConditionMonitorTriggered;
    event ProcessMonitoringStartedEventHandler ProcessMonitoringStarted;
    event ProcessMonitoringLoopEventHandler ProcessMonitoringLoop;
    event KillingProcessEventHandler KillingProcess;

    /// <summary>The located process; null before it is found.</summary>
    Process MonitoredProcessInfo { get; }

    /// <summary>One line for each active termination rule.</summary>
    IEnumerable<string> MonitorConditionsInfo { get; }

    /// <summary>
    /// Locates the process, monitors it until it ends, a rule terminates it or monitoring is canceled, and
    /// returns the results (also written to resultsPath when monitoring starts, if one is given).
    /// </summary>
    Results.ProcessMonitoringResults Run(MonitoringSettings settings, ref IFileMonitor fileMonitor, string resultsPath);
  }
}
