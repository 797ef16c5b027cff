// Stand-in for GongSolutions.Wpf.DragDrop's IDropTarget, IDropInfo, IDragInfo and DropTargetAdorners.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public interface IDropTarget
{
    void DragEnter(IDropInfo dropInfo);

    void DragOver(IDropInfo dropInfo);

    void DragLeave(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);
}

public interface IDragInfo
{
    /// <summary>Index of the dragged item in its ItemsControl.</summary>
    int SourceIndex { get; }

    /// <summary>The control the drag started from.</summary>
    UIElement VisualSource { get; }
}

public interface IDropInfo
{
    /// <summary>The dragged data: the source item of an in-application drag, otherwise the data object.</summary>
    object Data { get; }

    IDragInfo DragInfo { get; }

    /// <summary>The item under the mouse, or null over an empty area.</summary>
    object TargetItem { get; }

    /// <summary>Index at which a drop inserts: the target's index, or the next one over its lower half.</summary>
    int InsertIndex { get; }

    DragDropEffects Effects { get; set; }

    /// <summary>The adorner type the handler asks for (one of DropTargetAdorners).</summary>
    Type DropTargetAdorner { get; set; }
}

/// <summary>
/// The adorner kinds a drop handler can ask for; the stand-in records the choice and draws nothing.
/// </summary>
public static class DropTargetAdorners
{
    public static Type Highlight => typeof(DropTargetHighlightAdorner);

    public static Type Insert => typeof(DropTargetInsertionAdorner);

    public sealed class DropTargetHighlightAdorner
    {
    }

    public sealed class DropTargetInsertionAdorner
    {
    }
}
