/*
 * Translates parsed command-line arguments into the MonitoringSettings object the monitor runs
 * with. BuildConfiguration creates fresh settings and fills in four groups from the argument
 * fields: the process specification, the termination-trigger rules (runtime, unresponsive GUI,
 * CPU, memory and file monitoring), and the top-level kill and stop options. Only the process
 * wait, the runtime limit and the unresponsive-GUI limit are guarded; each is copied only when
 * positive, so zero or negative values keep the defaults of MonitoringSettings. Every other field
 * is copied as given, with no range checks.
 */
using System;
using VALSALOR.Tools.ProcessMonitoring.Configuration;

namespace VALSALOR.Tools.ProcessMonitoring {
  public class ConfigurationFactory {

    public ConfigurationFactory() {

    }

    /// <summary>
    /// Static, so the constructor above is never needed. The nested specification and rule objects
    /// are reached through the settings' properties and modified in place rather than replaced.
    /// </summary>
    public static MonitoringSettings BuildConfiguration(CommandlineArguments clArgs) {

      MonitoringSettings monSetting = new MonitoringSettings();

      ProcessSpecification procSpec = monSetting.ProcessSpecification;
      procSpec.parentProcessId = clArgs.parentProcessId;
      procSpec.ProcessId = clArgs.processId;
      procSpec.ProcessName = clArgs.processName;
      // A value of zero or less leaves waitForProcess untouched. The argument is in milliseconds,
      // so 5000 becomes a 5-second wait.
      if (clArgs.waitForProcess > 0) {
        procSpec.waitForProcess = TimeSpan.FromMilliseconds(clArgs.waitForProcess);
      }
      // Clearing the local only drops this method's reference; the specification stays with
      // monSetting.
      procSpec = null;

      TerminationTriggerRules terTrigRules = monSetting.TerminationTriggerRules;
      // Unlike waitForProcess, this argument is in seconds, so 3600 gives a one-hour runtime
      // limit.
      if (clArgs.runtimeLimitSeconds > 0) {
        terTrigRules.runtimeLimit = TimeSpan.FromSeconds(clArgs.runtimeLimitSeconds);
      }
      if (clArgs.noRespondingGuiSeconds > 0) {
        terTrigRules.noRespondingGuiTimespan = TimeSpan.FromSeconds(clArgs.noRespondingGuiSeconds);
      }

      #region "CpuUsage"
      // Each CPU rule gets a threshold (units), a duration and an averaging window. These are
      // copied without conversion, in whatever types the argument fields already have.
      terTrigRules.CpuUsage.Cores = clArgs.cpuCores;

      terTrigRules.CpuUsage.HighPercent.units = clArgs.cpuUsageHighPercent;
      terTrigRules.CpuUsage.HighPercent.timespan = clArgs.cpuUsageHighTimespan;
      terTrigRules.CpuUsage.HighPercent.averagingTimespan = clArgs.cpuUsageHighAveragingTimespan;

      terTrigRules.CpuUsage.LowPercent.units = clArgs.cpuUsageLowPercent;
      terTrigRules.CpuUsage.LowPercent.timespan = clArgs.cpuUsageLowTimespan;
      terTrigRules.CpuUsage.LowPercent.averagingTimespan = clArgs.cpuUsageLowAveragingTimespan;

      terTrigRules.CpuUsage.StaticPercentOffset.units = clArgs.cpuUsageStaticPercentOffset;
      terTrigRules.CpuUsage.StaticPercentOffset.timespan = clArgs.cpuUsageStaticTimespan;
      terTrigRules.CpuUsage.StaticPercentOffset.averagingTimespan = clArgs.cpuUsageStaticAveragingTimespan;

      terTrigRules.CpuUsage.ThreadCpuCoreHighPercent.units = clArgs.threadCpuCoreUsagePercent;
      terTrigRules.CpuUsage.ThreadCpuCoreHighPercent.timespan = clArgs.threadCpuCoreUsageTimespan;
      terTrigRules.CpuUsage.ThreadCpuCoreHighPercent.averagingTimespan = clArgs.threadCpuCoreUsageAveragingTimespan;
      #endregion "CpuUsage"

      #region "MemoryUsage"
      // The memory rules follow the same threshold, duration and averaging pattern as the CPU
      // rules.
      terTrigRules.MemoryUsage.UsePrivateWorkingSet = clArgs.memoryUsePrivateWorkingSet;

      terTrigRules.MemoryUsage.HighMb.units = clArgs.memoryUsageHighMegabytes;
      terTrigRules.MemoryUsage.HighMb.timespan = clArgs.memoryUsageHighTimespan;
      terTrigRules.MemoryUsage.HighMb.averagingTimespan = clArgs.memoryUsageHighAveragingTimespan;

      terTrigRules.MemoryUsage.LowMb.units = clArgs.memoryUsageLowMegabytes;
      terTrigRules.MemoryUsage.LowMb.timespan = clArgs.memoryUsageLowTimespan;
      terTrigRules.MemoryUsage.LowMb.averagingTimespan = clArgs.memoryUsageLowAveragingTimespan;

      terTrigRules.MemoryUsage.StaticMbOffset.units = clArgs.memoryUsageStaticMegabytesOffset;
      terTrigRules.MemoryUsage.StaticMbOffset.timespan = clArgs.memoryUsageStaticTimespan;
      terTrigRules.MemoryUsage.StaticMbOffset.averagingTimespan = clArgs.memoryUsageStaticAveragingTimespan;
      #endregion "MemoryUsage"

      #region "FileMonitoring"
      terTrigRules.FileMonitoring.IncludingExistingFiles = clArgs.monitorExistingFiles;

      // SetPathWithFileMask receives the combined path-and-mask argument. TriggerData then holds
      // the rule-specific value: a timespan for modification-date changes, and the search strings
      // for text matching.
      terTrigRules.FileMonitoring.LastModifiedDateChanges.SetPathWithFileMask(clArgs.fileModifyDateStaticFilemask);
      terTrigRules.FileMonitoring.LastModifiedDateChanges.TriggerData = clArgs.fileModifyDateStaticTimespan;

      terTrigRules.FileMonitoring.ContainingText.SetPathWithFileMask(clArgs.fileContainsStringFilemask);
      terTrigRules.FileMonitoring.ContainingText.TriggerData = clArgs.fileContainsStringStrings;
      #endregion "FileMonitoring"
      terTrigRules = null;


      monSetting.killChildProcesses = clArgs.killChildProcesses;
      monSetting.simulateProcessTermination = clArgs.simulateTermination;

      monSetting.UseCMMStopMethod = clArgs.UseCMMStopMethod;
      monSetting.CMMStopBatFile = clArgs.CMMStopBatFile;
      monSetting.CMMStopSolidWorksOnEnd = clArgs.CMMStopSolidWorksOnEnd;
      monSetting.childProcessesWaitForEndTimeSec = clArgs.childProcessesWaitForEndTimeSec;
      monSetting.KillTCServerProcessOnEnd = clArgs.KillTCServerProcessOnEnd;

      return monSetting;
    }

  }
}
