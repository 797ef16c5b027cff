using System;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// The InfoSys of a program without a UI: it prints into a VirtualInfoSysControl, whose TextChanged tells
    /// each change (TextChanged here is the same event).
    /// </summary>
    public class VirtualInfoSys : InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl>
    {
        private readonly VirtualInfoSysControl control;

        public VirtualInfoSys( VirtualInfoSysControl control_p, int printTimer_ms_p = 500 ) : base( control_p, printTimer_ms_p )
        {
            control = control_p;
        }

        /// <summary>The control's TextChanged.</summary>
        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add { control.TextChanged += value; }
            remove { control.TextChanged -= value; }
        }

        protected override TextBoxControlWrapper<VirtualInfoSysControl> GetTextBoxControlWrapper( VirtualInfoSysControl controlInstance )
        {
            return new VirtualTextBoxControlWrapper( controlInstance );
        }

        protected override StatusBarControlWrapper<VirtualInfoSysControl> GetStatusBarControlWrapper( VirtualInfoSysControl controlInstance )
        {
            return new VirtualStatusBarControlWrapper( controlInstance );
        }

        /// <summary>What changed in a VirtualInfoSysControl.</summary>
        public enum TextChangeType
        {
            /// <summary>The text was cleared; Text is empty.</summary>
            TextCleared,
            /// <summary>The text was replaced by Text.</summary>
            TextSet,
            /// <summary>Text was appended to the text.</summary>
            TextAppended,
            /// <summary>The status panel PanelIndex now shows Text.</summary>
            StatusTextChanged,
            /// <summary>The progress value changed to Text (an integer).</summary>
            ProgressChanged,
        }

        public class TextChangedEventArgs : EventArgs
        {
            public TextChangedEventArgs( TextChangeType changeType, string text, int panelIndex = -1 )
            {
                ChangeType = changeType;
                Text = text;
                PanelIndex = panelIndex;
            }

            public TextChangeType ChangeType { get; }

            public string Text { get; }

            /// <summary>The status panel for StatusTextChanged, else -1.</summary>
            public int PanelIndex { get; }
        }
    }
}
