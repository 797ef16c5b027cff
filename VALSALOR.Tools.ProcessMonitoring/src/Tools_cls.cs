using System;

namespace VALSALOR.Tools.ProcessMonitoring {
  public static class Tools_cls {

    /// <summary>Set by Main.Start; the info block shows the monitoring duration from here.</summary>
    public static DateTime ProcessMonitorStartTime { get; set; } = DateTime.Now;

    /// <summary>
    /// Pads text with padChar to exactly length characters, or cuts it there ("Duration", 18, '.' gives
    /// "Duration..........").
    /// </summary>
    public static string StringFixLen(string text, int length, char padChar) {
      return text.Length >= length ? text.Substring(0, length) : text.PadRight(length, padChar);
    }
  }
}
