/*
 * Creates and stores a new event when E is pressed over the main chart. The event spans the
 * hovered data point if there is one; otherwise it covers one minute starting at the cursor time.
 * Once stored, it is added to the main view model's content.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class MainChartOnKeyPressCreateEventBehavior : MainChartOnKeyPressBehaviorBase
    {
        protected override Key DefaultHotKey => Key.E;

        protected override ModifierKeys DefaultModifierKeys => ModifierKeys.None;


        protected override async Task<bool> OnKeyDownAction()
        {
            if (!CursorUtcTimestamp.HasValue)
            {
                // With no cursor time the key stays unhandled, so other handlers still receive it.
                return false;
            }
            
            await CreateEvent(CursorUtcTimestamp.Value);
            return true;
        }
        
        
        public async Task CreateEvent(DateTime cursorUtcTimestamp)
        {
            var mainViewModel = GetMainViewModel();
            var evt = new PLMPerformanceAnalytics.Model.Data.Event(Guid.NewGuid())
            {
                RecordedBy = Environment.UserName,
                RelatedToMeasurementProfile = mainViewModel.MeasurementProfile,
            };
            var hoveredDataPoint = CurrentHoveredDataPoint;
            if (hoveredDataPoint != null)
            {
                // An aggregated point covers a range of measurements, so the event spans from
                // earliest to latest. A single point gets one minute, for example 10:00 UTC to
                // 10:01 UTC.
                if (hoveredDataPoint.Metric is AggregatedMetrics a)
                {
                    evt.BeginTimestampUtc = a.EarliestMeasureTimestampUtc;
                    evt.EndTimestampUtc = a.LatestMeasureTimestampUtc;
                }
                else
                {
                    evt.BeginTimestampUtc = hoveredDataPoint.MeasureTimestampUtc;
                    evt.EndTimestampUtc = hoveredDataPoint.MeasureTimestampUtc.AddMinutes(1);
                }

                evt.DisplayName = "New event to " + hoveredDataPoint.Metric.MetricSerie.DisplayName;
                evt.Color = hoveredDataPoint.Metric.MetricSerie.Color;
                // The event takes the hovered serie's name, color and reference, tying it to that
                // serie.
                evt.RelatedToMetricSerie = hoveredDataPoint.Metric.MetricSerie;
            }
            else
            {
                evt.BeginTimestampUtc = cursorUtcTimestamp;
                evt.EndTimestampUtc = cursorUtcTimestamp.AddMinutes(1);
                evt.DisplayName = "New event";
            }

            using (var context = Session.GetContext())
            {
                await context.Events.Store(evt);
                // Added to the view model only after Store completes, as a one-element collection.
                mainViewModel.ContentViewModel.AddEventsIfMissing([evt]);
            }
        }
    }
}
