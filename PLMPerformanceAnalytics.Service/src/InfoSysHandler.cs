/*
 * Holds one process-wide VirtualInfoSys and the control it writes to, both created with the static
 * instance, and hands them out through static getters.
 */
using Valsalor.InfoSys;
using Microsoft.Extensions.Logging;
using System;

namespace PLMPerformanceAnalytics.Service
{
    /// <summary>
    /// A bridge between the old-school Singleton-like approach of <see cref="InfoSys"/>
    /// and dependency injection.
    /// </summary>
    public class InfoSysHandler
    {
        private static InfoSysHandler Instance { get; } = new InfoSysHandler();

        /// <summary>
        /// Both getters return the static instance's objects, so instances built through the public
        /// constructor are never seen here.
        /// </summary>
        public static VirtualInfoSysControl GetControl() => Instance.control;
        public static VirtualInfoSys GetInfoSys() => Instance.infoSys;

        private readonly VirtualInfoSysControl control;
        private readonly VirtualInfoSys infoSys;

        /// <summary>
        /// Marked obsolete with the error flag set, so any call fails to compile; the bodies are
        /// empty.
        /// </summary>
        [Obsolete("Instead of forwarding InfoSys calls to the logging system, all logs with level Info or higher are passed to the InfoSys.", true)]
        public static void InitializeLogging(ILogger logger)
        {
        }

		[Obsolete("Instead of forwarding InfoSys calls to the logging system, all logs with level Info or higher are passed to the InfoSys.", true)]
		public static void UninitializeLogging()
        {
        }

		[Obsolete("Instead of forwarding InfoSys calls to the logging system, all logs with level Info or higher are passed to the InfoSys.", true)]
		private static void InfoSysOnTextChanged(object sender, VirtualInfoSys.TextChangedEventArgs e)
        {
        }

		public InfoSysHandler()
        {
            control = new VirtualInfoSysControl();
            // The InfoSys is bound to the control created just before it, with its NLog output
            // disabled.
            infoSys = new VirtualInfoSys(control) { NLogOutputIsEnabled = false };
        }
	}
}
