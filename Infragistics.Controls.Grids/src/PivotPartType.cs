namespace Infragistics.Controls.Grids
{
    #region PivotPartType Enum

    /// <summary>
    /// Specifies a part of the XamPivotGrid, e.g. columns, rows, filters, measures, delete area.
    /// </summary>
    public enum PivotPartType
    {
        /// <summary>
        /// The part is not set.
        /// </summary>
        None,

        /// <summary>
        /// The part is a columns area.
        /// </summary>
        Columns,

        /// <summary>
        /// The part is a rows area.
        /// </summary>
        Rows,

        /// <summary>
        /// The part is a filters area.
        /// </summary>
        Filters,

        /// <summary>
        /// The part is a measures area.
        /// </summary>
        Measures,

        /// <summary>
        /// The part is a delete area.
        /// </summary>
        DeleteArea,
    }

    #endregion //PivotPartType Enum
}
