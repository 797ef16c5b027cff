/*
 * Two preset states; Default is 0, so it is the enum's default value.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum CustomPresetState { Default, Current}
}
