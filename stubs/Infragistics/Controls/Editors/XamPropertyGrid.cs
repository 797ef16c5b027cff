// Stand-in for Infragistics' XamPropertyGrid (Infragistics.Controls.Editors): a plain property grid that lists the
// selected object's browsable properties, one row each with the name and an editor, honours EditorDefinitions
// and PropertySortComparer, and raises PropertyItemValueChanged when an editor writes a value.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Infragistics.Controls.Editors;

public class XamPropertyGrid : Control
{
    public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
        nameof(SelectedObject), typeof(object), typeof(XamPropertyGrid),
        new PropertyMetadata(null, (d, _) => ((XamPropertyGrid)d).RebuildProperties()));

    public static readonly DependencyProperty NameColumnWidthProperty = DependencyProperty.Register(
        nameof(NameColumnWidth), typeof(double), typeof(XamPropertyGrid), new PropertyMetadata(150.0));

    private readonly ObservableCollection<PropertyGridPropertyItem> properties = new();
    private IComparer<PropertyGridPropertyItem> propertySortComparer;

    static XamPropertyGrid()
    {
        TemplateProperty.OverrideMetadata(typeof(XamPropertyGrid),
            new FrameworkPropertyMetadata(PropertyGridTemplates.CreateGridTemplate()));
    }

    public XamPropertyGrid()
    {
        Properties = new ReadOnlyObservableCollection<PropertyGridPropertyItem>(properties);
        EditorDefinitions.CollectionChanged += (_, _) => RebuildProperties();
        // The rows follow the object's changes only while the grid is shown, so a closed grid is not kept alive
        // by the object.
        Loaded += (_, _) => RebuildProperties();
        Unloaded += (_, _) => ReleaseProperties();
    }

    public object SelectedObject
    {
        get => GetValue(SelectedObjectProperty);
        set => SetValue(SelectedObjectProperty, value);
    }

    public double NameColumnWidth
    {
        get => (double)GetValue(NameColumnWidthProperty);
        set => SetValue(NameColumnWidthProperty, value);
    }

    public ObservableCollection<PropertyGridEditorDefinition> EditorDefinitions { get; } = new();

    /// <summary>
    /// Null sorts the rows by display name.
    /// </summary>
    public IComparer<PropertyGridPropertyItem> PropertySortComparer
    {
        get => propertySortComparer;
        set
        {
            propertySortComparer = value;
            RebuildProperties();
        }
    }

    /// <summary>
    /// The rows for the selected object, in display order.
    /// </summary>
    public ReadOnlyObservableCollection<PropertyGridPropertyItem> Properties { get; }

    public event EventHandler<PropertyItemEventArgs> PropertyItemValueChanged;

    internal void OnPropertyItemValueChanged()
    {
        PropertyItemValueChanged?.Invoke(this, new PropertyItemEventArgs());
    }

    private void ReleaseProperties()
    {
        foreach (var item in properties)
        {
            item.Release();
        }

        properties.Clear();
    }

    private void RebuildProperties()
    {
        ReleaseProperties();
        var source = SelectedObject;
        if (source == null)
        {
            return;
        }

        var items = TypeDescriptor.GetProperties(source)
            .OfType<PropertyDescriptor>()
            .Where(x => x.IsBrowsable)
            .Select(x => new PropertyGridPropertyItem(this, source, x, FindEditTemplate(x)))
            .ToList();

        items.Sort(propertySortComparer ?? Comparer<PropertyGridPropertyItem>.Create(
            (x, y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture)));

        foreach (var item in items)
        {
            properties.Add(item);
        }
    }

    /// <summary>
    /// The last definition naming the property with a template wins; without one the type's default editor is
    /// used.
    /// </summary>
    private DataTemplate FindEditTemplate(PropertyDescriptor descriptor)
    {
        var definition = EditorDefinitions.LastOrDefault(x =>
            x.EditTemplate != null && x.TargetProperties != null && x.TargetProperties.Contains(descriptor.Name));

        return definition?.EditTemplate ?? PropertyGridTemplates.GetDefaultEditTemplate(descriptor);
    }
}

/// <summary>
/// Gives the properties named in TargetProperties the EditTemplate; its DataContext is the row's
/// PropertyGridPropertyItem.
/// </summary>
public class PropertyGridEditorDefinition : DependencyObject
{
    public List<string> TargetProperties { get; set; } = new();

    public DataTemplate EditTemplate { get; set; }
}

public class PropertyItemEventArgs : EventArgs
{
}

/// <summary>
/// One row: reads and writes the property through its descriptor and follows changes made elsewhere.
/// </summary>
public class PropertyGridPropertyItem : INotifyPropertyChanged
{
    private readonly XamPropertyGrid owner;
    private readonly PropertyDescriptor descriptor;

    internal PropertyGridPropertyItem(XamPropertyGrid owner, object sourceObject, PropertyDescriptor descriptor,
        DataTemplate editTemplate)
    {
        this.owner = owner;
        this.descriptor = descriptor;
        SourceObject = sourceObject;
        EditTemplate = editTemplate;
        descriptor.AddValueChanged(sourceObject, OnSourceValueChanged);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public object SourceObject { get; }

    public string PropertyName => descriptor.Name;

    public string DisplayName => descriptor.DisplayName;

    public string Description => descriptor.Description;

    public Type PropertyType => descriptor.PropertyType;

    public bool IsReadOnly => descriptor.IsReadOnly;

    public DataTemplate EditTemplate { get; }

    /// <summary>
    /// A string written to a property of another type goes through the property's TypeConverter; a value that
    /// does not convert throws, which a binding reports as a validation error.
    /// </summary>
    public object Value
    {
        get => descriptor.GetValue(SourceObject);
        set
        {
            if (IsReadOnly)
            {
                return;
            }

            var newValue = value;
            if (value is string text && descriptor.PropertyType != typeof(string) && descriptor.PropertyType != typeof(object))
            {
                newValue = descriptor.Converter.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, text);
            }

            if (Equals(descriptor.GetValue(SourceObject), newValue))
            {
                return;
            }

            descriptor.SetValue(SourceObject, newValue);
            owner.OnPropertyItemValueChanged();
        }
    }

    internal void Release()
    {
        descriptor.RemoveValueChanged(SourceObject, OnSourceValueChanged);
    }

    private void OnSourceValueChanged(object sender, EventArgs e)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
}
