/*
 * Keeps a metric series' points as DataPointViewModel items in a bulk-add collection keyed by each
 * point's XValue. Points cache their converted timestamps, so a change of view time zone cannot
 * update them in place. SetViewTimeZoneInfo therefore takes each point's underlying metric and
 * rebuilds the points through the ClearMetrics and AddMetrics overrides.
 */
using System.Collections.Generic;
using System.Linq;
using PLMPerformanceAnalytics.Model.Configuration;
using System;
using System.Runtime.CompilerServices;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model.Data;
using TimeZoneInfo = System.TimeZoneInfo;

namespace PLMPerformanceAnalytics.ViewModels
{
    public class DataSeriesViewModel : MetricDataViewModelBase
    {
        /// <summary>
        /// The zone that AddMetrics applies to any points created from now on.
        /// </summary>
        private TimeZoneInfo viewTimeZoneInfo;

        public DataSeriesViewModel(VisualStateViewModel visualStateViewModel, MetricSerie metricSerie, ICollection<IMetric> metrics, TimeZoneInfo viewTimeZoneInfo) : base(visualStateViewModel, metricSerie, metrics)
        {
            this.viewTimeZoneInfo = viewTimeZoneInfo;
            var dataPoints = metrics.Select(x => new DataPointViewModel(x, viewTimeZoneInfo));
            
            // Aggregated points are keyed by their aggregation date and the rest by their
            // view-zone timestamp. The deferred Select above is enumerated here.
            this.DataPoints = new AddRangeObservableCollection<DataPointViewModel, DateTime>(dataPoints, getItemIdFunc: x => x.XValue);
        }
               
        /// <summary>
        /// The datapoints.
        /// Note : the type is <see cref="AddRangeObservableCollection{DataPointViewModel,DateTime}"/> to avoid multiple 
        /// event-raising when adding multiple items in bulk.
        /// </summary>
        public AddRangeObservableCollection<DataPointViewModel, DateTime> DataPoints { get; }
        
        /// <summary>
        /// Reconstructs the <see cref="DataPoints"/> with the new timezone.
        /// </summary>
        public void SetViewTimeZoneInfo(TimeZoneInfo newTimeZoneInfo, bool updateExistingDataPoints = true)
        {
            if (Equals(this.viewTimeZoneInfo, newTimeZoneInfo))
            {
                // When the time zone does not change then nothing needs to be done.
                return;
            }

            this.viewTimeZoneInfo = newTimeZoneInfo;

            // With false, existing points keep the old zone and only points added later use the
            // new one.
            if (!updateExistingDataPoints)
            {
                return;
            }

            // ToList captures the metrics before Clear empties the collection. A deferred Select
            // would otherwise read from the emptied collection.
            var metrics = this.DataPoints.Select(x => x.Metric).ToList();
            this.ClearMetrics();
            this.AddMetrics(metrics);
        }

        protected override void ClearMetrics()
        {
            this.DataPoints.Clear();
        }

        protected override void AddMetrics(ICollection<IMetric> metricsCollection)
        {
            // Reads the field at call time, so points built here use whichever zone is current.
            var dataPoints = metricsCollection.Select(x => new DataPointViewModel(x, viewTimeZoneInfo));
            this.DataPoints.AddRange(dataPoints);
        }
    }
}
