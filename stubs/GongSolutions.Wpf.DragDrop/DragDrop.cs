// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop: the IsDragSource, IsDropTarget and DropHandler attached
// properties, wired to WPF's own drag and drop for the items of an ItemsControl.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfDragDrop = System.Windows.DragDrop;

namespace GongSolutions.Wpf.DragDrop;

public static class DragDrop
{
    public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
        "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

    public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
        "DropHandler", typeof(IDropTarget), typeof(DragDrop));

    // One drag at a time in an application: the pending drag (mouse down, not yet moved far enough) and the
    // running one.
    private static DragInfo pendingDrag;
    private static DragInfo currentDrag;

    public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

    public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

    public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

    public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

    public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

    public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
        element.PreviewMouseMove -= OnDragSourceMouseMove;
        element.PreviewMouseLeftButtonUp -= OnDragSourceMouseUp;
        if ((bool)e.NewValue)
        {
            element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
            element.PreviewMouseMove += OnDragSourceMouseMove;
            element.PreviewMouseLeftButtonUp += OnDragSourceMouseUp;
        }
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        element.PreviewDragEnter -= OnDropTargetDragEnter;
        element.PreviewDragOver -= OnDropTargetDragOver;
        element.PreviewDragLeave -= OnDropTargetDragLeave;
        element.PreviewDrop -= OnDropTargetDrop;
        element.AllowDrop = (bool)e.NewValue;
        if ((bool)e.NewValue)
        {
            element.PreviewDragEnter += OnDropTargetDragEnter;
            element.PreviewDragOver += OnDropTargetDragOver;
            element.PreviewDragLeave += OnDropTargetDragLeave;
            element.PreviewDrop += OnDropTargetDrop;
        }
    }

    private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
    {
        pendingDrag = null;
        if (sender is not ItemsControl itemsControl ||
            ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) is not { } container)
        {
            return;
        }

        var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        pendingDrag = new DragInfo(item, itemsControl.ItemContainerGenerator.IndexFromContainer(container),
            itemsControl, e.GetPosition(itemsControl));
    }

    private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
    {
        var drag = pendingDrag;
        if (drag == null || !ReferenceEquals(drag.Source, sender) || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var position = e.GetPosition(drag.Source);
        if (Math.Abs(position.X - drag.StartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(position.Y - drag.StartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        pendingDrag = null;
        currentDrag = drag;
        try
        {
            WpfDragDrop.DoDragDrop(drag.Source, new DataObject(typeof(DragInfo), drag),
                DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
        }
        finally
        {
            currentDrag = null;
        }
    }

    private static void OnDragSourceMouseUp(object sender, MouseButtonEventArgs e)
    {
        pendingDrag = null;
    }

    private static void OnDropTargetDragEnter(object sender, DragEventArgs e) =>
        HandleDropTargetEvent(sender, e, (handler, info) => handler.DragEnter(info));

    private static void OnDropTargetDragOver(object sender, DragEventArgs e) =>
        HandleDropTargetEvent(sender, e, (handler, info) => handler.DragOver(info));

    private static void OnDropTargetDragLeave(object sender, DragEventArgs e) =>
        HandleDropTargetEvent(sender, e, (handler, info) => handler.DragLeave(info));

    private static void OnDropTargetDrop(object sender, DragEventArgs e) =>
        HandleDropTargetEvent(sender, e, (handler, info) => handler.Drop(info));

    /// <summary>
    /// Without a DropHandler nothing may be dropped. The handler's Effects decide what the cursor shows and
    /// whether Drop reports a move.
    /// </summary>
    private static void HandleDropTargetEvent(object sender, DragEventArgs e, Action<IDropTarget, IDropInfo> call)
    {
        if (sender is not UIElement element)
        {
            return;
        }

        var handler = GetDropHandler(element);
        if (handler == null)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        var dropInfo = new DropInfo(element, e, currentDrag ?? e.Data.GetData(typeof(DragInfo)) as DragInfo);
        call(handler, dropInfo);
        e.Effects = dropInfo.Effects;
        e.Handled = true;
    }

    private sealed class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, int sourceIndex, ItemsControl source, Point startPosition)
        {
            SourceItem = sourceItem;
            SourceIndex = sourceIndex;
            Source = source;
            StartPosition = startPosition;
        }

        public object SourceItem { get; }

        public int SourceIndex { get; }

        public ItemsControl Source { get; }

        public UIElement VisualSource => Source;

        public Point StartPosition { get; }
    }

    private sealed class DropInfo : IDropInfo
    {
        public DropInfo(UIElement target, DragEventArgs e, DragInfo dragInfo)
        {
            DragInfo = dragInfo;
            Data = dragInfo != null ? dragInfo.SourceItem : e.Data;
            Effects = e.Effects;

            if (target is not ItemsControl itemsControl)
            {
                return;
            }

            InsertIndex = itemsControl.Items.Count;
            if (ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) is not FrameworkElement container)
            {
                return;
            }

            var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            if (index < 0)
            {
                return;
            }

            TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            var position = e.GetPosition(container);
            InsertIndex = position.Y > container.ActualHeight / 2 ? index + 1 : index;
        }

        public object Data { get; }

        public IDragInfo DragInfo { get; }

        public object TargetItem { get; }

        public int InsertIndex { get; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
