using System;

namespace VALSALOR.Tools
{
    /// <summary>
    /// Whether an application's InfoSys output is also written to the debug output (Trace listeners), and how.
    /// </summary>
    public class JF_Appl_DebugSetting_cls
    {
        /// <summary>When set, everything printed is also written to the debug output.</summary>
        public bool DebugPrintIsEnabled { get; set; }

        /// <summary>Format of the time stamp in front of each debug line; null or empty for none.</summary>
        public string DebugPrintTimeStampFormat { get; set; } = "HH:mm:ss.fff";

        /// <summary>The text as the debug output shows it.</summary>
        public string FormatDebugText( string text )
        {
            return string.IsNullOrEmpty( DebugPrintTimeStampFormat ) ? text : DateTime.Now.ToString( DebugPrintTimeStampFormat ) + " " + text;
        }
    }
}
