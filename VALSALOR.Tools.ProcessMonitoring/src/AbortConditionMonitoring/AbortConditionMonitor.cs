using System;
using System.Diagnostics;

namespace VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring {

  /// <summary>
  /// One termination rule, checked on every pass of the monitoring loop. ConditionIsMet tells whether
  /// its condition holds now; Check returns true once the process has to be terminated.
  /// </summary>
  public abstract class AbortConditionMonitor {

    private DateTime conditionSince;

    protected AbortConditionMonitor(string friendlyName, string monitoringConditions) {
      FriendlyName = friendlyName;
      MonitoringConditions = monitoringConditions;
    }

    public string FriendlyName { get; }

    public string MonitoringConditions { get; }

    public bool ConditionIsMet { get; protected set; }

    /// <summary>Why the process is terminated, for the results.</summary>
    public virtual string TriggerDescription => string.Format("{0} [{1}]", FriendlyName, MonitoringConditions);

    public abstract bool Check(Process process, DateTime now);

    /// <summary>Line of the info block: " - Name..........: conditions".</summary>
    public override string ToString() => string.Format(" - {0}: {1}", Tools_cls.StringFixLen(FriendlyName, 18, '.'), MonitoringConditions);

    /// <summary>
    /// Follows a condition that holds since the given time; true once it has held for longer than timeout.
    /// </summary>
    protected bool HeldLongerThan(bool holds, DateTime since, DateTime now, TimeSpan timeout) {
      if(!holds) {
        ConditionIsMet = false;
        return false;
      }
      if(!ConditionIsMet) {
        ConditionIsMet = true;
        conditionSince = since;
      }
      return now - conditionSince > timeout;
    }

    protected static string Seconds(TimeSpan timespan) => timespan.TotalSeconds.ToString("0.###") + " s";
  }

  public class RuntimeMonitor : AbortConditionMonitor {
    private readonly DateTime processStartTime;
    private readonly TimeSpan runtimeLimit;

    public RuntimeMonitor(DateTime processStartTime, TimeSpan runtimeLimit)
      : base("Runtime limit", "runtime > " + Seconds(runtimeLimit)) {
      this.processStartTime = processStartTime;
      this.runtimeLimit = runtimeLimit;
    }

    public override bool Check(Process process, DateTime now) {
      ConditionIsMet = now - processStartTime > runtimeLimit;
      return ConditionIsMet;
    }
  }

  /// <summary>Process.Responding is false while the main window does not answer (always true without a GUI).</summary>
  public class NotRespondingMonitor : AbortConditionMonitor {
    private readonly TimeSpan timeout;

    public NotRespondingMonitor(TimeSpan timeout) : base("GUI not responding", "not responding > " + Seconds(timeout)) {
      this.timeout = timeout;
    }

    public override bool Check(Process process, DateTime now) => HeldLongerThan(!process.Responding, now, now, timeout);
  }
}
