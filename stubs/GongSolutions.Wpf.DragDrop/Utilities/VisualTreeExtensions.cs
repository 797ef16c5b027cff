// Stand-in for GongSolutions.Wpf.DragDrop.Utilities' GetVisualAncestor<T>: the nearest visual ancestor of a type.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities;

public static class VisualTreeExtensions
{
    /// <summary>
    /// Starts at the element itself. A non-visual element (e.g. a Run) continues through its logical parent.
    /// </summary>
    public static T GetVisualAncestor<T>(this DependencyObject d) where T : class
    {
        var current = d;
        while (current != null)
        {
            if (current is T typed)
            {
                return typed;
            }

            current = GetParent(current);
        }

        return null;
    }

    private static DependencyObject GetParent(DependencyObject d)
    {
        return d is Visual or Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
    }
}
