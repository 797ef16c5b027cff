using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using VALSALOR.Tools.ProcessMonitoring.Configuration;

namespace VALSALOR.Tools.ProcessMonitoring.AbortConditionMonitoring {

  /// <summary>
  /// Base of the file rules: the files of a mask, without those that existed when monitoring started
  /// unless existing files are included.
  /// </summary>
  public abstract class FileRuleMonitor : AbortConditionMonitor {

    private readonly FileMask files;
    private readonly HashSet<string> ignoredFiles;

    protected FileRuleMonitor(string friendlyName, string monitoringConditions, FileMask files, bool includingExistingFiles)
      : base(friendlyName, monitoringConditions + (includingExistingFiles ? " (existing files too)" : " (new files only)")) {
      this.files = files;
      ignoredFiles = includingExistingFiles ? new HashSet<string>() : new HashSet<string>(files.GetFiles());
    }

    protected IEnumerable<string> WatchedFiles() => files.GetFiles().Where(f => !ignoredFiles.Contains(f));
  }

  /// <summary>Terminates when none of the files has been written for longer than the timeout.</summary>
  public class FileLastWriteTimeMonitor : FileRuleMonitor {
    private readonly TimeSpan timeout;
    private DateTime lastChange;

    public FileLastWriteTimeMonitor(FileRule<TimeSpan> rule, bool includingExistingFiles, DateTime monitoringStart)
      : base("File last write", string.Format("no change of {0} for > {1}", rule.Files, Seconds(rule.TriggerData)), rule.Files, includingExistingFiles) {
      timeout = rule.TriggerData;
      lastChange = monitoringStart;
    }

    public override bool Check(Process process, DateTime now) {
      foreach(string file in WatchedFiles()) {
        DateTime lastWrite = File.GetLastWriteTime(file);
        if(lastWrite > lastChange) {
          lastChange = lastWrite;
        }
      }
      ConditionIsMet = now - lastChange > timeout;
      return ConditionIsMet;
    }
  }

  /// <summary>
  /// Terminates when one of the files contains one of the strings; every file is read on from where the
  /// last check stopped.
  /// </summary>
  public class FileContainsTextMonitor : FileRuleMonitor {
    private readonly List<string> strings;
    private readonly int carryLength;
    private readonly Dictionary<string, long> readPositions = new Dictionary<string, long>();
    private readonly Dictionary<string, string> carries = new Dictionary<string, string>();
    private string found = "";

    public FileContainsTextMonitor(FileRule<IEnumerable<string>> rule, bool includingExistingFiles)
      : base("File contains text", string.Format("{0} contains {1}", rule.Files, string.Join(" or ", rule.TriggerData.Where(s => !string.IsNullOrEmpty(s)).Select(s => "[" + s + "]"))),
             rule.Files, includingExistingFiles) {
      strings = rule.TriggerData.Where(s => !string.IsNullOrEmpty(s)).ToList();
      carryLength = strings.Max(s => s.Length) - 1;
    }

    public override string TriggerDescription => base.TriggerDescription + found;

    public override bool Check(Process process, DateTime now) {
      foreach(string file in WatchedFiles()) {
        string text = ReadOn(file);
        string match = strings.FirstOrDefault(s => text.Contains(s, StringComparison.Ordinal));
        if(match != null) {
          found = string.Format(": [{0}] found in {1}", match, file);
          ConditionIsMet = true;
          return true;
        }
      }
      return false;
    }

    /// <summary>The text added since the last read, after the end of the text read before (so a string split between two reads is found).</summary>
    private string ReadOn(string file) {
      readPositions.TryGetValue(file, out long position);
      carries.TryGetValue(file, out string carry);
      string added;
      try {
        using(var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
          if(stream.Length < position) {
            position = 0;
            carry = "";
          }
          stream.Seek(position, SeekOrigin.Begin);
          using(var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true)) {
            added = reader.ReadToEnd();
          }
          readPositions[file] = stream.Position;
        }
      } catch(IOException) {
        return "";
      } catch(UnauthorizedAccessException) {
        return "";
      }
      string text = (carry ?? "") + added;
      carries[file] = text.Length > carryLength ? text.Substring(text.Length - carryLength) : text;
      return text;
    }
  }
}
