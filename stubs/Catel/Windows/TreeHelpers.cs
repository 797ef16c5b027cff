// Stand-in for Catel.Windows' DependencyObject extensions: visual root, visual and logical parents, logical
// ancestor by type.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Catel.Windows;

public static class DependencyObjectExtensions
{
    public static DependencyObject GetVisualParent(this DependencyObject element)
    {
        return element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : null;
    }

    public static DependencyObject GetLogicalParent(this DependencyObject element)
    {
        return element == null ? null : LogicalTreeHelper.GetParent(element);
    }

    /// <summary>
    /// The topmost element reached through visual parents, falling back to the logical parent where the visual
    /// chain ends (e.g. inside a Popup).
    /// </summary>
    public static DependencyObject FindVisualRoot(this DependencyObject element)
    {
        if (element == null)
        {
            return null;
        }

        var current = element;
        while ((current.GetVisualParent() ?? current.GetLogicalParent()) is { } parent)
        {
            current = parent;
        }

        return current;
    }

    public static T FindLogicalAncestorByType<T>(this DependencyObject element) where T : DependencyObject
    {
        var parent = element.GetLogicalParent();
        while (parent != null)
        {
            if (parent is T typed)
            {
                return typed;
            }

            parent = parent.GetLogicalParent();
        }

        return null;
    }
}
