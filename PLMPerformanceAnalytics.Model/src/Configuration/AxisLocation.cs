/*
 * Left or right side for a result value specification's axis.
 */
namespace PLMPerformanceAnalytics.Model.Configuration;

public enum AxisLocation
{
    Left,
    Right
}
