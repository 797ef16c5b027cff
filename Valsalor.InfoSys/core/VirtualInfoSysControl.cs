/*
 * Keeps the text of a headless InfoSys control in a StringBuilder, the status panels in a
 * dictionary keyed by index, and the progress value, all guarded by one lock. Each internal setter
 * changes the state under the lock, then raises TextChanged after the lock is released, so
 * handlers do not run while the lock is held. One object serves as both the text box and the
 * status bar: the explicit interface members return this for both roles, and the two wrappers in
 * VirtualControlWrappers forward to it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// A headless InfoSys control: it keeps the text and the status bar's panels in memory and tells each change
    /// through TextChanged, so a program without a UI (the service) can show or forward them.
    /// </summary>
    public class VirtualInfoSysControl : InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl>.IInfoSysControl
    {
        private readonly object syncRoot = new object();
        private readonly StringBuilder text = new StringBuilder();
        private readonly Dictionary<int, Panel> panels = new Dictionary<int, Panel>();
        private int progressValue;

        /// <summary>Raised after each change of the text, of a status panel's text and of the progress value.</summary>
        public event EventHandler<VirtualInfoSys.TextChangedEventArgs> TextChanged;

        public string Name { get; set; } = nameof( VirtualInfoSysControl );

        public object Tag { get; set; }

        public System.Drawing.Color BackColor { get; set; } = System.Drawing.Color.Empty;

        public System.Drawing.Color ForeColor { get; set; } = System.Drawing.Color.Empty;

        /// <summary>
        /// Returns a copy of the text taken under the lock; later appends do not change a string
        /// already returned.
        /// </summary>
        public string Text
        {
            get
            {
                lock ( syncRoot )
                {
                    return text.ToString();
                }
            }
        }

        public int TextLength
        {
            get
            {
                lock ( syncRoot )
                {
                    return text.Length;
                }
            }
        }

        public int ProgressValue
        {
            get
            {
                lock ( syncRoot )
                {
                    return progressValue;
                }
            }
        }

        /// <summary>The text shown in a status panel (0: status 1, 1: status 2); null if it was never set.</summary>
        public string GetStatusText( int panelIndex )
        {
            // GetPanel takes the same lock again, which works because Monitor locks are re-entrant
            // on one thread. Reading a panel that was never set creates it, with Text null.
            lock ( syncRoot )
            {
                return GetPanel( panelIndex ).Text;
            }
        }

        InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl> InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl>.IInfoSysControl.InfosysObj { get; set; }

        /// <summary>
        /// Both roles return this object, so text and status bar changes share one lock and one
        /// TextChanged event.
        /// </summary>
        VirtualInfoSysControl InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl>.IInfoSysControl.TextBoxControl => this;

        VirtualInfoSysControl InfoSysBase<VirtualInfoSysControl, VirtualInfoSysControl, VirtualInfoSysControl>.IInfoSysControl.StatusBarControl => this;

        internal void ClearText()
        {
            lock ( syncRoot )
            {
                text.Clear();
            }
            OnTextChanged( VirtualInfoSys.TextChangeType.TextCleared, "" );
        }

        internal void SetText( string newText )
        {
            lock ( syncRoot )
            {
                // Appending a null string adds nothing, so SetText(null) leaves the text empty
                // while the event still carries null.
                text.Clear().Append( newText );
            }
            OnTextChanged( VirtualInfoSys.TextChangeType.TextSet, newText );
        }

        internal void AppendText( string textToAppend )
        {
            lock ( syncRoot )
            {
                text.Append( textToAppend );
            }
            // The event carries only the appended part; a handler that mirrors the whole text must
            // add it to what it already holds.
            OnTextChanged( VirtualInfoSys.TextChangeType.TextAppended, textToAppend );
        }

        internal void SetStatusText( int panelIndex, string statusText )
        {
            lock ( syncRoot )
            {
                GetPanel( panelIndex ).Text = statusText;
            }
            OnTextChanged( VirtualInfoSys.TextChangeType.StatusTextChanged, statusText, panelIndex );
        }

        internal void SetProgressValue( int value )
        {
            lock ( syncRoot )
            {
                progressValue = value;
            }
            // Formatted with the invariant culture, so a handler can parse Text back into an int
            // the same way under any culture.
            OnTextChanged( VirtualInfoSys.TextChangeType.ProgressChanged, value.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
        }

        /// <summary>The other panel properties, which raise no event.</summary>
        internal Panel GetPanel( int panelIndex )
        {
            // Panels are created on first use and kept, so a panel index gets its defaults only
            // once and later settings stay.
            lock ( syncRoot )
            {
                if ( !panels.TryGetValue( panelIndex, out var panel ) )
                {
                    panel = new Panel();
                    panels.Add( panelIndex, panel );
                }
                return panel;
            }
        }

        private void OnTextChanged( VirtualInfoSys.TextChangeType changeType, string changedText, int panelIndex = -1 )
        {
            // Handlers run on the thread that made the change; an exception from a handler reaches
            // that caller, and the change already made stays in place.
            TextChanged?.Invoke( this, new VirtualInfoSys.TextChangedEventArgs( changeType, changedText, panelIndex ) );
        }

        /// <summary>
        /// Defaults match a fresh status bar panel: visible, sized to its contents, no back color
        /// and no text.
        /// </summary>
        internal sealed class Panel
        {
            public string Text;
            public bool IsVisible = true;
            public StatusBarPanelSizingMode SizingMode = StatusBarPanelSizingMode.Contents;
            public System.Drawing.Color BackColor = System.Drawing.Color.Empty;
        }
    }
}
