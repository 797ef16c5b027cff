/*
 * Checks three loggers from the logging library (ConsoleLogger, VisualStudioDebugLogger and
 * NLogLogger) for which levels they write and report as enabled. LevelsWritten logs one tagged
 * entry per level and reads back which ones reached the output; LevelsFrom computes the expected
 * levels from the minimum level. Each test swaps a process-wide sink (Console.Out, the trace
 * listeners or NLog's setup), and the first two restore it in a finally block.
 */
using System.Diagnostics;
using NLog.Config;
using NLog.Targets;
using Valsalor.Library.Infrastructure.Logging;
using LogLevel = Valsalor.Library.Infrastructure.Logging.LogLevel;

namespace PLMPerformanceAnalytics.Tests.Logging;

/// <summary>Console.Out, the trace listeners and NLog's configuration are process-wide: these tests run alone.</summary>
[CollectionDefinition(nameof(LoggerLevelTests), DisableParallelization = true)]
public class LoggerLevelTestsCollection;

[Collection(nameof(LoggerLevelTests))]
public class LoggerLevelTests
{
    /// <summary>
    /// Ordered from lowest to highest, which LevelsFrom relies on.
    /// </summary>
    private static readonly string[] AllLevels = ["Trace", "Debug", "Info", "Warn", "Error", "Fatal"];

    /// <summary>
    /// null stays null, so the logger keeps its own default level; unrecognized names map to Off.
    /// </summary>
    private static LogLevel Level(string? name) => name switch
    {
        null => null,
        "Trace" => LogLevel.Trace,
        "Debug" => LogLevel.Debug,
        "Info" => LogLevel.Info,
        "Warn" => LogLevel.Warn,
        "Error" => LogLevel.Error,
        "Fatal" => LogLevel.Fatal,
        _ => LogLevel.Off,
    };

    /// <summary>Logs one tagged entry per level (the Info one with an argument) and returns the levels found in the output.</summary>
    private static string[] LevelsWritten(ILogger logger, Func<string> output)
    {
        // A fresh tag per call, so entries from other calls or loggers in the shared output never
        // match.
        var tag = Guid.NewGuid().ToString("N");
        logger.Trace("Trace " + tag);
        logger.Debug("Debug " + tag);
        // The only call with an argument: "Info {0}" matches only once formatted into "Info"
        // followed by the tag.
        logger.Info("Info {0}", tag);
        logger.Warn("Warn " + tag);
        logger.Error(new InvalidOperationException("boom"), "Error " + tag);
        logger.Fatal("Fatal " + tag);
        var text = output();
        // Found levels come back in AllLevels order, matching LevelsFrom's order.
        return AllLevels.Where(l => text.Contains($"{l} {tag}")).ToArray();
    }

    /// <summary>
    /// A null minimum level stands for the default, Debug. For example, "Warn" gives Warn, Error,
    /// Fatal.
    /// </summary>
    private static string[] LevelsFrom(string? minLevel) => AllLevels.SkipWhile(l => l != (minLevel ?? "Debug")).ToArray();

    [Theory]
    [InlineData(null)]
    [InlineData("Warn")]
    public void ConsoleLoggerWritesAtAndAboveItsMinimumLevel(string? minLevel)
    {
        // The previous writer is restored in the finally block.
        var previous = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            var logger = new ConsoleLogger("console", Level(minLevel));
            Assert.Equal(LevelsFrom(minLevel), LevelsWritten(logger, () => captured.ToString()));
            // Trace is enabled only when the minimum is Trace, which neither data row uses; Fatal
            // is disabled only under Off.
            Assert.Equal(minLevel == "Trace", logger.IsLevelEnabled(LogLevel.Trace));
            Assert.Equal(minLevel != "Off", logger.IsLevelEnabled(LogLevel.Fatal));
        }
        finally
        {
            Console.SetOut(previous);
        }
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Error")]
    public void VisualStudioDebugLoggerWritesAtAndAboveItsMinimumLevel(string? minLevel)
    {
        var captured = new StringWriter();
        // VisualStudioDebugLogger output reaches this listener through the process-wide
        // Trace.Listeners, so it is removed again in the finally block.
        var listener = new TextWriterTraceListener(captured);
        Trace.Listeners.Add(listener);
        try
        {
            var logger = new VisualStudioDebugLogger("debug", Level(minLevel));
            var notified = new List<LogLevel>();
            logger.SetNotifyAction((level, message, arguments, exception) => notified.Add(level));
            // The listener is flushed before its captured text is read.
            Assert.Equal(LevelsFrom(minLevel), LevelsWritten(logger, () => { listener.Flush(); return captured.ToString(); }));
            // The listener hears every entry, also those below the minimum level.
            Assert.Contains(LogLevel.Trace, notified);
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
    }

    [Fact]
    public void LogManagerHandsOutNLogLoggersNamedAfterTheCallingClassThatFollowTheNLogRules()
    {
        // With this layout, each line starts with the level and the logger name, which the final
        // StartsWith check relies on.
        var memory = new MemoryTarget("memory") { Layout = "${level} ${logger} ${message}" };
        var configuration = new NLogLoggerConfiguration
        {
            UseFileLogging = false,
            AdditionalLoggingRules = [new LoggingRule("*", NLog.LogLevel.Info, memory)],
        };
        // Configures NLog for the whole process: no file logging, and one rule sending Info and
        // above from every logger to the memory target.
        NLogLogger.Setup(configuration);

        // Called without a name, the logger must still be named after this calling class.
        var logger = LogManager.GetLogger();

        Assert.IsType<NLogLogger>(logger);
        Assert.Equal(typeof(LoggerLevelTests).FullName, logger.Name);
        // Debug lies below the rule's Info threshold, so it is disabled.
        Assert.False(logger.IsLevelEnabled(LogLevel.Debug));
        Assert.True(logger.IsLevelEnabled(LogLevel.Info));
        var written = LevelsWritten(logger, () => string.Join("\n", memory.Logs));
        Assert.Equal(["Info", "Warn", "Error", "Fatal"], written);
        // The Info entry carries this test class's full name as its logger, with its argument
        // formatted in.
        Assert.Contains(memory.Logs, x => x.StartsWith($"Info {typeof(LoggerLevelTests).FullName} Info "));
    }
}
