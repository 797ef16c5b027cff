/*
 * Code-behind for a property grid control that edits SelectedObject. Each time SelectedObject is
 * set, its coerce callback rebuilds the grid setup for the new object's type. It clears the
 * per-property editor lists and the extra editor definitions left from the previous object, then
 * assigns password and collection properties to the two fixed editor definitions. It adds a combo
 * box editor for each property that carries a lookup attribute, and it chooses the sort comparer.
 * Lookup data comes from a method or property found by reflection and must be IEnumerable.
 * NameColumnWidth is forwarded to the grid, and ShowCollectionCommand opens a value in a new
 * editor window.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Catel.Reflection;
using Infragistics.Controls.Editors;
using VALSALOR.Tools.OrderedPropertyGrid;
using VALSALOR.Tools.PropertyGrid;
using Valsalor.Library.Extensions.Core;

namespace JFPropertyEditor.Wpf;

/// <summary>
/// Interaction logic for PropertyEditorControl.xaml
/// </summary>
public partial class PropertyEditorControl
{
    /// <summary>
    /// The setup runs in a coerce callback, so it runs on every SetValue, even when the same object
    /// is set again.
    /// </summary>
    public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
        nameof(SelectedObject), typeof(object), typeof(PropertyEditorControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null,
            SelectedObjectCoerceValueCallback));

    private ActionCommand<object>? showCollectionCommand;

    public PropertyEditorControl()
    {
        InitializeComponent();
    }

    public object? SelectedObject
    {
        get => GetValue(SelectedObjectProperty);
        set => SetValue(SelectedObjectProperty, value);
    }

    private static object? SelectedObjectCoerceValueCallback(DependencyObject d, object? newValue)
    {
        var control = (PropertyEditorControl)d;

        //remove current property editor definition for each property to get default behavior back
        control.CollectionEditorDefinition.TargetProperties ??= [];
        // Either list may be null; creating an empty one lets the Clear and Add calls below run.
        control.PasswordEditorDefinition.TargetProperties ??= [];

        control.CollectionEditorDefinition.TargetProperties.Clear();
        control.PasswordEditorDefinition.TargetProperties.Clear();

        // The definitions are copied to a list because they are removed from the collection during
        // the loop.
        var propertyGridEditorDefinitions =
            control.PropertyGridControl.EditorDefinitions.ToList();

        // Removes every definition except the two fixed ones, which also removes the lookup
        // editors added for the previous object.
        foreach (var propertyGridEditorDefinition in propertyGridEditorDefinitions)
        {
            if (!Equals(propertyGridEditorDefinition,
                    control.CollectionEditorDefinition) &&
                !Equals(propertyGridEditorDefinition, control.PasswordEditorDefinition))
            {
                control.PropertyGridControl.EditorDefinitions.Remove(
                    propertyGridEditorDefinition);
            }
        }

        // After the cleanup, a null object leaves the grid with its default editors.
        if (newValue == null)
        {
            return null;
        }

        var hasAttribute_PropertyOrder = false;
        var hasAttribute_PropertySortOrderAttribute = false;
        var hasAttribute_PropertySortOrderAttribute_fromLib = false;
        // Type.GetProperties() returns public properties only, so non-public ones get no special
        // editor.
        foreach (var propertyInfo in newValue.GetType().GetProperties())
        {
            // Only a PasswordPropertyText attribute with Password set to true selects the password
            // editor.
            if (propertyInfo.TryGetAttribute<PasswordPropertyTextAttribute>(out var passwordPropertyTextAttribute) &&
                passwordPropertyTextAttribute.Password)
            {
                control.PasswordEditorDefinition.TargetProperties.Add(propertyInfo.Name);
            }

            // Strings are excluded because they implement IEnumerable but are edited as text.
            if (propertyInfo.PropertyType.IsImplementationOf<IEnumerable>() &&
                propertyInfo.PropertyType != typeof(string))
            {
                control.CollectionEditorDefinition.TargetProperties.Add(propertyInfo.Name);
            }

            if (propertyInfo.TryGetAttribute<PropertyValueLookupSourceAttribute>(out var lookupSourceAttribute))
            {
                // Errors from the lookup source are thrown from here and abort the coercion, so
                // SelectedObject is not set.
                var data = GetLookupData(newValue, lookupSourceAttribute);

                // ValidateLookupData never returns null, which is why the null-forgiving operator
                // is safe to use here.
                AddLookupEditorDefinition(control, propertyInfo, data!);
            }

            // These three flags are collected over all properties and decide the sort comparer
            // below.
            hasAttribute_PropertyOrder |= propertyInfo.HasAttribute<PropertyOrderAttribute>();
            hasAttribute_PropertySortOrderAttribute |= propertyInfo.HasAttribute<PropertySortOrderAttribute>();
            // This matches by type name, so an attribute named PropertySortOrderAttribute from any
            // other library counts as well.
            hasAttribute_PropertySortOrderAttribute_fromLib |=
                propertyInfo.GetCustomAttributes().Any(x => x.GetType().Name == "PropertySortOrderAttribute");
        }

        // The custom comparer is used only when some property has PropertyOrderAttribute and no
        // property has a PropertySortOrderAttribute of either origin; otherwise null leaves the
        // ordering to the grid.
        if (hasAttribute_PropertyOrder && !hasAttribute_PropertySortOrderAttribute &&
            !hasAttribute_PropertySortOrderAttribute_fromLib)
        {
            control.PropertyGridControl.PropertySortComparer =
                new PropertySortComparer();
        }
        else
        {
            control.PropertyGridControl.PropertySortComparer = null;
        }

        return newValue;
    }

    private static void AddLookupEditorDefinition(PropertyEditorControl propertyEditorControl,
        PropertyInfo propertyInfo, IEnumerable lookupData)
    {
        // The template is built in code because its items list differs for each property; the
        // combo box shows the lookup items.
        var comboboxFactory = new FrameworkElementFactory(typeof(ComboBox));
        comboboxFactory.SetValue(ItemsControl.ItemsSourceProperty, lookupData);
        // SelectedItem binds to the Value path of the template's data context.
        comboboxFactory.SetBinding(Selector.SelectedItemProperty, new Binding("Value"));

        var dataTemplate = new DataTemplate { VisualTree = comboboxFactory };
        // Sealing the template prevents any further changes to it.
        dataTemplate.Seal();

        var propertyGridEditorDefinitionForLookup = new PropertyGridEditorDefinition
        {
            TargetProperties = new List<string> { propertyInfo.Name },
            EditTemplate = dataTemplate
        };

        propertyEditorControl.PropertyGridControl.EditorDefinitions.Add(propertyGridEditorDefinitionForLookup);
    }

    private static IEnumerable? GetLookupData(object model, PropertyValueLookupSourceAttribute lookupSourceAttribute)
    {
        // Without StaticSourceType, the member is looked up on the model's own type and called on
        // the model. With it, the member is read from that type with a null instance, so it must
        // be static.
        var obj = lookupSourceAttribute.StaticSourceType == null ? model : null;
        var containingType = lookupSourceAttribute.StaticSourceType ?? model.GetType();
        try
        {
            const BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static |
                                              BindingFlags.Instance;

            //is it a method?
            var methodInfo = containingType.GetMethod(lookupSourceAttribute.MemberName, bindingFlags);
            if (methodInfo != null)
            {
                ValidateLookupDataType(methodInfo.ReturnType);

                // For example, an attribute with two MethodParameters requires a method with
                // exactly two parameters, and those values are passed to it.
                if (methodInfo.GetParameters().Length !=
                    lookupSourceAttribute.MethodParameters.Length)
                {
                    throw new Exception(
                        $"Lookup Method must take {lookupSourceAttribute.MethodParameters.Length} parameters as specified in the {nameof(PropertyValueLookupSourceAttribute)}.");
                }

                return ValidateLookupData(methodInfo.Invoke(obj, lookupSourceAttribute.MethodParameters));
            }

            //is it a property?
            var propertyInfoLocal = containingType.GetProperty(lookupSourceAttribute.MemberName, bindingFlags);
            if (propertyInfoLocal != null)
            {
                ValidateLookupDataType(propertyInfoLocal.PropertyType);

                return ValidateLookupData(propertyInfoLocal.GetValue(obj));
            }

            // Reaching this point means no method and no property has that name.
            throw new Exception("Data source not found.");
        }
        catch (Exception exception)
        {
            // Every failure, including failures thrown by the member itself, is rethrown as one
            // exception that names the model type, member and static type; only the message of the
            // first exception is carried over.
            throw new Exception(
                $"Cannot bind to lookup data: Model={model.GetType().Name}; SourceMemberName={lookupSourceAttribute.MemberName}; StaticSourceType={lookupSourceAttribute.StaticSourceType?.Name ?? "null"}: {exception.Message}");
        }
    }

    private static void ValidateLookupDataType(Type lookupDataType)
    {
        // void and string are refused; any other type assignable to IEnumerable passes.
        if (lookupDataType is { } && lookupDataType != typeof(void) && lookupDataType != typeof(string) &&
            typeof(IEnumerable).IsAssignableFrom(lookupDataType))
        {
            return;
        }

        throw new Exception("Return type must implement IEnumerable.");
    }

    private static IEnumerable? ValidateLookupData(object? lookupData)
    {
        // This also rejects null, because null is not IEnumerable, so the method never returns
        // null.
        if (lookupData is not IEnumerable enumerable)
        {
            throw new Exception("The returned value is not IEnumerable but " + (lookupData?.GetType().Name ?? "null"));
        }

        return enumerable;
    }

    /// <summary>
    /// The default of 0.0 is never forwarded to the grid, because the changed callback runs only
    /// when the value changes.
    /// </summary>
    public static readonly DependencyProperty NameColumnWidthProperty = DependencyProperty.Register(
        nameof(NameColumnWidth), typeof(double), typeof(PropertyEditorControl),
        new PropertyMetadata(0.0, NameColumnWidthPropertyChangedCallback));

    public double NameColumnWidth
    {
        get => (double)GetValue(NameColumnWidthProperty);
        set => SetValue(NameColumnWidthProperty, value);
    }

    private static void NameColumnWidthPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not double colWidth)
        {
            return;
        }

        if (d is not PropertyEditorControl control)
        {
            return;
        }

        // Pushes the width to the grid; with the binding set up by PropertyEditor, this follows
        // the control's ActualWidth.
        control.PropertyGridControl.NameColumnWidth = colWidth;
    }

    /// <summary>
    /// The command is created on first read and reused for every later read.
    /// </summary>
    public ICommand ShowCollectionCommand =>
        showCollectionCommand ?? (showCollectionCommand = new ActionCommand<object>(
            x =>
            {
                if (x == null)
                {
                    return;
                }

                // Opens a new editor window for the value, sized to this control and offset from
                // it.
                PropertyEditor.Show(x, this);
            },
            _ => true));

    private void PropertyGridOnPropertyValueChanged(object sender, PropertyItemEventArgs e)
    {
        // Re-raises the grid's value change to subscribers of PropertyItemValueChanged and keeps
        // the grid as the sender.
        PropertyItemValueChanged?.Invoke(sender, e);
    }

    public event EventHandler<PropertyItemEventArgs>? PropertyItemValueChanged;
}
