/*
 * Defines the kinds of file-monitoring events and the data sent with them. The constructor fixes
 * the kind and the path, and the settable properties carry only what a given kind needs.
 */
using System;
using System.Collections.Generic;

namespace VALSALOR.Tools.ProcessMonitoring.FileMonitoring {

  public enum FileMonitoringEventKind {
    WaitingForFile,
    WaitingForFileWithinTimespan,
    WaitingForFileCanceled,
    MonitoringStarted,
    MonitoringStopped,
    NewContent,
    Failure
  }

  public class FileMonitoringEventArgs : EventArgs {

    public FileMonitoringEventArgs(FileMonitoringEventKind eventKind, string filePath) {
      EventKind = eventKind;
      FilePath = filePath;
    }

    public FileMonitoringEventKind EventKind { get; }

    /// <summary>The tailed file, or the path with mask while it is awaited.</summary>
    public string FilePath { get; }

    /// <summary>
    /// Stays -1 unless the sender sets a wait time; it defaults to an empty list and an empty
    /// message in the same way.
    /// </summary>
    public int FileWaitTimeSec { get; set; } = -1;

    public IEnumerable<string> AddedLines { get; set; } = new List<string>();

    public string FailureMessage { get; set; } = "";
  }
}
