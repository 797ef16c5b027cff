/*
 * Keeps editable display settings for one grid column: header label, tooltip, width, and whether
 * it shows in a collapsed group. The first three are paired with a read-only default taken from
 * the constructor. Attributes order and label the properties for a property grid. Each setter
 * ignores assignments that change nothing and otherwise raises PropertyChanged with the property's
 * name.
 */
using System;
using System.ComponentModel;
using VALSALOR.Tools.OrderedPropertyGrid;

namespace PLMPerformanceAnalytics.ViewModels;

public class GridFieldPreferences : INotifyPropertyChanged
{
    private string displayName;
    private string description;
    private int width;
    private bool isVisibleWhenParentGroupIsCollapsed;

    public event PropertyChangedEventHandler? PropertyChanged;
    
    #region constructors

    /// <summary>
    /// Defaults are copied from the same arguments and cannot change later, so current values can
    /// always be compared with them.
    /// </summary>
    public GridFieldPreferences(string displayName, string description, int width)
    {
        this.DisplayName = displayName;
        this.DefaultDisplayName = displayName;
        this.Description = description;
        this.DefaultDescription = description;
        this.ColumnWidth = width;
        this.DefaultColumnWidth = width;
        // The field is already false, so this raises no PropertyChanged.
        this.IsVisibleWhenParentGroupIsCollapsed = false;
    }
    #endregion
    
    /// <summary>
    /// Orders are spaced by 10, with each default at plus 2, so every default sits right after its
    /// editable value.
    /// </summary>
    [PropertyOrder(10)]
    [DisplayName("Header Label")]
    [Description("The text which will be displayed as label for the column within the grid header.")]
    public string DisplayName
    {
        get { return this.displayName; }
        set
        {
            // The comparison is ordinal, so a change of case alone, such as "Name" to "name",
            // counts as a change and raises the event.
            if (string.Equals(this.displayName, value, StringComparison.Ordinal))
            {
                return;
            }
                
            this.displayName = value;
            this.OnPropertyChanged(nameof(DisplayName));
        }
    }

    [PropertyOrder(12)]
    [DisplayName("Header Label (default)")]
    [Description("The default value of the text which will be displayed as label within the grid header.")]
    public string DefaultDisplayName { get; }
    
    

    [PropertyOrder(20)]
    [DisplayName("Header ToolTip")]
    [Description("The text which will be displayed as popup tooltip on the column header label.")]
    public string Description
    {
        get { return this.description; }
        set
        {
            if (string.Equals(this.description, value, StringComparison.Ordinal))
            {
                return;
            }
                
            this.description = value;
            this.OnPropertyChanged(nameof(Description));
        }
    }

    [PropertyOrder(22)]
    [DisplayName("Header ToolTip (default)")]
    [Description("The default value of the text which will be displayed as popup tooltip on the column header label.")]
    public string DefaultDescription { get; }

        
    [PropertyOrder(30)]
    [DisplayName("Column width")]
    [Description("The width for the column in the datagrid.")]
    public int ColumnWidth
    {
        get { return this.width; }
        set
        {
            // No range is enforced, so zero or negative widths are stored as given.
            if (this.width == value)
            {
                return;
            }
                
            this.width = value;
            this.OnPropertyChanged(nameof(ColumnWidth));
        }
    }
    [PropertyOrder(32)]
    [DisplayName("Column width (default)")]
    [Description("The default value of the width for the column in the datagrid.")]
    public int DefaultColumnWidth { get; }
        
    [PropertyOrder(40)]
    [DisplayName("Visible in collapsed group")]
    [Description("Specifies if the column will be displayed even when the parent group is collapsed.")]
    public bool IsVisibleWhenParentGroupIsCollapsed
    {
        get { return this.isVisibleWhenParentGroupIsCollapsed; }
        set
        {
            if (this.isVisibleWhenParentGroupIsCollapsed == value)
            {
                return;
            }
                
            this.isVisibleWhenParentGroupIsCollapsed = value;
            this.OnPropertyChanged(nameof(IsVisibleWhenParentGroupIsCollapsed));
        }
    }
        
    public override string ToString()
    {
        // An unchanged label returns just the tooltip text. A renamed label returns "label
        // (tooltip)".
        return this.DisplayName == this.DefaultDisplayName ? this.Description : (this.DisplayName + " (" + this.Description + ")");
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // With no subscribers nothing is raised.
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
