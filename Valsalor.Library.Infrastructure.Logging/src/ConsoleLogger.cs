/*
 * Writes log messages to the console, filtered by a minimum level fixed per instance, colored by
 * level and prefixed with the seconds elapsed since the previous console message. The three
 * formatting overloads each build one string and end in the plain-message overload, which alone
 * filters, colors and writes. The lock and the last-write time are static, so every instance
 * shares one clock and one critical section.
 */
using System;


namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// A simple logger that logs into <see cref="Console.Out"/>.
    /// </summary>
    public class ConsoleLogger : Logger
    {
        /// <summary>
        /// Shared by all instances, so color changes and writes from different loggers do not
        /// interleave.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Null until the first write, so that first line shows +00.0s.
        /// </summary>
        private static DateTime? lastLogDateTime;

        private readonly LogLevel minLogLevel;

        public ConsoleLogger(string name, LogLevel minLogLevel = null)
            : base(name)
        {
            // A null argument means Debug, so Trace messages are dropped unless a lower minimum is
            // passed.
            this.minLogLevel = minLogLevel ?? LogLevel.Debug;
        }

        protected override void LogImplementation(LogLevel logLevel, string message)
        {
            // Filtered messages return before taking the lock and leave the shared clock
            // untouched.
            if (logLevel < minLogLevel)
            {
                return;
            }
            lock (lockObject)
            {
                // Gray is the fallback for any level that matches none of the checks below.
                Console.ForegroundColor = ConsoleColor.Gray;
                if (logLevel == LogLevel.Trace) Console.ForegroundColor = ConsoleColor.DarkGray;
                if (logLevel == LogLevel.Debug) Console.ForegroundColor = ConsoleColor.Cyan;
                if (logLevel == LogLevel.Info) Console.ForegroundColor = ConsoleColor.Green;
                if (logLevel == LogLevel.Warn) Console.ForegroundColor = ConsoleColor.Yellow;
                if (logLevel == LogLevel.Error) Console.ForegroundColor = ConsoleColor.Red;
                if (logLevel == LogLevel.Fatal) Console.ForegroundColor = ConsoleColor.Magenta;
                var span = TimeSpan.Zero;
                if (lastLogDateTime.HasValue)
                {
                    span = DateTime.Now.Subtract(lastLogDateTime.Value);
                }
                // The 00.0 format pads to two integer digits: 1.234 s prints as +01.2s and 65.5 s
                // as +65.5s.
                Console.WriteLine("+{2:00.0}s {0}: {1}", logLevel, message, span.TotalSeconds);
                lastLogDateTime = DateTime.Now;
            }
        }

        protected override void LogImplementation(LogLevel logLevel, string message, object[] arguments)
        {
            // message is a composite format string here, so literal braces in it must be doubled.
            LogImplementation(logLevel, string.Format(message, arguments));
        }

        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message)
        {
            // Produces the message, then a line with the exception's message and type, then the
            // exception's full ToString text including its stack trace.
            LogImplementation(logLevel, string.Format("{0}\nException: {1} ({2})\n{3}", message, exception.Message, exception.GetType(), exception));
        }

        protected override void LogImplementation(LogLevel logLevel, Exception exception, string message, object[] arguments)
        {
            LogImplementation(logLevel, exception, string.Format(message, arguments));
        }

        public override bool IsTraceEnabled => minLogLevel <= LogLevel.Trace;

        public override bool IsDebugEnabled => minLogLevel <= LogLevel.Debug;

        public override bool IsInfoEnabled => minLogLevel <= LogLevel.Info;

        public override bool IsWarnEnabled => minLogLevel <= LogLevel.Warn;

        public override bool IsErrorEnabled => minLogLevel <= LogLevel.Error;

        public override bool IsFatalEnabled => minLogLevel <= LogLevel.Fatal;
    }
}
