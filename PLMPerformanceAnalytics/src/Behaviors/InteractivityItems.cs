using System.Collections.Generic;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;

namespace PLMPerformanceAnalytics.Behaviors;

/// <summary>
/// A distinct template type, so the Template property accepts only templates written for behaviours
/// and triggers.
/// </summary>
public class InteractivityTemplate : DataTemplate {}

/// <summary>
/// A container that allows storing behaviors within a resource dictionary.
/// </summary>
public class InteractivityItems : FrameworkElement
{
    private List<Behavior> _behaviors;
    private List<TriggerBase> _triggers;

    public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached(
            "Template",
            typeof(InteractivityTemplate),
            typeof(InteractivityItems),
            new PropertyMetadata(null, OnTemplateChanged)
        );

    /// <returns>A list that returns the triggers for this element.</returns>
    /// <remarks>This propery is important for the XAML serialization system.</remarks>
    public List<TriggerBase> Triggers => _triggers ??= [];

    /// <returns>A list that returns the behaviors for this element.</returns>
    /// <remarks>This propery is important for the XAML serialization system.</remarks>
    public List<Behavior> Behaviors => _behaviors ??= [];

    public static InteractivityTemplate GetTemplate(DependencyObject obj)
    {
        return (InteractivityTemplate)obj.GetValue(TemplateProperty);
    }

    public static void SetTemplate(DependencyObject obj, InteractivityTemplate value)
    {
        obj.SetValue(TemplateProperty, value);
    }

    /// <summary>
    /// The template root must be InteractivityItems, or the cast throws. Each assignment loads
    /// fresh instances, because a behaviour attaches to only one element.
    /// </summary>
    private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var template = (InteractivityTemplate)e.NewValue;
        if (template == null) return;

        template.Seal();

        var content = (InteractivityItems)template.LoadContent();

        var behaviors = Interaction.GetBehaviors(d);
        var triggers = Interaction.GetTriggers(d);

        // Entries are appended to the ones already on the element. Setting the template again adds
        // more without removing earlier ones.
        foreach (var behavior in content.Behaviors)
        {
            behaviors.Add(behavior);
        }

        foreach (var trigger in content.Triggers)
        {
            triggers.Add(trigger);
        }
    } 
}
