// Stand-in for Infragistics.Windows.Utilities: the tree walk that finds an element's ancestor of a given type.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Infragistics.Windows;

public static class Utilities
{
    /// <summary>
    /// The nearest ancestor (the element itself excluded) that is of <paramref name="type"/>, or null. Content
    /// elements (e.g. a Run) are left through their logical parent; with walkVisualTreeOnly false a visual
    /// without visual parent goes on with its logical parent as well.
    /// </summary>
    public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool walkVisualTreeOnly)
    {
        var current = GetParent(descendant, walkVisualTreeOnly);
        while (current != null)
        {
            if (type.IsInstanceOfType(current))
            {
                return current;
            }

            current = GetParent(current, walkVisualTreeOnly);
        }

        return null;
    }

    private static DependencyObject GetParent(DependencyObject element, bool walkVisualTreeOnly)
    {
        if (element is not (Visual or Visual3D))
        {
            return LogicalTreeHelper.GetParent(element);
        }

        var parent = VisualTreeHelper.GetParent(element);
        if (parent == null && !walkVisualTreeOnly)
        {
            parent = LogicalTreeHelper.GetParent(element);
        }

        return parent;
    }
}
