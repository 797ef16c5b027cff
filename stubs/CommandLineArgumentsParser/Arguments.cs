// Stands in for the argument attributes of j-maly's CommandLineParser library (namespace CommandLineParser.Arguments).
using System.Globalization;
using System.Text.RegularExpressions;

namespace CommandLineParser.Arguments;

/// <summary>Base of the attributes that declare a property as a command line argument.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public abstract class ArgumentAttribute : Attribute
{
    protected ArgumentAttribute(char? shortName, string longName)
    {
        ShortName = shortName;
        LongName = longName;
    }

    public char? ShortName { get; }
    public string LongName { get; }
    public string[] Aliases { get; set; } = [];
    public bool Optional { get; set; } = true;
    public string Description { get; set; } = "";

    /// <summary>True when the argument takes a value after its name.</summary>
    internal abstract bool TakesValue { get; }

    /// <summary>Converts the given text (null for a switch) to the value stored in the property.</summary>
    internal abstract object? Convert(string? text, Type targetType);

    internal IEnumerable<string> Names =>
        new[] { ShortName?.ToString(), LongName }.Concat(Aliases).Where(x => !string.IsNullOrEmpty(x))!;

    internal string DisplayName => ShortName != null ? $"-{ShortName}, --{LongName}" : $"--{LongName}";
}

/// <summary>An argument without value: present means true.</summary>
public class SwitchArgumentAttribute : ArgumentAttribute
{
    public SwitchArgumentAttribute(char shortName, string longName, bool defaultValue) : base(shortName, longName) => DefaultValue = defaultValue;
    public SwitchArgumentAttribute(string longName, bool defaultValue) : base(null, longName) => DefaultValue = defaultValue;

    public bool DefaultValue { get; }
    internal override bool TakesValue => false;
    internal override object? Convert(string? text, Type targetType) => !DefaultValue;
}

/// <summary>An argument followed by a value of <see cref="ValueType"/>.</summary>
public class ValueArgumentAttribute : ArgumentAttribute
{
    public ValueArgumentAttribute(Type type, char shortName, string longName) : base(shortName, longName) => ValueType = type;
    public ValueArgumentAttribute(Type type, string longName) : base(null, longName) => ValueType = type;

    public Type ValueType { get; }
    internal override bool TakesValue => true;

    internal override object? Convert(string? text, Type targetType)
    {
        var type = Nullable.GetUnderlyingType(ValueType) ?? ValueType;
        try
        {
            if (type == typeof(string)) return text;
            if (type == typeof(FileInfo)) return new FileInfo(text!);
            if (type == typeof(DirectoryInfo)) return new DirectoryInfo(text!);
            if (type.IsEnum) return Enum.Parse(type, text!, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is not Exceptions.CommandLineException)
        {
            throw new Exceptions.CommandLineException($"Value \"{text}\" of argument {DisplayName} is not a valid {type.Name}.", ex);
        }
    }
}

/// <summary>A string argument whose value must match a regular expression.</summary>
public class RegexValueArgumentAttribute : ValueArgumentAttribute
{
    public RegexValueArgumentAttribute(char shortName, string longName, string pattern) : base(typeof(string), shortName, longName) => Pattern = pattern;

    public string Pattern { get; }

    internal override object? Convert(string? text, Type targetType)
    {
        if (!Regex.IsMatch(text ?? "", Pattern))
            throw new Exceptions.CommandLineException($"Value \"{text}\" of argument {DisplayName} does not match the pattern {Pattern}.");
        return text;
    }
}
