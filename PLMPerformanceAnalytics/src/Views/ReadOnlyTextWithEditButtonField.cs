/*
 * Builds a read-only grid field that shows the cell value as text next to an "[edit]" button whose
 * command comes from the row's data item. The property name passed in selects which command
 * property on the data item the button binds to. Editing in the cell itself is switched off.
 */
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PLMPerformanceAnalytics.Views
{
    public class ReadOnlyTextWithEditButtonField : TemplateField
    {
        public ReadOnlyTextWithEditButtonField(string buttonCommandPropertyName)
        {
            Binding dataBinding = new Binding("(igEditors:TemplateEditor.Editor).Value") { RelativeSource = RelativeSource.Self, Mode = BindingMode.OneWay };
            // For a buttonCommandPropertyName of "EditCommand", the path resolves to
            // DataItem.EditCommand on the row's record.
            Binding commandBinding = new Binding("(igEditors:TemplateEditor.Editor).DataContext.DataItem." + buttonCommandPropertyName) { RelativeSource = RelativeSource.Self };
            DisplayTemplate = GetDataTemplate(dataBinding, commandBinding);
            AllowEdit = false;
        }

        private DataTemplate GetDataTemplate(BindingBase propertyValueBinding, BindingBase commandBinding)
        {
            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, propertyValueBinding);
            // The same value also serves as the tooltip, so text cut off by the column width can
            // still be read.
            textBlockFactory.SetBinding(FrameworkElement.ToolTipProperty, propertyValueBinding);


            var buttonFactory = new FrameworkElementFactory(typeof(Button));
            buttonFactory.SetValue(ContentControl.ContentProperty, "[edit]");
            buttonFactory.SetBinding(ButtonBase.CommandProperty, commandBinding);
            buttonFactory.SetValue(DockPanel.DockProperty, Dock.Right);

            var pannelFactory = new FrameworkElementFactory(typeof(DockPanel));
            pannelFactory.SetValue(DockPanel.LastChildFillProperty, true);
            // The button is appended first and docked right. The text block is appended last, so
            // it fills the remaining width because LastChildFill is true.
            pannelFactory.AppendChild(buttonFactory);
            pannelFactory.AppendChild(textBlockFactory);

            DataTemplate editorDataTemplate = new DataTemplate();
            editorDataTemplate.VisualTree = pannelFactory;
            editorDataTemplate.Seal();
            return editorDataTemplate;
        }
    }
}
