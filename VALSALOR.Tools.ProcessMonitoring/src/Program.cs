namespace VALSALOR.Tools.ProcessMonitoring {
  /// <summary>
  /// Entry point; the class Main cannot hold a method Main, so the program starts here.
  /// </summary>
  internal static class Program {
    private static void Main(string[] args) {
      global::VALSALOR.Tools.ProcessMonitoring.Main.Start(args);
    }
  }
}
