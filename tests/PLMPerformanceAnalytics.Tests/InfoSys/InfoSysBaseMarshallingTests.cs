/*
 * Checks that InfoSysBase, when called from the test thread, moves text and status updates onto
 * the thread that owns the control and keeps their order. ThreadControl runs one dedicated thread
 * that works through a BlockingCollection of actions. The TextBox and StatusBar wrappers report
 * that invoke is required whenever the caller is not that thread, post delegates to the queue, and
 * record each text append or status change together with whether it ran on the owning thread.
 * ThreadInfoSys binds both wrappers to the same control. Disposing the control completes the queue
 * and joins the thread.
 */
using System.Collections.Concurrent;
using Valsalor.InfoSys;

namespace PLMPerformanceAnalytics.Tests.InfoSys;

/// <summary>InfoSysBase on a control that lives on a thread of its own, as a WPF control lives on its dispatcher's.</summary>
public class InfoSysBaseMarshallingTests
{
    [Fact]
    public void PrintsFromAnotherThreadReachTheControlOnItsThreadInOrder()
    {
        using var control = new ThreadControl();
        using var infoSys = new ThreadInfoSys(control);

        infoSys.Ex.Print("a");
        infoSys.Ex.SetStatus1("busy");
        infoSys.Print(" b", false);
        infoSys.Ex.Print("c", waitOn: true);

        // SetStatus1 lands on panel 0, the plain Print with false appends " b" to the open line,
        // and Ex.Print "c" starts a new line, so it arrives as a newline followed by the text.
        Assert.Equal(["text:a", "status0:busy", "text: b", $"text:{Environment.NewLine}c"], control.Calls);
        // Every recorded call must have run on the control's own thread.
        Assert.DoesNotContain(false, control.OnOwnThread);
    }

    private sealed class ThreadInfoSys(ThreadControl control) : InfoSysBase<ThreadControl, ThreadControl, ThreadControl>(control, 0)
    {
        protected override TextBoxControlWrapper<ThreadControl> GetTextBoxControlWrapper(ThreadControl c) => new TextBox(c);
        protected override StatusBarControlWrapper<ThreadControl> GetStatusBarControlWrapper(ThreadControl c) => new StatusBar(c);
    }

    private sealed class ThreadControl : InfoSysBase<ThreadControl, ThreadControl, ThreadControl>.IInfoSysControl, IDisposable
    {
        /// <summary>
        /// A BlockingCollection uses a first-in first-out queue by default, and it has one
        /// consumer, so actions run in the order they were posted.
        /// </summary>
        private readonly BlockingCollection<Action> queue = new();
        private readonly Thread thread;
        public readonly List<string> Calls = new();
        public readonly List<bool> OnOwnThread = new();

        public ThreadControl()
        {
            // The consuming loop ends only after CompleteAdding has been called and the queue is
            // empty.
            thread = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) action(); });
            thread.Start();
        }

        public bool IsOwnThread => Thread.CurrentThread == thread;

        /// <summary>
        /// The returned Task completes once the delegate has run on the control's thread; Task
        /// implements IAsyncResult, so it also serves as BeginInvoke's result.
        /// </summary>
        public Task Post(Delegate method, object[] args)
        {
            var done = new TaskCompletionSource();
            queue.Add(() => { method.DynamicInvoke(args); done.SetResult(); });
            return done.Task;
        }

        /// <summary>
        /// Both lists grow together, so index i of OnOwnThread belongs to Calls[i].
        /// </summary>
        public void Record(string call)
        {
            Calls.Add(call);
            OnOwnThread.Add(IsOwnThread);
        }

        public InfoSysBase<ThreadControl, ThreadControl, ThreadControl> InfosysObj { get; set; } = null!;
        public ThreadControl TextBoxControl => this;
        public ThreadControl StatusBarControl => this;

        /// <summary>
        /// Actions still queued run before Join returns, because CompleteAdding only stops new
        /// additions.
        /// </summary>
        public void Dispose()
        {
            queue.CompleteAdding();
            thread.Join();
        }
    }

    private sealed class TextBox(ThreadControl c) : TextBoxControlWrapper<ThreadControl>(c)
    {
        public override object GetTag(ThreadControl controlInstance_in) => null!;
        public override void SetTag(ThreadControl controlInstance_in, object value) { }
        public override string GetName(ThreadControl controlInstance_in) => "";
        public override void ForceRedraw() { }
        public override string Text { get => ""; set => ControlInstance.Record("set:" + value); }
        public override int TextLength => 0;
        public override int EstimatedTextLength => 0;
        public override void AppendText(string textToAppend) => ControlInstance.Record("text:" + textToAppend);
        public override System.Drawing.Color BackColor { get; set; }
        public override System.Drawing.Color ForeColor { get; set; }
        public override void Clear() => ControlInstance.Record("clear");
        public override void SetupDefault() { }
        /// <summary>
        /// Invoke is required exactly when the caller is not the control's thread, as with a UI
        /// control's dispatcher.
        /// </summary>
        public override bool GetInvokeRequired(ThreadControl controlInstance_in) => !controlInstance_in.IsOwnThread;
        public override IAsyncResult BeginInvoke(ThreadControl controlInstance_in, Delegate method, params object[] args) => controlInstance_in.Post(method, args);
        public override object Invoke(ThreadControl controlInstance_in, Delegate method, params object[] args)
        {
            // Waiting on the posted task makes Invoke synchronous: the caller blocks until the
            // delegate has run on the control's thread.
            controlInstance_in.Post(method, args).Wait();
            return null!;
        }
    }

    private sealed class StatusBar(ThreadControl c) : StatusBarControlWrapper<ThreadControl>(c)
    {
        public override object GetTag(ThreadControl controlInstance_in) => null!;
        public override void SetTag(ThreadControl controlInstance_in, object value) { }
        public override string GetName(ThreadControl controlInstance_in) => "";
        public override void ForceRedraw() { }
        public override bool GetPanelIsVisible(int panelIndex) => true;
        public override void SetPanelIsVisible(int panelIndex, bool isVisible) { }
        public override void SetPanelSizingMode(int panelIndex, StatusBarPanelSizingMode sizingMode_in) { }
        public override string GetPanelText(int panelIndex) => "";
        public override void SetPanelText(int panelIndex, string text) => ControlInstance.Record($"status{panelIndex}:{text}");
        public override void SetPanelBackColor(int panelIndex, System.Drawing.Color newColor) { }
        public override void SetProgressValue(int value) { }
        public override void GetProgressValues(ref int value, ref int minValue, ref int maxValue, ref int marqueeStepWidth) { }
        public override bool ProgressPanelLabelIsVisible { get; set; }
        public override void ProgressBarStartMarquee() { }
        public override void ProgressBarStopMarquee() { }
        public override void ProgressBarMarqueeLoopStarted() { }
        public override bool GetInvokeRequired(ThreadControl controlInstance_in) => !controlInstance_in.IsOwnThread;
        public override IAsyncResult BeginInvoke(ThreadControl controlInstance_in, Delegate method, params object[] args) => controlInstance_in.Post(method, args);
        public override object Invoke(ThreadControl controlInstance_in, Delegate method, params object[] args) => null!;
    }
}
