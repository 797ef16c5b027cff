// Stand-in for the field definitions of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter): field
// layouts, fields (plain, combo box, date/time, template), field groups, field settings, cell bindings, widths and
// sort descriptions. They hold what the client sets; the grid stand-in reads them for editing, sorting and the
// saved customizations.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Infragistics.Windows.DataPresenter;

public class FieldLayout : DependencyObject
{
    public FieldLayout(string key)
    {
        Key = key;
    }

    /// <summary>
    /// Identifies the layout in saved customizations (the data item type's name).
    /// </summary>
    public string Key { get; }

    public FieldItemCollection FieldItems { get; } = new();

    public FieldSortDescriptionCollection SortedFields { get; } = new();

    /// <summary>
    /// All fields, those inside field groups included, in display order.
    /// </summary>
    public IEnumerable<Field> Fields => FieldItems.Flatten();
}

public class FieldLayoutCollection : ObservableCollection<FieldLayout>
{
}

/// <summary>
/// A column (Field) or a labelled group of columns (FieldGroup).
/// </summary>
public abstract class FieldItem : DependencyObject
{
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(object), typeof(FieldItem));

    public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register(
        nameof(Visibility), typeof(Visibility), typeof(FieldItem), new PropertyMetadata(Visibility.Visible));

    public object Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Visibility Visibility
    {
        get => (Visibility)GetValue(VisibilityProperty);
        set => SetValue(VisibilityProperty, value);
    }
}

public class FieldItemCollection : ObservableCollection<FieldItem>
{
    public void AddRange(IEnumerable<FieldItem> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    internal IEnumerable<Field> Flatten()
    {
        foreach (var item in this)
        {
            if (item is Field field)
            {
                yield return field;
            }
            else if (item is FieldGroup group)
            {
                foreach (var child in group.Children.Flatten())
                {
                    yield return child;
                }
            }
        }
    }
}

public class FieldGroup : FieldItem
{
    public FieldItemCollection Children { get; } = new();
}

/// <summary>
/// A column bound to the data item's property Name.
/// </summary>
public class Field : FieldItem
{
    public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
        nameof(Name), typeof(string), typeof(Field));

    public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register(
        nameof(ToolTip), typeof(object), typeof(Field));

    public static readonly DependencyProperty TagProperty = DependencyProperty.Register(
        nameof(Tag), typeof(object), typeof(Field));

    public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
        nameof(Width), typeof(FieldLength?), typeof(Field));

    public static readonly DependencyProperty AllowEditProperty = DependencyProperty.Register(
        nameof(AllowEdit), typeof(bool?), typeof(Field));

    private FieldSettings settings;

    public string Name
    {
        get => (string)GetValue(NameProperty);
        set => SetValue(NameProperty, value);
    }

    public object ToolTip
    {
        get => GetValue(ToolTipProperty);
        set => SetValue(ToolTipProperty, value);
    }

    public object Tag
    {
        get => GetValue(TagProperty);
        set => SetValue(TagProperty, value);
    }

    public FieldLength? Width
    {
        get => (FieldLength?)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    /// <summary>
    /// Null leaves it to Settings.AllowEdit and then the grid's FieldSettings.
    /// </summary>
    public bool? AllowEdit
    {
        get => (bool?)GetValue(AllowEditProperty);
        set => SetValue(AllowEditProperty, value);
    }

    /// <summary>
    /// Created on first read.
    /// </summary>
    public FieldSettings Settings
    {
        get => settings ??= new FieldSettings();
        set => settings = value;
    }

    public CellBindingCollection CellBindings { get; } = new();
}

/// <summary>
/// A column edited with a combo box over ItemsSource.
/// </summary>
public class ComboBoxField : Field
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxField));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public bool? LimitToList { get; set; }

    public string DisplayMemberPath { get; set; }

    public Editors.DisplayValueSource DisplayValueSource { get; set; }

    public Style ComboBoxStyle { get; set; }
}

