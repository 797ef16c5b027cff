namespace Valsalor.InfoSys
{
    /// <summary>
    /// Where IInfoSys.Ex.Print puts the line break that separates its text from the text before it.
    /// </summary>
    public enum InfoSysNewLineMode
    {
        /// <summary>Every Ex.Print starts a new line, even when the text before already ends with one.</summary>
        Hard,

        /// <summary>Ex.Print starts a new line only when the text before does not already end with one.</summary>
        Soft,
    }

    /// <summary>How a status bar panel takes its width.</summary>
    public enum StatusBarPanelSizingMode
    {
        /// <summary>The panel keeps the width it was designed with.</summary>
        Fixed,

        /// <summary>The panel takes the space the other panels leave.</summary>
        Spring,

        /// <summary>The panel is as wide as its content.</summary>
        Contents,
    }
}
