using System;

using VALSALOR.Tools;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// The application's information output: a text list that is printed to, and a status bar.
    /// </summary>
    public interface IInfoSys : IDisposable
    {
        /// <summary>The extended API (line handling, status texts).</summary>
        IInfoSysEx Ex { get; }

        /// <summary>
        /// Appends text where the last print ended; lf ends the line after it.
        /// </summary>
        void Print( string text, bool lf = true );

        /// <summary>
        /// Prints the exception as JF_ErrHandler_cls.MyAppl_ExToStr describes it, with text as the application's message,
        /// on a line of its own.
        /// </summary>
        void PrintEx( Exception ex, string text, JF_ErrHandler_cls.Appl_ErrMsg_Enum errMsgType );

        /// <summary>Clears the text list.</summary>
        void PrintInfoListClear();
    }

    /// <summary>
    /// The extended InfoSys API.
    /// </summary>
    public interface IInfoSysEx
    {
        /// <summary>How Print separates its text from the text before it.</summary>
        InfoSysNewLineMode NewLineMode { get; set; }

        /// <summary>
        /// Prints text on a new line (see NewLineMode); with addEoL it is added at the end of the current line instead.
        /// With waitOn the call returns only after the text (and all text before it) reached the control.
        /// </summary>
        void Print( string text, bool addEoL = false, bool waitOn = false );

        /// <summary>
        /// Sets the first status panel to "label text". A null text or label keeps the current one; an empty
        /// backColor (the default) keeps the current colour.
        /// </summary>
        void SetStatus1( string? text, string? label = null, StatusBarPanelSizingMode? sizingMode = null, System.Drawing.Color backColor = default );

        /// <summary>Like SetStatus1, for the second status panel.</summary>
        void SetStatus2( string? text, string? label = null, StatusBarPanelSizingMode? sizingMode = null, System.Drawing.Color backColor = default );

        /// <summary>Shows the progress panel with the value; null hides it.</summary>
        void SetProgress( int? value );
    }

    /// <summary>
    /// An InfoSys that is shown in a panel of its own (text box and status bar).
    /// </summary>
    public interface IInfoSysPanel : IInfoSys
    {
    }
}
