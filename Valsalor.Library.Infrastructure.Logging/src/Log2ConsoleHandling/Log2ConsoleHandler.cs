using System;
using System.Diagnostics;

namespace Valsalor.Library.Infrastructure.Logging.Log2ConsoleHandling
{
    /// <summary>
    /// Starts the Log2Console viewer, which receives the log events NLogLogger sends to its address.
    /// </summary>
    public static class Log2ConsoleHandler
    {
        public const string Log2ConsoleProcessName = "Log2Console";

        /// <summary>
        /// Starts Log2Console (found on the PATH) unless it runs already. A viewer that cannot be
        /// started is reported to the trace listeners only; the logging goes on without it.
        /// </summary>
        public static void RunLog2Console()
        {
            var running = Process.GetProcessesByName(Log2ConsoleProcessName);
            foreach (var process in running)
            {
                process.Dispose();
            }
            if (running.Length != 0)
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(Log2ConsoleProcessName) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Log2ConsoleHandler: cannot start {Log2ConsoleProcessName}: {ex.Message}");
            }
        }
    }
}
