/*
 * Base view model for one metric series on a chart. It holds the series, its visual state and an
 * observable collection of metrics keyed by measurement timestamp, and it leaves the
 * series-specific storage to subclasses through ClearMetrics and AddMetrics. Property changes of
 * the series reach the overridable OnMetricSeriePropertyChanged through a weak subscription.
 * SortComparer orders instances by their visual state's runtime sort order.
 */
using System.Collections;
using System.ComponentModel;

using Catel;
using Catel.MVVM;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;

namespace PLMPerformanceAnalytics.ViewModels;

public abstract class MetricDataViewModelBase : ViewModelBase
{
    #region Constructors

    protected MetricDataViewModelBase(
        VisualStateViewModel visualState,
        MetricSerie metricSerie,
        ICollection<IMetric> metrics)
    {
        VisualState = visualState;
        MetricSerie = metricSerie;

        // A weak subscription, so the series' event does not keep this view model alive.
        WeakEventListener<MetricDataViewModelBase, MetricSerie, PropertyChangedEventArgs>
            .SubscribeToWeakPropertyChangedEvent(
                this,
                metricSerie,
                OnMetricSeriePropertyChanged);

        // Materialized once so that the collection and the aggregation check below read the same
        // items.
        var metricsCollection = metrics.AsCollection();
        Metrics = new AddRangeObservableCollection<IMetric, DateTime>(
            metricsCollection,
            getItemIdFunc: x => x.MeasureTimestampUtc);

        // Only the first metric decides this, and empty input gives false; the value stays fixed
        // even after later AddMetrics calls.
        IsAggregated = metricsCollection.FirstOrDefault()?.IsAggregatedMetric ?? false;
    }

    #endregion

    #region Properties

    public VisualStateViewModel VisualState { get; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Active
    {
        get => VisualState.IsSelectedAsActive;
        set
        {
            // The value lives in VisualState, and returning early when it is unchanged avoids a
            // redundant change notification.
            if (Active == value)
            {
                return;
            }

            VisualState.IsSelectedAsActive = value;
            OnPropertyChanged(nameof(Active));
        }
    }

    #endregion

    #region State

    private void OnMetricSeriePropertyChanged(
        object? sender,
        PropertyChangedEventArgs? e)
    {
        OnMetricSeriePropertyChanged(e);
    }

    protected virtual void OnMetricSeriePropertyChanged(
        PropertyChangedEventArgs? e)
    {
    }

    protected abstract void ClearMetrics();
    protected abstract void AddMetrics(
        ICollection<IMetric> metricsCollection);

    /// <summary>
    /// With replaceExistingMetrics set, Clear empties both Metrics and the subclass store first;
    /// the new items then go to Metrics before the subclass hook gets the same collection.
    /// </summary>
    public virtual void AddMetrics(
        IEnumerable<IMetric> metrics,
        bool replaceExistingMetrics)
    {
        if (replaceExistingMetrics)
        {
            Clear();
        }

        var metricsCollection = metrics.AsCollection();
        Metrics.AddRange(metricsCollection);
        AddMetrics(metricsCollection);
    }

    public void Clear()
    {
        Metrics.Clear();
        ClearMetrics();
    }

    public MetricSerie MetricSerie { get; }
    public bool IsUserCount => MetricSerie.MetricKind == MetricKind.UserCount;
    public AddRangeObservableCollection<IMetric, DateTime> Metrics { get; }
    public bool IsAggregated { get; }

    #endregion

    #region Comparer for Sorting

    public class SortComparer : IComparer<MetricDataViewModelBase>, IComparer
    {
        public int Compare(MetricDataViewModelBase? x, MetricDataViewModelBase? y)
        {
            // Equal references, including two nulls, compare as 0, and a null sorts before any
            // instance.
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (y is null)
            {
                return 1;
            }

            if (x is null)
            {
                return -1;
            }

            return x.VisualState.RuntimeSortOrder.CompareTo(y.VisualState.RuntimeSortOrder);
        }

        public int Compare(object? x, object? y)
        {
            // An argument of another type becomes null through as, so it sorts like null.
            return Compare(x as MetricDataViewModelBase, y as MetricDataViewModelBase);
        }
    }

    #endregion
}