/// <summary>
/// A column edited with a date/time editor with the given Mask.
/// </summary>
public class DateTimeField : Field
{
    public string Mask { get; set; }

    /// <summary>
    /// The same as Settings.EditorStyle.
    /// </summary>
    public Style EditorStyle
    {
        get => Settings.EditorStyle;
        set => Settings.EditorStyle = value;
    }
}

/// <summary>
/// A column whose cells show DisplayTemplate and, in edit mode, EditTemplate.
/// </summary>
public class TemplateField : Field
{
    public DataTemplate DisplayTemplate { get; set; }

    public DataTemplate EditTemplate { get; set; }
}

public class FieldSettings : DependencyObject
{
    public static readonly DependencyProperty AllowEditProperty = DependencyProperty.Register(
        nameof(AllowEdit), typeof(bool?), typeof(FieldSettings));

    public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register(
        nameof(EditorStyle), typeof(Style), typeof(FieldSettings));

    public static readonly DependencyProperty LabelPresenterStyleProperty = DependencyProperty.Register(
        nameof(LabelPresenterStyle), typeof(Style), typeof(FieldSettings));

    public static readonly DependencyProperty IsAutoEditModeEnabledProperty = DependencyProperty.Register(
        nameof(IsAutoEditModeEnabled), typeof(bool?), typeof(FieldSettings));

    public static readonly DependencyProperty CellClickActionProperty = DependencyProperty.Register(
        nameof(CellClickAction), typeof(CellClickAction), typeof(FieldSettings));

    public bool? AllowEdit
    {
        get => (bool?)GetValue(AllowEditProperty);
        set => SetValue(AllowEditProperty, value);
    }

    public Style EditorStyle
    {
        get => (Style)GetValue(EditorStyleProperty);
        set => SetValue(EditorStyleProperty, value);
    }

    public Style LabelPresenterStyle
    {
        get => (Style)GetValue(LabelPresenterStyleProperty);
        set => SetValue(LabelPresenterStyleProperty, value);
    }

    public bool? IsAutoEditModeEnabled
    {
        get => (bool?)GetValue(IsAutoEditModeEnabledProperty);
        set => SetValue(IsAutoEditModeEnabledProperty, value);
    }

    public CellClickAction CellClickAction
    {
        get => (CellClickAction)GetValue(CellClickActionProperty);
        set => SetValue(CellClickActionProperty, value);
    }
}

/// <summary>
/// This stub enum has only two members, while the library's CellClickAction also offers choices
/// such as selecting the cell or the record on click.
/// </summary>
public enum CellClickAction
{
    Default,
    EnterEditModeIfAllowed
}

/// <summary>
/// Binds the property named Property of the cell's Target element with Binding.
/// </summary>
public class CellBinding
{
    public string Property { get; set; }

    public CellBindingTarget Target { get; set; }

    public BindingBase Binding { get; set; }
}

public class CellBindingCollection : ObservableCollection<CellBinding>
{
}

public enum CellBindingTarget
{
    CellValuePresenter
}

/// <summary>
/// This stub has only Auto and Pixel, while the library's FieldLengthUnitType also has other units,
/// such as Star for a proportional width.
/// </summary>
public enum FieldLengthUnitType
{
    Auto,
    Pixel
}

public readonly struct FieldLength : IEquatable<FieldLength>
{
    public FieldLength(double value, FieldLengthUnitType unitType)
    {
        Value = value;
        UnitType = unitType;
    }

    public double Value { get; }

    public FieldLengthUnitType UnitType { get; }

    public bool Equals(FieldLength other) => Value.Equals(other.Value) && UnitType == other.UnitType;

    public override bool Equals(object obj) => obj is FieldLength other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Value, UnitType);
}

public class FieldSortDescription
{
    public FieldSortDescription()
    {
    }

    public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
    {
        FieldName = fieldName;
        Direction = direction;
        IsGroupBy = isGroupBy;
    }

    public string FieldName { get; set; }

    public ListSortDirection Direction { get; set; }

    public bool IsGroupBy { get; set; }
}

public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription>
{
}
