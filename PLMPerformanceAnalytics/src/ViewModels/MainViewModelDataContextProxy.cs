/*
 * Specializes the generic data-context proxy behavior for MainViewModel and adds no members.
 */
using PLMPerformanceAnalytics.Behaviors;

namespace PLMPerformanceAnalytics.ViewModels;

public class MainViewModelDataContextProxy : DataContextProxyBehavior<MainViewModel>
{
}
