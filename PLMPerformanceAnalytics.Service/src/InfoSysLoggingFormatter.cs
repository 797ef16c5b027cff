/*
 * Turns each log entry into InfoSys prints instead of console output, with any exception text
 * appended to the formatted message.
 */
using Valsalor.InfoSys;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Console;

namespace PLMPerformanceAnalytics.Service;

public class InfoSysLoggingFormatter : ConsoleFormatter
{
    private readonly IInfoSys infoSys;
    public const string FormatterName = "infosys";

    public InfoSysLoggingFormatter(IInfoSys infoSys) : base(FormatterName)
    {
        this.infoSys = infoSys;
    }

    /// <summary>
    /// Writes nothing to textWriter. All output goes to InfoSys.
    /// </summary>
    public override void Write<TState>(in LogEntry<TState> logEntry, IExternalScopeProvider? scopeProvider, TextWriter textWriter)
    {
        var message = logEntry.Formatter.Invoke(logEntry.State, logEntry.Exception);
        if (logEntry.Exception != null)
            message += Environment.NewLine + logEntry.Exception;

        // Error and above first print the upper-cased level name, such as "ERROR :: ", passing
        // true so the message continues on that InfoSys line.
        if (logEntry.LogLevel >= LogLevel.Error)
            infoSys.Ex.Print($"{logEntry.LogLevel} :: ".ToUpper(), true);
        infoSys.Ex.Print(message, false);
    }
}
