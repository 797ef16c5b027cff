// Stand-in for CommandLine.CommandLineParser and CommandLine.CommandLineParserSettings of the 2012
// Command Line Parser Library (1.9.x): parses "-x value", "-x=value", "--name value", "--name=value"
// and switches onto the [Option] fields and properties of an options object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CommandLine {
  public class CommandLineParserSettings {
    public bool CaseSensitive { get; set; } = true;
    public bool MutuallyExclusive { get; set; }
  }

  public class CommandLineParser {
    private readonly CommandLineParserSettings settings;

    public CommandLineParser() : this(new CommandLineParserSettings()) {
    }

    public CommandLineParser(CommandLineParserSettings settings) {
      this.settings = settings;
    }

    /// <summary>
    /// Writes the values onto options; false when an option is unknown, lacks or has a bad value, or
    /// two options of one mutually exclusive set are given.
    /// </summary>
    public bool ParseArguments(string[] args, object options) {
      List<OptionMember> members = OptionMember.Of(options).ToList();
      StringComparison comparison = settings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      var givenSets = new Dictionary<string, OptionMember>(settings.CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);

      for(int i = 0; i < args.Length; i++) {
        string arg = args[i];
        string name;
        bool isLong;
        if(arg.StartsWith("--") && arg.Length > 2) {
          name = arg.Substring(2);
          isLong = true;
        } else if(arg.StartsWith("-") && arg.Length > 1) {
          name = arg.Substring(1);
          isLong = false;
        } else {
          return false;
        }

        string value = null;
        int equals = name.IndexOf('=');
        if(equals >= 0) {
          value = name.Substring(equals + 1);
          name = name.Substring(0, equals);
        }

        OptionMember member = members.FirstOrDefault(m => string.Equals(isLong ? m.Attribute.LongName : m.Attribute.ShortName, name, comparison));
        if(member == null) {
          return false;
        }

        if(settings.MutuallyExclusive && !string.IsNullOrEmpty(member.Attribute.MutuallyExclusiveSet)) {
          if(givenSets.TryGetValue(member.Attribute.MutuallyExclusiveSet, out OptionMember other) && other != member) {
            return false;
          }
          givenSets[member.Attribute.MutuallyExclusiveSet] = member;
        }

        if(member.Type == typeof(bool)) {
          if(value == null) {
            member.SetValue(options, true);
          } else if(bool.TryParse(value, out bool flag)) {
            member.SetValue(options, flag);
          } else {
            return false;
          }
          continue;
        }

        if(value == null) {
          if(i + 1 >= args.Length) {
            return false;
          }
          value = args[++i];
        }
        if(!member.TrySetText(options, value)) {
          return false;
        }
      }
      return true;
    }
  }

  /// <summary>A field or property that carries an [Option].</summary>
  internal sealed class OptionMember {
    private readonly MemberInfo member;

    private OptionMember(MemberInfo member, OptionAttribute attribute) {
      this.member = member;
      Attribute = attribute;
    }

    public OptionAttribute Attribute { get; }

    public Type Type => member is FieldInfo fieldInfo ? fieldInfo.FieldType : ((PropertyInfo)member).PropertyType;

    public static IEnumerable<OptionMember> Of(object options) {
      foreach(MemberInfo member in options.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public)) {
        if(member is FieldInfo || member is PropertyInfo) {
          OptionAttribute attribute = member.GetCustomAttribute<OptionAttribute>();
          if(attribute != null) {
            yield return new OptionMember(member, attribute);
          }
        }
      }
    }

    public void SetValue(object options, object value) {
      if(member is FieldInfo field) {
        field.SetValue(options, value);
      } else {
        ((PropertyInfo)member).SetValue(options, value);
      }
    }

    public bool TrySetText(object options, string text) {
      Type type = Nullable.GetUnderlyingType(Type) ?? Type;
      try {
        object value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        SetValue(options, value);
        return true;
      } catch(Exception ex) when(ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException) {
        return false;
      }
    }
  }
}
