/*
 * Serves as an abstract base for loggers. Every public entry point ends in one of four Log
 * overloads, which first pass the entry to a subclass's LogImplementation and then send the same
 * level, message, arguments and exception to an optional notify callback. The level-named methods,
 * Trace through Fatal, only fix the LogLevel and forward. Subclasses supply six abstract enabled
 * flags, and IsLevelEnabled maps a LogLevel onto them. Log never reads those flags, so any level
 * filtering must happen inside LogImplementation or in the caller.
 */
using System;
using System.Diagnostics;

namespace Valsalor.Library.Infrastructure.Logging
{
    public abstract class Logger: INotifyingLogger
    {
        /// <summary>
        /// One callback shared by all four Log overloads; while it is null, logging writes through
        /// LogImplementation only. Overloads without arguments or an exception pass null in those
        /// slots.
        /// </summary>
        private Action<LogLevel, String, object[], Exception> notifyAction;

        /// <summary>
        /// Replaces any callback set before rather than adding to it; passing null turns
        /// notification off again.
        /// </summary>
        public void SetNotifyAction(Action<LogLevel, String, object[], Exception> notifyAction)
        {
            this.notifyAction = notifyAction;
        }

        /// <summary>
        /// Name can be set only inside this class, so after construction it cannot be changed
        /// through this type's members.
        /// </summary>
        protected Logger(string name)
        {
            Name = name;
        }
        public string Name { get; private set; }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this wrapper instead of stopping in it,
        /// which applies to every level method below too.
        /// </summary>
        [DebuggerStepThrough]
        public void Log(LogLevel logLevel, string message)
        {
            // The subclass writes first and the callback runs second: if LogImplementation throws,
            // the callback is skipped, and if the callback throws, the entry is already written
            // and the exception reaches the caller.
            LogImplementation(logLevel, message);
            notifyAction?.Invoke(logLevel, message, null, null);
        }

        [DebuggerStepThrough]
        public void Log(LogLevel logLevel, string message, params object[] arguments)
        {
            LogImplementation(logLevel, message, arguments);
            // The callback receives the unformatted message template together with its arguments,
            // not the formatted text.
            notifyAction?.Invoke(logLevel, message, arguments, null);
        }

        [DebuggerStepThrough]
        public void Log(LogLevel logLevel, Exception exception, string message)
        {
            LogImplementation(logLevel, exception, message);
            // The exception overloads pass null for arguments, so a callback can tell which
            // overload was used by checking which values are null.
            notifyAction?.Invoke(logLevel, message, null, exception);
        }

        [DebuggerStepThrough]
        public void Log(LogLevel logLevel, Exception exception, string message, params object[] arguments)
        {
            LogImplementation(logLevel, exception, message, arguments);
            notifyAction?.Invoke(logLevel, message, arguments, exception);
        }

        /// <summary>
        /// Each level family, Trace through Fatal, has the same four shapes (message; message with
        /// arguments; exception with message; exception with message and arguments), and each shape
        /// forwards to the Log overload of that shape.
        /// </summary>
        [DebuggerStepThrough]
        public void Trace(String message)
        {
            Log(LogLevel.Trace, message);
        }

        [DebuggerStepThrough]
        public void Trace(String message, params Object[] arguments)
        {
            Log(LogLevel.Trace, message, arguments);
        }

        [DebuggerStepThrough]
        public void Trace(Exception exception, String message)
        {
            Log(LogLevel.Trace, exception, message);
        }

        [DebuggerStepThrough]
        public void Trace(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Trace, exception, message, arguments);
        }

        [DebuggerStepThrough]
        public void Debug(String message)
        {
            Log(LogLevel.Debug, message);
        }

        [DebuggerStepThrough]
        public void Debug(String message, params Object[] arguments)
        {
            Log(LogLevel.Debug, message, arguments);
        }

        [DebuggerStepThrough]
        public void Debug(Exception exception, String message)
        {
            Log(LogLevel.Debug, exception, message);
        }

