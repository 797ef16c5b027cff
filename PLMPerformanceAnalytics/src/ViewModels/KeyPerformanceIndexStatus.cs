/*
 * Three status levels, numbered 0 to 2 from Ok to Error.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum KeyPerformanceIndexStatus { Ok, Warn, Error }
}
