/*
 * Builds grid fields that pair the cell text with one or more command buttons, configured through
 * a fluent builder. Build returns a fresh builder, AddButton records button definitions in order,
 * and AsReadOnly sets a flag. CreateField then turns those settings into a display template and an
 * edit template and passes both to the private constructor. The buttons bind to command properties
 * on the row's data item. The text box binds to the cell value and is editable only in the edit
 * template of a field that is not read-only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.Views
{
    public class TextWithButtonsField : TemplateField
    {
        private TextWithButtonsField(DataTemplate displayTemplate, DataTemplate editTemplate)
        {
            DisplayTemplate = displayTemplate;
            EditTemplate = editTemplate;
            // With auto edit mode off, a click switches the cell to the edit template when
            // AllowEdit permits.
            Settings.IsAutoEditModeEnabled = false;
            Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
        }

        public static TextWithButtonsFieldBuilder Build() => new();

        public class TextWithButtonsFieldBuilder
        {
            private readonly List<ButtonDefinition> buttonDefinitions = new();

            /// <summary>
            /// CommandParameter is stored as given and set on the button unchanged. Content is
            /// either an ImageSource or any other object, which is shown as text.
            /// </summary>
            private record ButtonDefinition(string CommandPropertyName, object Content, string TooltipText, object CommandParameter);

            private bool isReadOnly = false;

            public TextWithButtonsFieldBuilder AsReadOnly(bool value = true)
            {
                isReadOnly = value;
                return this;
            }

            public TextWithButtonsFieldBuilder AddButton(string commandPropertyName, string text, string tooltipText = "", object commandParameter = null)
            {
                return AddButtonImpl(commandPropertyName, text, tooltipText, commandParameter);
            }

            public TextWithButtonsFieldBuilder AddButton(string commandPropertyName, ImageSource image, string tooltipText = "", object commandParameter = null)
            {
                return AddButtonImpl(commandPropertyName, image, tooltipText, commandParameter);
            }

            private TextWithButtonsFieldBuilder AddButtonImpl(string commandPropertyName, object content, string tooltipText, object commandParameter)
            {
                // Definitions keep insertion order, which fixes the left-to-right order of the
                // buttons.
                buttonDefinitions.Add(new(commandPropertyName, content, tooltipText, commandParameter));
                return this;
            }

            public TemplateField CreateField()
            {
                var displayTemplate = GetDataTemplate(editMode: false);
                var editTemplate = GetDataTemplate(editMode: true);

                // A read-only builder still produces an edit template, but setting AllowEdit to
                // false keeps the cell from using it.
                return new TextWithButtonsField(displayTemplate, editTemplate)
                {
                    AllowEdit = !isReadOnly,
                };
            }

            private DataTemplate GetDataTemplate(bool editMode = false)
            {
                // Text is editable only in the edit template of a field that is not read-only.
                // There, UpdateSourceTrigger.PropertyChanged pushes each keystroke to the cell
                // value.
                var isTextReadOnly = isReadOnly || !editMode;
                var bindingMode = isTextReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
                var binding = new Binding("(igEditors:TemplateEditor.Editor).Value")
                {
                    RelativeSource = RelativeSource.Self,
                    Mode = bindingMode,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                };

                var pannelFactory = new FrameworkElementFactory(typeof(DockPanel));
                pannelFactory.SetValue(DockPanel.LastChildFillProperty, true);

                // Buttons are docked right, so the first one appended ends up rightmost. Reversing
                // keeps insertion order on screen: if A is added and then B, B is appended first
                // at the far right and A lands to its left.
                foreach (var definition in buttonDefinitions.AsEnumerable().Reverse())
                {
                    var buttonFactory = CreateButtonFactory(definition);
                    pannelFactory.AppendChild(buttonFactory);
                }

                var textBoxFactory = new FrameworkElementFactory(typeof(TextBox));
                textBoxFactory.SetBinding(TextBox.TextProperty, binding);
                textBoxFactory.SetValue(TextBox.IsReadOnlyProperty, isTextReadOnly);
                textBoxFactory.SetValue(Control.BorderThicknessProperty, new Thickness(0));
                // In display mode a transparent background lets the row's own background show
                // through.
                if (!editMode)
                    textBoxFactory.SetValue(Control.BackgroundProperty, Brushes.Transparent);
                // The text box is appended last so that LastChildFill gives it the space left over
                // by the buttons.
                pannelFactory.AppendChild(textBoxFactory);

                var template = new DataTemplate();
                template.VisualTree = pannelFactory;
                template.Seal();
                return template;
            }

            private FrameworkElementFactory CreateButtonFactory(ButtonDefinition buttonDefinition)
            {
                var commandBinding = new Binding("(igEditors:TemplateEditor.Editor).DataContext.DataItem." + buttonDefinition.CommandPropertyName)
                {
                    RelativeSource = RelativeSource.Self
                };

                var factory = new FrameworkElementFactory(typeof(Button));
                factory.SetBinding(Button.CommandProperty, commandBinding);
                factory.SetValue(Button.CommandParameterProperty, buttonDefinition.CommandParameter);
                factory.SetValue(FrameworkElement.ToolTipProperty, buttonDefinition.TooltipText);
                factory.SetValue(DockPanel.DockProperty, Dock.Right);

                // determine if content is image or just text
                if (buttonDefinition.Content is ImageSource image)
                {
                    var imageFactory = new FrameworkElementFactory(typeof(Image));
                    imageFactory.SetValue(Image.SourceProperty, image);
                    // The Image is sized to the ImageSource's own width and height.
                    imageFactory.SetValue(FrameworkElement.WidthProperty, image.Width);
                    imageFactory.SetValue(FrameworkElement.HeightProperty, image.Height);
                    factory.AppendChild(imageFactory);
                }
                else
                {
                    // Non-image content is formatted into a string, so null content becomes an
                    // empty label.
                    factory.SetValue(Button.ContentProperty, $"{buttonDefinition.Content}");
                }

                return factory;
            }
        }
    }
}
