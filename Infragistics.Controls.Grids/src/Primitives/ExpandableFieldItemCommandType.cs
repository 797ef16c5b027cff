namespace Infragistics.Controls.Grids.Primitives

{
    /// <summary>
    /// The enum specifying the type of the command being raised.
    /// </summary>
    public enum ExpandableFieldItemCommandType
    {
        /// <summary>
        /// Occurs when the ExpandableFieldItem is closed in OK mode.
        /// </summary>
        OK,

        /// <summary>
        /// Occurs when the ExpandableFieldItem is closed in Cancel mode.
        /// </summary>
        Cancel,

        /// <summary>
        /// Raised when user starts peek.
        /// </summary>
        StartPeek,

        /// <summary>
        /// Raised when user stops peek. 
        /// </summary>
        StopPeek
    }
}
