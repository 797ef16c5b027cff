namespace Valsalor.InfoSys
{
    /// <summary>
    /// What InfoSysBase needs of a text box of any UI toolkit. Its members are called on the control's thread.
    /// </summary>
    public abstract class TextBoxControlWrapper<T> : ControlWrapper<T>
    {
        protected TextBoxControlWrapper( T control ) : base( control )
        {
        }

        public abstract string Text { get; set; }
        public abstract int TextLength { get; }
        public abstract int EstimatedTextLength { get; }
        public abstract void AppendText( string textToAppend );
        public abstract System.Drawing.Color BackColor { get; set; }
        public abstract System.Drawing.Color ForeColor { get; set; }
        public abstract void Clear();
        public abstract void SetupDefault();
    }
}
