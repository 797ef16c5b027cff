using System.Runtime.InteropServices;

namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// Output Debug String - for debugging purposes in certain cases (e.g. while setting up logging anything else might not be possible)
    /// </summary>
    /// <code> // Set DbgView Filter to DebugOut, enable Capture > Enable Verbose Kernel Output, then Start
    ///        OutputDebugString.Write("Valsalor.Library.Infrastructure.Logging.NLogLogger - NLogLogger: {0}", "Format Test");</code>
    /// Additional:
    /// https://stackoverflow.com/questions/39281799/outputdebugstring-not-showing-up-in-dbgview-from-windows-form-application-c-sha
    /// See also: https://docs.microsoft.com/en-us/windows/desktop/api/debugapi/nf-debugapi-outputdebugstringa
    public static class OutputDebugString
    {
        /// <summary>
        /// Sends a formatted string to DebugView using OutputDebugString.
        /// </summary>
        /// <param name="message">The message to output.</param>
        /// <param name="arguments">The arguments for <see cref="string.Format(string,object[])"/>; null or empty is ignored.</param>
        // ReSharper disable once InconsistentNaming
        public static void Write(string message, params object[] arguments)
        {
            // A null message writes nothing.
            if (message == null) return;

            // Without arguments the message is not formatted, so literal braces in it are passed
            // through unchanged.
            if((arguments?.Length ?? 0) != 0)
                message = string.Format(message, arguments);
            apiOutputDebugString(message);
        }

        /// <summary>
        /// Unicode charset selects the wide-character OutputDebugStringW entry point; this only
        /// works on Windows.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "OutputDebugString")]
        private static extern void apiOutputDebugString(string message);
    }
}
