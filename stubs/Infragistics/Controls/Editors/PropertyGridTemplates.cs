// Stand-in for the look of Infragistics' XamPropertyGrid: the grid's control template and the default editors
// (text box, check box, enum combo box, password box, read-only text), built in code.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Infragistics.Controls.Editors;

internal static class PropertyGridTemplates
{
    private static readonly DataTemplate TextTemplate = CreateTextTemplate();
    private static readonly DataTemplate ReadOnlyTemplate = CreateReadOnlyTemplate();
    private static readonly DataTemplate BoolTemplate = CreateBoolTemplate();
    private static readonly DataTemplate PasswordTemplate = CreatePasswordTemplate();
    private static readonly Dictionary<Type, DataTemplate> EnumTemplates = new();

    /// <summary>
    /// A scrolling list of rows: the name (NameColumnWidth wide, description as tool tip) and the editor.
    /// </summary>
    internal static ControlTemplate CreateGridTemplate()
    {
        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetValue(DockPanel.DockProperty, Dock.Left);
        name.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 2, 4, 2));
        name.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        name.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        name.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertyGridPropertyItem.DisplayName)));
        name.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(PropertyGridPropertyItem.Description)));
        name.SetBinding(FrameworkElement.WidthProperty, new Binding(nameof(XamPropertyGrid.NameColumnWidth))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(XamPropertyGrid), 1)
        });

        var editor = new FrameworkElementFactory(typeof(ContentPresenter));
        editor.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
        editor.SetBinding(ContentPresenter.ContentProperty, new Binding());
        editor.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding(nameof(PropertyGridPropertyItem.EditTemplate)));

        var row = new FrameworkElementFactory(typeof(DockPanel));
        row.AppendChild(name);
        row.AppendChild(editor);
        var rowTemplate = new DataTemplate { VisualTree = row };
        rowTemplate.Seal();

        var items = new FrameworkElementFactory(typeof(ItemsControl));
        items.SetValue(ItemsControl.ItemTemplateProperty, rowTemplate);
        items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(XamPropertyGrid.Properties))
        {
            RelativeSource = RelativeSource.TemplatedParent
        });

        var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
        scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        scrollViewer.AppendChild(items);

        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        border.AppendChild(scrollViewer);

        var template = new ControlTemplate(typeof(XamPropertyGrid)) { VisualTree = border };
        template.Seal();
        return template;
    }

    internal static DataTemplate GetDefaultEditTemplate(PropertyDescriptor descriptor)
    {
        if (descriptor.IsReadOnly)
        {
            return ReadOnlyTemplate;
        }

        if (descriptor.Attributes[typeof(PasswordPropertyTextAttribute)] is PasswordPropertyTextAttribute { Password: true })
        {
            return PasswordTemplate;
        }

        var type = Nullable.GetUnderlyingType(descriptor.PropertyType) ?? descriptor.PropertyType;
        if (type == typeof(bool))
        {
            return BoolTemplate;
        }

        if (type.IsEnum)
        {
            lock (EnumTemplates)
            {
                if (!EnumTemplates.TryGetValue(type, out var enumTemplate))
                {
                    enumTemplate = CreateEnumTemplate(type);
                    EnumTemplates.Add(type, enumTemplate);
                }

                return enumTemplate;
            }
        }

        return TextTemplate;
    }

    private static DataTemplate CreateTextTemplate()
    {
        var textBox = new FrameworkElementFactory(typeof(TextBox));
        textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(PropertyGridPropertyItem.Value))
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            ValidatesOnExceptions = true
        });
        return Seal(textBox);
    }

    private static DataTemplate CreateReadOnlyTemplate()
    {
        var textBlock = new FrameworkElementFactory(typeof(TextBlock));
        textBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        textBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertyGridPropertyItem.Value)) { Mode = BindingMode.OneWay });
        return Seal(textBlock);
    }

    private static DataTemplate CreateBoolTemplate()
    {
        var checkBox = new FrameworkElementFactory(typeof(CheckBox));
        checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(PropertyGridPropertyItem.Value)) { Mode = BindingMode.TwoWay });
        return Seal(checkBox);
    }

    private static DataTemplate CreateEnumTemplate(Type enumType)
    {
        var comboBox = new FrameworkElementFactory(typeof(ComboBox));
        comboBox.SetValue(ItemsControl.ItemsSourceProperty, Enum.GetValues(enumType));
        comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(PropertyGridPropertyItem.Value)) { Mode = BindingMode.TwoWay });
        return Seal(comboBox);
    }

    /// <summary>
    /// PasswordBox.Password is no dependency property, so the box is filled on Loaded and writes back on every
    /// change.
    /// </summary>
    private static DataTemplate CreatePasswordTemplate()
    {
        var passwordBox = new FrameworkElementFactory(typeof(PasswordBox));
        passwordBox.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((sender, _) =>
        {
            var box = (PasswordBox)sender;
            if (box.DataContext is PropertyGridPropertyItem item)
            {
                box.Password = item.Value as string ?? "";
            }
        }));
        passwordBox.AddHandler(PasswordBox.PasswordChangedEvent, new RoutedEventHandler((sender, _) =>
        {
            var box = (PasswordBox)sender;
            if (box.IsLoaded && box.DataContext is PropertyGridPropertyItem item)
            {
                item.Value = box.Password;
            }
        }));
        return Seal(passwordBox);
    }

    private static DataTemplate Seal(FrameworkElementFactory visualTree)
    {
        var template = new DataTemplate { VisualTree = visualTree };
        template.Seal();
        return template;
    }
}
