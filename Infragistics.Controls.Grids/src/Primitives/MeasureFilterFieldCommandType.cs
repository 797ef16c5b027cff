namespace Infragistics.Controls.Grids.Primitives
{
    /// <summary>
    /// The enum specifying the type of the command being raised.
    /// </summary>
    public enum MeasureFilterFieldCommandType
    {
        /// <summary>
        /// Add a new value condition and use it to build MDX filter. 
        /// </summary>
        AddValueCondition,

        /// <summary>
        /// Remove the currently used value conditions from MDX filter. 
        /// </summary>
        RemoveValueCondition,

        /// <summary>
        /// Remove all value conditions and remove the where clause from MDX filter. 
        /// </summary>
        ClearValueConditions,
    }
}
