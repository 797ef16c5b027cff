using CommandLineParser.Arguments;
using CommandLineParser.Validation;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// Commandline Parameters of the service
/// <para>Usage: PLMPerformanceAnalytics.Service [--PLMPerf_Root_DP dir] -p profile [parameters]</para>
/// </summary>
[ArgumentRequiresOtherArgumentsCertification("ExecuteOnStartArguments", "ExecuteOnStart",
    Description = "ExecuteOnStartArguments requires ExecuteOnStart")]
public class CommandlineArguments : CommandlineArgumentsBase<CommandlineArguments>
{
    /// <summary>
    /// Null when not given; the class-level certification rejects ExecuteOnStartArguments without
    /// this argument.
    /// </summary>
    [ValueArgument(typeof(string), "ExecuteOnStart", Optional = true,
        Description = "Program run before the service starts; the service waits up to 60 seconds for it.")]
    public string? ExecuteOnStart { get; set; }

    [ValueArgument(typeof(string), "ExecuteOnStartArguments", Optional = true,
        Description = "Arguments for ExecuteOnStart. Requires: --ExecuteOnStart")]
    public string? ExecuteOnStartArguments { get; set; }
}
