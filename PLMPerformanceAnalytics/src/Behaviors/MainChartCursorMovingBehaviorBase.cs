/*
 * Tracks the mouse over an Infragistics XamDataChart and publishes what it finds as read-only
 * dependency properties for derived behaviors and bindings. Plot-area mouse movement is turned
 * into a UTC instant through the chart's first time axis. Writing CursorUtcTimestamp fires a
 * callback that recomputes CursorViewTimestamp in ViewTimeZoneInfo, and changing the zone
 * recomputes it as well. Series mouse events set or clear CurrentHoveredDataPoint. Every property
 * change ends in a protected virtual hook for subclasses to override, and the chart event handlers
 * are attached on load and detached on unload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Catel.Windows;
using Catel.Windows.Interactivity;
using Infragistics.Controls.Charts;
using PLMPerformanceAnalytics.ViewModels;


namespace PLMPerformanceAnalytics.Behaviors
{
    public abstract class MainChartCursorMovingBehaviorBase : BehaviorBase<XamDataChart>
    {
        /// <summary>
        /// Being a constant, any branch a subclass makes on it is settled at compile time.
        /// </summary>
        protected const bool Debug = false;

        /// <summary>
        /// A hard cast: it yields null for a null DataContext and throws InvalidCastException for
        /// any other type.
        /// </summary>
        protected MainViewModel GetMainViewModel() => (MainViewModel)AssociatedObject.DataContext;

        /// <summary>
        /// Defaults to the local zone; the callback refreshes the view timestamp before the
        /// subclass hook runs.
        /// </summary>
        public static readonly DependencyProperty ViewTimeZoneInfoProperty = DependencyProperty.Register("ViewTimeZoneInfo", typeof(TimeZoneInfo), typeof(MainChartCursorMovingBehaviorBase),
            new PropertyMetadata(TimeZoneInfo.Local, (o, args) => ((MainChartCursorMovingBehaviorBase)o).TimeZoneInfoPropertyChangedHandler((TimeZoneInfo)args.OldValue, (TimeZoneInfo)args.NewValue)));
        public TimeZoneInfo ViewTimeZoneInfo
        {
            get => (TimeZoneInfo)GetValue(ViewTimeZoneInfoProperty);
            set => SetValue(ViewTimeZoneInfoProperty, value);
        }
        private void TimeZoneInfoPropertyChangedHandler(TimeZoneInfo oldValue, TimeZoneInfo newValue)
        {
            // The UTC instant has not moved, but its wall-clock form in the new zone has, so it is
            // recomputed here; because this runs first, the hook below already sees the new
            // CursorViewTimestamp.
            UpdateCursorViewTimestamp(CursorUtcTimestamp, newValue);

            TimeZoneInfoPropertyChanged(oldValue, newValue);
        }
        protected virtual void TimeZoneInfoPropertyChanged(TimeZoneInfo oldValue, TimeZoneInfo newValue) { }


        /// <summary>
        /// Registered read-only, so bindings and styles can read the value but only this class
        /// hierarchy can write it through the protected setter.
        /// </summary>
        private static readonly DependencyPropertyKey CursorUtcTimestampPropertyKey = DependencyProperty.RegisterReadOnly("CursorUtcTimestamp", typeof(DateTime?), typeof(MainChartCursorMovingBehaviorBase),
            new FrameworkPropertyMetadata(default(DateTime?), (o, args) => ((MainChartCursorMovingBehaviorBase)o).CursorUtcTimestampPropertyChangedHandler((DateTime?)args.OldValue, (DateTime?)args.NewValue)));
        public static readonly DependencyProperty CursorUtcTimestampProperty = CursorUtcTimestampPropertyKey.DependencyProperty;
        public DateTime? CursorUtcTimestamp
        {
            get => (DateTime?)GetValue(CursorUtcTimestampProperty);
            protected set => SetValue(CursorUtcTimestampPropertyKey, value);
        }
        private void CursorUtcTimestampPropertyChangedHandler(DateTime? oldValue, DateTime? newValue)
        {
            // Example: a UTC value of 12:00 with a zone at UTC+2 gives a view timestamp of 14:00.
            UpdateCursorViewTimestamp(newValue, ViewTimeZoneInfo);

            CursorUtcTimestampPropertyChanged(oldValue, newValue);
        }
        protected virtual void CursorUtcTimestampPropertyChanged(DateTime? oldValue, DateTime? newValue) { }


        private static readonly DependencyPropertyKey CursorViewTimestampPropertyKey = DependencyProperty.RegisterReadOnly("CursorViewTimestamp", typeof(DateTime?), typeof(MainChartCursorMovingBehaviorBase),
            new FrameworkPropertyMetadata(default(DateTime?), (o, args) => ((MainChartCursorMovingBehaviorBase)o).CursorViewTimestampPropertyChangedHandler((DateTime?)args.OldValue, (DateTime?)args.NewValue)));
        public static readonly DependencyProperty CursorViewTimestampProperty = CursorViewTimestampPropertyKey.DependencyProperty;
        public DateTime? CursorViewTimestamp => (DateTime?)GetValue(CursorViewTimestampProperty);

        /// <summary>
        /// A null zone falls back to Local, matching the property default, and a null UTC value
        /// clears the view timestamp. ConvertTimeFromUtc rejects a value whose Kind is Local;
        /// values from the mouse handler come from ConvertTimeToUtc and carry Kind Utc.
        /// </summary>
        private void UpdateCursorViewTimestamp(DateTime? newUtcTimestamp, TimeZoneInfo viewTimeZoneInfo)
        {
            viewTimeZoneInfo ??= TimeZoneInfo.Local;

            DateTime? newViewTimestamp = newUtcTimestamp.HasValue ?
                TimeZoneInfo.ConvertTimeFromUtc(newUtcTimestamp.Value, viewTimeZoneInfo) : null;

            SetValue(CursorViewTimestampPropertyKey, newViewTimestamp);
        }
        private void CursorViewTimestampPropertyChangedHandler(DateTime? oldValue, DateTime? newValue)
        {
            CursorViewTimestampPropertyChanged(oldValue, newValue);
        }
        protected virtual void CursorViewTimestampPropertyChanged(DateTime? oldValue, DateTime? newValue) { }


        /// <summary>
        /// Registered read-only so bindings cannot set it; the CLR setter writes through the
        /// private key instead.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentHoveredDataPointPropertyKey = DependencyProperty.RegisterReadOnly("CurrentHoveredDataPoint", typeof(DataPointViewModel), typeof(MainChartCursorMovingBehaviorBase),
            new FrameworkPropertyMetadata(default(DataPointViewModel), (o, args) => ((MainChartCursorMovingBehaviorBase)o).CurrentHoveredDataPointPropertyChangedHandler((DataPointViewModel)args.OldValue, (DataPointViewModel)args.NewValue)));
        public static readonly DependencyProperty CurrentHoveredDataPointProperty = CurrentHoveredDataPointPropertyKey.DependencyProperty;
        public DataPointViewModel CurrentHoveredDataPoint
        {
            get => (DataPointViewModel)GetValue(CurrentHoveredDataPointProperty);
            set => SetValue(CurrentHoveredDataPointPropertyKey, value);
        }
        private void CurrentHoveredDataPointPropertyChangedHandler(DataPointViewModel oldValue, DataPointViewModel newValue)
        {
            CurrentHoveredDataPointPropertyChanged(oldValue, newValue);
        }
        protected virtual void CurrentHoveredDataPointPropertyChanged(DataPointViewModel oldValue, DataPointViewModel newValue) { }


        protected override void OnAssociatedObjectLoaded()
        {
            base.OnAssociatedObjectLoaded();

            // Each handler added here is removed on unload, so alternating load and unload keeps a
            // single subscription per event.
            AssociatedObject.PlotAreaMouseOver += PlotAreaMouseOverHandler;
            AssociatedObject.SeriesMouseMove += SeriesMouseMoveHandler;
            AssociatedObject.SeriesMouseLeave += SeriesMouseLeaveHandler;
        }

        protected override void OnAssociatedObjectUnloaded()
        {
            AssociatedObject.PlotAreaMouseOver -= PlotAreaMouseOverHandler;
            AssociatedObject.SeriesMouseMove -= SeriesMouseMoveHandler;
            AssociatedObject.SeriesMouseLeave -= SeriesMouseLeaveHandler;

            base.OnAssociatedObjectUnloaded();
        }

        private void PlotAreaMouseOverHandler(object sender, PlotAreaMouseEventArgs e)
        {
            // Only the first time axis is used; without one the cursor timestamp keeps its
            // previous value.
            TimeAxisBase timeAxis = AssociatedObject.Axes.OfType<TimeAxisBase>().FirstOrDefault();
            if (timeAxis is null)
                return;

            Rect windowRect = AssociatedObject.WindowRect;
            // Built from the chart's current WindowRect, with an actual rect spanning the axis
            // width and the viewer height, so the pixel X maps to an axis value.
            var timeScaler = new ScalerParams(
                windowRect,
                actualRect: new Rect(0, 0, timeAxis.ActualWidth, e.Viewer.ActualHeight),
                isInverted: timeAxis.IsInverted);
            // The unscaled value is a tick count as a double; Convert.ToInt64 rounds it to the
            // nearest whole tick.
            long longTickValue = Convert.ToInt64(timeAxis.GetUnscaledValue(e.PlotAreaPosition.X, timeScaler));
            // The axis value is read as wall-clock time in the view zone, so a DateTime with
            // unspecified kind is built from the ticks and converted back to UTC with that zone.
            // A null zone falls back to Local, and a wall-clock time inside the zone's gap keeps the
            // previous cursor timestamp.
            TimeZoneInfo viewTimeZoneInfo = ViewTimeZoneInfo ?? TimeZoneInfo.Local;
            var viewTimestamp = new DateTime(longTickValue);
            // Example: during a spring-forward hour, a wall-clock time that the zone skips is
            // rejected here instead of making ConvertTimeToUtc throw.
            if (viewTimeZoneInfo.IsInvalidTime(viewTimestamp))
                return;
            DateTime utcTimestamp = TimeZoneInfo.ConvertTimeToUtc(viewTimestamp, viewTimeZoneInfo);

            // This write triggers CursorUtcTimestampPropertyChangedHandler, which updates the view
            // timestamp and then calls the subclass hook.
            CursorUtcTimestamp = utcTimestamp;
        }

        private void SeriesMouseMoveHandler(object sender, ChartMouseEventArgs e)
        {
            // Any item that is not a data point view model counts as hovering nothing; the null
            // check skips a redundant write.
            if (e.Item is not DataPointViewModel dataPointViewModel)
            {
                if (CurrentHoveredDataPoint is null)
                    return;

                CurrentHoveredDataPoint = null;
                return;
            }

            // Staying on the same point leaves the property untouched, so the change hook fires
            // only when the hovered point actually changes.
            if (object.Equals(CurrentHoveredDataPoint, dataPointViewModel))
                return;

            CurrentHoveredDataPoint = dataPointViewModel;
        }

        private void SeriesMouseLeaveHandler(object sender, ChartMouseEventArgs e)
        {
            // Leaving a series always clears the hovered point, unless it is already null.
            if (CurrentHoveredDataPoint is null)
                return;

            CurrentHoveredDataPoint = null;
        }
    }
}
