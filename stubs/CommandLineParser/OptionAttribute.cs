// Stand-in for CommandLine.OptionAttribute of the 2012 Command Line Parser Library (1.9.x):
// marks a field or property as an option with a short (-x) and a long (--name) name.
using System;

namespace CommandLine {
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
  public sealed class OptionAttribute : Attribute {

    public OptionAttribute(string shortName, string longName) {
      ShortName = shortName;
      LongName = longName;
    }

    public string ShortName { get; }

    public string LongName { get; }

    public string HelpText { get; set; }

    /// <summary>Options of the same set may not be given together (when the parser enforces it).</summary>
    public string MutuallyExclusiveSet { get; set; }
  }
}
