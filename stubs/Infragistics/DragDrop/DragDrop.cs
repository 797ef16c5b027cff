// Stand-in for Infragistics' drag and drop framework (Infragistics.DragDrop) on top of WPF's drag and drop:
// DragDropManager attaches a DragSource or a DropTarget to an element. Dragging a draggable source past the system
// drag distance raises DragStart (whose handler may set Data) and starts a WPF drag; a drop target shows
// its DropTargetStyle while the drag is over it, and a drop on it raises the source's Drop with the data, the drop
// target and the drop position.
using System.Windows;
using System.Windows.Input;

namespace Infragistics.DragDrop;

public static class DragDropManager
{
    internal const string DataFormat = "Infragistics.DragDrop.DragInfo";

    public static readonly DependencyProperty DragSourceProperty = DependencyProperty.RegisterAttached(
        "DragSource", typeof(DragSource), typeof(DragDropManager),
        new PropertyMetadata(null, (d, e) => OnAttachedChanged(d, (DragSource)e.OldValue, (DragSource)e.NewValue)));

    public static readonly DependencyProperty DropTargetProperty = DependencyProperty.RegisterAttached(
        "DropTarget", typeof(DropTarget), typeof(DragDropManager),
        new PropertyMetadata(null, (d, e) => OnAttachedChanged(d, (DropTarget)e.OldValue, (DropTarget)e.NewValue)));

    public static DragSource GetDragSource(DependencyObject element) => (DragSource)element.GetValue(DragSourceProperty);

    public static void SetDragSource(DependencyObject element, DragSource value) => element.SetValue(DragSourceProperty, value);

    public static DropTarget GetDropTarget(DependencyObject element) => (DropTarget)element.GetValue(DropTargetProperty);

    public static void SetDropTarget(DependencyObject element, DropTarget value) => element.SetValue(DropTargetProperty, value);

    private static void OnAttachedChanged(DependencyObject d, IDragDropPart oldValue, IDragDropPart newValue)
    {
        if (d is not UIElement element)
        {
            return;
        }

        oldValue?.Detach(element);
        newValue?.Attach(element);
    }
}

internal interface IDragDropPart
{
    void Attach(UIElement element);

    void Detach(UIElement element);
}

/// <summary>
/// What travels with a WPF drag started by a DragSource.
/// </summary>
internal sealed record DragInfo(DragSource Source, object Data);

public class DragSource : DependencyObject, IDragDropPart
{
    public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register(
        nameof(IsDraggable), typeof(bool), typeof(DragSource));

    public static readonly DependencyProperty DragTemplateProperty = DependencyProperty.Register(
        nameof(DragTemplate), typeof(DataTemplate), typeof(DragSource));

    private Point? pressedAt;

    public bool IsDraggable
    {
        get => (bool)GetValue(IsDraggableProperty);
        set => SetValue(IsDraggableProperty, value);
    }

    /// <summary>
    /// This stub never reads DragTemplate, so a drag shows no dragged visual. Infragistics uses
    /// this template for the visual that follows the pointer during the drag.
    /// </summary>
    public DataTemplate DragTemplate
    {
        get => (DataTemplate)GetValue(DragTemplateProperty);
        set => SetValue(DragTemplateProperty, value);
    }

    public event EventHandler<DragDropStartEventArgs> DragStart;

    public event EventHandler<DropEventArgs> Drop;

    void IDragDropPart.Attach(UIElement element)
    {
        element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        element.PreviewMouseMove += OnPreviewMouseMove;
    }

    void IDragDropPart.Detach(UIElement element)
    {
        element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
        element.PreviewMouseMove -= OnPreviewMouseMove;
    }

    internal void OnDrop(DropEventArgs e) => Drop?.Invoke(this, e);

    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        pressedAt = e.GetPosition((IInputElement)sender);
    }

    private void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        var element = (UIElement)sender;
        if (!IsDraggable || pressedAt is not { } start || e.LeftButton != MouseButtonState.Pressed)
        {
            pressedAt = null;
            return;
        }

        var offset = e.GetPosition(element) - start;
        if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        pressedAt = null;
        var args = new DragDropStartEventArgs((element as FrameworkElement)?.DataContext, e.GetPosition);
        DragStart?.Invoke(this, args);

        var dataObject = new DataObject(DragDropManager.DataFormat, new DragInfo(this, args.Data));
        System.Windows.DragDrop.DoDragDrop(element, dataObject, DragDropEffects.Move);
    }
}

