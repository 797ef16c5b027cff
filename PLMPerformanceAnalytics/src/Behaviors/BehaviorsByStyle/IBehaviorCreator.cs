/*
 * Contract for factories whose Create method returns a XAML Behavior.
 */
using Microsoft.Xaml.Behaviors;

namespace PLMPerformanceAnalytics.Behaviors.BehaviorsByStyle
{
    public interface IBehaviorCreator
    {
        Behavior Create();
    }
}
