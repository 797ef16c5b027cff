// Stands in for the parser class of j-maly's CommandLineParser library (CommandLineParser.CommandLineParser):
// reads the argument attributes of a target object, parses "-x value", "--Name value", "--Name=value",
// checks mandatory arguments, checks the class's certifications on request, and writes the usage text.
using System.Reflection;
using System.Text;
using CommandLineParser.Arguments;
using CommandLineParser.Exceptions;
using CommandLineParser.Validation;

namespace CommandLineParser
{
    public class CommandLineParser
    {
        private readonly List<(ArgumentAttribute Argument, PropertyInfo Property)> arguments = [];
        private readonly List<ArgumentCertification> certifications = [];
        private readonly HashSet<ArgumentAttribute> usedArguments = [];
        private object? target;

        /// <summary>Text written above the argument list by <see cref="GetUsage"/>.</summary>
        public string? ShowUsageHeader { get; set; }

        public void ExtractArgumentAttributes(object parsingTarget)
        {
            target = parsingTarget;
            var type = parsingTarget.GetType();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<ArgumentAttribute>(true);
                if (attribute != null)
                    arguments.Add((attribute, property));
            }
            certifications.AddRange(type.GetCustomAttributes<ArgumentCertification>(true));
        }

        /// <summary>Parses the arguments into the target. Throws <see cref="CommandLineException"/> on any error.</summary>
        public void ParseCommandLine(string[] args)
        {
            usedArguments.Clear();
            for (int i = 0; i < args.Length; i++)
            {
                var (argument, property, inlineValue) = Find(args[i]);
                string? value = inlineValue;
                if (argument.TakesValue && value == null)
                {
                    if (i + 1 >= args.Length)
                        throw new CommandLineException($"Argument {argument.DisplayName} requires a value.");
                    value = args[++i];
                }
                property.SetValue(target, argument.Convert(value, property.PropertyType));
                usedArguments.Add(argument);
            }

            var missing = arguments.Where(x => !x.Argument.Optional && !usedArguments.Contains(x.Argument)).Select(x => x.Argument.DisplayName).ToList();
            if (missing.Count > 0)
                throw new CommandLineException($"Mandatory argument(s) not set: {string.Join(", ", missing)}.");
        }

        /// <summary>Checks the certification attributes of the target class against the arguments used. Throws <see cref="CommandLineException"/> on the first broken rule.</summary>
        public void CheckCertifications()
        {
            foreach (var certification in certifications)
            {
                var error = certification.Check(IsUsed);
                if (error != null)
                    throw new CommandLineException(error);
            }
        }

        /// <summary>True when the argument with this short name, long name or alias was given.</summary>
        public bool IsUsed(string name) =>
            arguments.Any(x => usedArguments.Contains(x.Argument) && Matches(x.Argument, name));

        private (ArgumentAttribute, PropertyInfo, string?) Find(string token)
        {
            string? name = null, value = null;
            if (token.StartsWith("--") || token.StartsWith('/'))
            {
                name = token.TrimStart('-', '/');
                int separator = name.IndexOfAny(['=', ':']);
                if (separator > 0)
                    (name, value) = (name[..separator], name[(separator + 1)..]);
            }
            else if (token.StartsWith('-') && token.Length >= 2)
            {
                name = token[1..];
            }

            var found = name == null ? default : arguments.FirstOrDefault(x => Matches(x.Argument, name));
            if (found.Argument == null)
                throw new CommandLineException($"Unknown argument: {token}");
            return (found.Argument, found.Property, value);
        }

        private static bool Matches(ArgumentAttribute argument, string name) =>
            name.Length == 1
                ? argument.ShortName == name[0] || argument.Names.Skip(argument.ShortName != null ? 1 : 0).Contains(name, StringComparer.OrdinalIgnoreCase)
                : argument.Names.Contains(name, StringComparer.OrdinalIgnoreCase);

        public string GetUsage()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(ShowUsageHeader))
                sb.AppendLine(ShowUsageHeader).AppendLine();
            sb.AppendLine("Arguments:");
            foreach (var (argument, property) in arguments)
            {
                var value = argument.TakesValue ? $" <{property.Name}>" : "";
                var aliases = argument.Aliases.Length > 0 ? $" (aliases: {string.Join(", ", argument.Aliases)})" : "";
                var optional = argument.Optional ? "" : " [required]";
                sb.AppendLine($"  {argument.DisplayName}{value}{aliases}{optional}");
                if (!string.IsNullOrEmpty(argument.Description))
                    sb.AppendLine($"      {argument.Description}");
            }
            var rules = certifications.Where(x => !string.IsNullOrEmpty(x.Description)).ToList();
            if (rules.Count > 0)
            {
                sb.AppendLine().AppendLine("Rules:");
                foreach (var rule in rules)
                    sb.AppendLine($"  {rule.Description}");
            }
            return sb.ToString();
        }
    }
}

namespace CommandLineParser.Exceptions
{
    public class CommandLineException : Exception
    {
        public CommandLineException(string message, Exception? innerException = null) : base(message, innerException) { }
    }
}
