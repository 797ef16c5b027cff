using System;

namespace VALSALOR.Tools.ProcessMonitoring.Configuration {

  /// <summary>
  /// Everything one monitoring run needs: which process, the rules that end it and how it is ended.
  /// </summary>
  public class MonitoringSettings {

    public ProcessSpecification ProcessSpecification { get; } = new ProcessSpecification();

    public TerminationTriggerRules TerminationTriggerRules { get; } = new TerminationTriggerRules();

    public bool killChildProcesses;
    public bool simulateProcessTermination;

    /// <summary>Stop the process with the batch file found by CMMStopBatFile before killing it.</summary>
    public bool UseCMMStopMethod;
    public string CMMStopBatFile = "";
    public bool CMMStopSolidWorksOnEnd;
    /// <summary>Seconds to wait for the child processes once the monitored process has ended.</summary>
    public int childProcessesWaitForEndTimeSec;
    public bool KillTCServerProcessOnEnd;
  }

  public class ProcessSpecification {

    /// <summary>-1: anywhere; 0: a child of the monitor's own parent; else the parent's ID.</summary>
    public int parentProcessId = -1;

    /// <summary>-1: the process is searched by ProcessName.</summary>
    public int ProcessId = -1;

    public string ProcessName = "";

    /// <summary>TimeSpan.MinValue: the process has to run already; else a new process is awaited this long.</summary>
    public TimeSpan waitForProcess = TimeSpan.MinValue;
  }
}
