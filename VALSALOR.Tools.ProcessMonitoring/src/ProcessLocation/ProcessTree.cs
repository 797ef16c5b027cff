using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace VALSALOR.Tools.ProcessMonitoring.ProcessLocation {

  /// <summary>
  /// Parent processes and command lines, which .NET does not offer: /proc on Linux, WMI on Windows.
  /// Elsewhere no parents are known.
  /// </summary>
  internal static class ProcessTree {

    /// <summary>Parent ID of every running process.</summary>
    public static Dictionary<int, int> GetParentIds() {
      var parents = new Dictionary<int, int>();
      if(OperatingSystem.IsLinux()) {
        foreach(string directory in Directory.EnumerateDirectories("/proc")) {
          if(int.TryParse(Path.GetFileName(directory), out int id)) {
            int parentId = ReadLinuxParentId(id);
            if(parentId >= 0) {
              parents[id] = parentId;
            }
          }
        }
      } else if(OperatingSystem.IsWindows()) {
        using(var searcher = new ManagementObjectSearcher("SELECT ProcessId, ParentProcessId FROM Win32_Process")) {
          foreach(ManagementBaseObject process in searcher.Get()) {
            parents[Convert.ToInt32(process["ProcessId"])] = Convert.ToInt32(process["ParentProcessId"]);
          }
        }
      }
      return parents;
    }

    /// <summary>-1 when the process is gone or its parent cannot be read.</summary>
    public static int GetParentId(int processId) {
      if(OperatingSystem.IsLinux()) {
        return ReadLinuxParentId(processId);
      }
      return GetParentIds().TryGetValue(processId, out int parentId) ? parentId : -1;
    }

    /// <summary>Children, grandchildren and so on of the process.</summary>
    public static List<int> GetDescendantIds(int processId) {
      ILookup<int, int> children = GetParentIds().ToLookup(p => p.Value, p => p.Key);
      var descendants = new List<int>();
      var pending = new Queue<int>(new[] { processId });
      while(pending.Count > 0) {
        foreach(int child in children[pending.Dequeue()]) {
          if(child != processId && !descendants.Contains(child)) {
            descendants.Add(child);
            pending.Enqueue(child);
          }
        }
      }
      return descendants;
    }

    public static string GetCommandLine(int processId) {
      try {
        if(OperatingSystem.IsLinux()) {
          return File.ReadAllText("/proc/" + processId + "/cmdline").Replace('\0', ' ').Trim();
        }
        if(OperatingSystem.IsWindows()) {
          using(var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processId)) {
            return searcher.Get().Cast<ManagementBaseObject>().Select(p => p["CommandLine"] as string).FirstOrDefault() ?? "";
          }
        }
      } catch(IOException) {
        // the process has ended
      }
      return "";
    }

    /// <summary>/proc/[id]/stat is "id (name) state parentId ..."; the name may hold blanks and brackets.</summary>
    private static int ReadLinuxParentId(int processId) {
      try {
        string stat = File.ReadAllText("/proc/" + processId + "/stat");
        string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
        return int.Parse(fields[1]);
      } catch(Exception ex) when(ex is IOException || ex is UnauthorizedAccessException) {
        return -1;
      }
    }
  }
}
