/*
 * Tests the process monitor end to end on Linux, against child processes the tests start
 * themselves: a renamed copy of /bin/sleep, a busy shell loop, and a shell with a sleeping child.
 * RunMain goes through Main.Start with console output captured. Monitor parses the arguments
 * itself, builds the configuration with ConfigurationFactory, runs a ProcessMonitor directly and
 * returns the results with the elapsed time. Every process started is recorded so Dispose can kill
 * its whole tree, and each test instance works in its own temporary directory, which Dispose
 * deletes afterwards.
 */
using System.Diagnostics;
using System.Globalization;
using VALSALOR.Tools.ProcessMonitoring;
using VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring;
using VALSALOR.Tools.ProcessMonitoring.FileMonitoring;
using VALSALOR.Tools.ProcessMonitoring.ProcessLocation;
using VALSALOR.Tools.ProcessMonitoring.Results;
using PM = VALSALOR.Tools.ProcessMonitoring;

namespace PLMPerformanceAnalytics.Tests.ProcessMonitoring;

/// <summary>
/// DisableParallelization keeps this collection from running alongside any other test collection,
/// not only among its own tests.
/// </summary>
[CollectionDefinition("ProcessMonitor", DisableParallelization = true)]
public class ProcessMonitorCollection;

/// <summary>
/// Runs the monitor against short-lived child processes; Main keeps its arguments in statics, so the
/// tests of this collection run one after the other.
/// </summary>
[Collection("ProcessMonitor")]
public sealed class ProcessMonitorTests : IDisposable
{
    /// <summary>
    /// The name searched for with -n; with "x" appended it matches no process at all, which the
    /// not-found test relies on.
    /// </summary>
    private const string SleeperName = "pm001sleep";
    /// <summary>
    /// Lazy, so the copy is made at most once per test process, on first use, and later runs reuse
    /// the file left in the temp directory.
    /// </summary>
    private static readonly Lazy<string> SleeperPath = new(() =>
    {
        // A copy of sleep with a name of its own, so a search by name finds only the tests' processes.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pm001")).FullName;
        string path = Path.Combine(dir, SleeperName);
        if (!File.Exists(path))
        {
            // Copied under a name of this process, then moved in: another test run may be copying or running it.
            string copy = $"{path}.{Environment.ProcessId}";
            // Overwrite is on, so a leftover copy from an earlier run with the same process id
            // does not make the copy fail.
            File.Copy("/bin/sleep", copy, true);
            // Overwrite is on here too, because another run may have moved its own copy in after
            // the existence check.
            File.Move(copy, path, true);
        }
        return path;
    });

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory for its logs
    /// and results files.
    /// </summary>
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pm001-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Every process a test starts, so Dispose can end it even when an assertion failed first.
    /// </summary>
    private readonly List<Process> started = new();

    public void Dispose()
    {
        // Kill(true) ends each whole tree. A process the monitor already killed can throw
        // InvalidOperationException here; that is ignored so the remaining processes are still
        // killed and disposed.
        foreach (var p in started) { try { p.Kill(true); } catch (InvalidOperationException) { } p.Dispose(); }
        // Runs after the kills, so no test process is still writing into the directory while it is
        // removed.
        Directory.Delete(dir, true);
    }

