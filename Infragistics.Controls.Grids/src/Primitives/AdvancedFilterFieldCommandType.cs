namespace Infragistics.Controls.Grids.Primitives
{
    /// <summary>
    /// The enum specifying the type of the command being raised.
    /// </summary>
    public enum AdvancedFilterFieldCommandType
    {
        /// <summary>
        /// Add a new Label condition and use it to build MDX filter. 
        /// </summary>
        AddLabelCondition,

        /// <summary>
        /// Remove the currently used label conditions from MDX filter. 
        /// </summary>
        RemoveLabelCondition,

        /// <summary>
        /// Remove all Label conditions.
        /// </summary>
        ClearLabelConditions,

        /// <summary>
        /// Selects hierarchy sub tree in field hierarchy.
        /// </summary>
        SelectHierarchySubTree
    }
}
