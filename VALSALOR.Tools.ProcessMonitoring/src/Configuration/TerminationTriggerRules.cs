using System;
using System.Collections.Generic;
using System.Linq;

namespace VALSALOR.Tools.ProcessMonitoring.Configuration {

  /// <summary>
  /// The rules that end the monitored process. A TimeSpan.MinValue or -1 leaves a rule off.
  /// </summary>
  public class TerminationTriggerRules {

    public TimeSpan runtimeLimit = TimeSpan.MinValue;
    public TimeSpan noRespondingGuiTimespan = TimeSpan.MinValue;

    public CpuUsageRules CpuUsage { get; } = new CpuUsageRules();

    public MemoryUsageRules MemoryUsage { get; } = new MemoryUsageRules();

    public FileMonitoringRules FileMonitoring { get; } = new FileMonitoringRules();
  }

  public class CpuUsageRules {
    /// <summary>0 or less: all cores of the machine.</summary>
    public int Cores;

    public UsageRule HighPercent { get; } = new UsageRule();
    public UsageRule LowPercent { get; } = new UsageRule();
    public UsageRule StaticPercentOffset { get; } = new UsageRule();
    public UsageRule ThreadCpuCoreHighPercent { get; } = new UsageRule();
  }

  public class MemoryUsageRules {
    public bool UsePrivateWorkingSet;

    public UsageRule HighMb { get; } = new UsageRule();
    public UsageRule LowMb { get; } = new UsageRule();
    public UsageRule StaticMbOffset { get; } = new UsageRule();
  }

  /// <summary>
  /// A limit (percent, megabytes or an offset) that has to hold for longer than timespan; each measure
  /// is the average over averagingTimespan.
  /// </summary>
  public class UsageRule {
    public double units = -1d;
    public TimeSpan timespan = TimeSpan.MinValue;
    public TimeSpan averagingTimespan = TimeSpan.MinValue;

    public bool IsActive => units >= 0d && timespan >= TimeSpan.Zero;
  }

  public class FileMonitoringRules {
    /// <summary>false: only files that appear after monitoring started are watched.</summary>
    public bool IncludingExistingFiles;

    /// <summary>Ends the process when no matching file changes for longer than TriggerData.</summary>
    public FileRule<TimeSpan> LastModifiedDateChanges { get; } = new FileRule<TimeSpan>(TimeSpan.MinValue);

    /// <summary>Ends the process when a matching file contains one of the TriggerData strings.</summary>
    public FileRule<IEnumerable<string>> ContainingText { get; } = new FileRule<IEnumerable<string>>(new List<string>());
  }

  public class FileRule<T> {

    public FileRule(T triggerData) {
      TriggerData = triggerData;
    }

    public FileMask Files { get; private set; } = new FileMask("");

    public T TriggerData { get; set; }

    public void SetPathWithFileMask(string pathWithFileMask) {
      Files = new FileMask(pathWithFileMask);
    }

    public bool IsActive {
      get {
        if(!Files.IsSet) {
          return false;
        }
        if(TriggerData is TimeSpan timeout) {
          return timeout >= TimeSpan.Zero;
        }
        return TriggerData is IEnumerable<string> strings && strings.Any(s => !string.IsNullOrEmpty(s));
      }
    }
  }
}
