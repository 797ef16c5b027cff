/*
 * Finds one process by ID or by name, optionally under a given parent, and polls it every 100 ms
 * until it ends, the user stops or kills it, a tailed text file is reported missing, or a
 * termination rule asks for it to end. Run drives the sequence: locate, subscribe to the file
 * monitor, build the rule monitors, write the first results, loop, unsubscribe, then run the end
 * actions. Termination may first run a CMM stop batch and then kill the process. The end actions
 * deal with the child processes seen on the last pass and with leftover SLDWORKS and tcserver
 * processes. Events let a caller watch and steer each stage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring;
using VALSALOR.Tools.ProcessMonitoring.Configuration;
using VALSALOR.Tools.ProcessMonitoring.FileMonitoring;
using VALSALOR.Tools.ProcessMonitoring.Results;

namespace VALSALOR.Tools.ProcessMonitoring.ProcessLocation {

  /// <summary>
  /// Locates a process by ID or by name, checks the termination rules on every pass of its monitoring
  /// loop and kills the process (with its children, simulated, or by the CMM stop batch) when one is met.
  /// </summary>
  public class ProcessMonitor : IProcessMonitor {

    /// <summary>
    /// One poll period, shared by the search loop, the monitoring loop and the wait for child
    /// processes.
    /// </summary>
    private static readonly TimeSpan LoopInterval = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan CMMStopWaitTime = TimeSpan.FromSeconds(30);
    private const string SolidWorksProcessName = "SLDWORKS";
    private const string TCServerProcessName = "tcserver";

    /// <summary>
    /// Replaced by each Run; before the first Run it is empty, so MonitorConditionsInfo lists
    /// nothing.
    /// </summary>
    private List<AbortConditionMonitor> monitors = new List<AbortConditionMonitor>();
    /// <summary>
    /// Volatile because the file monitor's event handler sets it and the monitoring loop reads it,
    /// and the two may run on different threads.
    /// </summary>
    private volatile bool tailFileMissing;
    /// <summary>
    /// Holds the descendants found on the most recent monitoring pass, so the end actions can still
    /// reach them after the parent has ended.
    /// </summary>
    private List<int> childProcessIds = new List<int>();

    public event IProcessMonitor.SearchingForProcessEventHandler SearchingForProcess;
    public event IProcessMonitor.ProcessLocatedEventHandler ProcessLocated;
    public event IProcessMonitor.AbortConditionMonitorTriggeredEventHandler AbortConditionMonitorTriggered;
    public event IProcessMonitor.ProcessMonitoringStartedEventHandler ProcessMonitoringStarted;
    public event IProcessMonitor.ProcessMonitoringLoopEventHandler ProcessMonitoringLoop;
    public event IProcessMonitor.KillingProcessEventHandler KillingProcess;

    public Process MonitoredProcessInfo { get; private set; }

    public IEnumerable<string> MonitorConditionsInfo => monitors.Select(m => m.ToString()).ToList();

    /// <summary>
    /// A process that is not found returns at once with ProcessNotFound; no events after
    /// SearchingForProcess are raised and no end actions run.
    /// </summary>
    public ProcessMonitoringResults Run(MonitoringSettings settings, ref IFileMonitor fileMonitor, string resultsPath) {
      var results = new ProcessMonitoringResults();
      Process process = LocateProcess(settings.ProcessSpecification);
      if(process == null) {
        results.EndType = ProcessMonitoringEndType.ProcessNotFound;
        results.TerminateReason = "no matching process found (" + Describe(settings.ProcessSpecification) + ")";
        results.MonitoringEnd = DateTime.Now;
        return results;
      }
      MonitoredProcessInfo = process;
      results.ProcessId = process.Id;
      results.ProcessName = process.ProcessName;

      // The handler is removed in the finally block even if a rule check or an event handler
      // throws, so later events from the file monitor cannot set the flag for another run.
      IFileMonitor tail = fileMonitor;
      tailFileMissing = false;
      if(tail != null) {
        tail.FileMonitoringEvent += TailFileMonitoringEvent;
      }
      try {
        ProcessLocated?.Invoke(this, new ProcessLocatedEventArgs(process, tail));
        monitors = BuildMonitors(settings.TerminationTriggerRules, process, DateTime.Now);
        ProcessMonitoringStarted?.Invoke(this, new ProcessMonitoringStartedEventArgs());
        if(!string.IsNullOrEmpty(resultsPath)) {
          // Writes the results once before the loop starts, so the file already holds the process
          // ID and name while monitoring runs.
          results.ToFile(resultsPath);
        }
        Monitor(settings, process, results);
      } finally {
        if(tail != null) {
          tail.FileMonitoringEvent -= TailFileMonitoringEvent;
        }
      }
      // Runs after the handler is removed, so a wait that is canceled while stopping is not taken
      // as a missing file.
      RunEndActions(settings, tail, results);
      results.MonitoringEnd = DateTime.Now;
      return results;
    }

    #region locate

    private Process LocateProcess(ProcessSpecification spec) {
      // Waiting applies only to a search by name with a positive wait time; a search by ID is a
      // single lookup.
      bool waiting = spec.ProcessId < 0 && spec.waitForProcess > TimeSpan.Zero;
      SearchingForProcess?.Invoke(this, new SearchingForProcessEventArgs(waiting ? spec.waitForProcess : TimeSpan.MinValue));
      // A parent ID of 0 means the parent of this program; a negative value turns the parent
      // filter off.
      int parentId = spec.parentProcessId == 0 ? ProcessTree.GetParentId(Environment.ProcessId) : spec.parentProcessId;

      if(spec.ProcessId >= 0) {
        try {
          Process process = Process.GetProcessById(spec.ProcessId);
          // GetProcessById throws ArgumentException when no process has that ID; a process under
          // another parent also yields null.
          return parentId < 0 || ProcessTree.GetParentId(process.Id) == parentId ? process : null;
        } catch(ArgumentException) {
          return null;
        }
      }

      // While waiting, the processes running now are not taken: the first new one is.
      HashSet<int> ignored = waiting ? Process.GetProcessesByName(spec.ProcessName).Select(p => p.Id).ToHashSet() : new HashSet<int>();
      // Without waiting the deadline is DateTime.MinValue, so the first pass returns whatever it
      // found, even null.
      DateTime deadline = waiting ? DateTime.Now + spec.waitForProcess : DateTime.MinValue;
      while(true) {
        // Among several matches the lowest process ID is taken. Example: waiting for "foo" while
        // IDs 40 and 52 already run, a new 61 is taken even though 40 is lower.
        Process process = Process.GetProcessesByName(spec.ProcessName)
          .Where(p => !ignored.Contains(p.Id) && (parentId < 0 || ProcessTree.GetParentId(p.Id) == parentId))
          .OrderBy(p => p.Id).FirstOrDefault();
        if(process != null || DateTime.Now > deadline) {
          return process;
        }
        Thread.Sleep(LoopInterval);
      }
    }

    private static string Describe(ProcessSpecification spec) {
      // Example: name "foo", parent 0 and a 10 s wait give "name foo, parent ID of the own parent,
      // started within 10 s".
      string text = spec.ProcessId >= 0 ? "ID " + spec.ProcessId : "name " + spec.ProcessName;
      if(spec.parentProcessId >= 0) {
        text += ", parent ID " + (spec.parentProcessId == 0 ? "of the own parent" : spec.parentProcessId.ToString());
      }
      if(spec.ProcessId < 0 && spec.waitForProcess > TimeSpan.Zero) {
        text += ", started within " + spec.waitForProcess.TotalSeconds + " s";
      }
      return text;
    }

    #endregion

    #region monitor

    /// <summary>
    /// A negative TimeSpan switches the runtime and not-responding rules off, while zero keeps them
    /// on. The list order is the order of checking, so the first monitor that asks for termination
    /// gives the reason.
    /// </summary>
    private static List<AbortConditionMonitor> BuildMonitors(TerminationTriggerRules rules, Process process, DateTime monitoringStart) {
      var list = new List<AbortConditionMonitor>();
      if(rules.runtimeLimit >= TimeSpan.Zero) {
        // Runtime is counted from the process start, whereas file write times are compared with
        // the start of monitoring.
        list.Add(new RuntimeMonitor(process.StartTime, rules.runtimeLimit));
      }
      if(rules.noRespondingGuiTimespan >= TimeSpan.Zero) {
        list.Add(new NotRespondingMonitor(rules.noRespondingGuiTimespan));
      }
      CpuUsageRules cpu = rules.CpuUsage;
      if(cpu.HighPercent.IsActive) {
        list.Add(new CpuUsageMonitor("CPU usage high", cpu.HighPercent, UsageComparison.High, cpu.Cores));
      }
      if(cpu.LowPercent.IsActive) {
        list.Add(new CpuUsageMonitor("CPU usage low", cpu.LowPercent, UsageComparison.Low, cpu.Cores));
      }
      if(cpu.StaticPercentOffset.IsActive) {
        list.Add(new CpuUsageMonitor("CPU usage static", cpu.StaticPercentOffset, UsageComparison.Static, cpu.Cores));
      }
      if(cpu.ThreadCpuCoreHighPercent.IsActive) {
        list.Add(new ThreadCpuUsageMonitor(cpu.ThreadCpuCoreHighPercent));
      }
      MemoryUsageRules memory = rules.MemoryUsage;
      if(memory.HighMb.IsActive) {
        list.Add(new MemoryUsageMonitor("Memory usage high", memory.HighMb, UsageComparison.High, memory.UsePrivateWorkingSet));
      }
      if(memory.LowMb.IsActive) {
        list.Add(new MemoryUsageMonitor("Memory usage low", memory.LowMb, UsageComparison.Low, memory.UsePrivateWorkingSet));
      }
      if(memory.StaticMbOffset.IsActive) {
        list.Add(new MemoryUsageMonitor("Memory static", memory.StaticMbOffset, UsageComparison.Static, memory.UsePrivateWorkingSet));
      }
      FileMonitoringRules files = rules.FileMonitoring;
      if(files.LastModifiedDateChanges.IsActive) {
        list.Add(new FileLastWriteTimeMonitor(files.LastModifiedDateChanges, files.IncludingExistingFiles, monitoringStart));
      }
      if(files.ContainingText.IsActive) {
        list.Add(new FileContainsTextMonitor(files.ContainingText, files.IncludingExistingFiles));
      }
      return list;
    }

    private void Monitor(MonitoringSettings settings, Process process, ProcessMonitoringResults results) {
      // Children are tracked only when something will be done with them at the end.
      bool followChildren = settings.killChildProcesses || settings.childProcessesWaitForEndTimeSec > 0;
      while(true) {
        // Refresh is needed so HasExited and the values the monitors read are current for this
        // pass.
        process.Refresh();
        if(process.HasExited) {
          results.EndType = ProcessMonitoringEndType.ProcessEnded;
          results.TerminateReason = "the process has ended" + ExitCodeText(process);
          return;
        }
        if(followChildren) {
          // Children are known only while their parent runs, so they are looked up on every pass.
          childProcessIds = ProcessTree.GetDescendantIds(process.Id);
        }

        var loopArgs = new ProcessMonitoringLoopEventArgs();
        // Handlers set flags on the arguments; a kill request is checked before a cancel request,
        // so it wins when both are set.
        ProcessMonitoringLoop?.Invoke(this, loopArgs);
        if(loopArgs.KillMonitoredProcess) {
          Terminate(settings, process, "kill requested by user", results);
          return;
        }
        if(loopArgs.CancelMonitoring) {
          results.EndType = ProcessMonitoringEndType.MonitoringCanceled;
          results.TerminateReason = "monitoring canceled by user";
          return;
        }
        if(tailFileMissing) {
          Terminate(settings, process, "the tailed text file was not found in time", results);
          return;
        }

        DateTime now = DateTime.Now;
        foreach(AbortConditionMonitor monitor in monitors) {
          // The previous state is kept so the triggered event fires on every change, both when a
          // condition becomes met and when it stops being met.
          bool wasMet = monitor.ConditionIsMet;
          bool terminate;
          try {
            terminate = monitor.Check(process, now);
          } catch(InvalidOperationException) {
            // the process ended during the check; the next pass finds it ended
            break;
          }
          if(monitor.ConditionIsMet != wasMet) {
            AbortConditionMonitorTriggered?.Invoke(this, new AbortConditionMonitorTriggeredEventArgs(monitor));
          }
          if(terminate) {
            Terminate(settings, process, monitor.TriggerDescription, results);
            return;
          }
        }
        Thread.Sleep(LoopInterval);
      }
    }

    private void TailFileMonitoringEvent(object sender, FileMonitoringEventArgs e) {
      // Canceled while monitoring runs means the wait time has run out (stopping comes after Run).
      if(e.EventKind == FileMonitoringEventKind.WaitingForFileCanceled) {
        tailFileMissing = true;
      }
    }

    private static string ExitCodeText(Process process) {
      try {
        return " (exit code " + process.ExitCode + ")";
      } catch(InvalidOperationException) {
        // the exit code of a process this program did not start is not always known
        return "";
      }
    }

    #endregion

    #region terminate

    /// <summary>
    /// The end type is set before any action, so a simulation reports TerminationSimulated even
    /// though nothing is stopped.
    /// </summary>
    private void Terminate(MonitoringSettings settings, Process process, string reason, ProcessMonitoringResults results) {
      results.TerminateReason = reason;
      results.EndType = settings.simulateProcessTermination ? ProcessMonitoringEndType.TerminationSimulated : ProcessMonitoringEndType.ProcessTerminated;
      var killResults = new List<string>();
      // The batch is skipped in simulation; if it ends the process, the kill below is not
      // attempted.
      if(settings.UseCMMStopMethod && !settings.simulateProcessTermination) {
        killResults.Add(RunCMMStopBatch(settings.CMMStopBatFile, process));
      }
      if(!process.HasExited) {
        killResults.Add(Kill(settings, process, settings.killChildProcesses));
      }
      results.KillProcessResult = string.Join("; ", killResults);
    }

    /// <summary>Kills the process (or only tells so when simulating) and returns what was done.</summary>
    private string Kill(MonitoringSettings settings, Process process, bool includingChildProcesses) {
      string name = string.Format("process {0}/{1}", process.Id, process.ProcessName);
      // The event is raised before the simulation check, so listeners are told in both cases.
      KillingProcess?.Invoke(this, new KillingProcessEventArgs(process, settings.simulateProcessTermination, includingChildProcesses));
      if(settings.simulateProcessTermination) {
        return "simulated killing of " + name;
      }
      try {
        process.Kill(includingChildProcesses);
        // Waits at most 5 seconds; the result text says killed even if the process is still ending
        // after that.
        process.WaitForExit(5000);
        return name + " killed" + (includingChildProcesses ? " including children" : "");
      } catch(Exception ex) when(ex is Win32Exception || ex is InvalidOperationException || ex is NotSupportedException) {
        return string.Format("killing {0} failed: {1}", name, ex.Message);
      }
    }

    /// <summary>
    /// Runs the first batch file of the mask (#NAME# is replaced by the environment variable NAME) and
    /// waits for the process to end by itself.
    /// </summary>
    private static string RunCMMStopBatch(string batFileMask, Process process) {
      // Example: "#TEMP#\stop*.bat" has #TEMP# replaced by that variable's value; a name with no
      // such variable keeps its "#NAME#" text.
      string mask = Regex.Replace(batFileMask ?? "", "#(\\w+)#", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
      string batFile = new FileMask(mask).GetFiles().FirstOrDefault();
      if(batFile == null) {
        return string.Format("CMM stop batch [{0}] not found", mask);
      }
      // On Windows the file runs through "cmd.exe /c", elsewhere it is passed to /bin/sh, with the
      // batch's own folder as working directory.
      var startInfo = OperatingSystem.IsWindows() ? new ProcessStartInfo("cmd.exe") : new ProcessStartInfo("/bin/sh");
      if(OperatingSystem.IsWindows()) {
        startInfo.ArgumentList.Add("/c");
      }
      startInfo.ArgumentList.Add(batFile);
      startInfo.UseShellExecute = false;
      startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(batFile));
      // Only the handle to the batch process is released here; the batch is not awaited, the wait
      // below is on the monitored process, for at most 30 seconds.
      using(Process.Start(startInfo)) {
      }
      bool ended = process.WaitForExit(CMMStopWaitTime);
      return string.Format("CMM stop batch {0} run, process {1}", batFile, ended ? "ended" : "still running after " + CMMStopWaitTime.TotalSeconds + " s");
    }

    private void RunEndActions(MonitoringSettings settings, IFileMonitor tail, ProcessMonitoringResults results) {
      var endResults = new List<string>();
      // Children that have already gone are dropped here, since TryGetProcess returns null for
      // them.
      List<Process> children = childProcessIds.Select(TryGetProcess).Where(p => p != null).ToList();
      if(children.Count > 0) {
        // With a wait time of 0 or less the deadline has already passed, so no waiting is done and
        // the remaining children are killed at once if killing is on.
        DateTime waitEnd = DateTime.Now.AddSeconds(settings.childProcessesWaitForEndTimeSec);
        while(children.Any(p => !p.HasExited) && DateTime.Now < waitEnd) {
          Thread.Sleep(LoopInterval);
        }
        if(settings.killChildProcesses) {
          // Each remaining child is killed with its own children; in simulation this only adds a
          // simulated entry.
          endResults.AddRange(children.Where(p => !p.HasExited).Select(p => Kill(settings, p, true)));
        }
      }
      if(settings.CMMStopSolidWorksOnEnd) {
        // Every SLDWORKS process is killed, without its children, whether or not it belongs to the
        // monitored process.
        endResults.AddRange(Process.GetProcessesByName(SolidWorksProcessName).Select(p => Kill(settings, p, false)));
      }
      if(settings.KillTCServerProcessOnEnd) {
        string tctpId = tail == null ? "" : tail.TCServerTctpId;
        if(string.IsNullOrEmpty(tctpId)) {
          endResults.Add("no Tctp id found in the tailed text file, no tcserver killed");
        } else {
          // A tcserver is killed only if its command line holds the Tctp id as a whole word.
          endResults.AddRange(Process.GetProcessesByName(TCServerProcessName)
                                .Where(p => Regex.IsMatch(ProcessTree.GetCommandLine(p.Id), "\\b" + tctpId + "\\b"))
                                .Select(p => Kill(settings, p, false)));
        }
      }
      if(endResults.Count > 0) {
        // Kill texts from the termination come first, followed by the end action texts, and empty
        // entries are left out.
        results.KillProcessResult = string.Join("; ", new[] { results.KillProcessResult }.Concat(endResults).Where(r => r.Length > 0));
      }
    }

    /// <summary>
    /// Returns null when no process has the ID, which GetProcessById signals with
    /// ArgumentException.
    /// </summary>
    private static Process TryGetProcess(int processId) {
      try {
        return Process.GetProcessById(processId);
      } catch(ArgumentException) {
        return null;
      }
    }

    #endregion
  }
}
