/*
 * Event data for the monitoring loop: an empty marker for the start of monitoring, and a snapshot
 * of one abort condition monitor's state and description.
 */
using System;

namespace VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring {

  public class ProcessMonitoringStartedEventArgs : EventArgs {
  }

  /// <summary>An abort condition started to hold (ConditionIsMet) or stopped holding.</summary>
  public class AbortConditionMonitorTriggeredEventArgs : EventArgs {

    /// <summary>
    /// Reads the source's values once, here, so later checks that change the monitor do not change
    /// this event.
    /// </summary>
    public AbortConditionMonitorTriggeredEventArgs(AbortConditionMonitor source) {
      ConditionIsMet = source.ConditionIsMet;
      SourceFriendlyName = source.FriendlyName;
      SourceMonitoringConditions = source.MonitoringConditions;
    }

    public bool ConditionIsMet { get; }

    public string SourceFriendlyName { get; }

    public string SourceMonitoringConditions { get; }
  }
}
