using System;
using System.Collections.Generic;
using System.IO;

namespace VALSALOR.Tools.ProcessMonitoring.Results {

  public enum ProcessMonitoringEndType {
    /// <summary>Monitoring has not ended yet.</summary>
    Running,
    ProcessNotFound,
    /// <summary>The process ended by itself.</summary>
    ProcessEnded,
    /// <summary>The process was killed by a rule or on request.</summary>
    ProcessTerminated,
    TerminationSimulated,
    MonitoringCanceled
  }

  public class ProcessMonitoringResults {

    public ProcessMonitoringEndType EndType { get; set; } = ProcessMonitoringEndType.Running;

    /// <summary>Why monitoring ended: the rule that was met, the request, or the end of the process.</summary>
    public string TerminateReason { get; set; } = "";

    /// <summary>What the kill did; empty when nothing was killed.</summary>
    public string KillProcessResult { get; set; } = "";

    public int ProcessId { get; set; } = -1;

    public string ProcessName { get; set; } = "";

    public DateTime MonitoringStart { get; set; } = DateTime.Now;

    public DateTime MonitoringEnd { get; set; } = DateTime.MinValue;

    /// <summary>Writes the results as "Name=value" lines, creating the folder when needed.</summary>
    public void ToFile(string filePath) {
      string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
      Directory.CreateDirectory(directory);
      var lines = new List<string> {
        "EndType=" + EndType,
        "TerminateReason=" + TerminateReason,
        "KillProcessResult=" + KillProcessResult,
        "ProcessId=" + ProcessId,
        "ProcessName=" + ProcessName,
        "MonitoringStart=" + MonitoringStart.ToString("yyyy-MM-dd HH:mm:ss"),
        "MonitoringEnd=" + (MonitoringEnd == DateTime.MinValue ? "" : MonitoringEnd.ToString("yyyy-MM-dd HH:mm:ss"))
      };
      File.WriteAllLines(filePath, lines);
    }
  }
}
