/*
 * Mirrors the EventViewModel items of a bound ICollectionView as dated info strips on a
 * XamDataChart. The behavior owns one ChartInfoStripsBehavior and attaches it to the chart on
 * Initialize. It keeps that behavior's InfoStrips list in step with the view. Single adds and
 * removes come from the view's CollectionChanged event. A new view, a new time zone, or a Replace,
 * Move or Reset change clears the list and rebuilds it from the view's current items. Each strip
 * carries its source event as DataItem, which is how later removals find it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PLMPerformanceAnalytics.ChartInfoStrips;
using PLMPerformanceAnalytics.ViewModels;
using Catel.MVVM;
using Catel.Windows.Interactivity;
using Infragistics.Controls.Charts;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class MainChartDynamicEventsBindingBehavior : BehaviorBase<XamDataChart>
    {
        public static readonly DependencyProperty StripTemplateProperty =
            DependencyProperty.Register(nameof(StripTemplate), typeof(DataTemplate), typeof(MainChartDynamicEventsBindingBehavior),
                new PropertyMetadata(null, (o, args) =>
                    ((MainChartDynamicEventsBindingBehavior)o).StripTemplatePropertyChanged(
                        (DataTemplate)args.OldValue, (DataTemplate)args.NewValue)));
        /// <summary>
        /// Read only when a strip is created, so strips already on the chart keep the template they
        /// were built with.
        /// </summary>
        public DataTemplate StripTemplate
        {
            get => (DataTemplate)GetValue(StripTemplateProperty);
            set => SetValue(StripTemplateProperty, value);
        }
        private void StripTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue)
        {
        }


        public static readonly DependencyProperty ViewTimeZoneProperty =
            DependencyProperty.Register(nameof(ViewTimeZone), typeof(TimeZoneInfo), typeof(MainChartDynamicEventsBindingBehavior),
                new PropertyMetadata(TimeZoneInfo.Local, (o, args) =>
                    ((MainChartDynamicEventsBindingBehavior)o).ViewTimeZonePropertyChanged(
                        (TimeZoneInfo)args.OldValue, (TimeZoneInfo)args.NewValue)));
        public TimeZoneInfo ViewTimeZone
        {
            get => (TimeZoneInfo)GetValue(ViewTimeZoneProperty);
            set => SetValue(ViewTimeZoneProperty, value);
        }
        private void ViewTimeZonePropertyChanged(TimeZoneInfo oldValue, TimeZoneInfo newValue)
        {
            // Strips hold dates already converted into the view zone, not UTC, so every strip must
            // be recreated to show the new zone.
            ClearEventStrips();
            AddEventStrips(Events);
        }


        public static readonly DependencyProperty EventsCollectionViewProperty =
            DependencyProperty.Register(nameof(EventsCollectionView), typeof(ICollectionView), typeof(MainChartDynamicEventsBindingBehavior),
                new PropertyMetadata(null, (o, args) =>
                    ((MainChartDynamicEventsBindingBehavior)o).EventsCollectionViewPropertyChanged(
                        (ICollectionView)args.OldValue, (ICollectionView)args.NewValue)));
        public ICollectionView EventsCollectionView
        {
            get => (ICollectionView)GetValue(EventsCollectionViewProperty);
            set => SetValue(EventsCollectionViewProperty, value);
        }
        /// <summary>
        /// Moves the subscription to the new view and rebuilds the strips from its current items
        /// when the view instance changes.
        /// </summary>
        private void EventsCollectionViewPropertyChanged(ICollectionView oldValue, ICollectionView newValue)
        {
            // Unhooking the old view first stops changes in a view that is no longer bound from
            // adding strips.
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= EventsCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += EventsCollectionChanged;
            }
            ClearEventStrips();
            AddEventStrips(Events);
        }

        /// <summary>
        /// Enumerating the view yields its items in view order after any filter. Items that are not
        /// EventViewModel are skipped, and a null view gives an empty sequence, so a rebuild then
        /// only clears.
        /// </summary>
        private IEnumerable<EventViewModel> Events => EventsCollectionView?.OfType<EventViewModel>() ?? Array.Empty<EventViewModel>();

        private void EventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // NewItems and OldItems can be null, and an empty sequence then turns the step
                    // into a no-op.
                    AddEventStrips(e.NewItems?.OfType<EventViewModel>() ?? Array.Empty<EventViewModel>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveEventStrips(e.OldItems?.OfType<EventViewModel>() ?? Array.Empty<EventViewModel>());
                    break;
                case NotifyCollectionChangedAction.Replace:
                // These actions are not applied item by item; the whole set is rebuilt from the
                // view's current contents instead.
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    ClearEventStrips();
                    AddEventStrips(Events);
                    break;
                default:
                    // Reached only for a value outside the five defined actions.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AddEventStrips(IEnumerable<EventViewModel> events)
        {
            foreach (var eventModel in events)
            {
                // Dropping any strip already bound to the same instance means an event added twice
                // still has one strip, replaced by a new one with current dates and name.
                RemoveEventStrip(eventModel);
                var newInfoStrip = new InfoStrip
                {
                    UseDates = true,
                    StripTemplate = StripTemplate,
                    StartDate = TimeZoneInfo.ConvertTimeFromUtc(eventModel.BeginUtcTimestamp, ViewTimeZone),
                    EndDate = TimeZoneInfo.ConvertTimeFromUtc(eventModel.EndUtcTimestamp, ViewTimeZone),
                    Label = eventModel.DisplayName,
                    DataItem = eventModel
                };
                chartInfoStripsBehavior.InfoStrips.Add(newInfoStrip);
            }
        }

        private void RemoveEventStrips(IEnumerable<EventViewModel> events)
        {
            foreach (var eventModel in events)
            {
                RemoveEventStrip(eventModel);
            }
        }

        private void RemoveEventStrip(EventViewModel eventToRemove)
        {
            // Matching is by reference, not by equality, and only the first matching strip is
            // removed.
            var m = chartInfoStripsBehavior.InfoStrips.FirstOrDefault(x => x.DataItem is EventViewModel eventModel && ReferenceEquals(eventToRemove, eventModel));
            if (m != null)
            {
                chartInfoStripsBehavior.InfoStrips.Remove(m);
            }
        }

        private void ClearEventStrips()
        {
            // Clears every strip in the list; all of them were created by this behavior.
            chartInfoStripsBehavior.InfoStrips.Clear();
        }

        /// <summary>
        /// Created with the behavior rather than on attach, so property callbacks that fire before
        /// Initialize still have a list to write to.
        /// </summary>
        private readonly ChartInfoStripsBehavior chartInfoStripsBehavior = new ChartInfoStripsBehavior();

        private XamDataChart Chart => AssociatedObject;

        protected override void Initialize()
        {
            // Hands the same list to the chart, so strips added before attaching are already in
            // it.
            ChartStripBehaviors.SetChartInfoStrips(AssociatedObject, chartInfoStripsBehavior);
        }

        protected override void Uninitialize()
        {
        }
    }
}
