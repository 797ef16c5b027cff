/*
 * Thirty time periods: current, all available data, rolling Last-N spans, and back, forward,
 * previous or current steps of hour, day, week, month and year.
 */
namespace PLMPerformanceAnalytics.ViewModels
{
    public enum PeriodOfTimeDefinition
    {
        Current,
        FromAllAvailableData,
        Last2Days,
        Last3Days,
        Last4Days,
        /// <summary>
        /// Hour spans come after day spans, so the underlying values don't sort by length.
        /// </summary>
        Last4Hours,
        Last8Hours,
        Last25Hours,
        Last8Days,
        Last35Days,
        Last100Days,
        Last400Days,
        OneHourBack,
        OneHourForward,
        OneDayBack,
        Yesterday,
        Today,
        OneDayForward,
        OneWeekBack,
        LastWeek,
        ThisWeek,
        OneWeekForward,
        OneMonthBack,
        LastMonth,
        ThisMonth,
        OneMonthForward,
        OneYearBack,
        LastYear,
        ThisYear,
        OneYearForward
    }
}
