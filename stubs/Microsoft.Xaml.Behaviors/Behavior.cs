// Stand-in for Microsoft.Xaml.Behaviors.Behavior and Behavior<T>: attached to one element of the associated type.
// Freezable, so bindings on a behaviour get the element's inheritance context through its collection.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : AttachedObjectBase
{
    private protected Behavior()
    {
    }
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior()
    {
    }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}
