/*
 * Lets the user reorder a ListBox by dragging its own items, using the GongSolutions drag-drop
 * attached properties with this behavior as the drop handler. DragEnter and DragOver set the
 * allowed effect. Drop then moves the dragged element inside OriginalItemsSource when it is set,
 * otherwise inside the ListBox's ItemsSource, and refreshes a ListCollectionView so the display
 * follows the changed list. Drags that start in another control are refused in DragOver and
 * ignored in Drop.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Catel.Windows.Interactivity;
using GongSolutions.Wpf.DragDrop;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace JFPropertyEditor.Wpf;

public class ListBoxDragDropReArrangingBehavior : BehaviorBase<ListBox>, IDropTarget
{
    /// <summary>
    /// Lets the reorder act on a list other than the displayed ItemsSource, for example the list
    /// behind a view; null means the ListBox's own ItemsSource is reordered.
    /// </summary>
    public static readonly DependencyProperty OriginalItemsSourceProperty = DependencyProperty.Register(
        nameof(OriginalItemsSource), typeof(IList), typeof(ListBoxDragDropReArrangingBehavior),
        new PropertyMetadata(default(IList)));

    private ListBox ListBox
    {
        get { return AssociatedObject; }
    }

    protected override void Initialize()
    {
        DragDrop.SetIsDragSource(ListBox, true);
        DragDrop.SetIsDropTarget(ListBox, true);
        // Registering this instance makes the library call the IDropTarget methods below for drops
        // on this ListBox.
        DragDrop.SetDropHandler(ListBox, this);
    }

    protected override void Uninitialize()
    {
        // Clearing the three attached values detaches the ListBox from drag-drop and drops its
        // reference to this behavior.
        ListBox.ClearValue(DragDrop.IsDragSourceProperty);
        ListBox.ClearValue(DragDrop.IsDropTargetProperty);
        ListBox.ClearValue(DragDrop.DropHandlerProperty);
    }

    public IList OriginalItemsSource
    {
        get { return (IList)GetValue(OriginalItemsSourceProperty); }
        set { SetValue(OriginalItemsSourceProperty, value); }
    }

    void IDropTarget.DragEnter(IDropInfo dropInfo)
    {
        if ((OriginalItemsSource ?? ListBox.ItemsSource) is IList)
        {
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    void IDropTarget.DragOver(IDropInfo dropInfo)
    {
        var sourceItem = dropInfo.Data;
        var targetItem = dropInfo.TargetItem;

        // Refuses a drop when there is no data, when hovering over the dragged item itself, or
        // when the drag began in a different control.
        if (sourceItem is null || sourceItem == targetItem || dropInfo.DragInfo?.VisualSource != ListBox)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.None;
        }
        else
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    void IDropTarget.DragLeave(IDropInfo dropInfo)
    {
        dropInfo.Effects = DragDropEffects.None;
    }

    void IDropTarget.Drop(IDropInfo dropInfo)
    {
        // Only moves that DragOver accepted and that started in this ListBox are handled.
        if (dropInfo.Effects != DragDropEffects.Move || dropInfo.DragInfo?.VisualSource != ListBox)
        {
            return;
        }

        if ((OriginalItemsSource ?? ListBox.ItemsSource) is not IList sourceCollection)
        {
            return;
        }

        var oldIndex = dropInfo.DragInfo.SourceIndex;
        var newIndex = dropInfo.InsertIndex;

        var item = sourceCollection[oldIndex];
        // Moving up: remove first, then insert. E.g. in [A,B,C,D], D from 3 to 1: RemoveAt(3)
        // gives [A,B,C], then Insert(1, D) gives [A,D,B,C].
        if (oldIndex > newIndex)
        {
            sourceCollection.RemoveAt(oldIndex);
            sourceCollection.Insert(newIndex, item);
        }
        else
        {
            // Moving down: InsertIndex counts positions before removal, so insert first and then
            // remove the old slot, whose index is not shifted. E.g. A from 0 to 3: Insert(3, A)
            // gives [A,B,C,A,D], then RemoveAt(0) gives [B,C,A,D].
            sourceCollection.Insert(newIndex, item);
            sourceCollection.RemoveAt(oldIndex);
        }

        // Refreshing rebuilds the view's items, sorting and filtering from the reordered source.
        if (ListBox.ItemsSource is ListCollectionView listboxCV)
        {
            listboxCV.Refresh();
        }
    }
}
