/*
 * Wraps an Event for display, passing its fields through and converting begin and end from UTC
 * into the view time zone on every read, with no caching. FormatBeginToEnd builds the range text
 * for both the view and UTC pairs. It shortens the text to one date with two times when the event
 * stays within a single day.
 */
using System;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using TimeZoneInfo = System.TimeZoneInfo;

namespace PLMPerformanceAnalytics.ViewModels;

public class EventViewModel
{
    #region Constructors

    public EventViewModel(Event eventEntity, TimeZoneInfo viewTimeZoneInfo, VisualStateViewModel visualStateViewModel)
    {
        this.ViewTimeZoneInfo = viewTimeZoneInfo;
        this.VisualState = visualStateViewModel;
        this.Event = eventEntity;
    }
    #endregion
    

    #region Binding properties

    public Event Event { get; }
    public TimeZoneInfo ViewTimeZoneInfo { get; }
    public TimeZoneInfo UtcTimeZoneInfo => TimeZoneInfoSource.UtcTimeZoneInfo;
    public VisualStateViewModel VisualState { get; }
    public Guid Id => Event.Id;
    public string DisplayName => Event.DisplayName;
    public string Color => Event.Color;
    /// <summary>
    /// Recomputed on each access. The view zone is fixed at construction.
    /// </summary>
    public DateTime BeginViewTimestamp => System.TimeZoneInfo.ConvertTimeFromUtc(Event.BeginTimestampUtc, this.ViewTimeZoneInfo);
    public DateTime EndViewTimestamp => System.TimeZoneInfo.ConvertTimeFromUtc(Event.EndTimestampUtc, this.ViewTimeZoneInfo);
    public string BeginToEndViewTimestampsFormatted => this.FormatBeginToEnd(this.BeginViewTimestamp, this.EndViewTimestamp);
    public DateTime BeginUtcTimestamp => Event.BeginTimestampUtc;
    public DateTime EndUtcTimestamp => Event.EndTimestampUtc;
    public string BeginToEndUtcTimestampsFormatted => this.FormatBeginToEnd(this.BeginUtcTimestamp, this.EndUtcTimestamp);
    public string RecordedBy => Event.RecordedBy;
    public string Notes => Event.Notes;
    public MeasurementProfile? RelatedToMeasurementProfile => Event.RelatedToMeasurementProfile;
    public MetricSerie? RelatedToMetricSerie => Event.RelatedToMetricSerie;

    /// <summary>
    /// The same-day test always checks the event's own view and UTC dates, whichever pair is
    /// passed. The short form is used only when both zones keep begin and end on one day. For
    /// example, 23:00 to 01:00 UTC viewed at UTC+2 is 01:00 to 03:00 on one view day but crosses a
    /// UTC day, so both strings use the long form.
    /// </summary>
    private string FormatBeginToEnd(DateTime begin, DateTime end)
    {
        if (this.BeginViewTimestamp.Date == this.EndViewTimestamp.Date)
        {             
            if( this.BeginUtcTimestamp.Date == this.EndUtcTimestamp.Date)
            {
                return $"{begin.FormatAsShortDateWithWeekday()} {begin.FormatAsShortTime()} - {end.FormatAsShortTime()}";
            }                
        }

        return begin.FormatAsShortDateWithWeekdayAndTime() + " - " + end.FormatAsShortDateWithWeekdayAndTime();
    }

    #endregion
}
