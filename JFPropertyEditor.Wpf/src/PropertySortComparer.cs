using System.Collections.Concurrent;
using System.ComponentModel;
using Infragistics.Controls.Editors;
using VALSALOR.Tools.OrderedPropertyGrid;

namespace JFPropertyEditor.Wpf;

/// <summary>
/// Orders grid items by the index PropertySorter gives each property, cached per type. Names it
/// does not know get -1 and sort first.
/// </summary>
public class PropertySortComparer : IComparer<PropertyGridPropertyItem>
{
    private static readonly PropertySorter PropertySorter = new();

    private static readonly ConcurrentDictionary<Type, Dictionary<string, int>>
        cache = new();

    /// <summary>
    ///     Liefert die Reihenfolge (Property-Name → Index) der Properties des übergebenen Objekts
    ///     aus dem Cache.
    ///     <para />
    ///     Ist sie noch nicht im Cache, wird sie über den PropertySorter ermittelt und im Cache gecached.
    /// </summary>
    /// <param name="obj">Objekt, dessen Property-Reihenfolge ermittelt werden soll.</param>
    private static Dictionary<string, int> GetPropertyOrderFor(object obj)
    {
        // The cache is keyed by runtime type, so the order is computed once per type and shared by
        // all instances and threads.
        return cache.GetOrAdd(obj.GetType(), static (_, o) => BuildPropertyOrderFor(o), obj);
    }

    private static Dictionary<string, int> BuildPropertyOrderFor(object obj)
    {
        return PropertySorter.GetProperties(obj)
            .OfType<PropertyDescriptor>()
            .Select((x, i) => (x.Name, i))
            .ToDictionary(x => x.Name, x => x.i);
    }

    public int Compare(PropertyGridPropertyItem x, PropertyGridPropertyItem y)
    {
        if (x == null || y == null)
        {
            return 0;
        }

        // Only x's type is looked up, on the assumption that both items belong to the same object.
        var propertyOrder = GetPropertyOrderFor(x.SourceObject);
        if (!propertyOrder.TryGetValue(x.PropertyName, out int indexX))
        {
            indexX = -1;
        }

        if (!propertyOrder.TryGetValue(y.PropertyName, out int indexY))
        {
            indexY = -1;
        }

        return indexX.CompareTo(indexY);
    }
}
