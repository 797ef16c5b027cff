using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// Hands out the loggers of the logging abstraction layer.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Creates a logger for a name. <see cref="ModuleInitializer"/> sets it when this assembly loads.
        /// </summary>
        public static Func<string, ILogger> DefaultLoggerFactory { get; set; }

        /// <summary>
        /// Raised by <see cref="Flush"/>, so logger implementations can write out what they buffer.
        /// </summary>
        public static event EventHandler FlushRequested;

        /// <summary>
        /// Gets a logger named after the class whose code calls this method (the full type name).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetLogger()
        {
            var callingType = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return DefaultLoggerFactory(callingType?.FullName ?? "Default");
        }

        public static void Flush()
        {
            FlushRequested?.Invoke(null, EventArgs.Empty);
        }
    }
}
