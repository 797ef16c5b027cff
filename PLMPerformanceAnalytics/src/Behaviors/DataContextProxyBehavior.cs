// ReSharper disable once CheckNamespace

using Catel.Windows;
using Catel.Windows.Interactivity;
using System;
using System.Windows;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.Behaviors;

/// <summary>
/// Exposes the data context of a chosen element as a read-only dependency property, but only when
/// that context is of type TDataContext. The behavior also stores itself in the associated
/// element's resources under ProxyResourceKey, so resource lookups beneath that element find it.
/// </summary>
public abstract class DataContextProxyBehavior<TDataContext> : BehaviorBase<FrameworkElement>
{
    public const string DefaultProxyResourceKey = "DataContextProxy";
    /// <summary>
    /// This property is read-only, so only the behavior sets it, through this key and the protected
    /// setter.
    /// </summary>
    private static readonly DependencyPropertyKey DataContextPropertyKey = DependencyProperty.RegisterReadOnly("DataContext",
        typeof(TDataContext), typeof(DataContextProxyBehavior<TDataContext>), null);

    /// <summary>
    /// When this is null, the associated element itself is the source. Otherwise the nearest
    /// ancestor whose type implements this type is searched for once the element has loaded.
    /// </summary>
    public static readonly DependencyProperty DataContextSourceAncestorTypeProperty =
        DependencyProperty.Register("DataContextSourceAncestorType", typeof(Type),
            typeof(DataContextProxyBehavior<TDataContext>), new PropertyMetadata(null));

    public static DependencyProperty DataContextProperty => DataContextPropertyKey.DependencyProperty;

    public TDataContext DataContext
    {
        get => (TDataContext) GetValue(DataContextProperty);

        protected set => SetValue(DataContextPropertyKey, value);
    }

    public Type DataContextSourceAncestorType
    {
        get => (Type) GetValue(DataContextSourceAncestorTypeProperty);
        set => SetValue(DataContextSourceAncestorTypeProperty, value);
    }

    /// <summary>
    /// This is null until RegisterDataContextSource sets it, which is why Uninitialize checks for
    /// null.
    /// </summary>
    private FrameworkElement DataContextSource { get; set; }

    public string ProxyResourceKey { get; set; } = DefaultProxyResourceKey;

    private void DataContextSourceOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A new context of another type, or a null context, resets the proxy to default rather
        // than keeping the stale value.
        if (DataContextSource.DataContext is TDataContext dataContext)
        {
            DataContext = dataContext;
            return;
        }
        DataContext = default;
    }

    protected override void Initialize()
    {
        // The ancestor search is deferred to Loaded, when the element sits in the element tree.
        if (DataContextSourceAncestorType == null)
        {
            RegisterDataContextSource(AssociatedObject);
        }
        else
        {
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
        }

        // An existing entry under the same key is overwritten, because Add would throw on a
        // duplicate key.
        if (AssociatedObject.Resources.Contains(ProxyResourceKey))
        {
            AssociatedObject.Resources[ProxyResourceKey] = this;
        }
        else
        {
            AssociatedObject.Resources.Add(ProxyResourceKey, this);
        }
    }

    private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs e)
    {
        // The handler unsubscribes first, so the search runs only once even if the element loads
        // again.
        AssociatedObject.Loaded -= AssociatedObjectOnLoaded;

        FrameworkElement dataContextSource = null;
        {
            // Each step tries Parent first, then the visual parent, then the logical parent. The
            // first ancestor whose type matches ends the walk.
            DependencyObject parent = AssociatedObject.Parent ??
                AssociatedObject.GetVisualParent() ??
                AssociatedObject.GetLogicalParent();
            while (parent is not null)
            {
                if (parent.GetType().IsImplementationOf(DataContextSourceAncestorType))
                {
                    // A matching ancestor that is not a FrameworkElement yields null here, which
                    // makes registration throw.
                    dataContextSource = parent as FrameworkElement;
                    break;
                }

                parent = (parent as FrameworkElement)?.Parent ??
                    parent.GetVisualParent() ??
                    parent.GetLogicalParent();
            }
        }

        RegisterDataContextSource(dataContextSource);
    }

    private void RegisterDataContextSource(FrameworkElement dataContextSource)
    {
        // A null source, meaning no matching ancestor was found, fails here with a generic
        // Exception.
        DataContextSource = dataContextSource ?? throw new Exception("No DataContextSource for proxy found to bind to.");


        // An initial context of another type leaves DataContext unchanged, unlike the change
        // handler, which resets it to default.
        if (DataContextSource.DataContext is TDataContext dataContext)
        {
            DataContext = dataContext;
        }

        DataContextSource.DataContextChanged += DataContextSourceOnDataContextChanged;
    }

    protected override void Uninitialize()
    {
        OnDetaching();

        // The Loaded handler is removed here too, which covers detaching before the element ever
        // loaded.
        AssociatedObject.Loaded -= AssociatedObjectOnLoaded;

        if (DataContextSource != null)
        {
            DataContextSource.DataContextChanged -= DataContextSourceOnDataContextChanged;
        }

        // This removes whatever is stored under the key, even if another object has since replaced
        // this proxy.
        if (AssociatedObject.Resources.Contains(ProxyResourceKey))
        {
            AssociatedObject.Resources.Remove(ProxyResourceKey);
        }
    }
}
