using System.Collections.Generic;
using System.IO;
using System.Reflection;


using NLog;
using NLog.Config;

namespace Valsalor.Library.Infrastructure.Logging
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Configuration used to setup <see cref="NLogLogger"/> using <see cref="NLogLogger.Setup(NLogLoggerConfiguration)"/>.
    /// </summary>
    public class NLogLoggerConfiguration
    {
        /// <summary>
        /// Backing field so setting UseLog2Console can also fill in a default address.
        /// </summary>
        private bool useLog2Console;
        public const string Log2ConsoleAddressDefault = "udp://localhost:7071";

        #region Static Methods

        /// <summary>
        /// <para>Gets the default configuration for <see cref="NLogLogger"/>. Log directory is set to a subdirectory of the directory containing the calling assembly.</para>
        /// <para>If the calling assembly has no location, the directory of this library will be used, otherwise the temp directory.</para>
        /// <para>Log filename is derived from the calling application filename (without .exe extension).</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NLogLoggerConfiguration GetDefault()
        {
            // NoInlining keeps GetCallingAssembly pointing at the caller, not at this library.
            return GetDefault(callingAssembly: Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// <para>Gets the default configuration for <see cref="NLogLogger"/>. Log directory is set to a subdirectory of the directory containing the calling assembly.</para>
        /// <para>If the calling assembly has no location, the directory of this library will be used, otherwise the temp directory.</para>
        /// <para>Log filename is derived from the calling application filename (without .exe extension).</para>
        /// </summary>
        internal static NLogLoggerConfiguration GetDefault(Assembly callingAssembly)
        {
            return new NLogLoggerConfiguration
            {
                UseFileLogging = true,
                LogDirectory = GetDefaultLogDirectory(callingAssembly),
                LogfileBaseName = GetDefaultLogFilename(),
                LogFormat = "${longdate} ${pad:padding=-5:inner=${uppercase:${level}}} [TID${pad:padding=4:inner=${threadid}}] ${message} (${logger})${onexception:${newline}                         EXCEPTION DETAILS\\: ${exception:format=type,method:maxInnerExceptionLevel=5:innerFormat=shortType,message,method}${newline}${exception:format=tostring}${newline}}",
                MinimumLogLevel = LogLevel.Debug, // Create debug log file by default
            };
        }

        private static string GetDefaultLogDirectory(Assembly callingAssembly)
        {
            // Fallback order: the calling assembly's directory, then this library's directory,
            // then the temp path; "Log" is appended to whichever is used.
            var baseDir = string.Empty;
            if (callingAssembly != null && !string.IsNullOrEmpty(callingAssembly.Location))
            {
                baseDir = Path.GetDirectoryName(callingAssembly.Location);
            }

            if (string.IsNullOrEmpty(baseDir))
            {
                baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            if (string.IsNullOrEmpty(baseDir))
            {
                baseDir = Path.GetTempPath();
            }

            return Path.Combine(baseDir, "Log");
        }

        private static string GetDefaultLogFilename()
        {
            // GetEntryAssembly can be null, for example when called from unmanaged code; then a
            // fixed base name is used.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                return Path.GetFileNameWithoutExtension(entryAssembly.Location);
            }

            return "ProgramName";
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to use Log2Console which displays logging in realtime in a cool GUI.
        /// </summary>
        /// <value>
        ///   <c>true</c> if Log2Console logging should be used, <c>false</c> otherwise.
        /// </value>
        public bool UseLog2Console
        {
            get
            {
                return this.useLog2Console;
            }
            set
            {
                this.useLog2Console = value;
                // Turning Log2Console on fills in the default address only when none is set; a set
                // address is kept.
                if (value && string.IsNullOrEmpty(this.Log2ConsoleAddress))
                {
                    this.Log2ConsoleAddress = Log2ConsoleAddressDefault;
                }
            }
        }
        /// <summary>
        /// Gets or sets the Log2Console minimum log level which limits the logging level for pushing to Log2console (the GUI might then further limit the level, the default in the GUI is debug level).
        /// </summary>
        public LogLevel Log2ConsoleMinLevel { get; set; }
        /// <summary>
        /// Gets or sets the Log2Console address. E.g. "udp://localhost:7071" is the default Log2Console address.
        /// </summary>
        public string Log2ConsoleAddress { get; set; }

        public bool UseFileLogging { get; set; }

        public string LogDirectory { get; set; }

        public string LogfileBaseName { get; set; }

        public string LogFormat { get; set; }

        public LogLevel MinimumLogLevel { get; set; }

        public string LogfilePath
        {
            get
            {
                // An explicit path wins; otherwise it is derived, e.g. LogDirectory "C:\App\Log"
                // and base name "App" give "C:\App\Log\App.log".
                return this.logfilePath != null ? this.logfilePath : Path.Combine(this.LogDirectory, this.LogfileBaseName) + ".log";
            }
            set
            {
                this.logfilePath = value;
            }
        }

        public string DebugFilePath
        {
            get
            {
                return this.debugFilePath != null ? this.debugFilePath : Path.Combine(this.LogDirectory, this.LogfileBaseName) + ".debug.log";
            }
            set
            {
                this.debugFilePath = value;
            }
        }

        public string TraceFilePath
        {
            get
            {
                return this.traceFilePath != null ? this.traceFilePath : Path.Combine(this.LogDirectory, this.LogfileBaseName) + ".trace.log";
            }
            set
            {
                this.traceFilePath = value;
            }
        }

        public ICollection<LoggingRule> AdditionalLoggingRules { get; set; }

        /// <summary>
        /// True by default, so previous logs are appended to a monthly cumulative file rather than
        /// kept as a single .bak.
        /// </summary>
        public bool UseCumulativeLogBackups { get; set; } = true;

        #endregion
        #endregion

        private string logfilePath;
        private string debugFilePath;
        private string traceFilePath;
    }
}