public class DropTarget : DependencyObject, IDragDropPart
{
    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.Register(
        nameof(IsDropTarget), typeof(bool), typeof(DropTarget));

    public static readonly DependencyProperty DropTargetStyleProperty = DependencyProperty.Register(
        nameof(DropTargetStyle), typeof(Style), typeof(DropTarget));

    /// <summary>
    /// The element's own style while DropTargetStyle is shown.
    /// </summary>
    private static readonly DependencyProperty StyleBeforeDragProperty = DependencyProperty.RegisterAttached(
        "StyleBeforeDrag", typeof(Style), typeof(DropTarget));

    public bool IsDropTarget
    {
        get => (bool)GetValue(IsDropTargetProperty);
        set => SetValue(IsDropTargetProperty, value);
    }

    public Style DropTargetStyle
    {
        get => (Style)GetValue(DropTargetStyleProperty);
        set => SetValue(DropTargetStyleProperty, value);
    }

    void IDragDropPart.Attach(UIElement element)
    {
        element.AllowDrop = true;
        element.DragEnter += OnDragEnter;
        element.DragLeave += OnDragLeave;
        element.Drop += OnDrop;
    }

    void IDragDropPart.Detach(UIElement element)
    {
        element.DragEnter -= OnDragEnter;
        element.DragLeave -= OnDragLeave;
        element.Drop -= OnDrop;
    }

    private bool Accepts(DragEventArgs e) => IsDropTarget && e.Data.GetDataPresent(DragDropManager.DataFormat);

    private void OnDragEnter(object sender, DragEventArgs e)
    {
        if (Accepts(e) && DropTargetStyle != null && sender is FrameworkElement element && element.Style != DropTargetStyle)
        {
            element.SetValue(StyleBeforeDragProperty, element.Style);
            element.Style = DropTargetStyle;
        }
    }

    private void OnDragLeave(object sender, DragEventArgs e) => RestoreStyle(sender);

    private void OnDrop(object sender, DragEventArgs e)
    {
        RestoreStyle(sender);
        if (!Accepts(e))
        {
            return;
        }

        var info = (DragInfo)e.Data.GetData(DragDropManager.DataFormat);
        info.Source.OnDrop(new DropEventArgs((UIElement)sender, info.Data, e.GetPosition));
        e.Handled = true;
    }

    private static void RestoreStyle(object sender)
    {
        if (sender is FrameworkElement element && element.ReadLocalValue(StyleBeforeDragProperty) != DependencyProperty.UnsetValue)
        {
            element.Style = (Style)element.GetValue(StyleBeforeDragProperty);
            element.ClearValue(StyleBeforeDragProperty);
        }
    }
}

public class DragDropEventArgs : EventArgs
{
    private readonly Func<IInputElement, Point> getPosition;

    public DragDropEventArgs(UIElement dropTarget, object data, Func<IInputElement, Point> getPosition)
    {
        DropTarget = dropTarget;
        Data = data;
        this.getPosition = getPosition;
    }

    /// <summary>
    /// Null while no drop target is involved.
    /// </summary>
    public UIElement DropTarget { get; }

    public object Data { get; set; }

    public Point GetPosition(UIElement relativeTo) => getPosition(relativeTo);
}

/// <summary>
/// Data starts as the source element's DataContext; a handler may replace it.
/// </summary>
public class DragDropStartEventArgs : DragDropEventArgs
{
    public DragDropStartEventArgs(object data, Func<IInputElement, Point> getPosition)
        : base(null, data, getPosition)
    {
    }
}

public class DropEventArgs : DragDropEventArgs
{
    public DropEventArgs(UIElement dropTarget, object data, Func<IInputElement, Point> getPosition)
        : base(dropTarget, data, getPosition)
    {
    }
}
