// Stands in for the certification attributes of j-maly's CommandLineParser library (namespace CommandLineParser.Validation).
namespace CommandLineParser.Validation;

public enum EArgumentGroupCondition
{
    AtLeastOneUsed,
    ExactlyOneUsed,
    OneOreNoneUsed,
    AllUsed,
    AllOrNoneUsed
}

/// <summary>A rule over the arguments used, checked after parsing. Argument lists are comma separated short or long names.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public abstract class ArgumentCertification : Attribute
{
    public string Description { get; set; } = "";

    /// <summary>Returns an error message when the rule is broken, else null. <paramref name="isUsed"/> tells whether a named argument was given.</summary>
    internal abstract string? Check(Func<string, bool> isUsed);

    internal static string[] Split(string names) => names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    internal string Fail(string fallback) => string.IsNullOrEmpty(Description) ? fallback : Description;
}

public class ArgumentGroupCertification : ArgumentCertification
{
    public ArgumentGroupCertification(string arguments, EArgumentGroupCondition condition)
    {
        Arguments = Split(arguments);
        Condition = condition;
    }

    public string[] Arguments { get; }
    public EArgumentGroupCondition Condition { get; }

    internal override string? Check(Func<string, bool> isUsed)
    {
        int used = Arguments.Count(isUsed);
        bool ok = Condition switch
        {
            EArgumentGroupCondition.AtLeastOneUsed => used >= 1,
            EArgumentGroupCondition.ExactlyOneUsed => used == 1,
            EArgumentGroupCondition.OneOreNoneUsed => used <= 1,
            EArgumentGroupCondition.AllUsed => used == Arguments.Length,
            _ => used == 0 || used == Arguments.Length,
        };
        return ok ? null : Fail($"Condition {Condition} not met for arguments {string.Join(", ", Arguments)}.");
    }
}

public class ArgumentRequiresOtherArgumentsCertification : ArgumentCertification
{
    public ArgumentRequiresOtherArgumentsCertification(string mainArgument, string requiredArguments)
    {
        MainArgument = mainArgument;
        RequiredArguments = Split(requiredArguments);
    }

    public string MainArgument { get; }
    public string[] RequiredArguments { get; }

    internal override string? Check(Func<string, bool> isUsed) =>
        !isUsed(MainArgument) || RequiredArguments.All(isUsed)
            ? null
            : Fail($"Argument {MainArgument} requires {string.Join(", ", RequiredArguments)}.");
}

public class DistinctGroupsCertification : ArgumentCertification
{
    public DistinctGroupsCertification(string groupA, string groupB)
    {
        GroupA = Split(groupA);
        GroupB = Split(groupB);
    }

    public string[] GroupA { get; }
    public string[] GroupB { get; }

    internal override string? Check(Func<string, bool> isUsed) =>
        GroupA.Any(isUsed) && GroupB.Any(isUsed)
            ? Fail($"Arguments {string.Join(", ", GroupA)} cannot be used with {string.Join(", ", GroupB)}.")
            : null;
}
