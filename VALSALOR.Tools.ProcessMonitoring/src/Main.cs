/*
 * Console front end for the process monitor. Start parses the arguments into the shared static
 * clArgs, builds settings through ConfigurationFactory, optionally creates a tail file monitor,
 * wires the monitor's events to the static handlers below and runs it, then prints and optionally
 * saves the results. During the run the handlers report progress, keep the window title current
 * through ConsoleTitle, and turn key presses into cancel or kill requests. Tailed lines pass a
 * lazily loaded ignore list and are timestamped and echoed to the console and an optional log
 * file, with gaps between lines reported as bucketed duration ranges. When arguments are missing
 * or do not parse, usage text is printed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.CompilerServices;

namespace VALSALOR.Tools.ProcessMonitoring {
  public class Main {

    /// <summary>
    /// Single title builder shared by the handlers; its status text changes as the process is
    /// searched for and then located.
    /// </summary>
    private static ConsoleTitle consoleTitle_obj = new ConsoleTitle();

    /// <summary>
    /// Builds the console window title from an optional prefix, extension and status. Every
    /// property setter calls Update, so each change rewrites the title immediately.
    /// </summary>
    private class ConsoleTitle {

      private string TitleExtension_lp;
      private string TitlePrefix_lp;

      private string Status_lp;

      public ConsoleTitle() {
      }

      public string TitleExtension {
        get { return TitleExtension_lp; }
        set { TitleExtension_lp = value; Update(); }
      }

      public string TitlePrefix {
        get { return TitlePrefix_lp; }
        set { TitlePrefix_lp = value; Update(); }
      }

      public string Status {
        get { return Status_lp; }
        set { Status_lp = value; Update(); }
      }

      /// <summary>
      /// Empty parts are skipped along with their separator. For example, prefix "A", an empty
      /// extension and status "S" give "A - ProcessMonitor - S", followed by the key help.
      /// </summary>
      public void Update() {
        System.Text.StringBuilder title = new System.Text.StringBuilder("");
        if(!string.IsNullOrEmpty(TitlePrefix)) {
          title.Append(TitlePrefix).Append(" - ");
        }

        title.Append("ProcessMonitor");

        if(!string.IsNullOrEmpty(TitleExtension)){
          title.Append(" - ").Append(TitleExtension);
        }

        if(!string.IsNullOrEmpty(Status)) {
          title.Append(" - ").Append(Status);
        }

        // add standard informations
        title.Append("  -  Keys: [i] = Info; [q] = Quit; [Ctrl-k] = KillProcess");

        System.Console.Title = title.ToString();
      }
    }

    /// <summary>
    /// Shared argument set. Start fills it through the parser, and the event handlers later read
    /// options from it such as the log path, the ignore list and the tail settings.
    /// </summary>
    public static CommandlineArguments clArgs = new CommandlineArguments();
    private class intClass {
      public int value;
      public intClass(int value) {
        this.value = value;
      }
    }
    /// <summary>
    /// Time of the last non-ignored tailed line. DateTime.MinValue means no line has been written
    /// yet, which suppresses gap reporting for the first line.
    /// </summary>
    private static DateTime lastWriteTime {
      get {
        return _lastWriteTime;
      }
      set {
        _lastWriteTime = value;
      }
    }
    /// <summary>
    /// Set when tail monitoring starts. While it is still MinValue, the entire duration is reported
    /// as zero.
    /// </summary>
    private static DateTime firstWriteTime {
      get {
        return _firstWriteTime;
      }
      set {
        _firstWriteTime = value;
      }
    }

    private static DateTime _lastWriteTime = DateTime.MinValue;
    private static DateTime _firstWriteTime = DateTime.MinValue;

    /// <summary>
    /// Prints and logs a message for each file monitor event kind. The console colour is saved
    /// first and restored after the switch, so each kind's colour affects only its own output.
    /// </summary>
    private static void FileMonitoringEventHandler(object sender, VALSALOR.Tools.ProcessMonitoring.FileMonitoring.FileMonitoringEventArgs e) {

      ConsoleColor foregroundColorSave = Console.ForegroundColor;
      switch(e.EventKind) {
        case FileMonitoring.FileMonitoringEventKind.WaitingForFile:
          Console.ForegroundColor = ConsoleColor.DarkCyan;
          WriteLineToConsoleAndLog(string.Format("Waiting for {0} to be monitored", e.FilePath), e.FilePath);
          break;
        case FileMonitoring.FileMonitoringEventKind.WaitingForFileWithinTimespan:
          Console.ForegroundColor = ConsoleColor.DarkCyan;
          WriteLineToConsoleAndLog(string.Format("Waiting for {0} to be monitored within {1} seconds", e.FilePath, e.FileWaitTimeSec.ToString()), e.FilePath);
          break;
        case FileMonitoring.FileMonitoringEventKind.WaitingForFileCanceled:
          Console.ForegroundColor = ConsoleColor.DarkCyan;
          WriteLineToConsoleAndLog(string.Format("Canceled waiting for {0} to be monitored", e.FilePath), e.FilePath);
          break;
        case FileMonitoring.FileMonitoringEventKind.MonitoringStarted:
          Console.ForegroundColor = ConsoleColor.DarkCyan;
          WriteLineToConsoleAndLog(string.Format("Started tail monitoring of {0}", e.FilePath), e.FilePath);
          // Starting point for the "Duration entire" figure shown on later gap lines and on stop.
          firstWriteTime = DateTime.Now;
          break;
        case FileMonitoring.FileMonitoringEventKind.MonitoringStopped:
          Console.ForegroundColor = ConsoleColor.DarkCyan;
          WriteLineToConsoleAndLog(string.Format("Ended tail monitoring of {0}", e.FilePath), e.FilePath);
          TimeSpan timeSpanEntire_lp = new TimeSpan(0, 0, 0);
          if(firstWriteTime.CompareTo(System.DateTime.MinValue) != 0) {
            timeSpanEntire_lp = DateTime.Now - firstWriteTime;
          }
          // Range and gap are zero here, so only the total monitoring time carries information in
          // this summary line.
          DurationAndRangeToConsoleAndLog(0, 0, new TimeSpan(0, 0, 0), timeSpanEntire_lp, e.FilePath);
          if(!string.IsNullOrEmpty(clArgs.tailTextFile_log)) {
            WriteLineToConsoleAndLog(string.Format("Tail monitoring logfile: {0}", clArgs.tailTextFile_log), e.FilePath);
          }
          break;
        case FileMonitoring.FileMonitoringEventKind.NewContent:
          Console.ForegroundColor = ConsoleColor.Cyan;

          foreach(string line in e.AddedLines) {
            // Ignored lines are neither printed nor logged and do not update lastWriteTime, so the
            // next reported gap spans across them.
            if(FileLineIgnore(line) == false) {
              DateTime currDtTm_lp = System.DateTime.Now;
              // Rebuilding from components drops ticks below one millisecond, so the stored time
              // matches the millisecond precision of the printed timestamp.
              currDtTm_lp = new System.DateTime(currDtTm_lp.Year, currDtTm_lp.Month, currDtTm_lp.Day, currDtTm_lp.Hour, currDtTm_lp.Minute, currDtTm_lp.Second, currDtTm_lp.Millisecond);
              // Gap reporting needs a previous line and a threshold of at least 0. A threshold of
              // -1 turns it off, and 0 reports a gap before every line after the first.
              if(lastWriteTime.CompareTo(System.DateTime.MinValue) > 0 && clArgs.duraTimeSpanIfGreaterThen > -1) {

                TimeSpan timeSpanCurr_lp = currDtTm_lp - lastWriteTime;

                if(timeSpanCurr_lp.TotalMilliseconds >= clArgs.duraTimeSpanIfGreaterThen) {
                  double range_begin_lp = 0;
                  double range_end_lp = 0;

                  // Buckets the gap into a range: 1-second steps up to 10 s, 10-second steps up to
                  // 60 s, and 60-second steps beyond. For example, 3.4 s gives 3-4, 25 s gives
                  // 20-30 and 125 s gives 120-180. An exact multiple ends at itself, so 10 s gives
                  // 9-10.
                  if(timeSpanCurr_lp.TotalSeconds <= 10) {
                    double remainder_lp = timeSpanCurr_lp.TotalSeconds % 1;
                    if(remainder_lp == 0) {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds;
                    } else {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds - remainder_lp + 1;
                    }
                    range_begin_lp = range_end_lp - 1;
                  } else if(timeSpanCurr_lp.TotalSeconds >= 10 && timeSpanCurr_lp.TotalSeconds <= 60) {
                    double remainder_lp = timeSpanCurr_lp.TotalSeconds % 10;
                    if(remainder_lp == 0) {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds;
                    } else {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds - remainder_lp + 10;
                    }
                    range_begin_lp = range_end_lp - 10;
                  } else if(timeSpanCurr_lp.TotalSeconds > 60) {
                    double remainder_lp = timeSpanCurr_lp.TotalSeconds % 60;
                    if(remainder_lp == 0) {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds;
                    } else {
                      range_end_lp = timeSpanCurr_lp.TotalSeconds - remainder_lp + 60;
                    }
                    range_begin_lp = range_end_lp - 60;
                  }

                  TimeSpan timeSpanEntireCurr_lp = new TimeSpan(0, 0, 0);
                  if(firstWriteTime.CompareTo(System.DateTime.MinValue) != 0) {
                    timeSpanEntireCurr_lp = currDtTm_lp - firstWriteTime;
                  }
                  DurationAndRangeToConsoleAndLog(range_begin_lp, range_end_lp, timeSpanCurr_lp, timeSpanEntireCurr_lp, e.FilePath);
                }
              }

              // Printed after any gap summary, so the duration line appears above the line that
              // ended the gap.
              WriteLineToConsoleAndLog(currDtTm_lp.ToString("yy-MM-dd HH:mm:ss.fff") + " :: " + line, e.FilePath);

              // Only printed lines advance the reference point for the next gap.
              lastWriteTime = currDtTm_lp;
            }
          }

          break;
        case FileMonitoring.FileMonitoringEventKind.Failure:
          Console.ForegroundColor = ConsoleColor.Red;
          // The console shows only the file name, while the full path is still passed on for the
          // log path substitution.
          WriteLineToConsoleAndLog(string.Format("{0}: {1}", System.IO.Path.GetFileName(e.FilePath), e.FailureMessage), e.FilePath);

          break;
      }
      Console.ForegroundColor = foregroundColorSave;
    }

    /// <summary>
    /// Cache for the results file path. It is computed once under the lock on first request and
    /// reused both for Run and for the final save.
    /// </summary>
    private static string saveResultsToFile_DPNE_value;
    private static bool saveResultsToFile_DPNE_loaded;
    private static readonly object saveResultsToFile_DPNE_lock = new object();

    /// <summary>
    /// Returns an empty string when no results file was requested.
    /// </summary>
    public static string SaveResultsToFile_DPNE() {
      lock(saveResultsToFile_DPNE_lock) {
        if(!saveResultsToFile_DPNE_loaded) {
          saveResultsToFile_DPNE_loaded = true;
          saveResultsToFile_DPNE_value = SaveResultsToFile_DPNE_get();
        }
      }
      return saveResultsToFile_DPNE_value;
    }

    private static string SaveResultsToFile_DPNE_get() {
      if(string.IsNullOrEmpty(clArgs.saveResultsTo)) {
        return "";
      } else {
        // Relative names resolve against the executable's folder. Path.Combine returns the second
        // argument unchanged when it is rooted, so an absolute path is used as given.
        return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), clArgs.saveResultsTo);
      }
    }

    /// <summary>
    /// With no arguments the parser is not run and cmdArgsOK stays false, so usage is printed. Any
    /// exception escaping the run is caught, and only its source and message are written, so the
    /// method returns normally.
    /// </summary>
    [STAThread()]
    public static void Start(string[] args) {
      // Recorded before parsing, so the start time and duration in the info display cover the
      // whole run.
      Tools_cls.ProcessMonitorStartTime = DateTime.Now;

      bool cmdArgsOK = false;
      try {
        if(args.Length > 0) {
          CommandLine.CommandLineParserSettings parserSettings = new CommandLine.CommandLineParserSettings();
          // Option names are matched without regard to case.
          parserSettings.CaseSensitive = false;
          parserSettings.MutuallyExclusive = true;

          CommandLine.CommandLineParser clArgsCmdParser = new CommandLine.CommandLineParser(parserSettings);
          cmdArgsOK = clArgsCmdParser.ParseArguments(args, clArgs);
        }

        if(cmdArgsOK == true) {

          Configuration.MonitoringSettings monSettings = ConfigurationFactory.BuildConfiguration(clArgs);

          // Each assignment refreshes the window title through the setters.
          consoleTitle_obj.TitleExtension = clArgs.titleExtension;
          consoleTitle_obj.TitlePrefix = clArgs.titlePrefix;

          AbortConditionMonitoring.IFileMonitor fileMonitor = null;
          // The file monitor exists only when a tail file is given. It is not started here but in
          // ProcessMonitorProcessLocated, once the process start time is known.
          if(!string.IsNullOrEmpty(clArgs.tailTextFile)) {
            fileMonitor = new FileMonitoring.FileMonitor(clArgs.tailTextFile, clArgs.UseCMMStopMethod, clArgs.KillTCServerProcessOnEnd);
            fileMonitor.FileMonitoringEvent += new AbortConditionMonitoring.IFileMonitor.FileMonitoringEventEventHandler(FileMonitoringEventHandler);
          }

          ProcessLocation.IProcessMonitor processMonitor = new ProcessLocation.ProcessMonitor();
          processMonitor.SearchingForProcess += new ProcessLocation.IProcessMonitor.SearchingForProcessEventHandler(ProcessMonitorSearchingForProcess);
          processMonitor.ProcessLocated += new ProcessLocation.IProcessMonitor.ProcessLocatedEventHandler(ProcessMonitorProcessLocated);

          processMonitor.AbortConditionMonitorTriggered += new ProcessLocation.IProcessMonitor.AbortConditionMonitorTriggeredEventHandler(ProcessMonitorAbortConditionMonitorTriggered);
          processMonitor.ProcessMonitoringStarted += new ProcessLocation.IProcessMonitor.ProcessMonitoringStartedEventHandler(ProcessMonitorProcessMonitoringStarted);
          processMonitor.ProcessMonitoringLoop += new ProcessLocation.IProcessMonitor.ProcessMonitoringLoopEventHandler(ProcessMonitorProcessMonitoringLoop);
          processMonitor.KillingProcess += new ProcessLocation.IProcessMonitor.KillingProcessEventHandler(ProcessMonitorKillingProcess);

          // Passed by ref so Run can replace or clear the monitor; the cleanup below acts on
          // whatever reference comes back. The results path is resolved here and cached for the
          // later save.
          Results.ProcessMonitoringResults monResult = processMonitor.Run(monSettings, ref fileMonitor, SaveResultsToFile_DPNE());

          if(fileMonitor != null) {
            fileMonitor.StopMonitoring();
            // Removing a newly created delegate works because delegates compare equal when they
            // wrap the same static method.
            fileMonitor.FileMonitoringEvent -= new AbortConditionMonitoring.IFileMonitor.FileMonitoringEventEventHandler(FileMonitoringEventHandler);
            fileMonitor.Dispose();
          }

          Console.WriteLine();
          Console.WriteLine("Monitoring results:");
          Console.WriteLine(" - EndType..........: " + monResult.EndType.ToString());
          Console.WriteLine(" - TerminationReason: " + monResult.TerminateReason);
          if(!string.IsNullOrEmpty(monResult.KillProcessResult)) {
            Console.WriteLine(" - KillProcessResult: " + monResult.KillProcessResult);
          }
          Console.WriteLine();

          // Written to the same cached path that was passed to Run.
          if(!string.IsNullOrEmpty(clArgs.saveResultsTo)) {
            monResult.ToFile(SaveResultsToFile_DPNE());
          }

          // Waits until the deadline or a key press, polling every 10 ms. With redirected input
          // KeyAvailable is not consulted, so only the deadline ends the wait.
          if(clArgs.waitForReturnOnExitSeconds > 0) {
            Console.WriteLine("ProcessMonitor will exit in {0} seconds. Press any key to exit now.", clArgs.waitForReturnOnExitSeconds);

            DateTime waitForReturnOnExit_lp = DateTime.Now.AddSeconds(clArgs.waitForReturnOnExitSeconds);
            do {
              if(!System.Console.IsInputRedirected && System.Console.KeyAvailable == true) {
                break;
              }
              System.Threading.Thread.Sleep(10);
            } while(DateTime.Compare(DateTime.Now, waitForReturnOnExit_lp) <= 0);
          }
        } else {
          // Console.WindowWidth can throw when no console window is attached; 80 columns is then
          // the width for wrapping the usage text.
          int windowWidth = 80;

          try {
            windowWidth = Console.WindowWidth;
          } catch(Exception ex) {
            ProjectData.SetProjectError(ex);
            windowWidth = 80;
            ProjectData.ClearProjectError();
          }

          Console.Write(clArgs.GetUsage(windowWidth));
          Console.WriteLine();
        }
      } catch(Exception ex) {
        ProjectData.SetProjectError(ex);
        Console.Write("ex.Source.: {0}", ex.Source);
        Console.Write("ex.Message: {0}", ex.Message);
        ProjectData.ClearProjectError();
      }
    }

    /// <summary>
    /// Shows the info block once when monitoring begins; the same output can be requested later
    /// with the [i] key.
    /// </summary>
    private static void ProcessMonitorProcessMonitoringStarted(object sender, AbortConditionMonitoring.ProcessMonitoringStartedEventArgs e) {
      PrintMonitoringInformations(sender);
    }

    /// <summary>
    /// The sender is cast to IProcessMonitor without a check, so this works only for events raised
    /// by the process monitor. The duration is split into components, so 26 h 5 min prints as "1 d,
    /// 2 hr, 5 min, 0 sec".
    /// </summary>
    private static void PrintMonitoringInformations(object processMonitorObject) {

      ProcessLocation.IProcessMonitor processMonitor = (ProcessLocation.IProcessMonitor)processMonitorObject;

      Console.WriteLine();
      Console.WriteLine(" i Keys: [i] = Info; [q] = Quit; [Ctrl-k] = KillProcess");
      Console.WriteLine("   Monitoring: Process {0} (ID {1})", processMonitor.MonitoredProcessInfo.ProcessName, processMonitor.MonitoredProcessInfo.Id);
      Console.WriteLine("               with the following conditions:");
      DateTime current_lp = DateTime.Now;
      TimeSpan diffTimeSpan_lp = current_lp - Tools_cls.ProcessMonitorStartTime;
      string durationTSText_lp = string.Format("{0} d, {1} hr, {2} min, {3} sec", diffTimeSpan_lp.Days.ToString(), diffTimeSpan_lp.Hours.ToString(), diffTimeSpan_lp.Minutes.ToString(), diffTimeSpan_lp.Seconds.ToString());
      Console.WriteLine(string.Format("    - {0}: {1}", Tools_cls.StringFixLen("Start Time", 18, '.'), Tools_cls.ProcessMonitorStartTime.ToString("dd.MM.yyyy HH:mm:ss")));
      Console.WriteLine(string.Format("    - {0}: {1}", Tools_cls.StringFixLen("Current Time", 18, '.'), current_lp.ToString("dd.MM.yyyy HH:mm:ss")));
      Console.WriteLine(string.Format("    - {0}: {1}", Tools_cls.StringFixLen("Duration", 18, '.'), durationTSText_lp));
      foreach(var monCondInfo in processMonitor.MonitorConditionsInfo) {
        Console.WriteLine("   " + monCondInfo);
      }
      Console.WriteLine();
    }

    /// <summary>
    /// Runs on each monitoring loop pass. KeyAvailable keeps it non-blocking, and ReadKey(true)
    /// consumes the key without echoing it. Cancel and kill requests go back to the monitor through
    /// the flags on the event args.
    /// </summary>
    private static void ProcessMonitorProcessMonitoringLoop(object sender, ProcessLocation.ProcessMonitoringLoopEventArgs e) {
      if(!Console.IsInputRedirected && Console.KeyAvailable) {

        ConsoleKeyInfo keyPressed = Console.ReadKey(true);

        if(keyPressed.Key == ConsoleKey.I) {
          PrintMonitoringInformations(sender);
        }
        if(keyPressed.Key == ConsoleKey.Q) {
          e.CancelMonitoring = true;
          Console.WriteLine("requesting monitoring cancel");
        }
        // Modifiers must equal Control exactly, so Ctrl+Shift+K and a plain K do nothing.
        if(keyPressed.Key == ConsoleKey.K && keyPressed.Modifiers == ConsoleModifiers.Control) {
          e.KillMonitoredProcess = true;
          Console.WriteLine("requesting process killing");
        }
      }
    }

    /// <summary>
    /// Prints one line per state change: " + " when a condition becomes met and " - " when it is
    /// reset.
    /// </summary>
    private static void ProcessMonitorAbortConditionMonitorTriggered(object sender, AbortConditionMonitoring.AbortConditionMonitorTriggeredEventArgs e) {

      System.Text.StringBuilder lineText_lp = new System.Text.StringBuilder();

      if(e.ConditionIsMet) {
        lineText_lp.Append(" + ");
      } else {
        lineText_lp.Append(" - ");
      }
      lineText_lp.Append(string.Format("{0}: with condition [{1}]", e.SourceFriendlyName, e.SourceMonitoringConditions));
      if(e.ConditionIsMet) {
        lineText_lp.Append(" is met (TRUE)");
      } else {
        lineText_lp.Append(" was reset (false)");
      }

      Console.WriteLine(lineText_lp.ToString());
    }

    /// <summary>
    /// Announces the kill, or the simulated kill, with the process ID and name before it happens.
    /// </summary>
    private static void ProcessMonitorKillingProcess(object sender, ProcessLocation.KillingProcessEventArgs e) {

      System.Text.StringBuilder killingInfo_lp = new System.Text.StringBuilder("");
      if(e.SimulateKilling) {
        killingInfo_lp.Append("simulate ");
      }
      killingInfo_lp.Append(string.Format("killing Process {0}/{1}", e.Process.Id, e.Process.ProcessName));
      if(e.IncludingChildProcesses) {
        killingInfo_lp.Append(" including children");
      }

      Console.WriteLine(" ! " + killingInfo_lp.ToString() + " now !");
    }

    /// <summary>
    /// A WaitTime of TimeSpan.MinValue marks a search for an already running process. In that case
    /// the title shows 0 seconds rather than the raw MinValue.
    /// </summary>
    public static void ProcessMonitorSearchingForProcess(object sender, ProcessLocation.SearchingForProcessEventArgs e) {
      consoleTitle_obj.Status = string.Format("waiting for Process [{0} Sec.]", e.WaitTime == TimeSpan.MinValue ? 0d : e.WaitTime.TotalSeconds);
      if(e.WaitTime == TimeSpan.MinValue) {
        Console.WriteLine("...searching for running process...");
      } else {
        Console.WriteLine(string.Format("...searching for upcoming process within {0} seconds...", e.WaitTime.TotalSeconds));
      }
    }

    /// <summary>
    /// Tail monitoring starts only here, so the located process's start time can be passed along
    /// with the tail options.
    /// </summary>
    public static void ProcessMonitorProcessLocated(object sender, ProcessLocation.ProcessLocatedEventArgs e) {
      consoleTitle_obj.Status = string.Format("monitoring Process [{0}] with [ID={1}]", e.LocatedProcess.ProcessName, e.LocatedProcess.Id);
      Console.WriteLine("   located Process [{0}] with ID [{1}]", e.LocatedProcess.ProcessName, e.LocatedProcess.Id);
      if(e.FileMonitor != null) {
        e.FileMonitor.StartMonitoring(false, clArgs.tailForceMilliseconds, clArgs.tailTextFileWaitTimeSec, e.LocatedProcess.StartTime);
      }
    }

    /// <summary>
    /// Ignore patterns are parsed from clArgs on first use and then cached. The flag is set inside
    /// the lock, so the parse runs once.
    /// </summary>
    private static List<string> fileTailLinesIgnoreList;
    private static bool fileTailLinesIgnoreListLoaded;
    private static readonly object fileTailLinesIgnoreListLock = new object();
    /// <summary>
    /// Returns true on the first pattern that the line matches through IsLikeWildcard. With no
    /// patterns, every line is kept.
    /// </summary>
    private static bool FileLineIgnore(string line_p) {
      lock(fileTailLinesIgnoreListLock) {
        if(!fileTailLinesIgnoreListLoaded) {
          fileTailLinesIgnoreListLoaded = true;
          fileTailLinesIgnoreList = FileTailLinesIgnoreListGet();
        }
      }
      foreach(var ignoreString in fileTailLinesIgnoreList) {
        if(line_p.IsLikeWildcard(ignoreString)) {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Splits the option on ';' while letting "\;" stand for a literal semicolon: the escape is
    /// swapped for a placeholder before the split and restored after it. For example, "ERR*;a\;b;;"
    /// yields "ERR*" and "a;b", with empty entries dropped.
    /// </summary>
    private static List<string> FileTailLinesIgnoreListGet() {
      List<string> ignoreList_lp = new List<string>();

      if(!string.IsNullOrEmpty(clArgs.fileTailLines_ignoreList)) {
        char[] stringSeparators = ";".ToCharArray();
        string[] ignoreListSplt_lp = (clArgs.fileTailLines_ignoreList.Replace("\\;", "[ESC_SEMICOLON]")).Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

        for(int i = 0; i < ignoreListSplt_lp.Length; i++) {
          string ignoreListEntry = ignoreListSplt_lp[i];
          ignoreList_lp.Add(ignoreListEntry.Replace("[ESC_SEMICOLON]", ";"));
        }
      }
      return ignoreList_lp;
    }

    /// <summary>
    /// Writes one yellow summary line and then restores the previous colour. Range bounds are
    /// rounded and zero-padded to four digits, so 3 and 4 print as "0003 - 0004". The gap is also
    /// shown as total seconds and as hours, minutes, seconds and milliseconds.
    /// </summary>
    private static void DurationAndRangeToConsoleAndLog(double rangeBegin_p, double rangeEnd_p, TimeSpan timeSpanCurr_p, TimeSpan timeSpanEntire_p, string FilePath_p) {
      ConsoleColor foregroundColorSave = Console.ForegroundColor;
      Console.ForegroundColor = ConsoleColor.Yellow;
      WriteLineToConsoleAndLog(string.Format("##Duration Range: {0} - {1} sec, -//- Duration {2} sec -//- Timespan: {3}:{4}:{5}.{6} -//- Duration entire {7} sec",
        Math.Round(rangeBegin_p).ToString("0000"), Math.Round(rangeEnd_p).ToString("0000"),
        timeSpanCurr_p.TotalSeconds.ToString("0000.000"), timeSpanCurr_p.Hours.ToString("00"), timeSpanCurr_p.Minutes.ToString("00"), timeSpanCurr_p.Seconds.ToString("00"), timeSpanCurr_p.Milliseconds.ToString("000"),
        timeSpanEntire_p.TotalSeconds.ToString("0000.000")), FilePath_p);
      Console.ForegroundColor = foregroundColorSave;
    }

    /// <summary>
    /// Always prints the line, and also appends it to the log file when one is configured. A
    /// #tailTextFile# placeholder in the log path is replaced with the tailed file's path and
    /// stored back into clArgs, so the first call fixes the log path for the rest of the run.
    /// </summary>
    private static void WriteLineToConsoleAndLog(string line_p, string tailTextFile_DPNE_p) {
      Console.WriteLine(line_p);
      if(!string.IsNullOrEmpty(clArgs.tailTextFile_log)) {
        if(clArgs.tailTextFile_log.ToUpper().Contains("#tailTextFile#".ToUpper())) {
          clArgs.tailTextFile_log = clArgs.tailTextFile_log.Replace("#tailTextFile#", tailTextFile_DPNE_p);
        }
        // Append failures are reported on the console and not rethrown; the console copy of the
        // line has already been written.
        try {
          System.IO.File.AppendAllLines(clArgs.tailTextFile_log, new string[] { line_p });
        } catch(Exception ex) {
          ProjectData.SetProjectError(ex);
          Console.WriteLine(string.Format("Exception on writing line to logfile [{0}]", clArgs.tailTextFile_log));
          Console.WriteLine(ex.ToString());
          ProjectData.ClearProjectError();
        }
      }
    }

    #region "GetUsageText"
    /// <summary>
    /// Uses a fresh CommandlineArguments whose local name hides the static clArgs, so the usage
    /// text does not depend on parsed values.
    /// </summary>
    public static string GetUsageText(int maximumDisplayWidth) {
      CommandlineArguments clArgs = new CommandlineArguments();
      return clArgs.GetUsage(maximumDisplayWidth);
    }
    #endregion "GetUsageText"
  }
}
