/*
 * Turns one reflected view-model property into a configured Infragistics grid field and returns it
 * with the property's category. A caller creates the builder for a property, chains With… calls
 * that only store overrides, and then calls one of the Create overloads. Create resolves the
 * label, tooltip and category from the overrides, the grid preferences and the property
 * attributes. When the caller passes no field, Create picks a combo box, multiline text or plain
 * field from the property type, the attributes and any items source. The editor styles are built
 * once per builder instance and reused by every field it creates.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Extensions.Wpf;
using PLMPerformanceAnalytics.Data;
using static PLMPerformanceAnalytics.Data.All;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.ValueConverters;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;

public class DataGridFieldBuilder
{

    #region Fields and Constructors

    /// <summary>
    /// The reflected property the field represents; its name becomes Field.Name and its attributes
    /// and type drive every decision in Create.
    /// </summary>
    private readonly PropertyInfo _propertyInfo;
    /// <summary>
    /// Optional grid preferences; these supply the display name and description when no explicit
    /// override is set.
    /// </summary>
    private GridFieldPreferences? _gridFieldPreferences;
    private string? _displayNameOverride;
    private string? _descriptionOverride;
    private string? _categoryOverride;
    /// <summary>
    /// Combo box items come either from this fixed collection or from the binding below; when both
    /// are set, Create uses this collection.
    /// </summary>
    private IEnumerable? _itemsSource;
    private object? _itemsBindingSource;
    private string? _itemsBindingPath;
    private bool _itemsBindingWithDiagnostics;

    /// <summary>
    /// Null unless BindToMetricSerieColor was called; a non-null path makes Create add colour cell
    /// bindings to the field.
    /// </summary>
    private string? _bindToMetricSerieColorDataItemPropertyPath;

    public DataGridFieldBuilder(PropertyInfo propertyInfo)
    {
        _propertyInfo = propertyInfo;
    }

    #endregion

    #region Builder Api

    /// <summary>
    /// Each With… method only stores its value and returns this for chaining, so a repeated call
    /// keeps the last value and nothing is evaluated until Create.
    /// </summary>
    public DataGridFieldBuilder With(GridFieldPreferences? gridFieldPreferences)
    {
        _gridFieldPreferences = gridFieldPreferences;
        return this;
    }

    public DataGridFieldBuilder WithDisplayName(string? displayNameOverride)
    {
        _displayNameOverride = displayNameOverride;
        return this;
    }

    public DataGridFieldBuilder WithDescription(string? descriptionOverride)
    {
        _descriptionOverride = descriptionOverride;
        return this;
    }

    public DataGridFieldBuilder WithCategory(string? categoryOverride)
    {
        _categoryOverride = categoryOverride;
        return this;
    }

    public DataGridFieldBuilder WithItemsSource(IEnumerable itemsSource)
    {
        _itemsSource = itemsSource;
        return this;
    }

    /// <summary>
    /// An empty path binds the combo box items to the source object itself; withDiagnostics turns
    /// on WPF binding trace output for this one binding.
    /// </summary>
    public DataGridFieldBuilder WithItemsBinding(object bindingSource, string bindingPath = "", bool withDiagnostics = false)
    {
        _itemsBindingSource = bindingSource;
        _itemsBindingPath = bindingPath;
        _itemsBindingWithDiagnostics = withDiagnostics;
        return this;
    }

    /// <summary>
    /// Wraps the cache as a sorted collection view and binds to it with an empty path, so the combo
    /// box lists the view's items.
    /// </summary>
    public DataGridFieldBuilder WithAllItemsBinding(IAllCache bindingSource, bool withDiagnostics = false)
    {
        var itemsBindingSource = bindingSource.AsSortedCollectionView();
        return WithItemsBinding(itemsBindingSource, "", withDiagnostics);
    }

    /// <summary>
    /// The path is relative to the row's data item, because BindFieldToMetricSerieColor prefixes it
    /// with DataItem.
    /// </summary>
    public DataGridFieldBuilder BindToMetricSerieColor(string colorDataItemPropertyPath)
    {
        _bindToMetricSerieColorDataItemPropertyPath = colorDataItemPropertyPath;
        return this;
    }

    /// <summary>
    /// Passing null lets Create choose the field type from the property.
    /// </summary>
    public (Field field, string category) Create()
    {
        return Create((Field?)null);
    }

    /// <summary>
    /// The new TField instance skips type selection, and finalizeField runs only after name, label
    /// and tooltip are set, so the callback sees those values and can overwrite them.
    /// </summary>
    public (Field field, string category) Create<TField>(Action<TField>? finalizeField = null) where TField : Field, new()
    {
        var field = new TField();
        var result = Create(field);
        finalizeField?.Invoke(field);
        return result;
    }

    public (Field field, string category) Create(Field? field)
    {
        // Evaluate the category and displayName from either attributes or passed overrides by the caller
        var category = (_categoryOverride ?? _propertyInfo.GetCustomAttribute<CategoryAttribute>()?.Category) ?? "";
        // Precedence runs explicit override, then grid preferences, then DisplayNameAttribute,
        // then the bare property name, so the label is never null; the category falls back to ""
        // and the description may remain null.
        var displayName = _displayNameOverride ?? _gridFieldPreferences?.DisplayName ?? (_propertyInfo.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? _propertyInfo.Name);
        var description = _descriptionOverride ?? _gridFieldPreferences?.Description ?? (_propertyInfo.GetCustomAttribute<DescriptionAttribute>()?.Description);

        // Select a proper dataPresenter Field type if this caller has not passed a Field instance
        var propertyType = _propertyInfo.PropertyType;
        if (field == null)
        {
            // Enums are checked first, so an enum property gets a list-limited combo box even when
            // an items source or binding was supplied, and those items are not attached.
            if (propertyType.IsEnum)
            {
                field = new ComboBoxField
                {
                    LimitToList = true
                };
            }
            else if (_itemsSource != null || _itemsBindingSource != null)
            {
                // Reached only for non-enum properties that have an items source or an items
                // binding; LimitToList rejects typed text that matches no item.
                var comboBoxField = new ComboBoxField
                {
                    LimitToList = true
                };

                // Prefer to map a display name of a DisplayNameEntity if present
                if (propertyType.IsImplementationOf<DisplayNameEntity>())
                {
                    comboBoxField.DisplayMemberPath = nameof(DisplayNameEntity.DisplayName);
                    comboBoxField.DisplayValueSource = DisplayValueSource.DisplayText;
                }

                // A fixed collection set with WithItemsSource takes precedence over a binding set
                // with WithItemsBinding.
                if (_itemsSource != null)
                {
                    comboBoxField.ItemsSource = _itemsSource;
                }
                else if (_itemsBindingSource != null)
                {
                    var itemsBinding = new Binding(_itemsBindingPath)
                    {
                        Source = _itemsBindingSource
                    };
                    if (_itemsBindingWithDiagnostics)
                    {
                        // High trace level writes detailed resolution steps for this binding to
                        // the debug trace output.
                        PresentationTraceSources.SetTraceLevel(itemsBinding, PresentationTraceLevel.High);
                    }

                    BindingOperations.SetBinding(comboBoxField, ComboBoxField.ItemsSourceProperty, itemsBinding);
                }

                // Only properties whose type passes IsNullable get the key handler that lets
                // Delete or Backspace clear the cell back to null.
                if (_propertyInfo.PropertyType.IsNullable())
                {
                    comboBoxField.ComboBoxStyle = GetComboBoxSetNullByKeyStyle();
                }

                field = comboBoxField;
            }
            else if (propertyType == typeof(string))
            {
                field = new Field();

                // Assign a multiline editor if the property has a Max-Length attribute assigned.
                // This declares an intention of maintained properties to specify a String 
                // that is meant to be editable text with potential paragraphs like an Email-Body.
                if (_propertyInfo.HasAttribute<MaxLengthAttribute>())
                {
                    // Keeps any existing settings object and only adds the multiline editor style
                    // to it.
                    field.Settings ??= new FieldSettings();
                    field.Settings.EditorStyle = GetMultilineStyle();
                }
            }
            else
            {
                field = new Field();
            }
        }

        // Build the field with name, label and metadata
        field.Name = _propertyInfo.Name;
        // The label comes from the resolved display name, and the tooltip below may be null when
        // no description is found.
        field.Label = displayName;
        field.ToolTip = description;
        if (_bindToMetricSerieColorDataItemPropertyPath != null)
        {
            BindFieldToMetricSerieColor(field, _bindToMetricSerieColorDataItemPropertyPath);
        }

        return (field: field, category: category);
    }

    #endregion

    #region Cached Styles

    /// <summary>
    /// Built lazily and cached per builder instance, so all fields from one builder share the same
    /// style objects.
    /// </summary>
    private Style? multilineStyle;
    private Style? comboBoxSetNullByKeyStyle;

    #endregion

    #region Grid Field Editor Styles

    private Style GetMultilineStyle()
    {
        if (multilineStyle != null) return multilineStyle;

        multilineStyle = new Style(typeof(XamTextEditor));
        multilineStyle.Setters.Add(new Setter(XamTextEditor.AcceptsReturnProperty, true));
        multilineStyle.Setters.Add(new Setter(XamTextEditor.TextWrappingProperty, TextWrapping.WrapWithOverflow));
        multilineStyle.Setters.Add(new Setter(XamTextEditor.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));
        multilineStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top));
        multilineStyle.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, 150d));
        // Sealing makes the cached style immutable, so it can be shared by several fields.
        multilineStyle.Seal();

        return multilineStyle;
    }

    private Style GetComboBoxSetNullByKeyStyle()
    {
        if (comboBoxSetNullByKeyStyle != null) return comboBoxSetNullByKeyStyle;

        comboBoxSetNullByKeyStyle = new Style(typeof(ComboBox));
        // The handler is an instance method, so the shared style keeps a reference to this builder
        // through the delegate.
        comboBoxSetNullByKeyStyle.Setters.Add(new EventSetter(UIElement.PreviewKeyDownEvent, new KeyEventHandler(ComboBoxPreviewKeyDownEventHandler)));
        comboBoxSetNullByKeyStyle.Seal();

        return comboBoxSetNullByKeyStyle;
    }

    private void ComboBoxPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
    {
        // React only on the delete or backspace key strokes initiated by the user at runtime
        if (e.Key != Key.Delete && e.Key != Key.Back) return;
        if (sender is not ComboBox comboBox) return;

        // Only in case the editor is hosted in a grid cell
        if (comboBox.GetVisualAncestor<CellValuePresenter>() is not { } cellValuePresenter) return;
            
        comboBox.SelectedItem = null;
        comboBox.SelectedIndex = -1;
        comboBox.SelectedValue = null;
        comboBox.Text = string.Empty;
        // Clearing the combo box alone would leave the record's value unchanged, so null is also
        // written into the record's cell for this field.
        cellValuePresenter.Record?.SetCellValue(cellValuePresenter.Field, null);
        // Marks the key as handled so the combo box does not process Delete or Backspace itself
        // after the value has been cleared.
        e.Handled = true;
    }

    #endregion

    #region Static Utility Methods

    /// <summary>
    /// Static, so it can be used on any field, not only on fields created by a builder; it adds
    /// four cell bindings that colour the cell from a colour string on the row's data item.
    /// </summary>
    public static void BindFieldToMetricSerieColor(Field field, string dataItemColorPropertyPath)
    {
        // The background converts the colour string to a brush, and the foreground uses the
        // high-contrast converter on the same path, so the text stays readable on that background.
        var backgroundBinding = new Binding($"DataItem.{dataItemColorPropertyPath}")
        {
            Converter = new ColorStringToSolidColorBrushConverter()
        };
        var foregroundBinding = new Binding($"DataItem.{dataItemColorPropertyPath}")
        {
            Converter = new ColorStringToHighContrastSolidColorBrushConverter()
        };

        var backgroundCellBinding = new CellBinding
        {
            Property = "Background",
            Target = CellBindingTarget.CellValuePresenter,
            Binding = backgroundBinding,
        };
        field.CellBindings.Add(backgroundCellBinding);

        var foregroundCellBinding = new CellBinding
        {
            Property = "Foreground",
            Target = CellBindingTarget.CellValuePresenter,
            Binding = foregroundBinding,
        };
        field.CellBindings.Add(foregroundCellBinding);

        var contentPresenterStyle = new Style(typeof(ContentPresenter));
        contentPresenterStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, foregroundBinding));
        // A Binding with a Source and no path yields the source itself, here the Style, and
        // BindsDirectlyToSource applies that style object to the presenter's
        // ForegroundAlternateStyle.
        var foregroundAlternateStyleBinding = new CellBinding
        {
            Property = "ForegroundAlternateStyle",
            Target = CellBindingTarget.CellValuePresenter,
            Binding = new Binding
            {
                Source = contentPresenterStyle,
                BindsDirectlyToSource = true
            }
        };
        field.CellBindings.Add(foregroundAlternateStyleBinding);

        // Based on the alternate style, but its black Foreground replaces the bound foreground,
        // because Control.ForegroundProperty shares the same dependency property as
        // TextElement.ForegroundProperty.
        var activeContentPresenterStyle = new Style(typeof(ContentPresenter), contentPresenterStyle);
        activeContentPresenterStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
        var foregroundActiveStyleBinding = new CellBinding
        {
            Property = "ForegroundActiveStyle",
            Target = CellBindingTarget.CellValuePresenter,
            Binding = new Binding
            {
                Source = activeContentPresenterStyle,
                BindsDirectlyToSource = true
            }
        };
        field.CellBindings.Add(foregroundActiveStyleBinding);
    }

    #endregion

}
