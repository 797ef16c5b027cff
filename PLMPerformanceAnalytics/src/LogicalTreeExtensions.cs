using System.Windows;

namespace PLMPerformanceAnalytics;

/// <summary>
/// Walks the logical tree below an element.
/// </summary>
public static class LogicalTreeExtensions
{
    /// <summary>
    /// Every logical descendant of type <typeparamref name="T"/>, depth first.
    /// </summary>
    public static IEnumerable<T> LogicalDescendantsOfType<T>(this DependencyObject element) where T : DependencyObject
    {
        foreach (object child in LogicalTreeHelper.GetChildren(element))
        {
            if (child is not DependencyObject dependencyObject)
                continue;
            if (dependencyObject is T match)
                yield return match;
            foreach (T descendant in dependencyObject.LogicalDescendantsOfType<T>())
                yield return descendant;
        }
    }
}
