namespace Infragistics.Controls.Grids
{
    #region PivotSelectionType Enum

    /// <summary>
    /// Defines the selection behavior.
    /// </summary>
    /// <remarks>
    /// <para class="body">
    /// For Pivot Grid the selection is a row selection, i.e. a selection of a header member or a data member.
    /// </para>
    /// </remarks>
    /// <seealso cref="XamPivotGrid.SelectionType"/>
    public enum PivotSelectionType
    {
        /// <summary>
        /// XamPivotGrid selection is disabled.
        /// </summary>
        None,

        /// <summary>
        /// Only a single XamPivotGrid item can be selected.
        /// </summary>
        Single,

        /// <summary>
        /// Multiple items can be selected.
        /// </summary>
        Multiple
    }
    #endregion // PivotSelectionType Enum

    #region PivotSortDirection Enum

    /// <summary>
    /// Values specifying the sort direction of a column or a row.
    /// </summary>
    /// <remarks>
    /// <para class="note">
    /// The align of the sort direction indicator is according to this enumeration.
    /// </para>
    /// </remarks>
    public enum PivotSortDirection
    {
        /// <summary>
        /// The axis is not sorted.
        /// </summary>
        None,

        /// <summary>
        /// The member is sorted ascendingly.
        /// </summary>
        Ascending,

        /// <summary>
        /// The member is sorted descendingly.
        /// </summary>
        Descending
    }
    #endregion // PivotSortDirection Enum
}
