// Stand-in for CommandLine.Text.HelpText of the 2012 Command Line Parser Library (1.9.x): a heading,
// lines before and after, and the [Option] list of an options object, wrapped to a display width.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommandLine.Text {
  public class HelpText {
    private readonly string heading;
    private readonly List<string> preOptionsLines = new List<string>();
    private readonly List<string> postOptionsLines = new List<string>();
    private object optionsObject;

    public HelpText(string heading) {
      this.heading = heading;
    }

    public int MaximumDisplayWidth { get; set; } = 80;

    public bool AdditionalNewLineAfterOption { get; set; }

    public void AddPreOptionsLine(string value) {
      preOptionsLines.Add(value);
    }

    public void AddPostOptionsLine(string value) {
      postOptionsLines.Add(value);
    }

    public void AddOptions(object options) {
      optionsObject = options;
    }

    public override string ToString() {
      var text = new StringBuilder();
      text.AppendLine(heading);
      foreach(string line in preOptionsLines) {
        text.AppendLine(line);
      }
      if(optionsObject != null) {
        AppendOptions(text);
      }
      foreach(string line in postOptionsLines) {
        text.AppendLine(line);
      }
      return text.ToString();
    }

    public static implicit operator string(HelpText help) {
      return help.ToString();
    }

    /// <summary>"  -i, --processId   help…" with the help wrapped in a column right of the longest name.</summary>
    private void AppendOptions(StringBuilder text) {
      var rows = OptionMember.Of(optionsObject)
        .Select(o => (Names: string.Join(", ", new[] { o.Attribute.ShortName == null ? null : "-" + o.Attribute.ShortName,
                                                        o.Attribute.LongName == null ? null : "--" + o.Attribute.LongName }.Where(n => n != null)),
                      Help: o.Attribute.HelpText ?? ""))
        .ToList();
      int indent = rows.Select(r => r.Names.Length).DefaultIfEmpty(0).Max() + 6;
      // A display width too small for a help column (0 on a terminal of unknown size) wraps nothing.
      int helpWidth = MaximumDisplayWidth - indent - 1 >= 20 ? MaximumDisplayWidth - indent - 1 : int.MaxValue;

      foreach(var row in rows) {
        List<string> helpLines = Wrap(row.Help, helpWidth);
        text.Append("  ").Append(row.Names.PadRight(indent - 2)).AppendLine(helpLines.FirstOrDefault() ?? "");
        foreach(string line in helpLines.Skip(1)) {
          text.Append(' ', indent).AppendLine(line);
        }
        if(AdditionalNewLineAfterOption) {
          text.AppendLine();
        }
      }
    }

    private static List<string> Wrap(string help, int width) {
      var lines = new List<string>();
      foreach(string paragraph in help.Replace("\r\n", "\n").Split('\n')) {
        var line = new StringBuilder();
        foreach(string word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
          if(line.Length > 0 && line.Length + 1 + word.Length > width) {
            lines.Add(line.ToString());
            line.Clear();
          }
          line.Append(line.Length > 0 ? " " : "").Append(word);
        }
        lines.Add(line.ToString());
      }
      return lines;
    }
  }
}
