// Stand-in for Microsoft.Xaml.Behaviors.Behavior and Behavior<T>: attached to one element of the associated type.
// Freezable, so bindings on a behaviour get the element's inheritance context through its collection.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : AttachedObjectBase
{
    private readonly Type associatedType;

    internal Behavior(Type associatedType)
    {
        this.associatedType = associatedType;
    }

    protected Type AssociatedType => associatedType;

    private protected override void VerifyAssociatedObject(DependencyObject dependencyObject)
    {
        if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
        {
            throw new InvalidOperationException(
                $"{GetType().Name} can only be attached to {associatedType.Name}, not to {dependencyObject.GetType().Name}.");
        }
    }
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}
