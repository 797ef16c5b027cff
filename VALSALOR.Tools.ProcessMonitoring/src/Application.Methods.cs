/*
 * Holds the process monitor's command-line options as public fields that the CommandLine parser
 * fills through their Option attributes, starting from the defaults the constructor sets.
 * Threshold and file options arrive as single ';'-separated strings. Read-only properties split
 * these strings on each read into numbers and TimeSpans through ParseDouble and ParseTimespan, so
 * the properties follow any later change to the fields. A missing or unparsable part gives -1 for
 * numbers and TimeSpan.MinValue for timeouts, and an averaging span without its own part defaults
 * to a tenth of its timeout. GetUsage builds the help text from the same attributes, followed by
 * fixed usage examples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.VisualBasic;

namespace VALSALOR.Tools.ProcessMonitoring {
    
    
    /// <summary>
    /// The fields hold the raw option text. Nothing is validated when parsing ends. The derived
    /// properties further down parse again on every get, so a bad value only shows up as a fallback
    /// result when it is read.
    /// </summary>
    public class CommandlineArguments {

        #region Properties

        /// <summary>
        /// processId and processName share the mutually exclusive set "ProcessIdentifier", so the
        /// parser rejects a command line that gives both. Giving neither leaves the constructor
        /// defaults, -1 and an empty string.
        /// </summary>
        [CommandLine.Option("i", "processId",
                            HelpText = "[int] The ID of a runninig process to monitor",
                            MutuallyExclusiveSet = "ProcessIdentifier")]
        public int processId;

        [CommandLine.Option("n", "processName",
                            HelpText =
                                "[string] The Name of a process to monitor, without the .exe extension. Actually running or started later in combination with option -waitForProcess",
                            MutuallyExclusiveSet = "ProcessIdentifier")]
        public string processName;


        /// <summary>
        /// The constructor default of -1 keeps "option omitted" apart from 0, which the help text
        /// gives its own meaning. The field therefore has three distinct states: -1, 0 and a real
        /// process ID.
        /// </summary>
        [CommandLine.Option("p", "parentProcessId",
                            HelpText =
                                "[int] The process has to be a child of this parent process. When set to 0, the own parent process will be used. When omitted, the process will be searched anywhere.")]
        public int parentProcessId;

        /// <summary>
        /// The value is in milliseconds, unlike most other time options here, which are in seconds.
        /// The default of 0 comes from the constructor.
        /// </summary>
        [CommandLine.Option("w", "waitForProcess",
                            HelpText =
                                "[int] Time to wait for a matching process when specified by processName in Milliseconds. When omitted or 0, the process has already to be running. When >0 already running processes are ignored and the first new matching process within the timespan will be monitored.")]
        public int waitForProcess;

        [CommandLine.Option(null, "titlePrefix",
                            HelpText = "[string] will ad a prefix to the console windows title for identification purposes.")]
        public string titlePrefix;

        [CommandLine.Option(null, "titleExtension",
                            HelpText = "[string] will be appended to the console windows title for identification purposes.")]
        public string titleExtension;

        [CommandLine.Option(null, "saveResultsTo",
                            HelpText = "[string] relative (to the path containing ProcessMonitor.exe) path and file Name where to save the results of the monitoring")]
        public string saveResultsTo;

        [CommandLine.Option(null, "killChildProcesses", HelpText = "when the process will be terminated, all child processse are killed, too")]
        public bool killChildProcesses;

        [CommandLine.Option(null, "childProcessesWaitForEndTimeSec", HelpText = "timespan how long the program will wait for ending of child processes, after main process has ended (unit is seconds, default is 0 seconds)")]
        public int childProcessesWaitForEndTimeSec;

        [CommandLine.Option(null, "simulateTermination", HelpText = "the termination of a process will be only simulated")]
        public bool simulateTermination;

        [CommandLine.Option(null, "runtimeLimitSeconds", HelpText = "[int] the process will be killed after the speficied time in seconds")]
        public int runtimeLimitSeconds;

        [CommandLine.Option(null, "noRespondingGuiSeconds", HelpText = "[int] the process will be killed when its GUI does not respond longer then the speficied time in seconds")]
        public int noRespondingGuiSeconds;

        [CommandLine.Option(null, "waitForReturnOnExitSeconds", HelpText = "[int] seconds to wait for return keypress before ending the program. Defaults to 0 for instant exit.")]
        public int waitForReturnOnExitSeconds;

        [CommandLine.Option(null, "UseCMMStopMethod", HelpText = "[bool] if set, a special stop method will be used for cmm processes (use with param: CMMStopBatFile)")]
        public bool UseCMMStopMethod;

        [CommandLine.Option(null,
                            "CMMStopBatFile",
                            HelpText =
                                "[string] file or search mask for cmm stop bat file (use with param: UseCMMStopMethod)\r\nExample: #JobRoot_DP#\\*_STOP_CMM.bat ")]
        public string CMMStopBatFile;
        [CommandLine.Option(null,
                            "CMMStopSolidWorksOnEnd",
                            HelpText =
                                    "[bool] if set, solid works process will be killed on end, when it's running ")]
        public bool CMMStopSolidWorksOnEnd;

        [CommandLine.Option(null,
                            "KillTCServerProcessOnEnd",
                            HelpText =
                                "[bool] if set, corresponding tcserver process is searched by its Tctp id, if tcserver process was found it will be killed on end of the process\r\nRequirement: NXSyslog file has to be set as tailTextFile (see variable tailTextFile)")]
        public bool KillTCServerProcessOnEnd;
        
        
        [CommandLine.Option(null,
                            "cpuCores",
                            HelpText =
                                "[int] number of CPU Cores the process will use, needed for correct calculation of CPU-UsagePercent. If omitted or 0, all available Cores are used.")]
        public int cpuCores;

        /// <summary>
        /// This is the raw text "percent;timeoutSec;averagingSec". cpuUsageHighPercent reads part
        /// 1, cpuUsageHighTimespan reads part 2 and cpuUsageHighAveragingTimespan reads the
        /// optional part 3. cpuUsageLow, cpuUsageStatic, threadCpuCoreUsage and the three memory
        /// options follow the same three-part layout.
        /// </summary>
        [CommandLine.Option(null,
                            "cpuUsageHigh",
                            HelpText =
                                "[percent;timeoutSec(;averagingTimespanSec)] the Process will be killed if the CPU-Usage is higher then [percent] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string cpuUsageHigh;

        [CommandLine.Option(null,
                            "cpuUsageLow",
                            HelpText =
                                "[percent;timeoutSec(;averagingTimespanSec)] the Process will be killed if the CPU-Usage is lower then [percent] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string cpuUsageLow;

        [CommandLine.Option(null,
                            "cpuUsageStatic",
                            HelpText =
                                "[percentOffset;timeoutSec(;averagingTimespanSec)] the Process will be killed if the CPU-Usage stays withing -/+ [percentOffset] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string cpuUsageStatic;

        [CommandLine.Option(null,
                            "threadCpuCoreUsage",
                            HelpText =
                                "[percent;timeoutSec(;averagingTimespanSec)] the Process will be killed if the CpuCore-Usage of a single Thread is higher then [percent] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string threadCpuCoreUsage;

        /// <summary>
        /// The long option name usePrivateWorkingSet differs from the field name. Users must type
        /// the option name, while code reads memoryUsePrivateWorkingSet.
        /// </summary>
        [CommandLine.Option(null,
                            "usePrivateWorkingSet",
                            HelpText = "use the private memory working set only (instead of the complete working set including shared memory)")]
        public bool memoryUsePrivateWorkingSet;

        [CommandLine.Option(null,
                            "memoryUsageHigh",
                            HelpText =
                                "[megabytes;timeoutSec(;averagingTimespanSec)] the Process will be killed if the memory-Usage is higher then [megabytes] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string memoryUsageHigh;

        [CommandLine.Option(null,
                            "memoryUsageLow",
                            HelpText =
                                "[megabytes;timeoutSec(;averagingTimespanSec)] the Process will be killed if the memory-Usage is Lower then [megabytes] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string memoryUsageLow;

        [CommandLine.Option(null,
                            "memoryUsageStatic",
                            HelpText =
                                "[megabytesOffset;timeoutSec(;averagingTimespanSec)] the Process will be killed if the memory-Usage stays within +/- [megabytesOffset] for longer then [timeoutSec] Seconds. Each measure is an average over a timespan of [averagingTimespanSec] milliseconds, which defaults to 1/10 [timeoutSec].")]
        public string memoryUsageStatic;


        [CommandLine.Option(null,
                            "monitorExistingFiles",
                            HelpText = "if set, previously existing files are monitored, too by [fileLastWriteTime] and [fileContainsString], if omitted only new created files will be monitored")]
        public bool monitorExistingFiles;

        /// <summary>
        /// This is only the path or mask text. The field is not split into parts here.
        /// </summary>
        [CommandLine.Option(null,
                            "tailTextFile",
                            HelpText =
                                "[C:\\temp\\MyProcess*.log] find the first file in [C:\\temp\\] [C:\\temp\\.\\MyProcess*.log] find the first file in any sub dirs [C:\\temp\\....]. File will be monitored and new content will be printed to the console of ProcessMonitor Window.")]
        public string tailTextFile;

        [CommandLine.Option(null,
                            "tailForceMilliseconds",
                            HelpText =
                                    "[int] interval in milliseconds the file will be forced tailed without detected changes. #Default:[5000 milliseconds]. #Doc:[Value 0 deactivates this methode]")]
        public int tailForceMilliseconds;

        [CommandLine.Option(null,
                            "tailTextFileWaitTimeSec",
                            HelpText =
                                    "[int] interval in seconds until the process monitor searches for the tailTextFile. If the file was not found, the Process Monitor will stop and kill all monitored processes. #Default:[-1 seconds]. #Doc:[Value -1 deactivates this methode]")]
        public int tailTextFileWaitTimeSec;

        [CommandLine.Option(null,
                            "tailTextFile_log",
                            HelpText =
                                "[%JobRoot_DP%\\JobTemp\\NxSyslogContainsTimeStamps_log.txt] if variable is set, a log file with the tailed file and included timestamps will be created")]
        public string tailTextFile_log;

        [CommandLine.Option(null,
                            "duraTimeSpanIfGreaterThen",
                            HelpText =
                                "[1000] if variable is set, duration time will be printed out, if duration is greater then the defined time (in milliseconds), -1 is off")]
        public int duraTimeSpanIfGreaterThen;

        /// <summary>
        /// The raw ignore list is kept unsplit. This class never parses it, so its wildcard and
        /// "\;" escape rules are not applied by any property shown here.
        /// </summary>
        [CommandLine.Option(null,
                            "fileTailLines_ignoreList",
                            HelpText =
                                "[*ignore Test Line 1*;*ignore Text \\; line 2*;*ignore * line 3*] " +
                                "defines strings that will NOT be printed in the cmd window and NOT in the logfile if they match with the current line, " +
                                "you can use wildcards (case insensitive, use * and ? as placeholder), use ';' to define mutiple ignore match keys to use ';' as a string, escape it with  '\\' (example: stri\\;ng1;string2 ) ")]
        public string fileTailLines_ignoreList;

        /// <summary>
        /// The raw text is "mask;timeoutSec". fileModifyDateStaticFilemask takes the part before
        /// the first ';', and fileModifyDateStaticTimespan reads part 2 as seconds.
        /// </summary>
        [CommandLine.Option(null,
                            "fileLastWriteTime",
                            HelpText =
                                "[x:\\path\\filemask*.log;timeoutSec] search for all files in [x:\\path\\] [x:\\path\\.\\filemask*.log;timeoutSec] search for all files including any subdirs of [x:\\path\\....]. The process will be killed if none of the files specified by the [filemask] is changed longer then specified by [timeoutSec]")]
        public string fileLastWriteTime;

        /// <summary>
        /// The raw text is "mask;String1;String2...". fileContainsStringFilemask takes the mask,
        /// and fileContainsStringStrings returns the remaining strings with "\;" escapes turned
        /// into literal semicolons.
        /// </summary>
        [CommandLine.Option(null,
                            "fileContainsString",
                            HelpText =
                                "[x:\\path\\filemask*.*log*;String1(;String2;StringN)] search for first file 'filemask*.*log*' in path x:\\path [x:\\path\\.\\filemask*.*log*;String1(;String2;StringN)] search for first file 'filemask*.*log*' in any subdir begining with path [x:\\path\\....]. The process will be killed if one of the files specified by the [filemask] conains any of the specified strings. Caution: if a String contains a semicolon you have to escape it with a backslash (like this \\;), otherwise the String will be split into two strings!")]
        public string fileContainsString;
        #endregion


        #region Constructors

        /// <summary>
        /// Initialized all values to those of ProcessMonitor
        /// </summary>
        /// <remarks>Set all defaults shown in the value description</remarks>
        public CommandlineArguments() {
            // An invalid ID of -1 means no process ID was given, because processName and processId
            // are alternatives.
            processId = -1;
            processName = string.Empty;
            // The default is -1 and not 0, since 0 is a meaningful value for this option.
            parentProcessId = -1;
            waitForProcess = 0;

            titlePrefix = "";
            titleExtension = "";
            saveResultsTo = "";

            killChildProcesses = false;
            childProcessesWaitForEndTimeSec = 0;
            simulateTermination = false;
            // A default of -1 is used for both runtime limits, so an omitted option stays apart
            // from an explicit 0.
            runtimeLimitSeconds = -1;
            noRespondingGuiSeconds = -1;
            waitForReturnOnExitSeconds = 0;

            UseCMMStopMethod = false;
            CMMStopBatFile = "";
            CMMStopSolidWorksOnEnd = false;
            KillTCServerProcessOnEnd = false;

            cpuCores = 0;
            // Empty threshold strings make every derived property fall back. The percent and
            // megabyte values become -1, and the timeouts become TimeSpan.MinValue.
            cpuUsageHigh = "";
            cpuUsageLow = "";
            cpuUsageStatic = "";
            threadCpuCoreUsage = "";
            memoryUsePrivateWorkingSet = false;
            memoryUsageHigh = "";
            memoryUsageLow = "";
            memoryUsageStatic = "";

            monitorExistingFiles = false;
            tailTextFile = "";
            // The default of 5000 ms matches the "#Default" stated in the option's help text.
            tailForceMilliseconds = 5000;
            // The default of -1 matches the value the help text names as switching the search
            // timeout off.
            tailTextFileWaitTimeSec = -1;
            tailTextFile_log = "";
            duraTimeSpanIfGreaterThen = -1;
            fileTailLines_ignoreList = "";
            fileLastWriteTime = "";
            fileContainsString = "";
        }
        #endregion


        #region Read-Only Properties

        #region CPU

        /// <value>If more then one CPU core is used, the usage will be calculated with this value</value>
        /// <returns>the CPU usage</returns>
        public double cpuUsageHighPercent { get => ParseDouble(cpuUsageHigh); }

        /// <summary>
        /// Part 2 is read as seconds and converted to milliseconds. For "95;30" the result is 30
        /// seconds, and for "95" alone it is TimeSpan.MinValue.
        /// </summary>
        public TimeSpan cpuUsageHighTimespan { get => ParseTimespan(cpuUsageHigh, 2); }

        /// <summary>
        /// The fallback is computed on every read, even when part 3 exists. For "95;30" it is 30000
        /// ms / 10 = 3 seconds, and for "95;30;2" part 3 wins with 2 seconds. Without a timeout
        /// part the fallback is a tenth of TimeSpan.MinValue, which is a negative span.
        /// </summary>
        public TimeSpan cpuUsageHighAveragingTimespan => ParseTimespan(cpuUsageHigh, 3, TimeSpan.FromMilliseconds(cpuUsageHighTimespan.TotalMilliseconds / 10d));

        public double cpuUsageLowPercent { get => ParseDouble(cpuUsageLow); }

        public TimeSpan cpuUsageLowTimespan { get => ParseTimespan(cpuUsageLow, 2); }

        public TimeSpan cpuUsageLowAveragingTimespan => ParseTimespan(cpuUsageLow, 3, TimeSpan.FromMilliseconds(cpuUsageLowTimespan.TotalMilliseconds / 10d));

        /// <summary>
        /// For the static option, part 1 is a +/- offset and not a level. For "5;60" the result is
        /// 5 percent either way.
        /// </summary>
        public double cpuUsageStaticPercentOffset { get => ParseDouble(cpuUsageStatic); }

        public TimeSpan cpuUsageStaticTimespan { get => ParseTimespan(cpuUsageStatic, 2); }

        public TimeSpan cpuUsageStaticAveragingTimespan => ParseTimespan(cpuUsageStatic, 3, TimeSpan.FromMilliseconds(cpuUsageStaticTimespan.TotalMilliseconds / 10d));


        /// <summary>CPU usage of a Thread must be the specified value of a whole CPU Core.</summary>
        /// <returns>the CPU usage</returns>
        public double threadCpuCoreUsagePercent { get => ParseDouble(threadCpuCoreUsage); }

        public TimeSpan threadCpuCoreUsageTimespan { get => ParseTimespan(threadCpuCoreUsage, 2); }

        /// <summary>
        /// Part 3 is parsed as seconds, the same as the timeout part. For "90;30;2" the result is 2
        /// seconds, and for "90;30" it is 3 seconds.
        /// </summary>
        public TimeSpan threadCpuCoreUsageAveragingTimespan => ParseTimespan(threadCpuCoreUsage,
                                                                             3,
                                                                             TimeSpan.FromMilliseconds(
                                                                                 threadCpuCoreUsageTimespan.TotalMilliseconds / 10d));

        #endregion


        #region Memory

        /// <summary>
        /// Part 1 of memoryUsageHigh is read in megabytes with the invariant culture. For example,
        /// "512.5;60" gives 512.5.
        /// </summary>
        public double memoryUsageHighMegabytes { get => ParseDouble(memoryUsageHigh); }

        public TimeSpan memoryUsageHighTimespan { get => ParseTimespan(memoryUsageHigh, 2); }

        public TimeSpan memoryUsageHighAveragingTimespan => ParseTimespan(memoryUsageHigh,
                                                                          3,
                                                                          TimeSpan.FromMilliseconds(memoryUsageHighTimespan.TotalMilliseconds / 10d));

        public double memoryUsageLowMegabytes { get => ParseDouble(memoryUsageLow); }

        public TimeSpan memoryUsageLowTimespan { get => ParseTimespan(memoryUsageLow, 2); }

        public TimeSpan memoryUsageLowAveragingTimespan => ParseTimespan(memoryUsageLow, 3, TimeSpan.FromMilliseconds(memoryUsageLowTimespan.TotalMilliseconds / 10d));

        /// <summary>
        /// For "10;120;5" the static offset is 10 MB. memoryUsageStaticTimespan gives 120 seconds,
        /// and memoryUsageStaticAveragingTimespan gives 5 seconds instead of the 12-second default.
        /// </summary>
        public double memoryUsageStaticMegabytesOffset { get => ParseDouble(memoryUsageStatic); }

        public TimeSpan memoryUsageStaticTimespan { get => ParseTimespan(memoryUsageStatic, 2); }

        public TimeSpan memoryUsageStaticAveragingTimespan => ParseTimespan(memoryUsageStatic,
                                                                            3,
                                                                            TimeSpan.FromMilliseconds(
                                                                                memoryUsageStaticTimespan.TotalMilliseconds / 10d));

        #endregion


        #region FileMonitoring

        /// <summary>
        /// The mask is everything before the first ';', and the result is empty when the text holds
        /// no ';'. Because a plain Split is used, a "\;" inside the mask itself is cut at that
        /// semicolon.
        /// </summary>
        public string fileModifyDateStaticFilemask => fileLastWriteTime.Contains(";") ? fileLastWriteTime.Split(';')[0] : "";

        /// <summary>
        /// For "c:\path\*.log;60" this gives 60 seconds. Text without a second part gives
        /// TimeSpan.MinValue.
        /// </summary>
        public TimeSpan fileModifyDateStaticTimespan { get => ParseTimespan(fileLastWriteTime, 2); }

        /// <summary>
        /// The mask is taken the same way as fileModifyDateStaticFilemask: the part before the
        /// first ';', or empty when there is none.
        /// </summary>
        public string fileContainsStringFilemask => fileContainsString.Contains(";") ? fileContainsString.Split(';')[0] : "";

        public IEnumerable<string> fileContainsStringStrings
        {
            get
            {
                // Strings.InStr returns a 1-based position, with 0 when there is no ';'. Used as a
                // 0-based Substring start, that position begins just after the first ';', so the
                // mask is dropped.
                int indexOf = Strings.InStr(fileContainsString, ";");
                if (indexOf > 0)
                {
                    // Character 250 is only a temporary split marker. It lets plain semicolons be
                    // split while escaped ones survive the split.
                    var tempSeparator = Convert.ToChar(250);
                    // First each "\;" is hidden as "\\:". Then each remaining ';' becomes the
                    // marker, the hidden sequences are restored to ';', and the text is split on
                    // the marker. For example, "error #7520;exception\; giving up" yields "error
                    // #7520" and "exception; giving up". A trailing ';' produces an empty last
                    // string.
                    return new StringBuilder(fileContainsString.Substring(indexOf)).Replace(@"\;", @"\\:").Replace(";", tempSeparator.ToString()).Replace(@"\\:", ";")
                        .ToString().Split(tempSeparator);
                }
                else
                {
                    // Without a ';' there are no search strings. Callers get an empty list rather
                    // than null.
                    return new List<string>();
                }
            }
        }

        #endregion
        #endregion


        #region Methods

        /// <summary>This will return a nice documentation of all command-line arguments.</summary>
        /// <param name="MaximumDisplayWidth">maximum width of the formatted text</param>
        /// <returns>formated document</returns>
        public string GetUsage(int MaximumDisplayWidth) {
            // HelpText collects the pre-option lines, the option list and the post-option lines in
            // the order they are added. MaximumDisplayWidth controls where the long help texts
            // wrap.
            var help = new CommandLine.Text.HelpText("Documentation for JFProcessMonitor");
            help.MaximumDisplayWidth = MaximumDisplayWidth;
            help.AddPreOptionsLine("--------------------------------------------------");
            help.AddPreOptionsLine("");
            help.AddPreOptionsLine("short options are prefixed with a single hypen  (-i)");
            help.AddPreOptionsLine("long options are prefixed with a double hypen   (--processId)");
            help.AddPreOptionsLine("values can be separated with a space or a equal (--processId=414 -p 354)");
            help.AddPreOptionsLine("fractional double values are written as 2.75 (--cpuUsageLowPercent 2.75)");
            help.AddPreOptionsLine("");
            // This must be set before AddOptions so that each option is followed by a blank line.
            help.AdditionalNewLineAfterOption = true;
            // AddOptions reads the Option attributes on this instance's fields. Any change to an
            // attribute's HelpText therefore shows up here with no further edits.
            help.AddOptions(this);
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("some usage examples");
            help.AddPostOptionsLine("-------------------");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor --processId 1753 --runtimeLimitSeconds 60");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("monitors an existing process with PID 1753. The process will be terminated when running longer then 60 seconds.");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor --processName worker --killChildProcesses --cpuCores 1 --cpuUsageHigh 95;30");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("monitors an existing process named worker.exe, which is a child process of the own parent process. The process will be terminated with all its child processes when the cpu usage is beyound 95% for a time longer then 30 seconds. Each measure will be an average of 3 seconds (10% of the timeout). The process will only use one CPU core.");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor -n worker -p 0 -w 2500 --memoryUsageStatic 10;120;5");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("will monitor a process named worker.exe, which should start within 2500ms as a child of the own parent process. This process will be terminated if its memory usage stays static for more then 120sec within a range of +/- 10MB. Each measure will be an average of 5 seconds.");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor -n worker -w 2500 --parentProcessId 846 --cpuUsageLow 2;600");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("will monitor a process named worker.exe, which should start within 2500ms as a child of the process with ID 846. This process will be terminated if its cpu usage keeps lower then 2% for more then 600sec. Each measure will be an average of 60 seconds (10% of the timeout).");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor -i 1000 --threadCpuCoreUsage 90;30;2");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("will monitor an existing process with the ID 1000. This process will be terminated if one of its threads uses more then 90% of a single CPU-Core for more then 30sec. Each measure will be an average of 2 seconds.");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor -i 1000 --fileLastWriteTime \"c:\\path\\to files\\*.log;60\"");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("will monitor an existing process with the ID 1000. This process will be terminated when no file named [*.log] in [C:\\path\\to files] is modified for longer then 60 seconds. Only files created after monitoring starts are watched.");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("JFProcessMonitor -i 1000 --monitorExistingFiles --fileContainsString \"c:\\path\\to files\\*.log;error #7520;failing process;exception\\; giving up\"");
            help.AddPostOptionsLine("");
            help.AddPostOptionsLine("will monitor an existing process with the ID 1000. This process will be terminated if any of the strings [error #7520], [failing process] or [exception; giving up] is found in any file [*.log] in [C:\\path\\to files]. Previously existing files are monitored, too.");
            help.AddPostOptionsLine("");
            // The HelpText object is returned where a string is expected, so its rendered text
            // becomes the result.
            return help;
        }


        #region parse values

        /// <summary>
        /// Returns the 1-based argumentNumber-th ';'-separated part parsed as a double, or
        /// defaultValue (-1) when the part is missing or unparsable. The part is parsed with the
        /// invariant culture, so "2.75" is read as 2.75 on every machine. An empty string splits
        /// into one empty part, which fails to parse and gives the
        /// default.
        /// </summary>
        private double ParseDouble(string str, int argumentNumber = 1, double defaultValue = -1d) {
            string[] arr = str.Split(';');
            // Argument numbers are 1-based, so 0, a negative number or a part beyond the split
            // length gives the default.
            if ((argumentNumber > 0 & argumentNumber <= arr.Length)) {
                // NumberStyles.Float accepts a sign, an exponent and surrounding spaces, but no
                // thousands separators. So "1,000" parses to -1, while "1e3" parses to 1000.
                if (double.TryParse(arr[argumentNumber - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed)) {
                    return parsed;
                }
                else {
                    return defaultValue;
                }
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        /// This works like ParseDouble, but it parses with the current culture and returns 1
        /// instead of -1 when the part is missing or invalid.
        /// </summary>
        private int ParseInt32(string str, int argumentNumber = 1, int defaultValue = 1) {
            var arr = str.Split(';');
            if ((argumentNumber > 0 & argumentNumber <= arr.Length)) {
                if (int.TryParse(arr[argumentNumber - 1], out int parsed)) {
                    return parsed;
                }
                else {
                    return defaultValue;
                }
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        /// Timeouts default to TimeSpan.MinValue, so "missing" can be told apart from a real
        /// zero-second span.
        /// </summary>
        private TimeSpan ParseTimespan(string str, int argumentNumber = 1) => ParseTimespan(str, argumentNumber, TimeSpan.MinValue);

        private TimeSpan ParseTimespan(string str, int argumentNumber, TimeSpan defaultValue) {
            // ParseDouble returns -1 when the part is missing or invalid, so any negative result,
            // given or derived, falls through to defaultValue.
            double value = ParseDouble(str, argumentNumber);
            if (value >= 0d) {
                // The seconds are turned into whole milliseconds, with Convert.ToInt32 rounding to
                // the nearest value and ties going to even: 1.2345 s becomes 1234 ms. A value
                // above 2147483.647 seconds exceeds Int32.MaxValue ms and throws an
                // OverflowException.
                return TimeSpan.FromMilliseconds(Convert.ToInt32(value * 1000d));
            }
            else {
                return defaultValue;
            }
        }
        #endregion

        #endregion
    }
}
