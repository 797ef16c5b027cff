/*
 * Connects the library's logging abstraction to NLog and builds the NLog configuration in code
 * from an NLogLoggerConfiguration. Setup moves earlier log files aside once per process. It then
 * registers a Log2Console rule that starts with no levels, a synchronous Info file rule, optional
 * asynchronous debug and trace file rules and any extra rules, and finally installs the
 * configuration. Log2Console switches the stored rule's levels at run time and needs Setup to have
 * run first. Instances wrap a named NLog logger, map levels through ToNLogLevel and flush NLog
 * after each message at Warn or above.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;


using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

using Log2ConsoleHandler = Valsalor.Library.Infrastructure.Logging.Log2ConsoleHandling.Log2ConsoleHandler;

namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// NLog based implementation of <see cref="ILogger"/>.
    /// </summary>
    public class NLogLogger : Logger
    {
        #region Static Methods

        /// <summary>
        /// Runs once before the type is first used; after that, each FlushRequested event raised on
        /// the library's LogManager also flushes NLog's targets.
        /// </summary>
        static NLogLogger()
        {
            LogManager.FlushRequested += (s, e) => NLog.LogManager.Flush();
        }

        #region Setup

        /// <summary>
        /// Sets up NLog based logging system in a simple way (without using configuration files).
        /// </summary>
        /// <code>Configures logging to "DefaultLogDirectory?/DefaultProgramName?.log" and "DefaultLogDirectory?/DefaultProgramName?.debug.log" log files and otherwise using default options</code>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Setup()
        {
            // NoInlining keeps this method in its own stack frame, so GetCallingAssembly returns
            // the caller's assembly, which determines the default log directory.
            Setup(configuration: NLogLoggerConfiguration.GetDefault(callingAssembly: Assembly.GetCallingAssembly()));
        }

        #endregion

        #region Log2Console Handling

        private static IEnumerable<NLog.LogLevel> GetNLogLogLevels()
        {
            // Collects the levels NLog defines by reading the public static fields of type
            // NLog.LogLevel, leaving out Off because no message is logged at that level.
            return typeof(NLog.LogLevel).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.FieldType == typeof(NLog.LogLevel)).Select(logLevelField => logLevelField.GetValue(null)).OfType<NLog.LogLevel>().Where(x => x != NLog.LogLevel.Off);
        }

        /// <summary>
        /// Enables or disables Log2Console logging.
        /// </summary>
        /// <param name="enable">If true, Log2Console logging will be enabled, otherwise disabled.</param>
        /// <param name="minLevel">Minimum logging level (if not specified LogLevel.Trace will be assumed when enabling, or unchanged when disabling)</param>
        /// <param name="address">The host:port address where Log2Console is listening. If null "udp://localhost:7071" is assumed when enabling, or unchanged when disabling.</param>
        public static void Log2Console(bool enable, LogLevel minLevel = null, string address = null)
        {
            // A null minLevel means Trace, so enabling without arguments forwards every level.
            var nlogMinLevel = (minLevel ?? LogLevel.Trace).ToNLogLevel();
            address = address ?? NLogLoggerConfiguration.Log2ConsoleAddressDefault;

            // Requires Setup to have created log2ConsoleLoggingRule with one AsyncTargetWrapper
            // around a ChainsawTarget; the cast below relies on that shape.
            var log2ConsoleAsyncTargetWrapper = log2ConsoleLoggingRule.Targets.OfType<AsyncTargetWrapper>().First();

            if (enable)
            {
                // Returns the polling interval to 50 ms after a disable has set it to 1000 ms, so
                // queued events reach Log2Console quickly again.
                log2ConsoleAsyncTargetWrapper.TimeToSleepBetweenBatches = 50;
                ((ChainsawTarget)log2ConsoleAsyncTargetWrapper.WrappedTarget).Address = address;

                // Enables each level at or above the minimum: with Debug that is Debug, Info,
                // Warn, Error and Fatal. Levels enabled by an earlier call are not disabled here.
                foreach (var l in GetNLogLogLevels().Where(x => x >= nlogMinLevel))
                {
                    log2ConsoleLoggingRule.EnableLoggingForLevel(l);
                }

                Log2ConsoleHandler.RunLog2Console();

                // Existing loggers must be reconfigured to see the changed rule; the confirmation
                // is logged afterwards so it can reach the new target.
                NLog.LogManager.ReconfigExistingLoggers();
                NLog.LogManager.GetLogger("Log2Console enabler").Info("Log2Console logging enabled.");
            }
            else
            {
                // Logged while the rule's levels are still enabled, so this notice still reaches
                // Log2Console.
                NLog.LogManager.GetLogger("Log2Console enabler").Info("Disabling Log2Console logging.");

                // Slows the wrapper's polling while nothing is meant to be sent.
                log2ConsoleAsyncTargetWrapper.TimeToSleepBetweenBatches = 1000;

                // Disables every level, whatever minimum was used when enabling.
                foreach (var l in GetNLogLogLevels())
                {
                    log2ConsoleLoggingRule.DisableLoggingForLevel(l);
                }
                NLog.LogManager.ReconfigExistingLoggers();
            }
        }

        #endregion

        #region Backup Methods

        /// <summary>
        /// Moves the previous run's log file out of the way before NLog writes to that path again.
        /// In cumulative mode the file is appended to a monthly cumulative file; otherwise it
        /// replaces a single .bak file. A missing file returns at once, and each I/O failure is
        /// reported through OutputDebugString and swallowed, so setup continues.
        /// </summary>
        private static void BackupLogfile(string logFileDPNE, bool useCumulativeLogBackups)
        {
            OutputDebugStringWrite("BackupLogfile(logFileDPNE: \"{0}\", useCumulativeLogBackups: {1})", logFileDPNE, useCumulativeLogBackups);
            if (!File.Exists(logFileDPNE)) { return; }

            if (useCumulativeLogBackups)
            {
                // ChangeExtension replaces only the last extension: Log/App.log gives
                // Log/App.cumulative.log and Log/App.debug.log gives Log/App.debug.cumulative.log,
                // so each file gets its own cumulative pair.
                var cumulativeLog = Path.ChangeExtension(logFileDPNE, "cumulative.log");
                var cumulativeBak = Path.ChangeExtension(logFileDPNE, "cumulative.bak");
                try
                {
                    if (File.Exists(cumulativeLog))
                    {
                        var cumulativeDate = File.GetCreationTime(cumulativeLog);
                        var currentDate = DateTime.Today;
                        // Rotates when the cumulative file was created in a different calendar
                        // month or year. A file created in March is moved to .cumulative.bak in
                        // April, replacing any older one, so only one previous month is kept.
                        if (cumulativeDate.Year != currentDate.Year || cumulativeDate.Month != currentDate.Month)
                        {
                            OutputDebugStringWrite("Backing up cumulative log \"{0}\": cumulativeMonth={1}/{2}, currentMonth={3}/{4}", cumulativeLog, cumulativeDate.Month, cumulativeDate.Year, currentDate.Month, currentDate.Year);
                            if (File.Exists(cumulativeBak))
                                File.Delete(cumulativeBak);
                            File.Move(cumulativeLog, cumulativeBak);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OutputDebugStringWrite("Failed to backup cumulative logfile {1} to {2}: {0}", ex.Message, cumulativeLog, cumulativeBak);
                }

                // Runs even if the rotation above failed, in which case the last log is appended
                // to the existing cumulative file.
                try
                {
                    if (!File.Exists(cumulativeLog))
                    {
                        OutputDebugStringWrite("Creating new cumulative log: \"{0}\"", cumulativeLog);

                        File.Create(cumulativeLog).Dispose();
                        // Set explicitly because the month check above reads this creation time on
                        // later runs.
                        File.SetCreationTime(cumulativeLog, DateTime.Now);
                    }

                    OutputDebugStringWrite("Appending last log to cumulative log: \"{0}\" -> \"{1}\"", logFileDPNE, cumulativeLog);
                    // Read before copying so the header shows the span the last log covered, from
                    // its creation to its last write.
                    var lastLogCreationTime = File.GetCreationTime(logFileDPNE);
                    var lastLogLastWriteTime = File.GetLastWriteTime(logFileDPNE);

                    using (var fromStream = File.OpenText(logFileDPNE))
                    using (var toStream = File.AppendText(cumulativeLog))
                    {
                        toStream.WriteLine();
                        toStream.WriteLine();
                        toStream.WriteLine();
                        toStream.WriteLine($"====[ {lastLogCreationTime:dd.MM.yyyy HH:mm:ss} - {lastLogLastWriteTime:dd.MM.yyyy HH:mm:ss} ]====================================================================================");
                        toStream.WriteLine();
                        toStream.WriteLine();
                        // Copies in blocks of 4096 characters; the last block may be shorter, and
                        // only charsRead characters of the buffer are written.
                        var buffer = new char[4096];
                        while (!fromStream.EndOfStream)
                        {
                            var charsRead = fromStream.ReadBlock(buffer, 0, buffer.Length);
                            toStream.Write(buffer, 0, charsRead);
                        }
                    }

                    // Reached only after the whole copy succeeded; if anything above throws, the
                    // original file stays in place.
                    File.Delete(logFileDPNE);
                }
                catch (Exception ex)
                {
                    OutputDebugStringWrite("Failed to append last log to cumulative logfile {1} to {2}: {0}", ex.Message, logFileDPNE, cumulativeLog);
                }
            }
            else
            {
                // Keeps just one previous run: App.log becomes App.bak, overwriting an existing
                // one.
                var backupDPNE = Path.ChangeExtension(logFileDPNE, "bak");
                try
                {
                    if (File.Exists(backupDPNE))
                        File.Delete(backupDPNE);
                    File.Move(logFileDPNE, backupDPNE);
                }
                catch (Exception ex)
                {
                    OutputDebugStringWrite("Failed to move last log to backup logfile {1} to {2}: {0}", ex.Message, logFileDPNE, backupDPNE);
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets up NLog based logging system using the provided configuration.
        /// </summary>
        public static void Setup(NLogLoggerConfiguration configuration)
        {
            // A fresh configuration; assigning it at the end replaces whatever NLog configuration
            // was active, including rules from earlier Setup calls.
            var loggingConfiguration = new LoggingConfiguration();

            #region Log2Console Setup

            ChainsawTarget logChainsawTarget = new ChainsawTarget()
            {
                Name = "Log2Console",
                Address = NLogLoggerConfiguration.Log2ConsoleAddressDefault,
            };

            // Once 10000 events are queued, further events are discarded rather than blocking the
            // program; events go out in batches of 100.
            var logAsyncTargetWrapper = new AsyncTargetWrapper(logChainsawTarget)
            {
                Name = "Log2ConsoleAsyncTargetWrapper",
                OverflowAction = AsyncTargetWrapperOverflowAction.Discard,
                QueueLimit = 10000,
                BatchSize = 100,
                TimeToSleepBetweenBatches = 50, // default here is 1k and can be very lagging; we prefer a negative impact on the program instead of loosing log events
            };

            // Off as the minimum leaves no levels enabled, so the target receives nothing until
            // Log2Console(true, ...) enables some. The static field keeps the rule for those later
            // calls.
            log2ConsoleLoggingRule = new LoggingRule("*", NLog.LogLevel.Off, logAsyncTargetWrapper);
            loggingConfiguration.LoggingRules.Add(log2ConsoleLoggingRule);

            if (configuration.UseLog2Console)
            {
                // Changes the rule before the configuration below is installed; the final
                // assignment is what makes the enabled rule take effect.
                Log2Console(true, configuration.Log2ConsoleMinLevel, configuration.Log2ConsoleAddress);
            }

            #endregion

            if (configuration.UseFileLogging)
            {
                var logFileDPNE = configuration.LogfilePath;
                var debugFileDPNE = configuration.DebugFilePath;
                var traceFileDPNE = configuration.TraceFilePath;

                // The static flag limits backups to the first file-logging Setup in a process, so
                // a later Setup does not move aside the files the first one started.
                if (!logfilesBackedUp)
                {
                    // All three paths are backed up even if the debug or trace file is not created
                    // this run, so files left by an earlier, more verbose run are moved aside too.
                    BackupLogfile(logFileDPNE, configuration.UseCumulativeLogBackups);
                    BackupLogfile(debugFileDPNE, configuration.UseCumulativeLogBackups);
                    BackupLogfile(traceFileDPNE, configuration.UseCumulativeLogBackups);
                    logfilesBackedUp = true;
                }

                // The main log file is written synchronously and always receives Info and above,
                // whatever MinimumLogLevel is.
                var logFileTarget = new FileTarget
                {
                    Name = "logFile",
                    FileName = logFileDPNE,
                    Layout = configuration.LogFormat,
                };
                var logFileLoggingRule = new LoggingRule("*", NLog.LogLevel.Info, logFileTarget);
                loggingConfiguration.LoggingRules.Add(logFileLoggingRule);

                // A Debug or Trace minimum adds the debug file; with Info or higher only the main
                // log file exists.
                if (configuration.MinimumLogLevel <= LogLevel.Debug)
                {
                    var debugFileTarget = new FileTarget
                    {
                        Name = "debugFile",
                        FileName = debugFileDPNE,
                        Layout = configuration.LogFormat,
                    };
                    // Uses the same 10000-event discard limit as the Log2Console wrapper and polls
                    // every 250 ms; the trace wrapper below polls every 500 ms.
                    var debugFileAsyncTargetWrapper = new AsyncTargetWrapper(debugFileTarget)
                    {
                        OverflowAction = AsyncTargetWrapperOverflowAction.Discard,
                        QueueLimit = 10000,
                        BatchSize = 100,
                        TimeToSleepBetweenBatches = 250,
                    };

                    // This rule takes Debug and everything above it, so the debug file repeats
                    // each entry of the main file.
                    var debugFileLoggingRule = new LoggingRule("*", NLog.LogLevel.Debug, debugFileAsyncTargetWrapper);
                    loggingConfiguration.LoggingRules.Add(debugFileLoggingRule);
                }

                // A Trace minimum also passes the Debug check above, so it produces all three
                // files.
                if (configuration.MinimumLogLevel <= LogLevel.Trace)
                {
                    var traceFileTarget = new FileTarget
                    {
                        Name = "traceFile",
                        FileName = traceFileDPNE,
                        Layout = configuration.LogFormat,
                        KeepFileOpen = true, // Doesn't matter too much for trace-files because it's usually just turned on in extreme cases for debugging
                    };
                    var traceFileAsyncTargetWrapper = new AsyncTargetWrapper(traceFileTarget)
                    {
                        OverflowAction = AsyncTargetWrapperOverflowAction.Discard,
                        QueueLimit = 10000,
                        BatchSize = 100,
                        TimeToSleepBetweenBatches = 500,
                    };
                    var traceFileLoggingRule = new LoggingRule("*", NLog.LogLevel.Trace, traceFileAsyncTargetWrapper);
                    loggingConfiguration.LoggingRules.Add(traceFileLoggingRule);
                }
            }

            // Extra rules are appended after the built-in ones in rule order.
            if (configuration.AdditionalLoggingRules != null)
            {
                foreach (var lr in configuration.AdditionalLoggingRules)
                {
                    loggingConfiguration.LoggingRules.Add(lr);
                }
            }

            NLog.LogManager.Configuration = loggingConfiguration;
            // Makes loggers obtained before this call pick up the new rules.
            NLog.LogManager.ReconfigExistingLoggers();
        }

        // ReSharper disable once InconsistentNaming
        public static void OutputDebugStringWrite(string message, params object[] arguments)
        {
            // The class-name prefix marks these setup diagnostics in a debug viewer.
            OutputDebugString.Write("Valsalor.Library.Infrastructure.Logging.NLogLogger - " + message, arguments);
        }

        #endregion

        /// <summary>
        /// Null until the first Setup; Log2Console reads it, and each Setup replaces it.
        /// </summary>
        [CanBeNull]
        private static LoggingRule log2ConsoleLoggingRule;

        /// <summary>
        /// Static, so it lasts for the process lifetime and is shared by every Setup call.
        /// </summary>
        static bool logfilesBackedUp = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="NLogLogger"/> class.
        /// </summary>
        public NLogLogger(string name)
            : base(name)
        {
            // The named NLog logger's targets come from whichever configuration Setup has
            // installed.
            this.log = NLog.LogManager.GetLogger(name);
        }

        #region Overrides of Logger

        /// <inheritdoc />
        protected override void LogImplementation(LogLevel logLevel, string message)
        {
            // ToNLogLevel maps any unrecognized level to Info. Warn and above trigger a flush of
            // all NLog targets, including the async wrappers, so these entries are pushed out
            // before the call returns, at the cost of waiting for the flush.
            this.log.Log(logLevel.ToNLogLevel(), message);
            if (logLevel >= LogLevel.Warn)
            {
                NLog.LogManager.Flush();
            }
        }

        /// <inheritdoc />
        protected override void LogImplementation(LogLevel logLevel, string message, object[] arguments)
        {
            // message and arguments are handed to NLog, which formats them itself; the same flush
            // rule follows.
            this.log.Log(logLevel.ToNLogLevel(), message, arguments);
            if (logLevel >= LogLevel.Warn)
            {
                NLog.LogManager.Flush();
            }
        }

        /// <inheritdoc />
        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message)
        {
            // The exception is passed separately so that layouts such as the ${exception} parts of
            // the default format can render it.
            this.log.Log(logLevel.ToNLogLevel(), exception, message);
            if (logLevel >= LogLevel.Warn)
            {
                NLog.LogManager.Flush();
            }
        }

        /// <inheritdoc />
        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message, object[] arguments)
        {
            this.log.Log(logLevel.ToNLogLevel(), exception, message, arguments);
            if (logLevel >= LogLevel.Warn)
            {
                NLog.LogManager.Flush();
            }
        }

        /// <inheritdoc />
        public override bool IsTraceEnabled => this.log.IsTraceEnabled;

        /// <inheritdoc />
        public override bool IsDebugEnabled => this.log.IsDebugEnabled;

        /// <inheritdoc />
        public override bool IsInfoEnabled => this.log.IsInfoEnabled;

        /// <inheritdoc />
        public override bool IsWarnEnabled => this.log.IsWarnEnabled;

        /// <inheritdoc />
        public override bool IsErrorEnabled => this.log.IsErrorEnabled;

        /// <inheritdoc />
        public override bool IsFatalEnabled => this.log.IsFatalEnabled;

        #endregion
        #region Fields

        /// <summary>
        /// The encapsulated NLog logger instance.
        /// </summary>
        private readonly NLog.Logger log;

        #endregion
    }
}
