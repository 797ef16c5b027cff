// Stand-in for the attach/detach part that Microsoft.Xaml.Behaviors' Behavior and TriggerBase have in common: one
// associated element at a time, OnAttached after attaching, OnDetaching before detaching.
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

public abstract class AttachedObjectBase : Animatable, IAttachedObject
{
    private DependencyObject associatedObject;

    private protected AttachedObjectBase()
    {
    }

    protected DependencyObject AssociatedObject
    {
        get
        {
            ReadPreamble();
            return associatedObject;
        }
    }

    DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, associatedObject))
        {
            return;
        }

        // Attaching to a second element here replaces the first without OnDetaching, while
        // Microsoft.Xaml.Behaviors' Behavior throws InvalidOperationException.
        WritePreamble();
        associatedObject = dependencyObject;
        WritePostscript();
        OnAttached();
    }

    public void Detach()
    {
        if (associatedObject == null)
        {
            return;
        }

        OnDetaching();
        WritePreamble();
        associatedObject = null;
        WritePostscript();
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore()
    {
        return (Freezable)Activator.CreateInstance(GetType())!;
    }
}
