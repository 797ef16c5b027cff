/*
 * Builds editor controls for an arbitrary object and can open them in their own window. Show works
 * out size and position from the optional parent, asks GetEditorControl for content, and shows a
 * non-modal window. The GetEditorControl overloads all end in the one taking
 * CollectionEditorOptions. That overload picks a CollectionEditorControl for any non-string
 * IEnumerable and a PropertyEditorControl otherwise. It sets the name column width either as a
 * fixed value or as a share of the control's actual width.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Catel.Windows;
using VALSALOR.Tools.PropertyGrid;
using Valsalor.Library.Extensions.Core;

namespace JFPropertyEditor.Wpf;

public static class PropertyEditor
{
    public static Window Show(object editable,
        Control? parent = null,
        Action<Window>? windowInitializer = null,
        double? nameColumnWidth = null
    )
    {
        // A Window parent is only used as owner; any other parent control also sets the size and
        // position.
        Control? parentControl = parent is Window ? null : parent;
        var parentWindow = parent as Window ?? parent?.FindVisualRoot() as Window;

        var width = 500.0;
        var height = 600.0;
        // NaN leaves Left and Top unset, so WindowStartupLocation decides the position.
        var left = double.NaN;
        var top = double.NaN;
        var startupLocation = WindowStartupLocation.CenterScreen;

        if (parentControl != null)
        {
            width = parentControl.ActualWidth;
            height = parentControl.ActualHeight;
        }

        // The default is a third of the window width in pixels: a width of 500 gives about 166.7,
        // which is at least 1 and so is used as a fixed width.
        nameColumnWidth ??= width / 3;
        var content = GetEditorControl(editable, out var isCollectionEditor, nameColumnWidth);

        if (isCollectionEditor)
        {
            // Collection editors get five thirds of the width, so 500 becomes about 833.3; the
            // name column width was taken from the width before this step.
            width = width / 3 * 5; // adjust size of window to container
        }

        if (parentWindow != null)
        {
            //Position window relative to parent control
            if (parentControl != null)
            {
                // This is the top-left corner of the parent control in the window's coordinates.
                var transform = parentControl.TransformToAncestor(parentWindow).Transform(new Point(0, 0));

                // The window opens 100 pixels right of and below the control: a parent window at
                // Left 200 with the control at X 50 gives Left 350.
                left = parentWindow.Left + transform.X + 100;
                top = parentWindow.Top + transform.Y + 100;
                startupLocation = WindowStartupLocation.Manual;
            }
            else
            {
                startupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        var newWindow = new Window
        {
            Content = content,
            Owner = parentWindow,
            Width = width,
            Height = height,
            Left = left,
            Top = top,
            WindowStartupLocation = startupLocation
        };

        // This runs before Show, so the initializer can override any property set above.
        windowInitializer?.Invoke(newWindow);

        newWindow.Show();
        return newWindow;
    }

    public static Control GetEditorControl(object? editable, out bool isCollectionEditor,
        double? nameColumnWidth = null)
    {
        var result = GetEditorControl(editable, nameColumnWidth);
        // This flag lets Show widen the window for collections.
        isCollectionEditor = result is CollectionEditorControl;
        return result;
    }

    public static Control GetEditorControl(object? editable, double? nameColumnWidth = null)
    {
        var collEditorOptions = new CollectionEditorOptions
        {
            NameColumnWidth = nameColumnWidth
        };

        return GetEditorControl(editable, collEditorOptions);
    }

    public static Control GetEditorControl(object? editable, CollectionEditorOptions collEditorOptions)
    {
        // A null or negative width falls back to a third of the control width; this writes into
        // the passed options object.
        if (collEditorOptions.NameColumnWidth is null or < 0)
        {
            collEditorOptions.NameColumnWidth = 0.33;
        }

        // string is excluded because it is an IEnumerable of chars, yet it is edited as one value.
        if (editable is IEnumerable enumerable and not string)
        {
            var elementType = enumerable.GetElementType();

            var collectionEditor = new CollectionEditorControl
            {
                ItemsSource = enumerable,
                ElementType = elementType,
                CollEditorOptions = collEditorOptions
            };

            // Default values are loaded only when DefaultFilesDir_DP_p is set in the options.
            if (!string.IsNullOrEmpty(collectionEditor.CollEditorOptions.DefaultFilesDir_DP_p))
            {
                collectionEditor.LoadDefaultValues();
            }

            // Values below 1 are a share of the control's ActualWidth, kept current by a OneWay
            // binding: 0.33 on a control 600 wide gives 198. Values of 1 or more are pixels.
            if (collEditorOptions.NameColumnWidth < 1)
            {
                var nameColumnWidthBinding = new Binding("ActualWidth")
                {
                    Source = collectionEditor,
                    Mode = BindingMode.OneWay,
                    Converter = new MultiplyConverter(),
                    ConverterParameter = collEditorOptions.NameColumnWidth.Value
                };

                collectionEditor.SetBinding(CollectionEditorControl.NameColumnWidthProperty, nameColumnWidthBinding);
            }
            else
            {
                collectionEditor.NameColumnWidth = collEditorOptions.NameColumnWidth.Value;
            }

            return collectionEditor;
        }

        // Any value that is not a collection, null included, goes to the property grid.
        var propertyEditorControl = new PropertyEditorControl
        {
            SelectedObject = editable
        };

        // The same rule applies here as for the collection editor: below 1 is a fraction of the
        // width, 1 or more is pixels.
        if (collEditorOptions.NameColumnWidth < 1)
        {
            var nameColumnWidthBinding = new Binding("ActualWidth")
            {
                Source = propertyEditorControl,
                Mode = BindingMode.OneWay,
                Converter = new MultiplyConverter(),
                ConverterParameter = collEditorOptions.NameColumnWidth.Value
            };

            propertyEditorControl.SetBinding(PropertyEditorControl.NameColumnWidthProperty, nameColumnWidthBinding);
        }
        else
        {
            propertyEditorControl.NameColumnWidth = collEditorOptions.NameColumnWidth.Value;
        }

        return propertyEditorControl;
    }

    /// <summary>
    /// Multiplies a double binding value by a double parameter; if either is not a double, the
    /// value passes through unchanged.
    /// </summary>
    private class MultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not double doubleValue)
            {
                return value;
            }

            if (parameter is not double doubleParameter)
            {
                return value;
            }

            return doubleValue * doubleParameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // This converter is only used in OneWay bindings, so converting back is never needed.
            throw new NotSupportedException();
        }
    }
}
