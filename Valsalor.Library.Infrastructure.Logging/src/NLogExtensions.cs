using JetBrains.Annotations;


namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// NLog extension methods to ease library integration.
    /// </summary>
    internal static class NLogExtensions
    {
        /// <summary>
        /// Maps a <see cref="LogLevel"/> from the logging abstraction layer to a <see cref="NLog.LogLevel"/>.
        /// </summary>
        [Pure, PublicAPI]
        public static NLog.LogLevel ToNLogLevel(this LogLevel logLevel)
        {
            // Levels are compared by equality, so any level not listed here, including null, maps
            // to Info.
            if (logLevel == LogLevel.Trace) return NLog.LogLevel.Trace;
            if (logLevel == LogLevel.Debug) return NLog.LogLevel.Debug;
            if (logLevel == LogLevel.Info) return NLog.LogLevel.Info;
            if (logLevel == LogLevel.Warn) return NLog.LogLevel.Warn;
            if (logLevel == LogLevel.Error) return NLog.LogLevel.Error;
            if (logLevel == LogLevel.Fatal) return NLog.LogLevel.Fatal;
            if (logLevel == LogLevel.Off) return NLog.LogLevel.Off;
            return NLog.LogLevel.Info;
        }
    }
}
