/*
 * Supplies a grid field that shows a cell's color name as a colored swatch beside the name, and
 * edits it with a combo box listing the named colors. The constructor builds one binding to the
 * template editor's value and shares it between both templates. The display template puts that
 * binding on the panel's DataContext, while the edit template binds the combo box's selected item
 * to it. Each combo item is drawn with the same swatch-and-text template, which there takes the
 * color name string as its data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using PLMPerformanceAnalytics.ValueConverters;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.Views
{
    public class ColorSelectField : TemplateField
    {
        public ColorSelectField()
        {
            // RelativeSource Self resolves the attached TemplateEditor.Editor from the element the
            // binding is placed on, so the path reaches the cell's current value.
            var binding = new Binding("(igEditors:TemplateEditor.Editor).Value") { RelativeSource = RelativeSource.Self };
            DisplayTemplate = ColorSelectComboBox.CreateColorDataTemplate(binding);
            EditTemplate = ColorSelectComboBox.AsDataTemplate(binding);
        }

        private class ColorSelectComboBox : ComboBox
        {
            public ColorSelectComboBox()
            {
                // create list with names of all colors (because combobox need list, not IEnumerbale tuple).
                var colorNameList = ColorExtensions.GetAllNamedColors().Select(x => x.Item1).ToList();

                // Items are plain name strings, so SelectedItem and each item template's data
                // context are those strings.
                ItemsSource = colorNameList;
                ItemTemplate = CreateColorDataTemplate();
            }

            public static DataTemplate AsDataTemplate(Binding selectedItemBinding)
            {
                var comboControlFactory = new FrameworkElementFactory(typeof(ColorSelectComboBox));
                // SelectedItem binds two-way by default, so choosing a name writes it back through
                // the shared binding.
                comboControlFactory.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);

                var templateEditorDataTemplate = new DataTemplate(typeof(ColorSelectComboBox));
                templateEditorDataTemplate.VisualTree = comboControlFactory;
                return templateEditorDataTemplate;
            }

            public static DataTemplate CreateColorDataTemplate(Binding? dataContextBinding = null)
            {
                var textTemplate = new DataTemplate(typeof(string));
                var pannelFactory = new FrameworkElementFactory(typeof(StackPanel));

                var borderFactory = new FrameworkElementFactory(typeof(Border));
                // The binding has no path, so both the swatch and the text read the DataContext
                // itself: a color name string that the converter turns into a brush.
                var borderBinding = new Binding() { Converter = new ColorStringToSolidColorBrushConverter() };
                borderFactory.SetBinding(Border.BackgroundProperty, borderBinding);
                borderFactory.SetValue(FrameworkElement.WidthProperty, 20d);
                borderFactory.SetValue(FrameworkElement.MinHeightProperty, 16d);
                borderFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
                borderFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(1, 1, 6, 1));


                var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                var textBlockBinding = new Binding();
                textBlockFactory.SetBinding(TextBlock.TextProperty, textBlockBinding);
                textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                textBlockFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);

                // Without a binding, as for the combo items, the panel keeps the inherited item as
                // its context. With one, the cell value replaces it.
                if (dataContextBinding is not null)
                {
                    pannelFactory.SetValue(FrameworkElement.DataContextProperty, dataContextBinding);
                }
                pannelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                pannelFactory.AppendChild(borderFactory);
                pannelFactory.AppendChild(textBlockFactory);

                textTemplate.VisualTree = pannelFactory;
                // Sealing makes the template read-only before it is handed out.
                textTemplate.Seal();
                return textTemplate;
            }
        }
    }
}
