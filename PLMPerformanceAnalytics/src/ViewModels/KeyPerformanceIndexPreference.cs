/*
 * Direction of improvement for a key performance index value.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum KeyPerformanceIndexPreference { LowerValueIsBetter, HigherValueIsBetter }
}
