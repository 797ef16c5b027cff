/*
 * Supplies an EventsViewModel for the designer, filled with two sample events through the sequence
 * constructor. It therefore uses the local time zone and never queries the repository. The samples
 * are dated relative to today and get fresh Guids each time the sequence is enumerated.
 */
using System.Collections.Generic;
using System;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.ViewModels;

public class EventsViewModelForDesigner : EventsViewModel
{
    public EventsViewModelForDesigner()
        : base(GenerateDemoEvents())
    {}
        
    private static IEnumerable<Event> GenerateDemoEvents()
    {            
        // The first sample spans two days, and the second lies within one afternoon, so both range
        // formats can be seen.
        yield return new Event(Guid.NewGuid())
        {
            DisplayName = "Event #1",
            Color = "Yellow",
            BeginTimestampUtc = DateTime.Today.AddDays(-3),
            EndTimestampUtc = DateTime.Today.AddDays(-1),
            IsVisible = true,
            RecordedBy = "demo user",
            Notes = "Global event"
        };

        yield return new Event(Guid.NewGuid())
        {
            DisplayName = "Event #2",
            Color = "Green",                
            BeginTimestampUtc = DateTime.Today.AddDays(-2).AddHours(13),
            EndTimestampUtc = DateTime.Today.AddDays(-2).AddHours(16),
            IsVisible = true,
            RecordedBy = "demo user",
            Notes = "Global event"
        };
    }
}
