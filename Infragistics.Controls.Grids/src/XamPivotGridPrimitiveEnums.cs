namespace Infragistics.Controls.Grids
{
    #region PivotInvokeAction

    /// <summary>
    /// The action being performed
    /// </summary>
    public enum PivotInvokeAction
    {
        /// <summary>
        /// The action is a keyboard action
        /// </summary>
        Keyboard,

        /// <summary>
        /// The action is a mouse move action
        /// </summary>
        MouseMove,

        /// <summary>
        /// The action is a mouse click action
        /// </summary>
        Click,

        /// <summary>
        /// The action is a code action
        /// </summary>
        Code
    }

    #endregion //PivotInvokeAction

    #region PivotGridCommandType
    /// <summary>
    /// The enum specifying the type of the command being raised.
    /// </summary>
    public enum PivotGridCommandType
    {
        /// <summary>
        /// The Source has be changed, so the XamPivotGrid need to connect to the new source.
        /// </summary>
        NeedChangeSource,

        /// <summary>
        /// Set the XamPivotGrid to show multidimensional structure in axes.
        /// </summary>
        MultiDimensional,

        /// <summary>
        /// Called when it is necessary to build the MDX query on the next tick,
        /// because except some postlogic a new builed was requested
        /// </summary>
        RefreshGrid,

        /// <summary>
        /// Called when it is necessary to build the MDX query immediately
        /// </summary>
        RefreshGridImmediately,

        /// <summary>
        /// It is necessary to refresh the cube list according to values from other properties.
        /// </summary>
        LoadCubes,

        /// <summary>
        /// The PivotGird is hosting the XamPivotGrid, so it should be informed.
        /// </summary>
        PivotGrid,

        /// <summary>
        /// Sets the pivot state to show that a DisplayMember or a FilterMemberDimension needs to be loaded
        /// </summary>
        RequestMembers,

        /// <summary>
        /// Remove all fields in a PivotColumnAxis.
        /// </summary>
        RemoveColumns,

        /// <summary>
        /// Remove all fields in a PivotRowAxis.
        /// </summary>
        RemoveRows,

        /// <summary>
        /// Remove all fields in a PivotMeasure.
        /// </summary>
        RemoveMeasures,

        /// <summary>
        /// Reset the pivot to the initial state in ctor.
        /// </summary>
        PivotChanged,

        /// <summary>
        /// Remove all filters.
        /// </summary>
        RemoveFilterCell,

        /// <summary>
        /// Switch the position of the members (swap rows and columns).
        /// <remarks>
        /// Only used in multi-dimensional mode.
        /// </remarks>
        /// </summary>
        SwitchAxisMember,

        /// <summary>
        /// Sort the axis members (by caption or measure value).
        /// </summary>
        SortAxisMember,

        /// <summary>
        /// Hide the axis member (filter all member values).
        /// </summary>
        HideAxis
    }
    #endregion //PivotGridCommandType

    #region PivotMultiSortingKey
    /// <summary>
    /// A key that could be used for multi sorting.
    /// </summary>
    public enum PivotMultiSortingKey
    {
        /// <summary>
        /// Control
        /// </summary>
        Control,

        /// <summary>
        /// Shift
        /// </summary>
        Shift
    }
    #endregion //PivotMultiSortingKey

    #region PivotDragSelectType
    /// <summary>
    /// Specifies kind of cells in a pivot grid
    /// </summary>
    public enum PivotDragSelectType
    {
        /// <summary>
        /// The selecting type is none.
        /// </summary>
        None,

        /// <summary>
        /// The selecting type is allowed on a cell level.
        /// </summary>
        Cell,

        /// <summary>
        /// The selecting type is allowed on a row level.
        /// </summary>
        Row,

        /// <summary>
        /// The selecting type is allowed on a column level.
        /// </summary>
        Column
    }
    #endregion PivotDragSelectType

    #region PivotRowHoverType
    /// <summary>
    /// Kind of hover effect to apply to the grid cells.
    /// </summary>
    public enum PivotRowHoverType
    {
        /// <summary>
        /// The cell under the mouse will be highlighted.
        /// </summary>
        Cell,
        /// <summary>
        /// The row under the mouse will be highlighted.
        /// </summary>
        Row,
        /// <summary>
        /// No hover effect.
        /// </summary>
        None
    }
    #endregion PivotRowHoverType

    #region PivotCellSelectionAction
    /// <summary>
    /// Specifies the selection action of cells in a pivot grid
    /// </summary>
    public enum PivotCellSelectionAction
    {
        /// <summary>
        /// The selecting type is allowed on a row level.
        /// </summary>
        SelectRow,

        /// <summary>
        /// The selecting type is allowed on a cell level.
        /// </summary>
        SelectCell
    }
    #endregion //PivotCellSelectionAction

    #region PivotColumnResizingType
    /// <summary>
    /// Specifies the type of resizing for the columns in the PivotGrid
    /// </summary>
    public enum PivotColumnResizingType
    {
        /// <summary>
        /// Disabled is the first member, so its underlying value is 0. It is therefore what
        /// default(PivotColumnResizingType) and any field of this type hold until set. Moving
        /// another member above it changes that default without any other code changing.
        /// </summary>
        Disabled,

        /// <summary>
        /// No member has an explicit value, so Indicator gets 1 and Immediate gets 2 from their
        /// position alone. Inserting or reordering members renumbers them. That changes the meaning
        /// of any value stored, bound or compared as an integer.
        /// </summary>
        Indicator,

        /// <summary>
        /// Immediate is the last and highest value. Code that treats these members as an ordered
        /// range, or casts integers into this type, must stay within 0 to 2. A cast from an int
        /// outside that range compiles and runs, but yields a value no member names.
        /// </summary>
        Immediate
    }
    #endregion // PivotColumnResizingType

    #region PivotCellAlignment

    /// <summary>
    /// Determines how to align the content with header group columns.
    /// </summary>
    public enum PivotCellAlignment
    {
        /// <summary>
        /// The content is aligned to the left-top corner of the header group.
        /// </summary>
        Top,

        /// <summary>
        /// The content is aligned to the left-bottom corner of the header group.
        /// </summary>
        Bottom,

        /// <summary>
        /// The alignment is not set and the header content uses the PivotGridHeaderPanel.ContentVerticalAlignment property.
        /// </summary>
        NotSet
    }

    #endregion // PivotCellAlignment

    #region PivotColumnCommandType

    /// <summary>
    /// Describes the quick sorting mode of a pivot axis field.
    /// </summary>
    public enum PivotColumnCommandType
    {
        /// <summary>
        /// The PivotAxisMember is changed to sort ascending by the first time, and unsort after the second time of the sorting command.
        /// </summary>
        SortAscending,

        /// <summary>
        /// The PivotAxisMember is changed to sort toggle by the first time, and unsort after the second time of the sorting command.
        /// </summary>
        SortToggle,

        /// <summary>
        /// The PivotAxisMember is changed to sort descending by the first time, and unsort after the second time of the sorting command.
        /// </summary>
        SortDescending,

        /// <summary>
        /// Clear the sorting command of the axis field.
        /// </summary>
        Unsort
    }
    #endregion //PivotColumnCommandType

    #region ResizingDirection

    /// <summary>
    /// Direction that specifies which border is being resized.
    /// </summary>
    public enum ResizingDirection
    {
        /// <summary>
        /// Not resizing
        /// </summary>
        None,

        /// <summary>
        /// Resizing the cell's top border
        /// </summary>
        Top,

        /// <summary>
        /// Resizing the cell's right border
        /// </summary>
        Right,

        /// <summary>
        /// Resizing the cell's bottom border
        /// </summary>
        Bottom,

        /// <summary>
        /// Resizing the cell's left border
        /// </summary>
        Left
    }

    #endregion // ResizingDirection

    #region PivotSelectionCommand

    /// <summary>
    /// Represents the command types raised by the selection controller.
    /// </summary>
    public enum PivotSelectionCommand
    {
        /// <summary>
        /// Selects given cell.
        /// </summary>
        Select
    }

    #endregion // PivotSelectionCommand
}
