/*
 * Covers VirtualInfoSys writing to a VirtualInfoSysControl: how prints join into lines, when
 * buffered output reaches the control, and which TextChanged events go out. Create builds the pair
 * with NLog output off and collects each event's change type, text and panel index. As the tests
 * show, a 60000 ms print timer keeps text in the buffer until Dispose or a waiting print, while 0
 * lets it through at once.
 */
using Valsalor.InfoSys;
using VALSALOR.Tools;
using ChangeType = Valsalor.InfoSys.VirtualInfoSys.TextChangeType;

namespace PLMPerformanceAnalytics.Tests.InfoSys;

/// <summary>The InfoSys as the service uses it: a VirtualInfoSys on a VirtualInfoSysControl whose changes are forwarded.</summary>
public class VirtualInfoSysTests
{
    private static readonly string NL = Environment.NewLine;

    /// <summary>
    /// The caller owns the returned InfoSys and disposes it when a test needs the buffer written
    /// out.
    /// </summary>
    private static (VirtualInfoSysControl control, VirtualInfoSys infoSys, List<(ChangeType type, string text, int panel)> changes) Create(int printTimerMs)
    {
        var control = new VirtualInfoSysControl();
        var infoSys = new VirtualInfoSys(control, printTimerMs) { NLogOutputIsEnabled = false };
        var changes = new List<(ChangeType, string, int)>();
        infoSys.TextChanged += (_, e) => changes.Add((e.ChangeType, e.Text, e.PanelIndex));
        return (control, infoSys, changes);
    }

    [Fact]
    public void ExPrintStartsNewLinesAddEoLContinuesTheLineAndDisposeWritesTheRest()
    {
        var (control, infoSys, changes) = Create(60_000);

        // The log formatter's pattern: a message ending with "... " is continued by the next one.
        infoSys.Ex.Print("Now listening.");
        infoSys.Ex.Print("Service is switching to Stop mode... ");
        infoSys.Ex.Print("OK.", true);
        infoSys.Ex.Print("Stopped.");
        // The long print timer has not fired yet, so nothing has reached the control.
        Assert.Equal("", control.Text);

        // Dispose writes the whole buffer out as one TextAppended on panel -1; prints after it are
        // ignored.
        infoSys.Dispose();
        infoSys.Ex.Print("ignored after Dispose");

        Assert.Equal($"Now listening.{NL}Service is switching to Stop mode... OK.{NL}Stopped.", control.Text);
        Assert.Equal([(ChangeType.TextAppended, control.Text, -1)], changes);
    }

    [Theory]
    [InlineData(InfoSysNewLineMode.Hard, "Request... OK\n\nnext\nlast")]
    [InlineData(InfoSysNewLineMode.Soft, "Request... OK\nnext\nlast")]
    public void PrintEndsLinesAndNewLineModeDecidesTheBreakBeforeExPrint(InfoSysNewLineMode mode, string expected)
    {
        var (control, infoSys, _) = Create(0);
        // Hard mode puts an empty line between the line a Print ended and the next Ex.Print; Soft
        // mode does not.
        infoSys.Ex.NewLineMode = mode;

        infoSys.Print("Request... ", false);
        infoSys.Print("OK");
        infoSys.Ex.Print("next");
        infoSys.Ex.Print("last");

        Assert.Equal(expected.Replace("\n", NL), control.Text);
    }

    [Fact]
    public void ClearingReportsTextSetOrTextCleared()
    {
        var (control, infoSys, changes) = Create(60_000);

        // The first output reaches the control as an append; after the clear, the next output
        // replaces the text and is reported as TextSet.
        infoSys.Ex.Print("old", waitOn: true);
        infoSys.PrintInfoListClear();
        infoSys.Ex.Print("new", waitOn: true);
        // This print is still buffered when the second clear discards it, so only TextCleared
        // follows and the control ends empty.
        infoSys.Print("dropped");
        infoSys.PrintInfoListClear();
        infoSys.Dispose();

        Assert.Equal("", control.Text);
        Assert.Equal([(ChangeType.TextAppended, "old", -1), (ChangeType.TextSet, "new", -1), (ChangeType.TextCleared, "", -1)], changes);
    }

    [Fact]
    public void StatusTextsKeepTheirLabelsAndProgressIsReported()
    {
        var (control, infoSys, changes) = Create(0);

        // With null text, only the label "Status:" is set on panel 0; later texts for that panel
        // are shown after the label and a space.
        infoSys.Ex.SetStatus1(null, "Status:", null, System.Drawing.Color.Transparent);
        infoSys.Ex.SetStatus2("disconnected", backColor: System.Drawing.Color.LightGray);
        infoSys.Ex.SetStatus1("connecting");
        infoSys.Ex.SetStatus1("connected");
        // Progress is reported with its value as text and panel -1.
        infoSys.Ex.SetProgress(40);

        Assert.Equal("Status: connected", control.GetStatusText(0));
        Assert.Equal("disconnected", control.GetStatusText(1));
        Assert.Equal(40, control.ProgressValue);
        Assert.Equal(
            [
                (ChangeType.StatusTextChanged, "Status:", 0),
                (ChangeType.StatusTextChanged, "disconnected", 1),
                (ChangeType.StatusTextChanged, "Status: connecting", 0),
                (ChangeType.StatusTextChanged, "Status: connected", 0),
                (ChangeType.ProgressChanged, "40", -1),
            ],
            changes);
    }

    [Fact]
    public void PrintExWritesTheExceptionTextOnALineOfItsOwn()
    {
        var (control, infoSys, _) = Create(0);
        Exception exception;
        // The exception is thrown and caught so that it has a stack trace naming this test method.
        try
        {
            throw new InvalidOperationException("outer", new TimeoutException("inner"));
        }
        catch (Exception e)
        {
            exception = e;
        }

        infoSys.Print("Request... ", false);
        // The open line "Request... " is ended first, so the error block starts on a line of its
        // own.
        infoSys.PrintEx(exception, "Request failed: outer", JF_ErrHandler_cls.Appl_ErrMsg_Enum.AllTypes);

        var lines = control.Text.Split(NL);
        Assert.Equal("Request... ", lines[0]);
        Assert.Equal("Appl.Msg.: Request failed: outer", lines[1]);
        Assert.Equal("Err.Type.: System.InvalidOperationException", lines[2]);
        Assert.Equal("Err.Msg..: outer", lines[3]);
        Assert.Contains("Err.Stack:", lines);
        Assert.Contains(lines, l => l.Contains(nameof(PrintExWritesTheExceptionTextOnALineOfItsOwn)));
        // Inner exceptions are numbered, and the output ends with a newline, which gives the empty
        // last element.
        Assert.Equal(["Inner Exception (1):", "Err.Type.: System.TimeoutException", "Err.Msg..: inner", ""], lines[^4..]);
    }
}
