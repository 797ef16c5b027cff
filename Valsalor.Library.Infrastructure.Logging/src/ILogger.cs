/*
 * Defines the logging contract the library codes against. ILogger gives each of the six levels
 * Trace, Debug, Info, Warn, Error and Fatal the same four overloads: a message, a message with
 * format arguments, and both again with an exception. INotifyingLogger adds one listener hook.
 * LogManager creates these loggers through its DefaultLoggerFactory, and LogLevel supplies the
 * ordered levels that IsLevelEnabled takes.
 */
using System;

namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// A named logger. Message and arguments are formatted like <see cref="string.Format(string,object[])"/>.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Loggers obtained through LogManager.GetLogger are created from the calling class's full
        /// type name, or from "Default" when no declaring type is found.
        /// </summary>
        string Name { get; }

        void Trace(String message);
        void Trace(String message, params Object[] arguments);
        void Trace(Exception exception, String message);
        void Trace(Exception exception, String message, params Object[] arguments);

        void Debug(String message);
        void Debug(String message, params Object[] arguments);
        void Debug(Exception exception, String message);
        void Debug(Exception exception, String message, params Object[] arguments);

        void Info(String message);
        void Info(String message, params Object[] arguments);
        void Info(Exception exception, String message);
        void Info(Exception exception, String message, params Object[] arguments);

        void Warn(String message);
        void Warn(String message, params Object[] arguments);
        void Warn(Exception exception, String message);
        void Warn(Exception exception, String message, params Object[] arguments);

        void Error(String message);
        void Error(String message, params Object[] arguments);
        void Error(Exception exception, String message);
        void Error(Exception exception, String message, params Object[] arguments);

        void Fatal(String message);
        void Fatal(String message, params Object[] arguments);
        void Fatal(Exception exception, String message);
        void Fatal(Exception exception, String message, params Object[] arguments);

        /// <summary>
        /// LogLevel instances compare by Ordinal, so Off (6) ranks above Fatal (5) and every other
        /// level.
        /// </summary>
        bool IsLevelEnabled(LogLevel level);
    }

    /// <summary>
    /// A logger that hands every entry also to one listener (level, unformatted message, arguments, exception).
    /// </summary>
    public interface INotifyingLogger : ILogger
    {
        void SetNotifyAction(Action<LogLevel, String, object[], Exception> notifyAction);
    }
}
