using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALSALOR.Tools.ProcessMonitoring.Configuration {

  /// <summary>
  /// A path with a file mask: "dir/mask*.log" is searched in dir only, "dir/./mask*.log" in dir and all
  /// its sub directories.
  /// </summary>
  public class FileMask {

    public FileMask(string pathWithFileMask) {
      PathWithFileMask = pathWithFileMask ?? "";
      if(PathWithFileMask.Length == 0) {
        return;
      }
      string directory = Path.GetDirectoryName(PathWithFileMask);
      Mask = Path.GetFileName(PathWithFileMask);
      if(Path.GetFileName(directory) == ".") {
        Recursive = true;
        directory = Path.GetDirectoryName(directory);
      }
      Directory = string.IsNullOrEmpty(directory) ? "." : directory;
    }

    public string PathWithFileMask { get; }

    public string Directory { get; } = "";

    public string Mask { get; } = "";

    public bool Recursive { get; }

    public bool IsSet => Mask.Length > 0;

    /// <summary>The matching files in ordinal order; none while the directory does not exist.</summary>
    public List<string> GetFiles() {
      if(!IsSet || !System.IO.Directory.Exists(Directory)) {
        return new List<string>();
      }
      try {
        return System.IO.Directory.EnumerateFiles(Directory, Mask, Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
          .OrderBy(f => f, StringComparer.Ordinal).ToList();
      } catch(IOException) {
        return new List<string>();
      } catch(UnauthorizedAccessException) {
        return new List<string>();
      }
    }

    public override string ToString() => PathWithFileMask;
  }
}
