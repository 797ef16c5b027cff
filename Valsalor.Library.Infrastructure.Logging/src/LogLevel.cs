namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// The level of a log entry. The levels are ordered from <see cref="Trace"/> (lowest) to
    /// <see cref="Off"/> (highest); each level exists once, so == compares the instances.
    /// </summary>
    public sealed class LogLevel
    {
        public static readonly LogLevel Trace = new LogLevel("Trace", 0);
        public static readonly LogLevel Debug = new LogLevel("Debug", 1);
        public static readonly LogLevel Info = new LogLevel("Info", 2);
        public static readonly LogLevel Warn = new LogLevel("Warn", 3);
        public static readonly LogLevel Error = new LogLevel("Error", 4);
        public static readonly LogLevel Fatal = new LogLevel("Fatal", 5);
        public static readonly LogLevel Off = new LogLevel("Off", 6);

        private LogLevel(string name, int ordinal)
        {
            Name = name;
            Ordinal = ordinal;
        }

        public string Name { get; }

        public int Ordinal { get; }

        public override string ToString() => Name;

        public static bool operator <(LogLevel left, LogLevel right) => left.Ordinal < right.Ordinal;

        public static bool operator >(LogLevel left, LogLevel right) => left.Ordinal > right.Ordinal;

        public static bool operator <=(LogLevel left, LogLevel right) => left.Ordinal <= right.Ordinal;

        public static bool operator >=(LogLevel left, LogLevel right) => left.Ordinal >= right.Ordinal;
    }
}
