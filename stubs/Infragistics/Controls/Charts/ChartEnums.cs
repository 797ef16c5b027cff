// Stand-in for the enums of Infragistics' XamDataChart (Infragistics.Controls.Charts) that the client sets or
// stores. TrendLineType keeps the vendor's member names because their names are saved in the user preferences.
namespace Infragistics.Controls.Charts;

public enum TrendLineType
{
    None,
    LinearFit,
    QuadraticFit,
    CubicFit,
    QuarticFit,
    QuinticFit,
    LogarithmicFit,
    ExponentialFit,
    PowerLawFit,
    SimpleAverage,
    ExponentialAverage,
    ModifiedAverage,
    CumulativeAverage,
    WeightedAverage
}

public enum MarkerType
{
    Automatic,
    None,
    Circle,
    Diamond
}

public enum TimeAxisIntervalType
{
    Minutes,
    Hours,
    Days,
    Weeks,
    Months,
    Years
}

public enum AxisLabelsLocation
{
    OutsideBottom,
    OutsideLeft,
    OutsideRight
}
