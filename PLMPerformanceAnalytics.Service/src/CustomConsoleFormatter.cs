/*
 * Formats console log entries as a time stamp plus a level-colored message, and mirrors every
 * entry of Information level or higher into the injected InfoSys. From Error up, the mirrored text
 * is prefixed with the level's short name. Level metadata (short name and color) is built once
 * into a shared frozen lookup on first use. A static flag carries state from one mirrored entry to
 * the next: it records whether the previous message ended in "... " and is passed along with the
 * following Print call.
 */
using System.Collections.Frozen;
using Microsoft.Extensions.Logging.Abstractions;
using Valsalor.InfoSys;
using Microsoft.Extensions.Logging.Console;

namespace PLMPerformanceAnalytics.Service;

public class CustomConsoleFormatter : ConsoleFormatter
{
    private readonly IInfoSys infoSys;
    public const string FormatterName = "custom";

    /// <summary>
    /// Shared across all formatter instances; set after each mirrored message and handed to the
    /// following Print call.
    /// </summary>
    private static bool suppressInfoSysNewLineForNextMessage;

    public CustomConsoleFormatter(IInfoSys infoSys) : base(FormatterName)
    {
        this.infoSys = infoSys;
    }

    public override void Write<TState>(in LogEntry<TState> logEntry, IExternalScopeProvider? scopeProvider, TextWriter textWriter)
    {
        var message = logEntry.Formatter.Invoke(logEntry.State, logEntry.Exception);
        if (logEntry.Exception != null)
            message += Environment.NewLine + logEntry.Exception;

        // Host start-up notices beginning with this text are dropped from both outputs.
        if (message.StartsWith("Content root path:"))
            return;

        var nowString = DateTime.Now.ToString("HH:mm:ss");

        var logLevelInfo = GetLogLevelInfo(logEntry.LogLevel);

        if (logEntry.LogLevel >= LogLevel.Information)
        {
            if (logEntry.LogLevel >= LogLevel.Error)
                infoSys.Ex.Print(logLevelInfo.ShortName + " :: " + message, suppressInfoSysNewLineForNextMessage);
            else
                infoSys.Ex.Print(message, suppressInfoSysNewLineForNextMessage);
            suppressInfoSysNewLineForNextMessage = message.EndsWith("... ");
        }

        textWriter.Write(nowString + " ");
        textWriter.WriteWithColor(message, ConsoleColor.Black, logLevelInfo.Color);
        textWriter.WriteLine();
    }

    record LogLevelInfo(
        LogLevel Level,
        string Name,
        string UpperCaseName,
        string ShortName,
        ConsoleColor Color);

    /// <summary>
    /// Filled on first lookup and reused by every instance afterwards.
    /// </summary>
    private static FrozenDictionary<LogLevel, LogLevelInfo>? logLevelInfoCache;

    private LogLevelInfo GetLogLevelInfo(LogLevel logLevel)
    {
        logLevelInfoCache ??= BuildLogLevelInfos();

        // Only values outside the LogLevel enum, such as a cast integer, reach this throw.
        if (!logLevelInfoCache.TryGetValue(logLevel, out var logLevelInfo))
            throw new ArgumentOutOfRangeException(nameof(logLevel), "Unknown log level.");

        return logLevelInfo;
    }

    private FrozenDictionary<LogLevel, LogLevelInfo> BuildLogLevelInfos()
    {
        var logLevelInfos = new Dictionary<LogLevel, LogLevelInfo>();

        foreach (var logLevelItem in Enum.GetValues<LogLevel>())
        {
            var (shortName, color) = logLevelItem switch
            {
                LogLevel.Trace => ("TRCE", ConsoleColor.Gray),
                LogLevel.Debug => ("DBUG", ConsoleColor.Gray),
                LogLevel.Information => ("INFO", ConsoleColor.Cyan),
                LogLevel.Warning => ("WARN", ConsoleColor.Yellow),
                LogLevel.Error => ("ERR ", ConsoleColor.Red),
                LogLevel.Critical => ("CRIT", ConsoleColor.DarkRed),
                LogLevel.None => ("NONE", ConsoleColor.Gray),
                _ => throw new ArgumentOutOfRangeException()
            };

            logLevelInfos.Add(
                logLevelItem,
                new LogLevelInfo(logLevelItem, $"{logLevelItem}", $"{logLevelItem}".ToUpper(), shortName, color));
        }

        return logLevelInfos.ToFrozenDictionary();
    }
}
