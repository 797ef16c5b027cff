// Stand-in for Catel.Windows.Interactivity.BehaviorBase<T>: a Microsoft.Xaml.Behaviors behaviour that calls
// Initialize on attach, Uninitialize on detach, and OnAssociatedObjectLoaded/Unloaded with the element's events.
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Catel.Windows.Interactivity;

public abstract class BehaviorBase<T> : Behavior<T> where T : FrameworkElement
{
    private bool isInitialized;

    protected bool IsAssociatedObjectLoaded { get; private set; }

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.Loaded += OnAssociatedObjectLoadedInternal;
        AssociatedObject.Unloaded += OnAssociatedObjectUnloadedInternal;

        isInitialized = true;
        Initialize();

        if (AssociatedObject.IsLoaded)
        {
            OnAssociatedObjectLoadedInternal(AssociatedObject, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Runs Uninitialize once; a derived Uninitialize that calls OnDetaching again only unhooks the events.
    /// </summary>
    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnAssociatedObjectLoadedInternal;
        AssociatedObject.Unloaded -= OnAssociatedObjectUnloadedInternal;

        if (isInitialized)
        {
            isInitialized = false;
            if (IsAssociatedObjectLoaded)
            {
                IsAssociatedObjectLoaded = false;
                OnAssociatedObjectUnloaded();
            }

            Uninitialize();
        }

        base.OnDetaching();
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void Uninitialize()
    {
    }

    protected virtual void OnAssociatedObjectLoaded()
    {
    }

    protected virtual void OnAssociatedObjectUnloaded()
    {
    }

    private void OnAssociatedObjectLoadedInternal(object sender, RoutedEventArgs e)
    {
        if (IsAssociatedObjectLoaded)
        {
            return;
        }

        IsAssociatedObjectLoaded = true;
        OnAssociatedObjectLoaded();
    }

    private void OnAssociatedObjectUnloadedInternal(object sender, RoutedEventArgs e)
    {
        if (!IsAssociatedObjectLoaded)
        {
            return;
        }

        IsAssociatedObjectLoaded = false;
        OnAssociatedObjectUnloaded();
    }
}