    private Process Start(string file, params string[] args)
    {
        // UseShellExecute is false, so the file is started directly with the argument list and
        // each process is a child of the test process, which the -p searches rely on.
        var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })!;
        started.Add(p);
        return p;
    }

    /// <summary>
    /// Sleeps 30 s, longer than any limit used here, so a sleeper ends only when the monitor or
    /// Dispose kills it.
    /// </summary>
    private Process StartSleeper() => Start(SleeperPath.Value, "30");

    /// <summary>
    /// An endless shell loop that keeps one core busy, which the high CPU rules need.
    /// </summary>
    private Process StartBusy() => Start("/bin/sh", "-c", "while :; do :; done");

    /// <summary>Runs Main.Start as a fresh program start would: new arguments, results path and ignore list not yet worked out.</summary>
    private static string RunMain(params string[] args)
    {
        // A fresh argument object replaces the static one left behind by the previous test.
        PM.Main.clArgs = new CommandlineArguments();
        // The ! makes the test fail at once if either private static flag is renamed, rather than
        // quietly reusing the results path or ignore list of an earlier run.
        foreach (string cached in new[] { "saveResultsToFile_DPNE_loaded", "fileTailLinesIgnoreListLoaded" })
            typeof(PM.Main).GetField(cached, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, false);
        var output = new StringWriter();
        TextWriter original = Console.Out;
        // Console output is redirected for the whole process, which is one more reason these tests
        // must not overlap; finally restores it even when Start throws.
        Console.SetOut(output);
        try { PM.Main.Start(args); }
        finally { Console.SetOut(original); }
        return output.ToString();
    }

    /// <summary>Parses like Main, builds the settings with ConfigurationFactory and runs a ProcessMonitor.</summary>
    private static (ProcessMonitoringResults Results, TimeSpan Took) Monitor(params string[] args)
    {
        // Monitor bypasses Main, so its static arguments and cached flags are neither read nor
        // changed.
        var clArgs = new CommandlineArguments();
        // The parser settings are case-insensitive with mutually exclusive options; Assert.True
        // makes a rejected argument list fail here instead of the run going on with defaults.
        Assert.True(new CommandLine.CommandLineParser(new CommandLine.CommandLineParserSettings { CaseSensitive = false, MutuallyExclusive = true }).ParseArguments(args, clArgs));
        // No file tail is used in these runs, so the ref argument gets a null monitor.
        IFileMonitor noTail = null!;
        var watch = Stopwatch.StartNew();
        // The elapsed time covers both building the configuration and the whole monitoring run.
        var results = new ProcessMonitor().Run(ConfigurationFactory.BuildConfiguration(clArgs), ref noTail, "");
        return (results, watch.Elapsed);
    }

    [Theory]
    [InlineData("")]
    public void BadArguments_PrintTheUsageText(string args)
    {
        // RemoveEmptyEntries turns the empty InlineData string into an empty array, so Main gets
        // no arguments at all and prints its usage text.
        string output = RunMain(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));

        Assert.Contains("Documentation for JFProcessMonitor", output);
        Assert.Contains("--runtimeLimitSeconds", output);
        Assert.Contains("JFProcessMonitor -i 1000 --threadCpuCoreUsage 90;30;2", output);
        Assert.DoesNotContain("Monitoring results", output);
    }

    [Fact]
    public async Task ById_RuntimeLimitKills_TailSkipsIgnoredLinesAndLogsGaps_ResultsSaved()
    {
        var sleeper = StartSleeper();
        string log = Path.Combine(dir, "job.log"), resultsFile = Path.Combine(dir, "results.txt");
        // The second line is written in lower case, while the ignore pattern is *SECRET*; the
        // assertion that it never shows up shows that ignore patterns match regardless of case.
        File.WriteAllText(log, "first line\nsecret value\n");
        // Once the tail has copied the first line, so that a gap above 300 ms comes before the third, within the 2 s limit.
        var append = Task.Run(async () =>
        {
            // Polls up to 100 times at 20 ms, about 2 s at most, until the tail has copied the
            // first line into the .copy file.
            for (var i = 0; i < 100 && !(File.Exists(log + ".copy") && File.ReadAllText(log + ".copy").Contains("first line")); i++)
                await Task.Delay(20);
            // The 500 ms pause is longer than the 300 ms gap threshold, so exactly one gap is
            // logged before "third line".
            await Task.Delay(500);
            // "not x;y at all" matches the pattern x\;y, whose escaped semicolon belongs to the
            // pattern and does not split the list; "partial" has no newline, so it is never a
            // complete line and never printed.
            File.AppendAllText(log, "third line\nnot x;y at all\npartial");
        });

        // --PROCESSID in capitals works because parsing is case-insensitive; #tailTextFile# in the
        // copy path is replaced by the log path, giving job.log.copy, which both the append task
        // and the final assertion read.
        string output = RunMain("--PROCESSID", sleeper.Id.ToString(), "--runtimeLimitSeconds", "2", "--tailTextFile", log,
                                "--tailForceMilliseconds", "100", "--fileTailLines_ignoreList", "*SECRET*;*x\\;y*", "--saveResultsTo", resultsFile,
                                "--tailTextFile_log", "#tailTextFile#.copy", "--duraTimeSpanIfGreaterThen", "300");
        await append;

        Assert.Contains($"located Process [{SleeperName}] with ID [{sleeper.Id}]", output);
        Assert.Contains(":: first line", output);
        Assert.Contains(":: third line", output);
        Assert.DoesNotContain("secret value", output);
        Assert.DoesNotContain("x;y", output);
        Assert.DoesNotContain("partial", output);
        // one line for the gap before "third line", one when tailing ends
        Assert.Equal(2, output.Split("##Duration Range: ").Length - 1);
        Assert.Contains(":: third line", File.ReadAllText(log + ".copy"));
        Assert.Contains("EndType..........: ProcessTerminated", output);
        Assert.Contains("TerminationReason: Runtime limit [runtime > 2 s]", output);
        // The runtime limit has terminated the sleeper, so it must exit within 2 s.
        Assert.True(sleeper.WaitForExit(2000));
        // The saved results file uses key=value lines rather than the dotted console layout.
        string saved = File.ReadAllText(resultsFile);
        Assert.Contains("EndType=ProcessTerminated", saved);
        Assert.Contains("TerminateReason=Runtime limit", saved);
        Assert.Contains($"ProcessId={sleeper.Id}", saved);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ByName_FindsTheChildOfTheGivenParent(bool waitForNewProcess)
    {
        var before = StartSleeper();
        // The parent is the test process itself, because the sleepers are its direct children.
        string[] args = { "-n", SleeperName, "-p", Environment.ProcessId.ToString(), "--runtimeLimitSeconds", "1" };
        Process? later = null;
        Task<string> run;
        if (waitForNewProcess)
        {
            // -w 3000 makes Main wait up to 3 s for a process that starts after the search begins.
            run = Task.Run(() => RunMain(args.Concat(new[] { "-w", "3000" }).ToArray()));
            // The delay lets the search begin before the second sleeper starts, so the sleeper
            // that was already running must be passed over.
            await Task.Delay(500);
            later = StartSleeper();
        }
        else
        {
            run = Task.Run(() => RunMain(args));
        }
        string output = await run;

        Process expected = later ?? before;
        Assert.Contains(waitForNewProcess ? "searching for upcoming process within 3 seconds" : "searching for running process", output);
        Assert.Contains($"located Process [{SleeperName}] with ID [{expected.Id}]", output);
        Assert.Contains("EndType..........: ProcessTerminated", output);
        Assert.True(expected.WaitForExit(2000));
        // When waiting for a new process, only the later sleeper is killed and the earlier one
        // keeps running; otherwise the earlier one is the one killed and has exited.
        Assert.Equal(waitForNewProcess, !before.HasExited);
    }

    [Fact]
    public void ProcessNotFound_IsTheResult()
    {
        // The given parent does have a sleeper child, but its name lacks the appended "x".
        string output = RunMain("-n", SleeperName + "x", "-p", Environment.ProcessId.ToString());

        Assert.Contains("EndType..........: ProcessNotFound", output);
    }

    [Fact]
    public void MissingTailFile_EndsTheProcessAfterTheWaitTime()
    {
        var sleeper = StartSleeper();

        // -i gives the process id; the tailed file never appears, so after one second of waiting
        // the monitored process is ended for that reason.
        string output = RunMain("-i", sleeper.Id.ToString(), "--tailTextFile", Path.Combine(dir, "never.log"), "--tailTextFileWaitTimeSec", "1");

        Assert.Contains("within 1 seconds", output);
        Assert.Contains("Canceled waiting for", output);
        Assert.Contains("TerminationReason: the tailed text file was not found in time", output);
        Assert.True(sleeper.WaitForExit(2000));
    }

    [Fact]
    public async Task FileLastWriteTime_KillsOnlyAfterTheFilesStopChanging()
    {
        var sleeper = StartSleeper();
        string log = Path.Combine(dir, "out.log");
        var writer = Task.Run(async () =>
        {
            // Five appends, 300 ms apart, keep the files changing for about 1.5 s.
            for (int i = 0; i < 5; i++) { await Task.Delay(300); File.AppendAllText(log, i + "\n"); }
        });

        // The expected range of 2 to 5 s shows that the writes held the kill back and that the 10
        // s runtime limit was not what ended the run.
        var (results, took) = Monitor("-i", sleeper.Id.ToString(), "--runtimeLimitSeconds", "10", "--fileLastWriteTime", Path.Combine(dir, "*.log") + ";1");
        await writer;

        Assert.Equal(ProcessMonitoringEndType.ProcessTerminated, results.EndType);
        Assert.StartsWith("File last write", results.TerminateReason);
        Assert.InRange(took.TotalSeconds, 2.0, 5.0);
    }

    [Fact]
    public async Task FileContainsString_FindsEscapedTextInNewFilesOnly()
    {
        var sleeper = StartSleeper();
        // old.log already holds FATAL before monitoring starts, yet it must not trigger the kill.
        File.WriteAllText(Path.Combine(dir, "old.log"), "FATAL from an earlier run\n");
        var writer = Task.Delay(300).ContinueWith(_ =>
        {
            // The first write ends with "an err" and no ";x", so at that point no search string is
            // complete in the file.
            File.WriteAllText(Path.Combine(dir, "new.log"), "all fine, an err");
            Thread.Sleep(300);
            // Only this second write completes "err;x", 300 ms later, so the match has to be found
            // in text spread over two writes.
            File.AppendAllText(Path.Combine(dir, "new.log"), ";x here\n");
        });

        // The value lists the file pattern, then the search strings FATAL and err;x, where the
        // escaped semicolon stays part of the second string.
        var (results, _) = Monitor("-i", sleeper.Id.ToString(), "--runtimeLimitSeconds", "10", "--fileContainsString", Path.Combine(dir, "*.log") + ";FATAL;err\\;x");
        await writer;

        Assert.Equal(ProcessMonitoringEndType.ProcessTerminated, results.EndType);
        // The reason gives the string unescaped, followed by the full path of the file where it
        // was found.
        Assert.EndsWith("[err;x] found in " + Path.Combine(dir, "new.log"), results.TerminateReason);
    }

    [Theory]
    [InlineData(false, "--cpuUsageLow", "5;1;0.2", "CPU usage low")]
    [InlineData(true, "--cpuUsageHigh", "20;1;0.2", "CPU usage high")]
    [InlineData(true, "--threadCpuCoreUsage", "20;1;0.2", "Thread CPU high")]
    [InlineData(false, "--memoryUsageStatic", "50;1;0.2", "Memory static")]
    [InlineData(false, "--memoryUsageHigh", "1000000;1;0.2", "Runtime limit")]
    public void UsageRules_KillWhenTheirConditionHolds(bool busy, string option, string value, string expectedReason)
    {
        // The high CPU rules need the busy loop; the low CPU and static memory rules are met by an
        // idle sleeper.
        var process = busy ? StartBusy() : StartSleeper();

        // In the memoryUsageHigh case the idle sleeper never meets the rule, so the 3 s runtime
        // limit ends the run instead, as its expected reason shows.
        var (results, _) = Monitor("-i", process.Id.ToString(), "--cpuCores", "1", "--runtimeLimitSeconds", "3", option, value);

        Assert.Equal(ProcessMonitoringEndType.ProcessTerminated, results.EndType);
        Assert.StartsWith(expectedReason, results.TerminateReason);
        Assert.True(process.WaitForExit(2000));
    }

    /// <summary>Option values take a dot as decimal separator, also on a machine whose culture uses a comma.</summary>
    [Fact]
    public void UsageRules_ReadADecimalDotInAnyCulture()
    {
        // de-DE uses a comma as its decimal separator, so "20.5" is read correctly only if the
        // option parsing ignores the current culture.
        var culture = CultureInfo.CurrentCulture;
        // The test body is reused unchanged; finally puts the culture back even when it fails.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { UsageRules_KillWhenTheirConditionHolds(true, "--cpuUsageHigh", "20.5;1;0.2", "CPU usage high"); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void KillChildProcesses_EndsTheWholeTree()
    {
        // The sleeper runs in the background and wait keeps the shell alive, so the monitored
        // shell has a sleeping child.
        var shell = Start("/bin/sh", "-c", SleeperPath.Value + " 30 & wait");
        Process? child = null;
        // Polls up to 50 times at 100 ms for a sleeper whose parent id, the fourth field of
        // /proc/<pid>/stat, is the shell's id.
        for (int i = 0; i < 50 && child == null; i++, Thread.Sleep(100))
            child = Process.GetProcessesByName(SleeperName).SingleOrDefault(p => File.ReadAllText($"/proc/{p.Id}/stat").Split(' ')[3] == shell.Id.ToString());
        Assert.NotNull(child);

        // Only the shell is monitored; --killChildProcesses has to reach the sleeper through the
        // process tree.
        var (results, _) = Monitor("-i", shell.Id.ToString(), "--runtimeLimitSeconds", "1", "--killChildProcesses");

        Assert.Contains("killed including children", results.KillProcessResult);
        Assert.True(child.WaitForExit(2000));
    }

    [Fact]
    public void SimulatedTermination_LeavesTheProcessRunning()
    {
        var sleeper = StartSleeper();

        // The runtime limit is reached and reported, but --simulateTermination leaves the process
        // alive; Dispose kills it later.
        var (results, _) = Monitor("-i", sleeper.Id.ToString(), "--runtimeLimitSeconds", "1", "--simulateTermination");

        Assert.Equal(ProcessMonitoringEndType.TerminationSimulated, results.EndType);
        Assert.StartsWith("simulated killing", results.KillProcessResult);
        Assert.False(sleeper.HasExited);
    }

    [Fact]
    public void FileMonitor_WaitsForTheFileAndReportsEachCompleteLineOnce()
    {
        string log = Path.Combine(dir, "tail.log");
        var events = new List<FileMonitoringEventArgs>();
        // The pattern matches tail.log, which does not exist yet when monitoring starts.
        using var monitor = new FileMonitor(Path.Combine(dir, "tail*.log"), false, false);
        // Events may arrive on other threads, so the list is guarded by a lock.
        monitor.FileMonitoringEvent += (_, e) => { lock (events) events.Add(e); };

        monitor.StartMonitoring(false, 100, 5, DateTime.Now);
        // By now the monitor is waiting for the file, which makes WaitingForFileWithinTimespan the
        // first event.
        Thread.Sleep(300);
        // "tw" has no newline, so it must be held back until the next write completes it.
        File.WriteAllText(log, "one\ntw");
        Thread.Sleep(400);
        // Completes "two" and adds "three"; each complete line is expected exactly once, in order.
        File.AppendAllText(log, "o\nthree\n");
        Thread.Sleep(400);
        monitor.StopMonitoring();

        Assert.Equal(new[] { FileMonitoringEventKind.WaitingForFileWithinTimespan, FileMonitoringEventKind.MonitoringStarted },
                     events.Take(2).Select(e => e.EventKind));
        Assert.Equal(FileMonitoringEventKind.MonitoringStopped, events.Last().EventKind);
        Assert.Equal(new[] { "one", "two", "three" },
                     events.Where(e => e.EventKind == FileMonitoringEventKind.NewContent).SelectMany(e => e.AddedLines));
    }
}
