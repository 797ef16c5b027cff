// Stand-in for the value editors of Infragistics (Infragistics.Windows.Editors): plain controls that hold the
// edited value and the settings the client styles (multiline text, date/time mask). TemplateEditor hands itself
// to its template content through the inherited attached property Editor.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors;

public enum DisplayValueSource
{
    DisplayText,
    Value
}

public abstract class ValueEditor : Control
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(object), typeof(ValueEditor),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
}

public abstract class TextEditorBase : ValueEditor
{
}

public class XamTextEditor : TextEditorBase
{
    public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register(
        nameof(AcceptsReturn), typeof(bool), typeof(XamTextEditor));

    public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
        nameof(TextWrapping), typeof(TextWrapping), typeof(XamTextEditor), new PropertyMetadata(TextWrapping.NoWrap));

    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register(
        nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(XamTextEditor),
        new PropertyMetadata(ScrollBarVisibility.Hidden));

    public bool AcceptsReturn
    {
        get => (bool)GetValue(AcceptsReturnProperty);
        set => SetValue(AcceptsReturnProperty, value);
    }

    public TextWrapping TextWrapping
    {
        get => (TextWrapping)GetValue(TextWrappingProperty);
        set => SetValue(TextWrappingProperty, value);
    }

    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }
}

/// <summary>
/// A text editor whose input follows Mask; SpinWrap lets spinning pass from a section's last value to its first.
/// </summary>
public class XamMaskedEditor : TextEditorBase
{
    public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
        nameof(Mask), typeof(string), typeof(XamMaskedEditor));

    public static readonly DependencyProperty SpinWrapProperty = DependencyProperty.Register(
        nameof(SpinWrap), typeof(bool), typeof(XamMaskedEditor));

    public string Mask
    {
        get => (string)GetValue(MaskProperty);
        set => SetValue(MaskProperty, value);
    }

    public bool SpinWrap
    {
        get => (bool)GetValue(SpinWrapProperty);
        set => SetValue(SpinWrapProperty, value);
    }
}

public class XamDateTimeEditor : XamMaskedEditor
{
}

/// <summary>
/// Shows DisplayTemplate, or EditTemplate while editing; the template content finds the editor (and its Value)
/// through the attached property Editor, which this editor sets on itself and which is inherited.
/// </summary>
public class TemplateEditor : ValueEditor
{
    public static readonly DependencyProperty EditorProperty = DependencyProperty.RegisterAttached(
        "Editor", typeof(ValueEditor), typeof(TemplateEditor),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty DisplayTemplateProperty = DependencyProperty.Register(
        nameof(DisplayTemplate), typeof(DataTemplate), typeof(TemplateEditor),
        new PropertyMetadata(null, (d, _) => ((TemplateEditor)d).UpdateTemplate()));

    public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register(
        nameof(EditTemplate), typeof(DataTemplate), typeof(TemplateEditor),
        new PropertyMetadata(null, (d, _) => ((TemplateEditor)d).UpdateTemplate()));

    public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
        nameof(IsInEditMode), typeof(bool), typeof(TemplateEditor),
        new PropertyMetadata(false, (d, _) => ((TemplateEditor)d).UpdateTemplate()));

    private readonly ContentPresenter presenter = new();

    public TemplateEditor()
    {
        SetEditor(this, this);
        AddVisualChild(presenter);
    }

    public static ValueEditor GetEditor(DependencyObject element) => (ValueEditor)element.GetValue(EditorProperty);

    public static void SetEditor(DependencyObject element, ValueEditor value) => element.SetValue(EditorProperty, value);

    public DataTemplate DisplayTemplate
    {
        get => (DataTemplate)GetValue(DisplayTemplateProperty);
        set => SetValue(DisplayTemplateProperty, value);
    }

    public DataTemplate EditTemplate
    {
        get => (DataTemplate)GetValue(EditTemplateProperty);
        set => SetValue(EditTemplateProperty, value);
    }

    public bool IsInEditMode
    {
        get => (bool)GetValue(IsInEditModeProperty);
        set => SetValue(IsInEditModeProperty, value);
    }

    protected override int VisualChildrenCount => 1;

    protected override System.Windows.Media.Visual GetVisualChild(int index) => presenter;

    protected override Size MeasureOverride(Size constraint)
    {
        presenter.Measure(constraint);
        return presenter.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        presenter.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void UpdateTemplate()
    {
        presenter.ContentTemplate = IsInEditMode && EditTemplate != null ? EditTemplate : DisplayTemplate;
    }
}
