/*
 * Tails one text file on a background thread and raises FileMonitoringEvent for each batch of
 * complete lines appended to it. StartMonitoring starts the worker, which first polls for a
 * matching file. It then reads on each watcher change and after each tailForceMilliseconds
 * timeout, until StopMonitoring sets stopRequested and joins the thread. readPosition is kept
 * between reads so only appended bytes are reported. The first Tctp id seen is kept when the TC
 * server is to be killed. All events are raised on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring;
using VALSALOR.Tools.ProcessMonitoring.Configuration;

namespace VALSALOR.Tools.ProcessMonitoring.FileMonitoring {

  /// <summary>
  /// Tails a text file on a thread of its own: waits for the first file of the path with mask, then
  /// reports every complete line appended to it, on detected changes and every tailForceMilliseconds.
  /// </summary>
  public class FileMonitor : IFileMonitor {

    /// <summary>
    /// Poll period while waiting for the file; it also bounds how long a stop request takes to end
    /// that wait.
    /// </summary>
    private static readonly TimeSpan SearchInterval = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Captures the digits after "tctp" in any case, with non-digits allowed between; "Tctp id: 42"
    /// gives "42".
    /// </summary>
    private static readonly Regex TctpIdPattern = new Regex(@"tctp\D*(\d+)", RegexOptions.IgnoreCase);

    private readonly FileMask fileMask;
    private readonly bool useCMMStopMethod;
    private readonly bool killTCServerProcessOnEnd;
    private readonly object startStopLock = new object();
    /// <summary>
    /// Auto reset, so several change notifications between two reads lead to one read.
    /// </summary>
    private readonly AutoResetEvent changed = new AutoResetEvent(false);
    /// <summary>
    /// Manual reset, so one Set ends both the file wait and the tail loop.
    /// </summary>
    private readonly ManualResetEvent stopRequested = new ManualResetEvent(false);
    /// <summary>
    /// Non-null from start until StopMonitoring, even after Tail has returned early; guarded by
    /// startStopLock.
    /// </summary>
    private Thread worker;
    private string filePath = "";
    /// <summary>
    /// Byte offset just after the last reported line; used only on the worker thread.
    /// </summary>
    private long readPosition;

    public event IFileMonitor.FileMonitoringEventEventHandler FileMonitoringEvent;

    public FileMonitor(string pathWithFileMask, bool useCMMStopMethod, bool killTCServerProcessOnEnd) {
      fileMask = new FileMask(pathWithFileMask);
      this.useCMMStopMethod = useCMMStopMethod;
      this.killTCServerProcessOnEnd = killTCServerProcessOnEnd;
    }

    /// <summary>
    /// Written on the worker thread, once, when the first match is found.
    /// </summary>
    public string TCServerTctpId { get; private set; } = "";

    public void StartMonitoring(bool includingOlderFiles, int tailForceMilliseconds, int fileWaitTimeSec, DateTime processStartTime) {
      lock(startStopLock) {
        // A second start is ignored, so the first call's arguments stay in effect until
        // StopMonitoring.
        if(worker != null) {
          return;
        }
        // A previous StopMonitoring left it set, which would end the new worker at once.
        stopRequested.Reset();
        worker = new Thread(() => Tail(includingOlderFiles, tailForceMilliseconds, fileWaitTimeSec, processStartTime)) {
          IsBackground = true,
          Name = "FileMonitor " + fileMask
        };
        worker.Start();
      }
    }

    /// <summary>Stops tailing and returns once the last events (MonitoringStopped) are raised.</summary>
    public void StopMonitoring() {
      lock(startStopLock) {
        if(worker == null) {
          return;
        }
        stopRequested.Set();
        // Must not be called from an event handler: handlers run on the worker, which would then
        // wait for itself.
        worker.Join();
        worker = null;
      }
    }

    public void Dispose() {
      StopMonitoring();
      // Disposed only after the worker has ended, since it waits on both handles.
      changed.Dispose();
      stopRequested.Dispose();
    }

    private void Tail(bool includingOlderFiles, int tailForceMilliseconds, int fileWaitTimeSec, DateTime processStartTime) {
      // Without a file, no MonitoringStarted or MonitoringStopped event is raised.
      if(!WaitForFile(includingOlderFiles, fileWaitTimeSec, processStartTime)) {
        return;
      }
      readPosition = 0;
      Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.MonitoringStarted, filePath));

      // Watches the file's directory with the exact file name as filter.
      using(var watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(filePath)), Path.GetFileName(filePath))) {
        watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;
        watcher.Changed += (sender, e) => changed.Set();
        watcher.EnableRaisingEvents = true;

        // Reports content already in the file without waiting for a change.
        ReadNewContent(false);
        WaitHandle[] handles = { stopRequested, changed };
        // Index 0 is stopRequested, so a stop ends the loop. A change (1) or a timeout
        // (WaitTimeout) both lead to a read. tailForceMilliseconds of 0 or less waits for changes
        // only.
        while(WaitHandle.WaitAny(handles, tailForceMilliseconds > 0 ? tailForceMilliseconds : Timeout.Infinite) != 0) {
          ReadNewContent(false);
        }
      }
      // The CMM stop batch lets the program write its last lines; they are read before stopping.
      if(useCMMStopMethod) {
        // Final read also reports an unfinished last line.
        ReadNewContent(true);
      }
      Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.MonitoringStopped, filePath));
    }

    /// <summary>
    /// Looks for the file until it is found (true), the wait time has run out or stopping was requested.
    /// </summary>
    private bool WaitForFile(bool includingOlderFiles, int fileWaitTimeSec, DateTime processStartTime) {
      filePath = FindFile(includingOlderFiles, processStartTime);
      if(filePath != null) {
        return true;
      }
      // -1 gives DateTime.MaxValue, a deadline that never passes.
      DateTime deadline = fileWaitTimeSec >= 0 ? DateTime.Now.AddSeconds(fileWaitTimeSec) : DateTime.MaxValue;
      Raise(new FileMonitoringEventArgs(fileWaitTimeSec >= 0 ? FileMonitoringEventKind.WaitingForFileWithinTimespan : FileMonitoringEventKind.WaitingForFile,
                                        fileMask.PathWithFileMask) { FileWaitTimeSec = fileWaitTimeSec });
      while(!stopRequested.WaitOne(SearchInterval)) {
        filePath = FindFile(includingOlderFiles, processStartTime);
        if(filePath != null) {
          return true;
        }
        if(DateTime.Now > deadline) {
          Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.WaitingForFileCanceled, fileMask.PathWithFileMask) { FileWaitTimeSec = fileWaitTimeSec });
          Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.Failure, fileMask.PathWithFileMask) {
            FileWaitTimeSec = fileWaitTimeSec,
            FailureMessage = string.Format("file not found within {0} seconds", fileWaitTimeSec)
          });
          return false;
        }
      }
      // Reached only when stopping was requested during the wait.
      Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.WaitingForFileCanceled, fileMask.PathWithFileMask) { FileWaitTimeSec = fileWaitTimeSec });
      return false;
    }

    /// <summary>The first matching file; files last written before the process started only when older files are included.</summary>
    private string FindFile(bool includingOlderFiles, DateTime processStartTime) {
      // GetFiles sorts ordinally, so this is the ordinally first match; null when none fits.
      return fileMask.GetFiles().FirstOrDefault(f => includingOlderFiles || File.GetLastWriteTime(f) >= processStartTime);
    }

    /// <summary>Reports the complete lines added since the last read; a final read reports an unfinished last line too.</summary>
    private void ReadNewContent(bool final) {
      byte[] added;
      try {
        using(var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
          // A shorter file restarts from the beginning.
          if(stream.Length < readPosition) {
            // the file was truncated or written anew
            readPosition = 0;
          }
          stream.Seek(readPosition, SeekOrigin.Begin);
          // The file may grow after Length is read; that part waits for the next read.
          added = new byte[stream.Length - readPosition];
          // With throwOnEndOfStream false, ReadAtLeast returns the count read, which may be fewer
          // if the file shrank; Take trims to it.
          added = added.Take(stream.ReadAtLeast(added, added.Length, false)).ToArray();
        }
      } catch(Exception ex) when(ex is IOException || ex is UnauthorizedAccessException) {
        Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.Failure, filePath) { FailureMessage = ex.Message });
        return;
      }

      // Length up to and including the last '\n': "a\nb\nc" gives 4, and "c" is read again next
      // time.
      int length = final ? added.Length : Array.LastIndexOf(added, (byte)'\n') + 1;
      if(length == 0) {
        return;
      }
      // Advances only past reported bytes, so an unfinished line is reread whole.
      readPosition += length;
      List<string> lines = Encoding.UTF8.GetString(added, 0, length).Split('\n').Select(l => l.TrimEnd('\r')).ToList();
      // A text ending in '\n' splits into a trailing "": "a\r\nb\n" gives ["a", "b", ""], then
      // ["a", "b"].
      if(lines[lines.Count - 1].Length == 0) {
        lines.RemoveAt(lines.Count - 1);
      }
      // Searched only until an id is found.
      if(killTCServerProcessOnEnd && TCServerTctpId.Length == 0) {
        Match tctp = lines.Select(l => TctpIdPattern.Match(l)).FirstOrDefault(m => m.Success);
        if(tctp != null) {
          TCServerTctpId = tctp.Groups[1].Value;
        }
      }
      Raise(new FileMonitoringEventArgs(FileMonitoringEventKind.NewContent, filePath) { AddedLines = lines });
    }

    private void Raise(FileMonitoringEventArgs e) {
      // No subscribers makes this a no-op.
      FileMonitoringEvent?.Invoke(this, e);
    }
  }
}
