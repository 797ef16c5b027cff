/*
 * Turns arbitrary sequences into collection views with a known count. An input that already
 * implements ICollection<T> is used as is, and anything else is copied once into a list, so a lazy
 * query is enumerated a single time up front.
 */
using System.Collections.Generic;
using System.Linq;

namespace PLMPerformanceAnalytics.Data
{
    public static class CollectionExtensions
    {
        public static IReadOnlyCollection<T> AsReadOnlyCollection<T>(this IEnumerable<T> sequence)
        {
            return new ReadOnlyCollectionAdapter<T>(sequence);
        }
        public static ICollection<T> AsCollection<T>(this IEnumerable<T> sequence)
        {
            if (sequence is ICollection<T> collection)
                return collection;
            if (sequence is IList<T> list)
                return list;
            return sequence.ToList();
        }
    }
    /// <summary>
    /// Read-only view whose Count and enumeration pass straight through to the held collection, so
    /// when the input was already a collection, later changes to it show through the view.
    /// </summary>
    internal class ReadOnlyCollectionAdapter<T>
        : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> source;

        internal ReadOnlyCollectionAdapter(IEnumerable<T> sequence)
        {
            if (sequence is ICollection<T> collection)
                source = collection;
            else if (sequence is IList<T> list)
                source = list;
            else
                source = sequence.ToList();
        }

        public int Count
        {
            get
            {
                return source.Count;
            }
        }

        public IEnumerator<T> GetEnumerator() => source.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
