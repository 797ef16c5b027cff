// Stand-in for Microsoft.Xaml.Behaviors.Interaction, BehaviorCollection and TriggerCollection: per-element attached
// collections that attach each item added to the element and detach each item removed.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    // Registered under another name than "Behaviors"/"Triggers" so XAML goes through the getters, which create the
    // collection on first use.
    private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
        "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

    private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

    public static BehaviorCollection GetBehaviors(DependencyObject obj) =>
        GetCollection(obj, BehaviorsProperty, () => new BehaviorCollection());

    public static TriggerCollection GetTriggers(DependencyObject obj) =>
        GetCollection(obj, TriggersProperty, () => new TriggerCollection());

    private static TCollection GetCollection<TCollection>(DependencyObject obj, DependencyProperty property,
        Func<TCollection> create) where TCollection : class, IAttachedObject
    {
        if (obj.GetValue(property) is not TCollection collection)
        {
            collection = create();
            obj.SetValue(property, collection);
            collection.Attach(obj);
        }

        return collection;
    }
}

/// <summary>
/// Keeps every item attached to the collection's owner: items added later attach at once, removed or replaced
/// items detach.
/// </summary>
public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
    where T : DependencyObject, IAttachedObject
{
    private readonly List<T> attachedItems = new();
    private DependencyObject associatedObject;

    internal AttachableCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    protected DependencyObject AssociatedObject => associatedObject;

    DependencyObject IAttachedObject.AssociatedObject => associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, associatedObject))
        {
            return;
        }

        if (associatedObject != null)
        {
            throw new InvalidOperationException("The collection is already attached to another element.");
        }

        associatedObject = dependencyObject;
        foreach (var item in this)
        {
            AttachItem(item);
        }
    }

    public void Detach()
    {
        foreach (var item in attachedItems.ToList())
        {
            DetachItem(item);
        }

        associatedObject = null;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            foreach (var item in attachedItems.Where(x => !Contains(x)).ToList())
            {
                DetachItem(item);
            }

            foreach (var item in this)
            {
                AttachItem(item);
            }

            return;
        }

        foreach (var item in e.OldItems?.OfType<T>() ?? [])
        {
            DetachItem(item);
        }

        foreach (var item in e.NewItems?.OfType<T>() ?? [])
        {
            AttachItem(item);
        }
    }

    private void AttachItem(T item)
    {
        // An item already attached is skipped silently here, while Microsoft.Xaml.Behaviors throws
        // InvalidOperationException when the same item is added twice.
        if (associatedObject == null || attachedItems.Contains(item))
        {
            return;
        }

        item.Attach(associatedObject);
        attachedItems.Add(item);
    }

    private void DetachItem(T item)
    {
        if (attachedItems.Remove(item))
        {
            item.Detach();
        }
    }
}

public sealed class BehaviorCollection : AttachableCollection<Behavior>
{
    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

public sealed class TriggerCollection : AttachableCollection<TriggerBase>
{
    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}
