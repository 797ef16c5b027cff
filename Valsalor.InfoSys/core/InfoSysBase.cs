/*
 * Collects text and status-bar changes from any thread and writes them to a text box and status
 * bar reached through toolkit wrappers. Write, SetStatus, SetProgress and PrintInfoListClear each
 * change the current PrintBatch under stateLock and then call AfterChange, which either flushes at
 * once or arms a one-shot timer. Flush moves the batch into the outbox queue and runs ApplyOutbox
 * directly, through Invoke or through BeginInvoke. ApplyOutbox drains the queue under applyLock,
 * so batches reach the control in the order they were made.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using VALSALOR.Tools;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// The InfoSys on a text box and a status bar of any UI toolkit, reached through the toolkit's wrappers.
    /// Prints and status changes are collected and written by a timer at most once per printTimer_ms (0 or less:
    /// at once), always on the control's thread and in the order they were made.
    /// </summary>
    public abstract class InfoSysBase<TTextBox, TStatusBar, TControl> : IInfoSys
        where TControl : InfoSysBase<TTextBox, TStatusBar, TControl>.IInfoSysControl
    {
        /// <summary>
        /// A control holding the text box and the status bar; InfosysObj is the InfoSys printing into it.
        /// </summary>
        public interface IInfoSysControl
        {
            InfoSysBase<TTextBox, TStatusBar, TControl> InfosysObj { get; set; }
            TTextBox TextBoxControl { get; }
            TStatusBar StatusBarControl { get; }
        }

        /// <summary>
        /// Panel positions in the status bar; the progress panel is only shown or hidden, never
        /// given text.
        /// </summary>
        private const int Status1PanelIndex = 0;
        private const int Status2PanelIndex = 1;
        private const int ProgressPanelIndex = 2;

        private static readonly NLog.Logger nlog = NLog.LogManager.GetLogger( "InfoSys" );

        private readonly TextBoxControlWrapper<TTextBox> textBox;
        private readonly StatusBarControlWrapper<TStatusBar> statusBar;
        private readonly JF_Appl_DebugSetting_cls debugSettings;
        private readonly int printTimer_ms;
        private readonly Timer printTimer;
        private readonly ExApi exApi;

        private readonly object stateLock = new object();
        private readonly object applyLock = new object();
        // Batches taken from pending, in order, waiting to be written on the control's thread.
        private readonly ConcurrentQueue<PrintBatch> outbox = new ConcurrentQueue<PrintBatch>();
        private PrintBatch pending = new PrintBatch();
        /// <summary>
        /// The last label and text given per status panel, so a null argument to SetStatus keeps
        /// the earlier part.
        /// </summary>
        private readonly string[] statusLabels = new string[2];
        private readonly string[] statusTexts = new string[2];
        // The state of the text as it will be once everything printed so far is written.
        private bool textIsEmpty = true;
        /// <summary>
        /// True when the text, once written, ends with a line break, so Soft mode needs no extra
        /// break.
        /// </summary>
        private bool atLineStart = true;
        /// <summary>
        /// At most one timer shot is outstanding; changes made meanwhile ride along with it,
        /// because Flush takes the whole pending batch.
        /// </summary>
        private bool timerIsArmed;
        private bool isDisposed;

        protected InfoSysBase( TControl control_p, int printTimer_ms_p )
            : this( control_p, new JF_Appl_DebugSetting_cls(), printTimer_ms_p )
        { }

        /// <summary>
        /// With debugSettingsByName_p, DebugSettings_p may be any object: its properties named like those of
        /// JF_Appl_DebugSetting_cls are taken over. Otherwise it must be a JF_Appl_DebugSetting_cls (or null).
        /// </summary>
        protected InfoSysBase( TControl control_p, object DebugSettings_p, int printTimer_ms_p, bool debugSettingsByName_p )
            : this( control_p, ToDebugSettings( DebugSettings_p, debugSettingsByName_p ), printTimer_ms_p )
        { }

        protected InfoSysBase( TControl control_p, JF_Appl_DebugSetting_cls DebugSettings_p, int printTimer_ms_p )
            : this( control_p.StatusBarControl, control_p.TextBoxControl, DebugSettings_p, printTimer_ms_p )
        {
            // Links the control back to this InfoSys only after the wrappers are built in the
            // chained constructor.
            control_p.InfosysObj = this;
        }

        protected InfoSysBase( TStatusBar StatusBar_p, TTextBox TextBox_p, JF_Appl_DebugSetting_cls DebugSettings_p, int printTimer_ms_p )
        {
            textBox = GetTextBoxControlWrapper( TextBox_p );
            statusBar = GetStatusBarControlWrapper( StatusBar_p );
            debugSettings = DebugSettings_p;
            printTimer_ms = printTimer_ms_p;
            // Created with infinite due time and period, so it never fires until AfterChange calls
            // Change; the callback runs on a pool thread and never waits for the control.
            printTimer = new Timer( _ => Flush( false ) );
            exApi = new ExApi( this );
        }

        protected abstract TextBoxControlWrapper<TTextBox> GetTextBoxControlWrapper( TTextBox controlInstance );

        protected abstract StatusBarControlWrapper<TStatusBar> GetStatusBarControlWrapper( TStatusBar controlInstance );

        public IInfoSysEx Ex => exApi;

        /// <summary>When set, everything printed is also logged through NLog (logger "InfoSys", level Info).</summary>
        public bool NLogOutputIsEnabled { get; set; } = true;

        public void Print( string text, bool lf = true )
        {
            // Passing null for lineBreakBefore appends the text right where the last print ended,
            // whatever NewLineMode is.
            Write( text, null, lf, false );
        }

        public void PrintEx( Exception ex, string text, JF_ErrHandler_cls.Appl_ErrMsg_Enum errMsgType )
        {
            // Soft mode adds a break only if the current line holds text, and the break after it
            // keeps later prints off this line.
            Write( JF_ErrHandler_cls.MyAppl_ExToStr( errMsgType, ex, text ), InfoSysNewLineMode.Soft, true, false );
        }

        public void PrintInfoListClear()
        {
            lock ( stateLock )
            {
                if ( isDisposed )
                {
                    return;
                }
                // Text already pending is dropped, and the batch's Clear flag makes its remaining
                // text replace the box's contents; status and progress changes in the batch are
                // kept.
                pending.Clear = true;
                pending.Text.Clear();
                textIsEmpty = true;
                atLineStart = true;
            }
            AfterChange( false );
        }

        /// <summary>Writes what is still pending and stops printing; later calls are ignored.</summary>
        public void Dispose()
        {
            lock ( stateLock )
            {
                if ( isDisposed )
                {
                    return;
                }
                // isDisposed is set under the lock so later writes stop, but Flush does not check
                // it, so the final Flush(true) still writes what was pending.
                isDisposed = true;
            }
            printTimer.Dispose();
            Flush( true );
        }

        /// <summary>
        /// Adds text to what is pending. lineBreakBefore null: right where the text ends; else a line break first
        /// as that mode says (none into an empty text). lineBreakAfter ends the line after the text.
        /// </summary>
        private void Write( string text, InfoSysNewLineMode? lineBreakBefore, bool lineBreakAfter, bool waitOn )
        {
            text ??= "";
            lock ( stateLock )
            {
                if ( isDisposed )
                {
                    return;
                }

                var output = text;
                // Example: Soft after "abc" gives a newline before the text, Soft after "abc\n"
                // adds nothing, and Hard adds one in both cases (a blank line in the second). No
                // break ever goes into an empty text.
                if ( lineBreakBefore.HasValue && !textIsEmpty && ( lineBreakBefore == InfoSysNewLineMode.Hard || !atLineStart ) )
                {
                    output = Environment.NewLine + output;
                }
                if ( lineBreakAfter )
                {
                    output += Environment.NewLine;
                }
                if ( output.Length > 0 )
                {
                    pending.Text.Append( output );
                    textIsEmpty = false;
                    // Environment.NewLine ends with '\n' on both Windows and Unix, so this check
                    // detects a line end.
                    atLineStart = output.EndsWith( '\n' );
                }
            }

            // Logs the text as given, without the added line breaks, outside the lock;
            // whitespace-only text is not logged.
            if ( NLogOutputIsEnabled && !string.IsNullOrWhiteSpace( text ) )
            {
                nlog.Info( text );
            }
            if ( debugSettings.DebugPrintIsEnabled )
            {
                Trace.WriteLine( debugSettings.FormatDebugText( text ) );
            }
            AfterChange( waitOn );
        }

        private void SetStatus( int panelIndex, string? text, string? label, StatusBarPanelSizingMode? sizingMode, System.Drawing.Color backColor )
        {
            lock ( stateLock )
            {
                if ( isDisposed )
                {
                    return;
                }
                // A null text or label keeps the stored value, so SetStatus1(null, "Files")
                // changes only the label.
                statusTexts[panelIndex] = text ?? statusTexts[panelIndex];
                statusLabels[panelIndex] = label ?? statusLabels[panelIndex];

                var update = pending.GetStatus( panelIndex );
                // Empty parts are dropped before joining: label "Duration" with text "00:05" gives
                // "Duration 00:05", and a label with an empty text gives the label alone.
                update.Text = string.Join( " ", new[] { statusLabels[panelIndex], statusTexts[panelIndex] }.Where( s => !string.IsNullOrEmpty( s ) ) );
                // Within one batch, later calls override only what they give; a null mode or an
                // empty colour keeps what an earlier call in the batch set.
                update.SizingMode = sizingMode ?? update.SizingMode;
                update.BackColor = backColor.IsEmpty ? update.BackColor : backColor;
            }
            AfterChange( false );
        }

        private void SetProgress( int? value )
        {
            lock ( stateLock )
            {
                if ( isDisposed )
                {
                    return;
                }
                // ProgressIsSet tells "hide the panel" (Progress null) apart from "no progress
                // change".
                pending.ProgressIsSet = true;
                pending.Progress = value;
            }
            AfterChange( false );
        }

        private void AfterChange( bool waitOn )
        {
            // A waiting caller, or a timer interval of 0 or less, flushes at once on the calling
            // thread.
            if ( waitOn || printTimer_ms <= 0 )
            {
                Flush( waitOn );
                return;
            }
            lock ( stateLock )
            {
                if ( timerIsArmed || isDisposed )
                {
                    return;
                }
                timerIsArmed = true;
                // One-shot: the infinite period makes the timer fire once, and Flush clears
                // timerIsArmed so the next change arms it again.
                printTimer.Change( printTimer_ms, Timeout.Infinite );
            }
        }

        /// <summary>
        /// Moves what is pending to the outbox and has the control's thread write it. With wait, returns only once
        /// the outbox (with every batch sent before) is written.
        /// </summary>
        private void Flush( bool wait )
        {
            lock ( stateLock )
            {
                timerIsArmed = false;
                // With nothing pending, a waiting call still goes on, so it returns only after
                // batches queued earlier by other threads are written.
                if ( !pending.IsEmpty )
                {
                    outbox.Enqueue( pending );
                    pending = new PrintBatch();
                }
                else if ( !wait )
                {
                    return;
                }
            }

            var control = textBox.ControlInstance;
            // Already on the control's thread: applies directly, because an Invoke from here could
            // block.
            if ( !textBox.GetInvokeRequired( control ) )
            {
                ApplyOutbox( wait );
            }
            else if ( wait )
            {
                // Invoke blocks until the control's thread has drained the outbox and redrawn.
                textBox.Invoke( control, new Action<bool>( ApplyOutbox ), true );
            }
            else
            {
                // Queued without waiting and without a forced redraw; a later ApplyOutbox may
                // already have written this batch, which then finds the queue empty.
                textBox.BeginInvoke( control, new Action<bool>( ApplyOutbox ), false );
            }
        }

        private void ApplyOutbox( bool redraw )
        {
            // Serializes drains that run at the same time, directly on one thread and marshalled
            // on another, so batches dequeued in order are also applied in order.
            lock ( applyLock )
            {
                while ( outbox.TryDequeue( out var batch ) )
                {
                    Apply( batch );
                }
                if ( redraw )
                {
                    textBox.ForceRedraw();
                    statusBar.ForceRedraw();
                }
            }
        }

        private void Apply( PrintBatch batch )
        {
            var text = batch.Text.ToString();
            // A cleared batch sets its own text as the whole content, or empties the box when it
            // has none; otherwise the text is appended.
            if ( batch.Clear )
            {
                if ( text.Length > 0 )
                {
                    textBox.Text = text;
                }
                else
                {
                    textBox.Clear();
                }
            }
            else if ( text.Length > 0 )
            {
                textBox.AppendText( text );
            }

            // SortedDictionary applies the panels in index order. The text is set each time,
            // because a batch entry always holds the full joined text.
            foreach ( var status in batch.Status )
            {
                statusBar.SetPanelText( status.Key, status.Value.Text );
                if ( status.Value.SizingMode.HasValue )
                {
                    statusBar.SetPanelSizingMode( status.Key, status.Value.SizingMode.Value );
                }
                if ( !status.Value.BackColor.IsEmpty )
                {
                    statusBar.SetPanelBackColor( status.Key, status.Value.BackColor );
                }
            }

            if ( batch.ProgressIsSet )
            {
                // The progress panel is visible exactly when a value was given; null hides it and
                // leaves the value unchanged.
                statusBar.SetPanelIsVisible( ProgressPanelIndex, batch.Progress.HasValue );
                if ( batch.Progress.HasValue )
                {
                    statusBar.SetProgressValue( batch.Progress.Value );
                }
            }
        }

        private static JF_Appl_DebugSetting_cls ToDebugSettings( object debugSettings_p, bool byName_p )
        {
            // The cast covers null and a JF_Appl_DebugSetting_cls directly; null gives default
            // settings.
            if ( !byName_p || debugSettings_p is null || debugSettings_p is JF_Appl_DebugSetting_cls )
            {
                return ( JF_Appl_DebugSetting_cls )debugSettings_p ?? new JF_Appl_DebugSetting_cls();
            }

            var settings = new JF_Appl_DebugSetting_cls();
            // Copies each public property whose name matches, that the source can read and the
            // target can write, and whose type fits; every other property keeps its default.
            foreach ( var target in typeof( JF_Appl_DebugSetting_cls ).GetProperties() )
            {
                var source = debugSettings_p.GetType().GetProperty( target.Name );
                if ( source is not null && source.CanRead && target.CanWrite && target.PropertyType.IsAssignableFrom( source.PropertyType ) )
                {
                    target.SetValue( settings, source.GetValue( debugSettings_p ) );
                }
            }
            return settings;
        }

        /// <summary>What is printed between two writes to the control.</summary>
        private sealed class PrintBatch
        {
            public bool Clear;
            public readonly StringBuilder Text = new StringBuilder();
            public readonly SortedDictionary<int, StatusUpdate> Status = new SortedDictionary<int, StatusUpdate>();
            public bool ProgressIsSet;
            public int? Progress;

            /// <summary>
            /// Empty means nothing to write, so Flush without wait skips it and no Invoke is made.
            /// </summary>
            public bool IsEmpty => !Clear && Text.Length == 0 && Status.Count == 0 && !ProgressIsSet;

            /// <summary>
            /// Creates the panel's entry on first use, so later calls in the same batch merge into
            /// it.
            /// </summary>
            public StatusUpdate GetStatus( int panelIndex )
            {
                if ( !Status.TryGetValue( panelIndex, out var update ) )
                {
                    update = new StatusUpdate();
                    Status.Add( panelIndex, update );
                }
                return update;
            }
        }

        /// <summary>
        /// Holds a panel's change within one batch: a null SizingMode or an empty BackColor means
        /// it is not changed.
        /// </summary>
        private sealed class StatusUpdate
        {
            public string Text;
            public StatusBarPanelSizingMode? SizingMode;
            public System.Drawing.Color BackColor;
        }

        private sealed class ExApi : IInfoSysEx
        {
            private readonly InfoSysBase<TTextBox, TStatusBar, TControl> owner;

            public ExApi( InfoSysBase<TTextBox, TStatusBar, TControl> owner )
            {
                this.owner = owner;
            }

            public InfoSysNewLineMode NewLineMode { get; set; }

            public void Print( string text, bool addEoL = false, bool waitOn = false )
            {
                // addEoL appends to the current line (no break before); otherwise NewLineMode
                // decides the break before. No break is ever added after.
                owner.Write( text, addEoL ? null : NewLineMode, false, waitOn );
            }

            public void SetStatus1( string? text, string? label = null, StatusBarPanelSizingMode? sizingMode = null, System.Drawing.Color backColor = default )
            {
                owner.SetStatus( Status1PanelIndex, text, label, sizingMode, backColor );
            }

            public void SetStatus2( string? text, string? label = null, StatusBarPanelSizingMode? sizingMode = null, System.Drawing.Color backColor = default )
            {
                owner.SetStatus( Status2PanelIndex, text, label, sizingMode, backColor );
            }

            public void SetProgress( int? value )
            {
                owner.SetProgress( value );
            }
        }
    }
}
