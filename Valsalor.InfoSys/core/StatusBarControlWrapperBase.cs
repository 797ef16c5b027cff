namespace Valsalor.InfoSys
{
    /// <summary>
    /// What InfoSysBase needs of a status bar of any UI toolkit: panels by index (0 and 1 the status texts, 2 the
    /// progress bar). Its members are called on the control's thread.
    /// </summary>
    public abstract class StatusBarControlWrapper<T> : ControlWrapper<T>
    {
        protected StatusBarControlWrapper( T control ) : base( control )
        {
        }

        public abstract bool GetPanelIsVisible( int panelIndex );
        public abstract void SetPanelIsVisible( int panelIndex, bool isVisible );
        public abstract void SetPanelSizingMode( int panelIndex, StatusBarPanelSizingMode sizingMode_in );
        public abstract string GetPanelText( int panelIndex );
        public abstract void SetPanelText( int panelIndex, string text );
        public abstract void SetPanelBackColor( int panelIndex, System.Drawing.Color newColor );

        public abstract void SetProgressValue( int value );
        public abstract void GetProgressValues( ref int value, ref int minValue, ref int maxValue, ref int marqueeStepWidth );
        public abstract bool ProgressPanelLabelIsVisible { get; set; }
        public abstract void ProgressBarStartMarquee();
        public abstract void ProgressBarStopMarquee();
        public abstract void ProgressBarMarqueeLoopStarted();
    }
}
