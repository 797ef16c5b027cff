/*
 * Writes log messages to the debugger output through Debug.WriteLine, each prefixed with the
 * seconds since the previous message handled by any instance. Unlike the console logger, this
 * class checks the level inside the lock after computing the elapsed time. Its formatting
 * overloads pass their text to the base class's Log instead of calling LogImplementation directly.
 */
using System;
using System.Diagnostics;


namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// A simple logger that logs into the debug output.
    /// </summary>
    public class VisualStudioDebugLogger : Logger
    {
        private static readonly object lockObject = new object();
        /// <summary>
        /// Shared by every instance and updated even for messages below the minimum, so the next
        /// printed delta counts from the last filtered call too.
        /// </summary>
        private static DateTime? lastLogDateTime;

        private readonly LogLevel minLogLevel;

        public VisualStudioDebugLogger(string name, LogLevel minLogLevel = null)
            : base(name)
        {
            // A null argument means Debug, so Trace is suppressed unless a lower minimum is
            // passed.
            this.minLogLevel = minLogLevel ?? LogLevel.Debug;
        }

        protected override void LogImplementation(LogLevel logLevel, string message)
        {
            lock (lockObject)
            {
                var span = TimeSpan.Zero;
                if (lastLogDateTime.HasValue)
                {
                    span = DateTime.Now.Subtract(lastLogDateTime.Value);
                }
                // Uses the same 00.0 format as the console logger: 2.34 s gives +02.3s.
                var line = $"+{span.TotalSeconds:00.0}s {logLevel}: {message}";

                if (logLevel >= this.minLogLevel)
                {
                    // Debug.WriteLine is conditional on the DEBUG symbol, so builds without it
                    // omit this call.
                    System.Diagnostics.Debug.WriteLine(line);
                }

                lastLogDateTime = DateTime.Now;
            }
        }

        protected override void LogImplementation(LogLevel logLevel, string message, object[] arguments)
        {
            // message is a composite format string, so literal braces in it must be doubled.
            Log(logLevel, string.Format(message, arguments));
        }

        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message)
        {
            Log(logLevel, string.Format("{0}\nException: {1} ({2})\n{3}", message, exception.Message, exception.GetType(), exception));
        }

        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message, object[] arguments)
        {
            Log(logLevel, exception, string.Format(message, arguments));
        }

        public override bool IsTraceEnabled => this.minLogLevel <= LogLevel.Trace;

        public override bool IsDebugEnabled => this.minLogLevel <= LogLevel.Debug;

        public override bool IsInfoEnabled => this.minLogLevel <= LogLevel.Info;

        public override bool IsWarnEnabled => this.minLogLevel <= LogLevel.Warn;

        public override bool IsErrorEnabled => this.minLogLevel <= LogLevel.Error;

        public override bool IsFatalEnabled => this.minLogLevel <= LogLevel.Fatal;
    }
}