        [DebuggerStepThrough]
        public void Debug(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Debug, exception, message, arguments);
        }

        [DebuggerStepThrough]
        public void Info(String message)
        {
            Log(LogLevel.Info, message);
        }

        [DebuggerStepThrough]
        public void Info(String message, params Object[] arguments)
        {
            Log(LogLevel.Info, message, arguments);
        }

        [DebuggerStepThrough]
        public void Info(Exception exception, String message)
        {
            Log(LogLevel.Info, exception, message);
        }

        [DebuggerStepThrough]
        public void Info(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Info, exception, message, arguments);
        }

        [DebuggerStepThrough]
        public void Warn(String message)
        {
            Log(LogLevel.Warn, message);
        }

        [DebuggerStepThrough]
        public void Warn(String message, params Object[] arguments)
        {
            Log(LogLevel.Warn, message, arguments);
        }

        [DebuggerStepThrough]
        public void Warn(Exception exception, String message)
        {
            Log(LogLevel.Warn, exception, message);
        }

        [DebuggerStepThrough]
        public void Warn(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Warn, exception, message, arguments);
        }

        [DebuggerStepThrough]
        public void Error(String message)
        {
            Log(LogLevel.Error, message);
        }

        [DebuggerStepThrough]
        public void Error(String message, params Object[] arguments)
        {
            Log(LogLevel.Error, message, arguments);
        }

        [DebuggerStepThrough]
        public void Error(Exception exception, String message)
        {
            Log(LogLevel.Error, exception, message);
        }

        [DebuggerStepThrough]
        public void Error(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Error, exception, message, arguments);
        }

        [DebuggerStepThrough]
        public void Fatal(String message)
        {
            Log(LogLevel.Fatal, message);
        }

        [DebuggerStepThrough]
        public void Fatal(String message, params Object[] arguments)
        {
            Log(LogLevel.Fatal, message, arguments);
        }

        [DebuggerStepThrough]
        public void Fatal(Exception exception, String message)
        {
            Log(LogLevel.Fatal, exception, message);
        }

        [DebuggerStepThrough]
        public void Fatal(Exception exception, String message, params Object[] arguments)
        {
            Log(LogLevel.Fatal, exception, message, arguments);
        }

        /// <summary>
        /// Checks the levels in order and returns the matching flag; for example, LogLevel.Warn
        /// fails the first three tests and returns IsWarnEnabled. A value matching none of the six
        /// levels returns false.
        /// </summary>
        public bool IsLevelEnabled(LogLevel level)
        {
            if (level == LogLevel.Trace)
            {
                return this.IsTraceEnabled;
            }
            if (level == LogLevel.Debug)
            {
                return this.IsDebugEnabled;
            }
            if (level == LogLevel.Info)
            {
                return this.IsInfoEnabled;
            }
            if (level == LogLevel.Warn)
            {
                return this.IsWarnEnabled;
            }
            if (level == LogLevel.Error)
            {
                return this.IsErrorEnabled;
            }
            return level == LogLevel.Fatal && this.IsFatalEnabled;
        }

        /// <summary>
        /// The four overloads mirror the four Log shapes, so an implementation knows whether
        /// arguments or an exception were supplied rather than getting nulls in one combined call.
        /// </summary>
        protected abstract void LogImplementation(LogLevel logLevel, string message);
        protected abstract void LogImplementation(LogLevel logLevel, string message, object[] arguments);
        protected abstract void LogImplementation(LogLevel logLevel, Exception exception, string message);
        protected abstract void LogImplementation(LogLevel logLevel, Exception exception, string message, object[] arguments);

        /// <summary>
        /// Within this class these flags are read only by IsLevelEnabled.
        /// </summary>
        public abstract bool IsTraceEnabled { get; }
        public abstract bool IsDebugEnabled { get; }
        public abstract bool IsInfoEnabled { get; }
        public abstract bool IsWarnEnabled { get; }
        public abstract bool IsErrorEnabled { get; }
        public abstract bool IsFatalEnabled { get; }
    }
}
