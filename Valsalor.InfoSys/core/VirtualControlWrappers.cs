/*
 * Both wrappers forward to one VirtualInfoSysControl and give InfoSysBase the text box and the
 * status bar of a UI that does not exist. Neither has a thread to switch to, so GetInvokeRequired
 * is always false and Invoke and BeginInvoke run the delegate at once on the caller's thread.
 * Anything a real control would draw, such as redraws and marquee animation, is left empty. Panel
 * calls go through GetPanel, which creates a panel the first time its index is used, so any panel
 * index is accepted.
 */
using System;
using System.Threading.Tasks;

namespace Valsalor.InfoSys
{
    /// <summary>The text box side of a VirtualInfoSysControl. It has no thread of its own: calls run where they are made.</summary>
    internal sealed class VirtualTextBoxControlWrapper : TextBoxControlWrapper<VirtualInfoSysControl>
    {
        public VirtualTextBoxControlWrapper( VirtualInfoSysControl control ) : base( control )
        {
        }

        /// <summary>
        /// Reads the tag of the instance passed in, not of ControlInstance, because the base class
        /// passes the control it means.
        /// </summary>
        public override object GetTag( VirtualInfoSysControl controlInstance_in ) => controlInstance_in.Tag;

        public override void SetTag( VirtualInfoSysControl controlInstance_in, object value ) => controlInstance_in.Tag = value;

        public override string GetName( VirtualInfoSysControl controlInstance_in ) => controlInstance_in.Name;

        /// <summary>
        /// Does nothing, because nothing is drawn.
        /// </summary>
        public override void ForceRedraw()
        {
        }

        public override string Text
        {
            get => ControlInstance.Text;
            set => ControlInstance.SetText( value );
        }

        public override int TextLength => ControlInstance.TextLength;

        /// <summary>
        /// Returns the exact length, since the text is held in memory and nothing has to be
        /// estimated.
        /// </summary>
        public override int EstimatedTextLength => ControlInstance.TextLength;

        public override void AppendText( string textToAppend ) => ControlInstance.AppendText( textToAppend );

        public override System.Drawing.Color BackColor
        {
            get => ControlInstance.BackColor;
            set => ControlInstance.BackColor = value;
        }

        public override System.Drawing.Color ForeColor
        {
            get => ControlInstance.ForeColor;
            set => ControlInstance.ForeColor = value;
        }

        public override void Clear() => ControlInstance.ClearText();

        /// <summary>
        /// Sets both colors back to Color.Empty, the values a new VirtualInfoSysControl starts
        /// with.
        /// </summary>
        public override void SetupDefault()
        {
            ControlInstance.BackColor = System.Drawing.Color.Empty;
            ControlInstance.ForeColor = System.Drawing.Color.Empty;
        }

        /// <summary>
        /// Always false, because the virtual control may be used from any thread and does its own
        /// locking.
        /// </summary>
        public override bool GetInvokeRequired( VirtualInfoSysControl controlInstance_in ) => false;

        public override IAsyncResult BeginInvoke( VirtualInfoSysControl controlInstance_in, Delegate method, params object[] args )
        {
            // The delegate runs before this returns, and its result is put in an already completed
            // Task, which serves as the IAsyncResult. An exception from the delegate reaches the
            // caller at once, wrapped by DynamicInvoke in a TargetInvocationException.
            return Task.FromResult( method.DynamicInvoke( args ) );
        }

        public override object Invoke( VirtualInfoSysControl controlInstance_in, Delegate method, params object[] args )
        {
            return method.DynamicInvoke( args );
        }
    }

    /// <summary>The status bar side of a VirtualInfoSysControl.</summary>
    internal sealed class VirtualStatusBarControlWrapper : StatusBarControlWrapper<VirtualInfoSysControl>
    {
        public VirtualStatusBarControlWrapper( VirtualInfoSysControl control ) : base( control )
        {
        }

        public override object GetTag( VirtualInfoSysControl controlInstance_in ) => controlInstance_in.Tag;

        public override void SetTag( VirtualInfoSysControl controlInstance_in, object value ) => controlInstance_in.Tag = value;

        public override string GetName( VirtualInfoSysControl controlInstance_in ) => controlInstance_in.Name;

        public override void ForceRedraw()
        {
        }

        public override bool GetPanelIsVisible( int panelIndex ) => ControlInstance.GetPanel( panelIndex ).IsVisible;

        public override void SetPanelIsVisible( int panelIndex, bool isVisible ) => ControlInstance.GetPanel( panelIndex ).IsVisible = isVisible;

        /// <summary>
        /// GetPanel hands back the stored panel itself, so this assignment changes the control's
        /// state directly, without raising TextChanged.
        /// </summary>
        public override void SetPanelSizingMode( int panelIndex, StatusBarPanelSizingMode sizingMode_in ) => ControlInstance.GetPanel( panelIndex ).SizingMode = sizingMode_in;

        public override string GetPanelText( int panelIndex ) => ControlInstance.GetStatusText( panelIndex );

        public override void SetPanelText( int panelIndex, string text ) => ControlInstance.SetStatusText( panelIndex, text );

        public override void SetPanelBackColor( int panelIndex, System.Drawing.Color newColor ) => ControlInstance.GetPanel( panelIndex ).BackColor = newColor;

        public override void SetProgressValue( int value ) => ControlInstance.SetProgressValue( value );

        /// <summary>
        /// Only the value comes from the control; the range is fixed at 0 to 100 with a marquee
        /// step of 1. For example, after SetProgressValue(40) this returns 40, 0, 100 and 1.
        /// </summary>
        public override void GetProgressValues( ref int value, ref int minValue, ref int maxValue, ref int marqueeStepWidth )
        {
            value = ControlInstance.ProgressValue;
            minValue = 0;
            maxValue = 100;
            marqueeStepWidth = 1;
        }

        /// <summary>
        /// Kept in this wrapper only; the control has no field for it.
        /// </summary>
        public override bool ProgressPanelLabelIsVisible { get; set; }

        /// <summary>
        /// Marquee calls do nothing, since the progress bar is not animated.
        /// </summary>
        public override void ProgressBarStartMarquee()
        {
        }

        public override void ProgressBarStopMarquee()
        {
        }

        public override void ProgressBarMarqueeLoopStarted()
        {
        }

        public override bool GetInvokeRequired( VirtualInfoSysControl controlInstance_in ) => false;

        public override IAsyncResult BeginInvoke( VirtualInfoSysControl controlInstance_in, Delegate method, params object[] args )
        {
            return Task.FromResult( method.DynamicInvoke( args ) );
        }

        public override object Invoke( VirtualInfoSysControl controlInstance_in, Delegate method, params object[] args )
        {
            return method.DynamicInvoke( args );
        }
    }
}
