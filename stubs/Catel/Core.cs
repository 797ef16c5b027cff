// Stand-in for Catel.Core's helpers the code calls: MemberInfo.TryGetAttribute, ICollection.AddRange,
// Exception.Find and the weak PropertyChanged subscription of WeakEventListener.
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Catel.Reflection
{
    public static class MemberInfoExtensions
    {
        public static bool TryGetAttribute<TAttribute>(this MemberInfo memberInfo, out TAttribute attribute)
            where TAttribute : Attribute
        {
            attribute = memberInfo.GetCustomAttribute<TAttribute>(false);
            return attribute != null;
        }
    }
}

namespace Catel.Collections
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                collection.Add(item);
            }
        }
    }
}

namespace Catel
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception itself or the first of its inner exceptions (aggregate ones included) that is a TException.
        /// </summary>
        public static TException Find<TException>(this Exception exception) where TException : Exception
        {
            if (exception == null)
            {
                return null;
            }

            if (exception is TException found)
            {
                return found;
            }

            if (exception is AggregateException aggregate)
            {
                return aggregate.InnerExceptions.Select(x => x.Find<TException>()).FirstOrDefault(x => x != null);
            }

            return exception.InnerException.Find<TException>();
        }
    }

    /// <summary>
    /// Subscribes a target's handler to a source's event without the source keeping the target alive.
    /// </summary>
    public class WeakEventListener<TTarget, TSource, TEventArgs>
        where TTarget : class
        where TSource : class
        where TEventArgs : EventArgs
    {
        public static void SubscribeToWeakPropertyChangedEvent(TTarget target, TSource source,
            EventHandler<PropertyChangedEventArgs> handler)
        {
            // The WPF weak event manager holds the handler's target weakly and drops it once collected.
            PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)source, handler, string.Empty);
        }
    }
}
