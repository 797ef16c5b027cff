using System.Runtime.InteropServices;

namespace PLMPerformanceAnalytics.Service
{
    public static class ConsoleHelper
    {
        /// <summary>
        /// On Windows this is false when the process has no console window attached, for example
        /// when it runs as a service.
        /// </summary>
        public static bool HasConsole
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return GetConsoleWindow() != IntPtr.Zero;
                }

                // On non-Windows platforms, assume a console is present if stdout/stdin are attached to a terminal
                return !Console.IsInputRedirected && !Console.IsOutputRedirected;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Sets the title of the console window, but only if a console is present.
        /// </summary>
        public static void SetConsoleTitle(string title)
        {
            // Without a console there is no title to set, so the call does nothing.
            if (!HasConsole)
                return;

            // The title is cosmetic, so any failure to set it is ignored rather than stopping the
            // caller.
            try { Console.Title = title; }
            catch (Exception) { }
        }
    }
}
