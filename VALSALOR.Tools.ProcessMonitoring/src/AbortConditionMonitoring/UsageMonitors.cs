using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VALSALOR.Tools.ProcessMonitoring.Configuration;

namespace VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring {

  public enum UsageComparison {
    High,
    Low,
    Static
  }

  /// <summary>
  /// A usage rule: samples are taken on every pass, each measure is their average over the rule's
  /// averaging timespan, and the process is terminated when the measures stay above (High), below (Low)
  /// or within +/- units of the first measure (Static) for longer than the rule's timespan.
  /// </summary>
  public abstract class UsageMonitor : AbortConditionMonitor {

    private readonly UsageRule rule;
    private readonly UsageComparison comparison;
    private readonly string unit;
    private DateTime blockStart = DateTime.MinValue;
    private double? reference;
    private DateTime referenceSince;

    protected UsageMonitor(string friendlyName, UsageRule rule, UsageComparison comparison, string unit, string details)
      : base(friendlyName, Conditions(rule, comparison, unit, details)) {
      this.rule = rule;
      this.comparison = comparison;
      this.unit = unit;
    }

    public double LastMeasure { get; private set; } = double.NaN;

    public override string TriggerDescription => base.TriggerDescription + string.Format(" (last measure {0:0.##} {1})", LastMeasure, unit);

    public override bool Check(Process process, DateTime now) {
      AddSample(process);
      if(blockStart == DateTime.MinValue) {
        blockStart = now;
        return false;
      }
      if(now - blockStart < rule.averagingTimespan) {
        return false;
      }
      DateTime measureStart = blockStart;
      LastMeasure = TakeMeasure(now - blockStart);
      blockStart = now;

      switch(comparison) {
        case UsageComparison.High:
          return HeldLongerThan(LastMeasure > rule.units, measureStart, now, rule.timespan);
        case UsageComparison.Low:
          return HeldLongerThan(LastMeasure < rule.units, measureStart, now, rule.timespan);
        default:
          // The band is laid around the first measure; leaving it starts a new band there.
          if(reference == null || Math.Abs(LastMeasure - reference.Value) > rule.units) {
            reference = LastMeasure;
            referenceSince = measureStart;
            return HeldLongerThan(false, now, now, rule.timespan);
          }
          return HeldLongerThan(true, referenceSince, now, rule.timespan);
      }
    }

    /// <summary>Takes one sample; the first one of a block also marks where the block starts.</summary>
    protected abstract void AddSample(Process process);

    /// <summary>The block's average over span; the last sample starts the next block.</summary>
    protected abstract double TakeMeasure(TimeSpan span);

    private static string Conditions(UsageRule rule, UsageComparison comparison, string unit, string details) {
      string limit = comparison == UsageComparison.High ? "> " + rule.units
        : comparison == UsageComparison.Low ? "< " + rule.units
        : "within +/- " + rule.units;
      return string.Format("{0} {1} for > {2}, average over {3}{4}", limit, unit, Seconds(rule.timespan),
                           Seconds(rule.averagingTimespan > TimeSpan.Zero ? rule.averagingTimespan : TimeSpan.Zero), details);
    }
  }

  /// <summary>CPU usage of the whole process in percent of the given number of cores.</summary>
  public class CpuUsageMonitor : UsageMonitor {
    private readonly int cores;
    private TimeSpan? blockStartCpu;
    private TimeSpan currentCpu;

    public CpuUsageMonitor(string friendlyName, UsageRule rule, UsageComparison comparison, int cores)
      : base(friendlyName, rule, comparison, "%", string.Format(", {0} cores", cores > 0 ? cores : Environment.ProcessorCount)) {
      this.cores = cores > 0 ? cores : Environment.ProcessorCount;
    }

    protected override void AddSample(Process process) {
      currentCpu = process.TotalProcessorTime;
      blockStartCpu ??= currentCpu;
    }

    protected override double TakeMeasure(TimeSpan span) {
      double percent = (currentCpu - blockStartCpu.Value).TotalMilliseconds / span.TotalMilliseconds / cores * 100d;
      blockStartCpu = currentCpu;
      return percent;
    }
  }

  /// <summary>The highest usage of a single thread, in percent of one core.</summary>
  public class ThreadCpuUsageMonitor : UsageMonitor {
    private Dictionary<int, TimeSpan> blockStartCpu = new Dictionary<int, TimeSpan>();
    private readonly Dictionary<int, TimeSpan> currentCpu = new Dictionary<int, TimeSpan>();

    public ThreadCpuUsageMonitor(UsageRule rule) : base("Thread CPU high", rule, UsageComparison.High, "% of a core", "") {
    }

    protected override void AddSample(Process process) {
      currentCpu.Clear();
      foreach(ProcessThread thread in process.Threads) {
        try {
          currentCpu[thread.Id] = thread.TotalProcessorTime;
        } catch(Exception) {
          // the thread ended while it was read
          continue;
        }
        blockStartCpu.TryAdd(thread.Id, currentCpu[thread.Id]);
      }
    }

    protected override double TakeMeasure(TimeSpan span) {
      double percent = currentCpu.Select(t => (t.Value - blockStartCpu[t.Key]).TotalMilliseconds / span.TotalMilliseconds * 100d)
        .DefaultIfEmpty(0d).Max();
      blockStartCpu = new Dictionary<int, TimeSpan>(currentCpu);
      return percent;
    }
  }

  /// <summary>Working set (or private memory) in megabytes, averaged over the samples of a block.</summary>
  public class MemoryUsageMonitor : UsageMonitor {
    private readonly bool usePrivateWorkingSet;
    private double sum;
    private int count;

    public MemoryUsageMonitor(string friendlyName, UsageRule rule, UsageComparison comparison, bool usePrivateWorkingSet)
      : base(friendlyName, rule, comparison, "MB", usePrivateWorkingSet ? ", private working set" : ", working set") {
      this.usePrivateWorkingSet = usePrivateWorkingSet;
    }

    protected override void AddSample(Process process) {
      sum += (usePrivateWorkingSet ? process.PrivateMemorySize64 : process.WorkingSet64) / 1048576d;
      count++;
    }

    protected override double TakeMeasure(TimeSpan span) {
      double megabytes = sum / count;
      sum = 0d;
      count = 0;
      return megabytes;
    }
  }
}
